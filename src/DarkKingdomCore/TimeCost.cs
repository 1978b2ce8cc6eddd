namespace DarkKingdomCore
{
    /// <summary>
    /// A price or a stock of resources: money, death points, the tier needed (or reached) and the
    /// time in ticks.
    /// </summary>
    public struct TimeCost
    {
        public int Money;
        public int Death;
        public int Tier;
        public int Time;

        public TimeCost(int money, int death, int tier, int time)
        {
            Money = money;
            Death = death;
            Tier = tier;
            Time = time;
        }

        /// <summary>
        /// Only money and death points move; the left side keeps its tier and time.
        /// </summary>
        public static TimeCost operator +(TimeCost a, TimeCost b) => new(a.Money + b.Money, a.Death + b.Death, a.Tier, a.Time);

        public static TimeCost operator -(TimeCost a, TimeCost b) => new(a.Money - b.Money, a.Death - b.Death, a.Tier, a.Time);

        public bool EnoughFor(TimeCost c) => Money >= c.Money && Death >= c.Death && Tier >= c.Tier;
    }
}

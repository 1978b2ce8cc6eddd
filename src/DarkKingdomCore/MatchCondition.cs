namespace DarkKingdomCore
{
    /// <summary>
    /// Start conditions of one difficulty: the resources of each side, the income and the income
    /// added per tier.
    /// </summary>
    public class MatchCondition
    {
        public string name;
        public TimeCost res1;
        public TimeCost res2;
        public int income;
        public int ipt;

        public MatchCondition(string name, TimeCost res1, TimeCost res2, int income, int ipt) { this.name = name; this.res1 = res1; this.res2 = res2; this.income = income; this.ipt = ipt; }
    }
}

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

        public MatchCondition(string nam, TimeCost r1, TimeCost r2, int inco, int ip) { name = nam; res1 = r1; res2 = r2; income = inco; ipt = ip; }
    }
}

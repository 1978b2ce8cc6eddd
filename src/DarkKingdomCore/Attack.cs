namespace DarkKingdomCore
{
    /// <summary>
    /// Range is in unit widths, 1 being melee; Speed is the number of ticks between attacks.
    /// </summary>
    public struct Attack
    {
        public int MinDamage;
        public int MaxDamage;
        public int Range;
        public int Speed;

        /// <summary>
        /// Adds a modifier: damage and range add up, the speed stays the left side's.
        /// </summary>
        public static Attack operator +(Attack a, Attack b) => new() { MinDamage = a.MinDamage + b.MinDamage, MaxDamage = a.MaxDamage + b.MaxDamage, Range = a.Range + b.Range, Speed = a.Speed };

        public static Attack operator +(Attack a, int dmg) => new() { MinDamage = a.MinDamage + dmg, MaxDamage = a.MaxDamage + dmg, Range = a.Range, Speed = a.Speed };
    }
}

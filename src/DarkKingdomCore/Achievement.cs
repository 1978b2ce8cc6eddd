using MonoInterface;

namespace DarkKingdomCore
{
    /// <summary>
    /// Plain holder; the constructor only copies its three arguments.
    /// </summary>
    internal class Achievement
    {
        public string name;
        public Appearance uIcon;
        public string booty;
        public Achievement(string nam, Appearance ui, string boty) { name = nam; uIcon = ui; booty = boty; }
    }
}

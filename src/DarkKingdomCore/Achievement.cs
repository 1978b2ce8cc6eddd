/*
 * Pairs an achievement name with its icon appearance and a reward string, all set by the
 * constructor.
 */
using MonoInterface;

namespace DarkKingdomCore
{
    internal class Achievement
    {
        public string name;
        public Appearance uIcon;
        public string booty;
        public Achievement(string name, Appearance uIcon, string booty) { this.name = name; this.uIcon = uIcon; this.booty = booty; }
    }
}

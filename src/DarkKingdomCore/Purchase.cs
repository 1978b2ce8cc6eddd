/*
 * Pairs a purchasable item's name with its icon appearance and its crystal price.
 */
using MonoInterface;

namespace DarkKingdomCore
{
    internal class Purchase
    {
        public string name;
        public int crystals;
        public Appearance uIcon;

        public Purchase(string name, Appearance uIcon, int crystals) { this.name = name; this.uIcon = uIcon; this.crystals = crystals; }
    }
}

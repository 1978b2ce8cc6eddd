/*
 * Holds one stored profile: a name, an avatar id, a difficulty, a unit name list, string-keyed
 * play and win counts, two record values, an achievements map, crystals and a custom race cap. The
 * constructor sets every field.
 */
using System.Collections.Generic;

namespace DarkKingdomCore
{
    public class Profile
    {
        public Profile(string name, int avId, int difficult, List<string> units, Dictionary<string, int> racesPlays, Dictionary<string, int> racesWins, int minvictims, int maxkills, Dictionary<string, string> achivs, int crystals, int maxCustomRaces) 
        { this.name = name; this.avId = avId; this.units = units; this.difficult = difficult; this.racesPlays = racesPlays; this.racesWins = racesWins; this.minvictims = minvictims; this.maxkills = maxkills;
            this.achivs = achivs; this.crystals = crystals; this.maxCustomRaces = maxCustomRaces;
        }

        public string name;

        public int avId;

        public int minvictims;

        public int maxkills;

        public int crystals;

        public int maxCustomRaces;

        public List<string> units = new List<string>();

        /// <summary>
        /// The constructor always overwrites this default and the collection initializers, so null
        /// arguments leave the fields null.
        /// </summary>
        public int difficult = 1;

        public Dictionary<string, int> racesPlays = new();

        public Dictionary<string, int> racesWins = new();

        public Dictionary<string,string> achivs = new();
    }
}

using System.Collections.Generic;

namespace DarkKingdomCore
{
    public class Profile
    {
        /// <summary>
        /// The passed lists and dictionaries are stored as they are, so the caller shares them.
        /// </summary>
        public Profile(string nam, int av, int d, List<string> unts, Dictionary<string, int> rPls, Dictionary<string, int> rWns, int mv, int mk, Dictionary<string, string> achvs, int crst, int maxCustomRacs) 
        { name = nam; avId = av; units = unts; difficult = d; racesPlays = rPls; racesWins = rWns; minvictims = mv; maxkills = mk;
            achivs = achvs; crystals = crst; maxCustomRaces = maxCustomRacs;
        }

        public string name;

        public int avId;

        public int minvictims;

        public int maxkills;

        public int crystals;

        public int maxCustomRaces;

        public List<string> units = new List<string>();

        public int difficult = 1;

        public Dictionary<string, int> racesPlays = new();

        public Dictionary<string, int> racesWins = new();

        public Dictionary<string,string> achivs = new();
    }
}

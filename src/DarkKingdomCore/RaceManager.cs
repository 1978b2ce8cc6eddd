/*
 * Creates one shared RaceManager the first time Instance is read and keeps races in All under
 * string keys.
 */
using System.Collections.Generic;

namespace DarkKingdomCore
{
    public class RaceManager
    {
        private static RaceManager _instance;
        public Dictionary<string, Race> All = new ();
        public static RaceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RaceManager();
                }
                return _instance;
            }
        }
    }
}

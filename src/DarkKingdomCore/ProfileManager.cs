/*
 * Creates one shared ProfileManager the first time Instance is read and keeps the profile list in
 * All.
 */
using System.Collections.Generic;

namespace DarkKingdomCore
{
    public class ProfileManager
    {
        private static ProfileManager _instance;
        public  List<Profile> All = new();
        public static ProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProfileManager();
                }
                return _instance;
            }
        }

    }
}

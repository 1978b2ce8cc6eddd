using System.Text.Json.Serialization;

namespace DarkKingdomCore
{
    public class Race
    {
        public Race() { }

        /// <summary>
        /// custom and nick are ignored by JSON, so deserialized races get false and "".
        /// </summary>
        public Race(string nme, string dsc, string nic, int sym, bool nai, bool cst, bool splc, bool dr) { name = nme; desc = dsc; symb = sym; noAI = nai; custom = cst; special = splc; nick = nic; disableRewards = dr; }

        [JsonPropertyName("name")]
        public string name;

        [JsonPropertyName("Desc")]
        public string desc;
        [JsonPropertyName("symb")]
        public int symb;

        [JsonPropertyName("noAI")]
        public bool noAI;

        [JsonPropertyName("special")]
        public bool special;

        [JsonPropertyName("disableRewards")]
        public bool disableRewards;

        [JsonIgnore]
        public bool custom;

        [JsonIgnore]
        public string nick = "";

        /// <summary>
        /// Clears special; nothing else changes.
        /// </summary>
        public void Enable() { special = false; }
    }
}

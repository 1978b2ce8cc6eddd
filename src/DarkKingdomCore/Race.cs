/*
 * Describes a race for JSON loading and for runtime use: name, description, symbol number and
 * flags. custom and nick are not serialized.
 */
using System.Text.Json.Serialization;

namespace DarkKingdomCore
{
    public class Race
    {
        public Race() { }

        public Race(string name, string desc, string nick, int symb, bool noAI, bool custom, bool special, bool disableRewards) { this.name = name; this.desc = desc; this.symb = symb; this.noAI = noAI; this.custom = custom; this.special = special; this.nick = nick; this.disableRewards = disableRewards; }

        [JsonPropertyName("name")]
        public string name;

        /// <summary>
        /// The JSON key is "Desc", with a capital D.
        /// </summary>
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
        /// Only the special flag is cleared. Nothing else changes.
        /// </summary>
        public void Enable() { special = false; }
    }
}

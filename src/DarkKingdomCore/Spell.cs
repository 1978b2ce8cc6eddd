/*
 * Describes a spell as loaded from JSON: name, school, description, cost, target kind and image
 * index.
 */
using System.Text.Json.Serialization;

namespace DarkKingdomCore
{
    public class Spell
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("school")]
        public string School { get; set; }

        [JsonPropertyName("Desc")]
        public string Description { get; set; }

        [JsonPropertyName("Cost")]
        public TimeCost Cost { get; set; }

        /// <summary>
        /// Without a string converter in the serializer options, System.Text.Json reads and writes
        /// this enum as its number: Mass 0, Unit 1, Ground 2.
        /// </summary>
        public enum TargetType { Mass, Unit, Ground };

        [JsonPropertyName("Target")]
        public TargetType Target { get; set; }

        [JsonPropertyName("Img")]
        public int Img { get; set; }
    }
}

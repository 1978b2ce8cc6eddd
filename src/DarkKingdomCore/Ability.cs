/*
 * Holds one unit ability: a named effect with a numeric value, an optional trigger condition and a
 * few runtime flags. Only the name, value, condition, condition value and hidden flag are read
 * from or written to JSON.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DarkKingdomCore
{
    public class Ability
    {
		public Ability() { }

		public Ability(string name, int value, string condition, int condnum, EffectType typ, bool hidden)
		{
			this.name = name;
			this.value = value;
			this.typ = typ;
			this.condition = condition;
			this.condnum = condnum;
			this.hidden = hidden;
			// An empty condition means the ability is triggered from creation, so OnUnitsAbils
			// applies it straight away.
			condCompleted = condition == "";
			used = false;
			// longTime is set when the condition is listed in MyGame.longTimeConds, for example
			// "Tier".
			longTime =  Array.IndexOf(MyGame.longTimeConds, condition) > -1;
		}

		[JsonPropertyName("name")]
		public string name = "";

		[JsonPropertyName("value")]
		public int value;

		[JsonPropertyName("when")]
		public string condition = "";

		[JsonPropertyName("whenValue")]
		public int condnum;

		[JsonIgnore]
		public bool condCompleted;

		[JsonIgnore]
		public EffectType typ;

		[JsonPropertyName("hidden")]
		public bool hidden;

		[JsonIgnore]
		public bool used;

		[JsonIgnore]
		public bool longTime;

	}
}

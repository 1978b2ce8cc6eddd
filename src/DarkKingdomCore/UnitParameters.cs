using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Microsoft.Xna.Framework;
using MonoInterface;

namespace DarkKingdomCore
{
    /// <summary>
    /// One entry of units.json. Every unit takes its own copy, so changing a unit's parameters
    /// leaves the table in MyGame.unitPrms as it is.
    /// </summary>
    public struct UnitParameters
    {
        static readonly Dictionary<string, float> speeds = new() { { "None", 0 }, { "Slow", 0.3f }, { "Normal", 0.5f }, { "Fast", 0.7f }, { "Very_fast", 1f } };
        static readonly Dictionary<string, float> armors = new() { { "None", 1 }, { "Light", 0.75f }, { "Heavy", 0.5f }, { "Ethereal", 0.35f } };

        public string Name;
        public string Race;
        public string Subrace;
        public string Description;
        public int id;
        public int iconInd;
        public TimeCost Cost;
        public int maxhp;
        public Attack Attack;
        public Ammo.AmmoType ammoType;
        public (int w, int h) size;
        public int imgx;
        public int imgy;
        public bool hpBotom;
        public int maxLimit;
        public bool support;
        public bool special;
        public bool upgrade;
        public bool isStartBuilding;

        [JsonPropertyName("Abilities")]
        public List<Ability> rawAbils;

        string _speedName;
        string _armorName;

        /// <summary>
        /// Setting the speed name also sets _speed, the move per tick.
        /// </summary>
        public string Speed
        {
            get => _speedName;
            set { _speedName = value; _speed = speeds[value]; }
        }

        /// <summary>
        /// Setting the armour name also sets _armor, the multiplier of the damage taken.
        /// </summary>
        public string Armor
        {
            get => _armorName;
            set { _armorName = value; _armor = armors[value]; }
        }

        [JsonIgnore]
        public float _speed;
        [JsonIgnore]
        public float _armor;
        [JsonIgnore]
        public string spriteName;
        [JsonIgnore]
        public bool animated;
        [JsonIgnore]
        public Appearance iconApp;
        [JsonIgnore]
        public Dictionary<string, Ability> abils;
        [JsonIgnore]
        public Rectangle rect;
        [JsonIgnore]
        public bool isBuilding;
        [JsonIgnore]
        public bool isHeroic;
        [JsonIgnore]
        public UnitMoveType moveType;
        [JsonIgnore]
        public bool isIgnoreUnits;

        public bool AbsContains(params string[] names) => Array.Exists(names, abils.ContainsKey);

        /// <summary>
        /// Whether the two can meet: flyers meet flyers, the others meet each other, and a huge
        /// unit meets both.
        /// </summary>
        public bool Near(UnitParameters p) => (moveType == UnitMoveType.FlyingMT) == (p.moveType == UnitMoveType.FlyingMT) || moveType == UnitMoveType.HugeMT || p.moveType == UnitMoveType.HugeMT;
    }
}

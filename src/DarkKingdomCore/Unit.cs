using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using MonoInterface;

namespace DarkKingdomCore
{
    /// <summary>
    /// A unit on the field. x is its foot point, moveside +1 or -1 its direction, owner the
    /// player id.
    /// </summary>
    public class Unit
    {
        public MyGame game;
        public float x;
        public int moveside;
        public int owner;
        public UnitParameters parameters;
        public float hp;
        public Dictionary<string, Ability> abils;
        public Attack atkMod;
        public int atkRecharge;
        public int poiRecharge;
        public bool isInCombat;
        public bool isInRangeCombat;
        public bool takedOff;
        public bool landing;
        public bool purified;
        public bool deathFromPoison;
        public float wingsWave;
        public string shownAbil = "";
        public int shownAbilMaxVal;

        int frame;

        public Unit(MyGame game, float x, int moveside, int owner, UnitParameters p)
        {
            this.game = game;
            this.x = x;
            this.moveside = moveside;
            this.owner = owner;
            SetParams(p, true);
        }

        /// <summary>
        /// Takes p with a fresh copy of each ability, since abilities change per unit. hp is
        /// refilled only when fullHp is set.
        /// </summary>
        public void SetParams(UnitParameters p, bool fullHp)
        {
            parameters = p;
            abils = p.abils.Values.ToDictionary(a => a.name, a => new Ability(a.name, a.value, a.condition, a.condnum, a.typ, a.hidden));
            if (fullHp)
            {
                hp = p.maxhp;
            }
        }

        /// <summary>
        /// The base attack plus the modifiers of this tick. Adding to it raises the base damage
        /// for good.
        /// </summary>
        public Attack Attack
        {
            get => parameters.Attack + atkMod;
            set
            {
                parameters.Attack.MinDamage = value.MinDamage - atkMod.MinDamage;
                parameters.Attack.MaxDamage = value.MaxDamage - atkMod.MaxDamage;
            }
        }

        /// <summary>
        /// True when one of the abilities is held and active: its condition met and not used up.
        /// </summary>
        public bool AbsContains(params string[] names) => names.Any(n => abils.TryGetValue(n, out var a) && a.condCompleted && !a.used);

        /// <summary>
        /// In contact: on a layer the two share and within one unit width.
        /// </summary>
        public bool Near(Unit u) => parameters.Near(u.parameters) && Math.Abs(x - u.x) <= game.unitSize;

        /// <summary>
        /// Adds or replaces an ability. The dictionary is swapped rather than changed, so a loop
        /// over the old abilities may go on.
        /// </summary>
        public void AddAbility(Ability a)
        {
            abils = new Dictionary<string, Ability>(abils) { [a.name] = a };
        }

        public void AddAbility(string name, EffectType t, bool hidden = false) => AddAbility(name, 0, t, hidden);

        public void AddAbility(string name, int value, EffectType t, bool hidden = false) => AddAbility(new Ability(name, value, "", 0, t, hidden));

        public void RemoveAbil(string name) => abils.Remove(name);

        public void DrawCurrent(int x, int y, SpriteBatch sb, SpriteEffects effect) => MyGame.sprites[parameters.spriteName].Draw(frame, x, y, sb, effect);

        /// <summary>
        /// Plays the frames of the sprite's range once, then goes back to frame 0.
        /// </summary>
        public void StartAnimation(string range, Animator animator)
        {
            var (start, end) = MyGame.sprites[parameters.spriteName].Ranges[range];
            animator.AddChild(new NumberAnimation(start, end, 0.25f, v => frame = (int)v, null, () => frame = 0)).Begin();
        }
    }
}

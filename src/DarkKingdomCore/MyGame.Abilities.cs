/*
 * Holds the game's shared static state: localisation strings, the random source, the base screen
 * size, unit parameters, sprites, the two players, the live units and the particle lists. It also
 * holds the pre-game and settings button handlers, the screen format list and drawing helpers.
 * OnUnitsAbils goes through one unit's triggered abilities and applies each one by name. One-shot
 * abilities mark themselves used. The rest apply again on every call, so their additions to player
 * bonuses, speeds and modifiers pile up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MonoInterface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DarkKingdomCore
{
    public partial class MyGame
    {
        public static Dictionary<string, string> loc = new();
        /// <summary>
        /// This one generator serves the ability effects here and the AI choices in Player.
        /// </summary>
        public static Random rnd = new();

        /// <summary>
        /// This is the base logical width. applyFrmSettings divides by it to get the UI scale, and
        /// Centaur_prod_boost splits the field at half of it (400).
        /// </summary>
        public static int gameWidth = 800;
        public static int gameHeight = 480;

        public static Dictionary<string, UnitParameters> unitPrms = new();
        public static Dictionary<string, Sprite> sprites = new();

        public static List<string> allAbils = new List<string>();
        public static List<string> allConds = new List<string>();

        /// <summary>
        /// Player indexes are 0 and 1. The code finds the opponent as 1 - owner, so it relies on
        /// exactly two players.
        /// </summary>
        public static Player[] plrs = new Player[2];
        public static List<Unit> units = new();
        public static List<Particle> pars = new();
        public static List<Particle> uipars = new();

        public static List<ImageParticle> cloudpars = new();
        public static List<ImageParticle> backpars = new();
        public static List<ImageParticle> bushpars = new();

        public delegate void OnExitEventHandler();

        /// <summary>
        /// A condition named here makes Ability.longTime true.
        /// </summary>
        public static string[] longTimeConds = { "Tier", "Machine_army" };

        public void backPreGame_Clicked(Button btn, bool isTouch)
        {
            gState = GameState.MainMenu;
            StartBattle();
        }

        public void clearPreGame_Clicked(Button btn, bool isTouch)
        {
            // All three pre-game choice lists are emptied before SetPreGameLists rebuilds the
            // selection.
            preGameUnits.Clear();
            preGameSpells.Clear();
            preGameBonus.Clear();
            SetPreGameLists();
        }

        public void fightPreGame_Clicked(Button btn, bool isTouch)
        {
            frmPreGame.Hide(mainAnimator);
            StartPlaying();
        }

        private void backFrmSettings(Button btn, bool isTouch)
        {
            frmSettings.Hide(mainAnimator);
        }

        private void applyFrmSettings(Button btn, bool isTouch)
        {
            frmSettings.Hide(mainAnimator);
            // Scale is width over gameWidth, snapped to 1, 1.5 or 2: 800 gives 1, 1366 gives 1.7
            // and so 1.5, 1920 gives 2.4 and so 2.
            double uiScale = screenFormats[resSwitcherFrmSettings.Current].X / gameWidth;
            if (uiScale <= 1.25) { uiScale = 1; } else if (uiScale > 1.25 && uiScale <= 1.75) { uiScale = 1.5; } else { uiScale = 2; };
            // The third argument is true only when entry 2, the 1920x1080 format, is selected.
            Resize((int)screenFormats[resSwitcherFrmSettings.Current].X, (int)screenFormats[resSwitcherFrmSettings.Current].Y, resSwitcherFrmSettings.Current == 2, (float)uiScale);
        }

        public void CreateScreenFormats()
        {
            // X and Y are the width and height that applyFrmSettings reads. Order matters, because
            // index 2 is treated specially there.
            screenFormats = new();
            screenFormats.AddRange(new Vector3[]
            {
                 new Vector3(800, 480, 60),
                 new Vector3(1366, 768, 60),
                 new Vector3(1920, 1080, 60)
            });
        }

        /// <summary>
        /// Both overloads stretch the texture over the rectangle with Color.White, so it is drawn
        /// untinted.
        /// </summary>
        public static void FillRectangle(SpriteBatch sb, Texture2D tex, int x, int y, int w, int h)
            => sb.Draw(tex, new Rectangle(x, y, w, h), Color.White);

        public static void FillRectangle(SpriteBatch sb, Texture2D tex, Rectangle rect)
            => sb.Draw(tex, new Rectangle(rect.X, rect.Y, rect.Width, rect.Height), Color.White);

        /// <summary>
        /// This does a linear scan over unitPrms and returns the first entry whose id matches, or
        /// null. Callers cast the nullable value after checking it.
        /// </summary>
        public UnitParameters? GetUnitParametersFromID(int id)
        {
            foreach (UnitParameters p in unitPrms.Values)
            {
                if (p.id == id)
                {
                    return p;
                }
            }

            return null;
        }

        private static Color badAbilClr = Color.DarkViolet;
        private static Color poiAbilClr = Color.DarkViolet;

        public static Color hlbtncolor = Color.WhiteSmoke;
        public static Color disbtnbrush = new Color(120, 75, 75, 75);

        /// <summary>
        /// Only abilities with condCompleted set and used clear take effect. Names not matched
        /// below do nothing.
        /// </summary>
        public void OnUnitsAbils(Unit u)
        {
            foreach (Ability a in u.abils.Values)
            {
                if (a.condCompleted && !a.used)
                {
                    if (a.name == "Rush")
                    {
                        // Rush adds its value to the owner's rushBonus once, then is spent.
                        plrs[u.owner].rushBonus += a.value;
                        a.used = true;
                    }
                    else if (a.name == "Kill_flyer")
                    {
                        // The ability is marked used even when no flying target is found, so a
                        // miss still spends it.
                        var t = FindRandomFlyUnit(1 - u.owner, 500);
                        if (t != null)
                        {
                            Kill(t); ShowInfoPar("Уничтожен", badAbilClr, t.x, hor + t.parameters.rect.Top, true, false);
                        }
                        a.used = true;
                    }
                    else if (a.name == "Magic_bonus")
                    {
                        plrs[u.owner].magicIncBonus += a.value;
                    }
                    else if (a.name == "Poison_bonus")
                    {
                        plrs[u.owner].poisonBonus += a.value;
                    }
                    else if (a.name == "Stealing")
                    {
                        // Each call moves 10 money income from the opponent to the owner.
                        plrs[1 - u.owner].moneyIncBonus -= 10;
                        plrs[u.owner].moneyIncBonus += 10;
                    }
                    else if (a.name == "Chaos")
                    {
                        // This runs only while u has no "Chaos helper". It picks a random opponent
                        // unit name that is not banned and stores that unit's id as the value of a
                        // new helper. The helper has an empty condition, so it starts out
                        // triggered.
                        if (!u.AbsContains("Chaos helper"))
                        {
                            var lst = new List<string>();
                            foreach (string s in plrs[1 - u.owner].unitsList) { if (!plrs[1 - u.owner].banned.Contains(s)) { lst.Add(s); } }
                            if (lst.Count > 0) { u.AddAbility(new Ability("Chaos helper", unitPrms[lst[rnd.Next(lst.Count)]].id, "", 0, EffectType.Normal, false)); }
                        }
                    }
                    else if (a.name == "Chaos helper")
                    {
                        var upr = GetUnitParametersFromID(a.value);
                        // The stored unit name is added to the opponent's banned list on every
                        // call, so duplicates build up. CheckForProduce refuses any banned name.
                        if (upr != null) { plrs[1 - u.owner].banned.Add(((UnitParameters)upr).Name); }
                    }
                    else if (a.name == "Publican")
                    {
                        // The owner's unit count scales the bonus: 6 units add 30 money income on
                        // each call.
                        plrs[u.owner].moneyIncBonus += 5 * plrs[u.owner].unitCount;
                    }
                    else if (a.name == "Block prod")
                    {
                        // Production speed drops to zero for both players, not only the opponent.
                        plrs[0].prdSpd = 0;
                        plrs[1].prdSpd = 0;
                    }
                    else if (a.name == "Ignore_units")
                    {
                        u.parameters.isIgnoreUnits = true;
                    }
                    else if (a.name == "Takeoff")
                    {
                        // Takeoff is spent even when the unit was not a ground unit and nothing
                        // changed.
                        if (u.parameters.moveType == UnitMoveType.GroundMT) { u.takedOff = true; }
                        u.abils["Takeoff"].used = true;
                    }
                    else if (a.name == "Landing")
                    {
                        if (u.parameters.moveType == UnitMoveType.FlyingMT) { u.landing = true; }
                        u.abils["Landing"].used = true;
                    }
                    else if (a.name == "Elite_archer")
                    {
                        // Every other friendly unit with an attack range above 1 gains +1 range on
                        // each call.
                        foreach (Unit b in units)
                        {
                            if (u != b)
                            {
                                if (b.owner == u.owner)
                                {
                                    if (b.parameters.Attack.Range > 1)
                                    {
                                        b.atkMod.Range++;
                                    }
                                }
                            }
                        }
                    }
                    else if (a.name == "Kill all")
                    {
                        // Every non-building unit on both sides is killed.
                        foreach (Unit b in units) { if (!b.parameters.isBuilding) { Kill(b); } }
                        globalExplode = 255;
                    }
                    else if (a.name == "Big_boom")
                    {
                        foreach (Unit b in units)
                        {
                            // Each unit takes 1000 to 1999 damage, because the upper bound of
                            // rnd.Next is excluded, and is also poisoned.
                            Harm(b, rnd.Next(1000, 2000), false); Poison(b);
                        }
                        globalExplode = 255;
                    }
                    else if (a.name == "Range_bonus")
                    {
                        u.atkMod.Range += a.value;
                    }
                    else if (a.name == "Prod_boost")
                    {
                        // A value of 20 multiplies production speed by 1.2. Because it is not
                        // marked used, the boost compounds on each call.
                        plrs[u.owner].prdSpd *= (1 + (float)a.value / 100);
                    }
                    else if (a.name == "Time_control")
                    {
                        // Both players' production speed is halved on each call.
                        foreach (Player p in plrs) { p.prdSpd /= 2; }
                    }
                    else if (a.name == "Centaur_prod_boost")
                    {
                        // A match is any own unit, u included, at x ≥ 400 for player 0 or x ≤ 400
                        // for player 1. The boost applies only if one is found.
                        bool found = false;
                        foreach (Unit b in units)
                        { if ((b.owner == u.owner) && (((b.owner == 0) && (b.x >= gameWidth / 2)) || ((b.owner == 1) && (b.x <= gameWidth / 2))))
                            { found = true;  break; }  
                        }
                        if (found) plrs[u.owner].prdSpd *= (1 + (float)a.value / 100);
                    }
                    else if (a.name == "Slow_production")
                    {
                        // The opponent's production speed is divided by 1.5 on each call.
                        plrs[1 - u.owner].prdSpd /= 1.5f;
                    }
                    else if (a.name == "Recharge")
                    {
                        // Every used flag on u is cleared first, which lets u's one-shot abilities
                        // fire again. Then Recharge marks itself used, so it fires only once.
                        foreach (Ability s in u.abils.Values) { if (s.used) { s.used = false; } }
                        ShowInfoPar("Перезарядка!", goodAbilClr, u.x, hor + u.parameters.rect.Top); u.abils["Recharge"].used = true;
                    }
                    else if (a.name == "Lycanthropy")
                    {
                        var upr = GetUnitParametersFromID(a.value);
                        if (upr != null)
                        {
                            // The old maxhp is kept so hp can be rescaled to the new maximum. For
                            // example, 50 of 100 hp becomes 150 of 300.
                            int h = u.parameters.maxhp;
                            u.SetParams((UnitParameters)upr, false);
                            u.hp = u.hp * u.parameters.maxhp / h;
                            ShowInfoPar("Ликантропия", goodAbilClr, u.x, hor + u.parameters.rect.Top);
                        }
                        else ShowInfoPar($"Wrong unit id - {a.value}", badAbilClr, u.x, hor + u.parameters.rect.Top);
                    }
                    else if (a.name == "Invulnerable")
                    {
                        // a.value counts down once per call, so a value of 3 lasts three calls.
                        // The first call records the starting value for display. At zero the
                        // ability is spent and the display is cleared.
                        if (u.shownAbil == "") { u.shownAbil = "Invulnerable"; u.shownAbilMaxVal = a.value; }
                        a.value--;
                        if (a.value == 0) { u.abils["Invulnerable"].used = true; u.shownAbil = ""; }
                    }
                    else if (a.name == "Poison_around")
                    {
                        foreach (Unit b in units)
                        {
                            if (b != u)
                                if (u.Near(b)) Poison(b);
                        }
                    }
                    else if (a.name == "Generate")
                    {
                        // Each call queues a new unit with the stored id into bornList, at u's
                        // position and for u's owner. An unknown id does nothing.
                        UnitParameters? upr = GetUnitParametersFromID(a.value);
                        if (upr != null)
                        {
                            Unit bornUnit = new Unit(this, u.x, u.moveside, u.owner, ((UnitParameters)upr));
                            bornList.Add(bornUnit);
                        }
                    }
                    else if (a.name == "Generate enemy")
                    {
                        UnitParameters? upr = GetUnitParametersFromID(a.value);
                        if (upr != null)
                        {
                            // This is like Generate, but the unit belongs to the opponent and
                            // takes the opponent's move side.
                            Unit bornUnit = new Unit(this, u.x, plrs[1 - u.owner].moveside, 1 - u.owner, ((UnitParameters)upr));
                            bornList.Add(bornUnit);
                        }
                    }
                    else if (a.name == "Summon_ihor")
                    {
                        bornList.Add(new Unit(this, u.x, u.moveside, u.owner, unitPrms["Ihor"]));
                        // The second Ihor is placed us2 behind u, against its move side.
                        bornList.Add(new Unit(this, u.x - u.moveside * us2, u.moveside, u.owner, unitPrms["Ihor"]));
                        ShowInfoPar("Распад", goodAbilClr, u.x, hor + u.parameters.rect.Top);
                    }
                    else if (a.name == "Summon_centaur")
                    {
                        List<string> centaurs = new List<string>();
                        // The candidates are every Centaur subrace type other than u's own. One of
                        // them is spawned two units ahead of u, and the ability is then spent.
                        foreach (UnitParameters upr in unitPrms.Values) { if (upr.Subrace == "Centaur" && upr.Name != u.parameters.Name) { centaurs.Add(upr.Name); } }
                        bornList.Add(new Unit(this, u.x + 2 * u.moveside, u.moveside, u.owner, unitPrms[centaurs[rnd.Next(centaurs.Count)]]));
                        a.used = true;
                    }
                    else if (a.name == "Economy")
                    {
                        // Half the unit's money cost is added on each call, using integer
                        // division: a cost of 75 adds 37.
                        plrs[u.owner].res.Money += (u.parameters.Cost.Money / 2);
                        ShowInfoPar("+" + u.parameters.Cost.Money / 2, moneyClr, u.x, hor + u.parameters.rect.Top);
                    }
                    else if (a.name == "Levitation_around")
                    {
                        foreach (Unit b in units)
                        {
                            // Only nearby enemy ground units that are not buildings are lifted
                            // off.
                            if ((b.owner != u.owner) && u.Near(b) && b.parameters.moveType == UnitMoveType.GroundMT && !b.parameters.isBuilding)
                            {
                                b.takedOff = true;
                            }
                        }
                    }
                    else if (a.name == "Heal_demons")
                    {
                        foreach (Unit b in units)
                        {
                            if (u != b)
                                if (u.owner == b.owner)
                                    if (b.parameters.Race == "Demons")
                                    {
                                        // A friendly non-building Demons unit other than u heals
                                        // 40 to 50 hp and gains 3 Attack.
                                        if (!b.parameters.isBuilding)
                                        {
                                            Heal(b, rnd.Next(40, 51), false);
                                            b.Attack += 3;
                                        }
                                    }
                        }
                    }
                    else if (a.name == "Explosive")
                    {
                        // The second argument is whether u holds a "Mage" ability.
                        Explode(u, u.AbsContains("Mage"));
                    }
                    else if (a.name == "Invisible")
                    {
                        // Deinvisible(u) is called once for each enemy near u.
                        foreach (Unit b in units)
                            if ((b.owner != u.owner) && u.Near(b))
                            {
                                Deinvisible(u);
                            }
                    }
                    else if (a.name == "Clear_mind")
                    {
                        var t = FindRandomUnflyUnit(1 - u.owner);
                        // The ability is spent only when a target was found. Otherwise it tries
                        // again on later calls.
                        if (t != null) { t.purified = true; u.abils["Clear_mind"].used = true; }
                    }
                }
            }
        }
    }
}

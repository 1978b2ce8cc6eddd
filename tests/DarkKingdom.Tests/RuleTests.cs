/*
 * Unit tests that drive the game's rules through GameHost.Run and check their results by reading
 * game state afterwards. Most tests first call h.Fight to start a battle, which fills MyGame.plrs
 * and MyGame.units. After that they change units, resources or fields directly and call single
 * rule methods on h.My. MyGame is reached through static members, so each test sets the resources,
 * tier, seed or field values its assertions depend on. The menu tests instead click through the
 * interface and read private containers with h.Field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkKingdomCore;
using MonoInterface;
using Xunit;

namespace DarkKingdom.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Owner 0 gets 1 as the third constructor argument and any other owner gets -1. The
        /// default x of 100 is what the Near test measures distances from.
        /// </summary>
        static Unit New(GameHost h, string name, int owner = 0, float x = 100) => new(h.My, x, owner == 0 ? 1 : -1, owner, MyGame.unitPrms[name]);

        [Fact]
        public void TimeCost_MovesMoneyAndDeathKeepsTierAndAsksForTheTier()
        {
            // The fields are money, death, tier and a fourth value. Subtracting (60,5,3,480) from
            // (100,10,2,0) gives (40,5,2,0): the first two fields are combined, while the tier and
            // the fourth value come from the left side.
            var stock = new TimeCost(100, 10, 2, 0);
            var price = new TimeCost(60, 5, 3, 480);
            Assert.Equal(new TimeCost(40, 5, 2, 0), stock - price);
            Assert.Equal(new TimeCost(160, 15, 2, 0), stock + price);
            // Money (100 against 60) and death (10 against 5) both suffice here, so only the tier,
            // 2 against 3, makes this false.
            Assert.False(stock.EnoughFor(price));
            // Exact equality on all three counted fields passes, and a fourth value of 999 is
            // ignored.
            Assert.True(stock.EnoughFor(new TimeCost(100, 10, 2, 999)));
            Assert.False(stock.EnoughFor(new TimeCost(101, 0, 1, 0)));
            Assert.False(stock.EnoughFor(new TimeCost(0, 11, 1, 0)));
        }

        [Fact]
        public void Production_RefusesPastLimitsQueueBansMoneyAndTier() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia");
            var p = MyGame.plrs[0];
            p.res = new TimeCost(5000, 100, 3, 0);
            Assert.True(p.CheckForProduce("Paladin"));
            p.prdQ.Add("Vampire");
            Assert.False(p.CheckForLimit("Paladin"));
            p.prdQ.Clear();
            p.readyUnits.Add("Vampire");
            Assert.False(p.CheckForLimit("Paladin"));
            p.readyUnits.Clear();

            // Two queued Knights still pass the check, but adding one ready Knight (three in all)
            // fails it.
            p.prdQ.AddRange(new[] { "Knight", "Knight" });
            Assert.True(p.CheckForLimit("Knight"));
            p.readyUnits.Add("Knight");
            Assert.False(p.CheckForLimit("Knight"));
            // One Catapult spawned on the field still passes the check, while adding one to the
            // queue fails it.
            h.Spawn(0, "Catapult");
            Assert.True(p.CheckForLimit("Catapult"));
            p.prdQ.Add("Catapult");
            Assert.False(p.CheckForLimit("Catapult"));

            // The queue now holds six entries and one Knight is ready, and with that Militia is
            // refused even though it is neither banned nor short of money.
            p.prdQ.AddRange(new[] { "Militia", "Militia", "Militia" });
            Assert.False(p.CheckForProduce("Militia"));
            p.prdQ.Clear();
            p.readyUnits.Clear();
            p.banned.Add("Militia");
            Assert.False(p.CheckForProduce("Militia"));
            p.banned.Clear();

            // A refused request must leave both the queue and the money unchanged.
            p.res = new TimeCost(40, 0, 1, 0);
            Assert.False(h.My.TryAddToQueueUnit(p, "Militia"));
            Assert.Empty(p.prdQ);
            Assert.Equal(40, p.res.Money);
            // With money 500, death 10 and tier 1, Knight is refused while Militia is accepted.
            p.res = new TimeCost(500, 10, 1, 0);
            Assert.False(h.My.TryAddToQueueUnit(p, "Knight"));
            Assert.True(h.My.TryAddToQueueUnit(p, "Militia"));
        });

        [Fact]
        public void HarmAndHeal_FollowArmourMinimumInvulnerabilityCapsRepairAndMirrorOnce() => GameHost.Run(h =>
        {
            var knight = New(h, "Knight");
            h.My.Harm(knight, 40, false);
            Assert.Equal(240, knight.hp);
            h.My.Harm(knight, 1, false);
            Assert.Equal(239, knight.hp);
            // True damage skips the reduction, so 239 - 40 = 199, while Invulnerable blocks even
            // true damage.
            h.My.Harm(knight, 40, true);
            Assert.Equal(199, knight.hp);
            knight.AddAbility("Invulnerable", 400, EffectType.Good);
            h.My.Harm(knight, 40, true);
            Assert.Equal(199, knight.hp);

            // Healing is capped at the maximum, so 199 + 500 stops at 260.
            h.My.Heal(knight, 500);
            Assert.Equal(260, knight.hp);
            var catapult = New(h, "Catapult");
            // After 100 true damage, a plain heal of 50 leaves the Catapult at 120. The heal with
            // the third argument true then adds the full 50, giving 170.
            h.My.Harm(catapult, 100, true);
            h.My.Heal(catapult, 50);
            Assert.Equal(120, catapult.hp);
            h.My.Heal(catapult, 50, true);
            Assert.Equal(170, catapult.hp);

            var militia = New(h, "Militia");
            militia.AddAbility("Life_rollback", 7, EffectType.Good);
            // The asserts read parameters.Attack after harm and heal under Life_rollback. The
            // Range of 2 set on atkMod does not show up there, so the values are still 17 and 1.
            militia.atkMod.Range = 2;
            h.My.Harm(militia, 50, true);
            h.My.Heal(militia, 20);
            Assert.Equal(17, militia.parameters.Attack.MinDamage);
            Assert.Equal(1, militia.parameters.Attack.Range);

            h.Fight(1, 2, 1, "Militia");
            var (castle, enemyCastle) = (MyGame.plrs[0].heroUnit, MyGame.plrs[1].heroUnit);
            // Both castles carry Damage_mirror. Ten damage lowers each castle by exactly 10, so
            // the mirrored hit is not mirrored back again.
            castle.AddAbility("Damage_mirror", EffectType.Good);
            enemyCastle.AddAbility("Damage_mirror", EffectType.Good);
            float hp = castle.hp, enemyHp = enemyCastle.hp;
            h.My.Harm(castle, 10, true);
            Assert.Equal(hp - 10, castle.hp);
            Assert.Equal(enemyHp - 10, enemyCastle.hp);
        });

        [Fact]
        public void Abilities_CountOnlyWhenMetAndUnusedAndBelongToEachUnit() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia");
            var a = New(h, "Militia");
            var b = New(h, "Militia");
            Assert.False(a.AbsContains("Attack_bonus"));
            // Raising player 0 to tier 2 and rechecking conditions grants Attack_bonus to both
            // units.
            MyGame.plrs[0].res.Tier = 2;
            h.My.CheckBasicConditions(a);
            h.My.CheckBasicConditions(b);
            Assert.True(a.AbsContains("Attack_bonus"));
            // Marking the ability used on a hides it for a alone. b and the shared unitPrms
            // template are unaffected, so each unit holds its own copy.
            a.abils["Attack_bonus"].used = true;
            Assert.False(a.AbsContains("Attack_bonus"));
            Assert.True(b.AbsContains("Attack_bonus"));
            Assert.False(MyGame.unitPrms["Militia"].abils["Attack_bonus"].used);
            // Rechecking conditions does not clear the used flag.
            h.My.CheckBasicConditions(a);
            Assert.False(a.AbsContains("Attack_bonus"));
            Assert.True(new Ability("Kill all", 0, "Machine_army", 3, EffectType.Normal, false).longTime);
        });

        [Fact]
        public void Near_MeetsOnASharedLayerWithinOneUnitWidth() => GameHost.Run(h =>
        {
            var militia = New(h, "Militia", 0, 100);
            // Units 30 apart meet and 31 apart do not. A Ghost at the same x does not meet the
            // Militia, while a Griffin does.
            Assert.True(militia.Near(New(h, "Zombie", 1, 130)));
            Assert.False(militia.Near(New(h, "Zombie", 1, 131)));
            Assert.False(militia.Near(New(h, "Ghost", 1, 100)));
            Assert.True(New(h, "Griffin").Near(New(h, "Ghost", 1, 110)));
            Assert.True(New(h, "Bone_dragon", 1).Near(New(h, "Griffin")));
            // The same layer test also works on the parameter templates, without any Unit.
            Assert.True(MyGame.unitPrms["Bone_dragon"].Near(MyGame.unitPrms["Militia"]));
            Assert.False(MyGame.unitPrms["Griffin"].Near(MyGame.unitPrms["Militia"]));
        });

        [Fact]
        public void Flight_TakeoffLiftsGroundUnitsAndLandingGroundsFlyers() => GameHost.Run(h =>
        {
            var militia = New(h, "Militia");
            militia.AddAbility("Takeoff", EffectType.Good);
            // The abilities only act once OnUnitsAbils runs: Takeoff sets takedOff, and Landing
            // sets landing.
            h.My.OnUnitsAbils(militia);
            Assert.True(militia.takedOff);
            var griffin = New(h, "Griffin");
            griffin.AddAbility("Landing", EffectType.Bad);
            h.My.OnUnitsAbils(griffin);
            Assert.True(griffin.landing);
        });

        [Fact]
        public void Combat_MissesComeFromEvasionAndAccuracyOverridesThem() => GameHost.Run(h =>
        {
            var archer = New(h, "Archer");
            var ghost = New(h, "Ghost", 1);
            float dmg = 10;
            // dmg is passed by ref and reused across the three calls. Only the ranged attack
            // returns true, and adding Accuracy makes it false again.
            archer.isInRangeCombat = true;
            Assert.True(h.My.OnPreAttack(archer, ghost, ref dmg));
            archer.isInRangeCombat = false;
            Assert.False(h.My.OnPreAttack(archer, ghost, ref dmg));
            archer.isInRangeCombat = true;
            archer.AddAbility("Accuracy", EffectType.Good);
            Assert.False(h.My.OnPreAttack(archer, ghost, ref dmg));
        });

        [Fact]
        public void Death_RewardsTheOtherSideAndImmortalOrUnterminateEscape() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia");
            int death = MyGame.plrs[0].res.Death;
            // Player 0 gains 2 death when an enemy Zombie dies, and 10 more when an enemy Vampire
            // dies.
            Assert.True(h.My.OnDead(New(h, "Zombie", 1)));
            Assert.Equal(death + 2, MyGame.plrs[0].res.Death);
            Assert.True(h.My.OnDead(New(h, "Vampire", 1)));
            Assert.Equal(death + 12, MyGame.plrs[0].res.Death);

            var paladin = New(h, "Paladin");
            paladin.AddAbility("Immortal", EffectType.Good);
            // Immortal prevents the first death: the unit returns at 500 hp, and death drops from
            // 7 to 2. The second OnDead succeeds.
            paladin.hp = -5;
            MyGame.plrs[0].res.Death = 7;
            Assert.False(h.My.OnDead(paladin));
            Assert.Equal(500, paladin.hp);
            Assert.Equal(2, MyGame.plrs[0].res.Death);
            Assert.True(h.My.OnDead(paladin));

            var knight = New(h, "Knight");
            knight.AddAbility("Unterminate", EffectType.Good);
            // Unterminate leaves the unit at 1 hp with Invulnerable, and only the next OnDead
            // kills it.
            Assert.False(h.My.OnDead(knight));
            Assert.Equal(1, knight.hp);
            Assert.True(knight.AbsContains("Invulnerable"));
            Assert.True(h.My.OnDead(knight));
        });

        [Fact]
        public void Randomize_SplitsUnitsAndSpellsOverTheTiers() => GameHost.Run(h =>
        {
            // A fixed seed makes the random picks repeatable. The asserts fix how many picks land
            // on each tier, for example six units split two per tier, 1 to 3.
            MyGame.rnd = new Random(3);
            var humans = MyGame.unitPrms.Values.Where(u => u.Race == "Humans" && !u.special).Select(u => u.Name).ToList();
            var units = h.My.RandomizeUnits(6, humans, true);
            Assert.Contains("Paladin", units);
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, units.Select(u => MyGame.unitPrms[u].Cost.Tier));
            // With false and four candidates, three picks come out as tiers 1, 1 and 2.
            var noHigh = h.My.RandomizeUnits(3, new List<string> { "Militia", "Archer", "Knight", "Priest" }, false);
            Assert.Equal(new[] { 1, 1, 2 }, noHigh.Select(u => MyGame.unitPrms[u].Cost.Tier));
            var spells = h.My.RandomizeSpells(7, h.My.spells.Keys.ToList());
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 3, 3 }, spells.Select(s => h.My.spells[s].Cost.Tier));
        });

        [Fact]
        public void PreGame_SevenOfAKindAndTenInAll() => GameHost.Run(h =>
        {
            h.Menu();
            // Two clicks on the second child of the first switcher land on Undeads.
            h.Click(h.Switchers[0].Children[1]);
            h.Click(h.Switchers[0].Children[1]);
            Assert.Equal("Undeads", h.Switchers[0].Titles[h.Switchers[0].Current]);
            h.Click("Играть");
            var units = h.Field<Grid>("cUnitsPreGame").Children.Cast<Button>().ToList();
            // Clicking every unit button selects only seven and then disables all of them.
            // Clicking four spells keeps three, which makes the title's ten in all.
            foreach (var b in units) h.Click(b);
            Assert.Equal(7, h.Field<List<string>>("preGameUnits").Count);
            Assert.True(units.All(b => b.IsDisabled));
            h.Click("Заклинания");
            var spells = h.Field<Grid>("cSpellsPreGame").Children.Cast<Button>().ToList();
            foreach (var b in spells.Take(4)) h.Click(b);
            Assert.Equal(3, h.Field<List<string>>("preGameSpells").Count);
            Assert.True(spells.All(b => b.IsDisabled));
            Assert.True(h.Field<Grid>("cBuildingsPreGame").Children.All(b => ((Button)b).IsDisabled));
            h.Click("Назад");
        });

        [Fact]
        public void Battle_WithSpellsAloneStartsAndClearsTheUnitButtons() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia");
            // A battle started with only a spell leaves the unit buttons empty, even after a
            // battle that had units.
            h.Fight(1, 2, 1, "Heal");
            Assert.Empty(h.Field<Container>("cUnits").Children);
            Assert.Single(h.Field<Container>("cSpells").Children);
        });

        [Fact]
        public void RandomMode_IsOneOfTheFourModes() => GameHost.Run(h =>
        {
            h.Menu();
            for (int i = 0; i < 12; i++)
            {
                // The third switcher is reset to 0 before each start, and each start must end up
                // in a game type from 1 to 4.
                h.Switchers[2].Current = 0;
                h.Click("Играть");
                Assert.InRange((int)h.Field<GameType>("gType"), 1, 4);
                h.Click("Назад");
            }
        });

        [Fact]
        public void Jackpot_RerollsTheSpellButtonsOnce() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Jackpot", "Heal", "Haste");
            var p = MyGame.plrs[0];
            h.Click("Заклинания");
            // The button index matches the spell's position in spellsList.
            h.Click(h.Field<Container>("cSpells").Children[p.spellsList.IndexOf("Jackpot")]);
            h.Tick();
            // The recharge count taken after the first tick must stay the same over five more
            // ticks. Both the spell list and the buttons keep three entries, and money ends at
            // 450.
            int recharges = p.spellsRchrg.Count;
            h.Tick(5);
            Assert.Equal(recharges, p.spellsRchrg.Count);
            Assert.Equal(3, p.spellsList.Count);
            Assert.Equal(3, h.Field<Container>("cSpells").Children.Count);
            Assert.Equal(450, p.res.Money);
        });

        [Fact]
        public void TargetedSpells_AreRefusedOnBuildingsAndSpellproofUnitsAndCountIfOneTargetTakes() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Heal");
            var p = MyGame.plrs[0];
            var tower = MyGame.units.First(u => u.owner == 1 && u.parameters.Name == "Tower");
            // Heal aimed at an enemy Tower is refused, and so is Heal on a Spellproof unit.
            // Neither refusal charges money or starts the first spell's recharge.
            Assert.False(h.My.DoUnitsSpells("Heal", new List<Unit> { tower }));
            var zombie = h.Spawn(1, "Zombie");
            zombie.AddAbility("Spellproof", EffectType.Good);
            Assert.False(h.My.DoUnitsSpells("Heal", new List<Unit> { zombie }));
            Assert.Equal(500, p.res.Money);
            Assert.Equal(0, p.spellsRchrg[0]);

            var militia = h.Spawn(0, "Militia");
            // The cast counts when one of its targets takes it: Militia rises to tier 2, and the
            // spell's cost is charged once even though there are two targets.
            Assert.True(h.My.DoUnitsSpells("Transmutation", new List<Unit> { militia, h.Spawn(0, "Paladin") }));
            Assert.Equal(2, militia.parameters.Cost.Tier);
            Assert.Equal(500 - h.My.spells["Transmutation"].Cost.Money, p.res.Money);
        });

        [Fact]
        public void Grid_TopToBottomFillsAColumnThenStartsTheNextAtTheTop()
        {
            // The column is 100 high, so two 40 high cells fit at y 0 and 40. A third would end at
            // 120, so it starts a new column at x 40 and y 0.
            var grid = new Grid(Grid.Orientations.TopToBottom, 0, 0, 200, 100);
            var cells = Enumerable.Range(0, 4).Select(_ => grid.AddChild(new Container(0, 0, 40, 40))).ToList();
            Assert.Equal(new[] { (0, 0), (0, 40), (40, 0), (40, 40) }, cells.Select(c => (c.X, c.Y)));
        }

        [Fact]
        public void Modes_EndAtSunriseSunsetOrWhenAUnitCrosses() => GameHost.Run(h =>
        {
            // In this mode player 1 has no hero, and 60 ticks alone do not end the game. Setting
            // snS to 0.01 ends it in a Win on the next tick.
            h.Fight(1, 2, 3, "Militia");
            Assert.Null(MyGame.plrs[1].heroUnit);
            h.Tick(60);
            Assert.Equal(GameState.InGame, MyGame.gState);
            h.SetField("snS", 0.01f);
            h.Tick();
            Assert.Equal(GameState.Win, MyGame.gState);

            // In this mode player 0 has no hero, and setting snS to -0.01 ends it in a Lose.
            h.Fight(1, 2, 2, "Militia");
            Assert.Null(MyGame.plrs[0].heroUnit);
            h.Tick(60);
            h.SetField("snS", -0.01f);
            h.Tick();
            Assert.Equal(GameState.Lose, MyGame.gState);

            h.Fight(1, 2, 4, "Militia");
            // Moving one of player 0's units past gameWidth ends the game in a Win on the next
            // tick.
            h.Spawn(0, "Militia").x = MyGame.gameWidth + 20;
            h.Tick();
            Assert.Equal(GameState.Win, MyGame.gState);
            h.Menu();
        });
    }
}

/*
 * Runs each player job end to end through the shared GameHost: loading, battle set-up, pre-game
 * picks, production, spells, the simulation with its AI, pause, the end of a battle, the profile,
 * settings, exit and the public purchase calls. Every test runs inside GameHost.Run on the game
 * thread. Most begin with Menu or Fight, so they start from the set-up screen wherever the
 * previous test stopped. Checks read public members directly and private ones through the host's
 * reflection helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkKingdomCore;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoInterface;
using Xunit;

namespace DarkKingdom.Tests
{
    /// <summary>
    /// One test for each job a player runs, driven as the player drives it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The picture inside the i-th slot button of the selected pre-game picks.
        /// </summary>
        static Picture Slot(GameHost h, int i) => (Picture)((Button)h.Field<Grid>("cSelectedPreGame").Children[i]).Children[0];

        /// <summary>
        /// Counts filled slots among the first ten; an empty slot's sprite has no name.
        /// </summary>
        static int Filled(GameHost h) => Enumerable.Range(0, 10).Count(i => Slot(h, i).spriteRef.sprite.Name != null);

        [Fact]
        public void Start_LoadsDataAndShowsTheBattleSetUp() => GameHost.Run(h =>
        {
            Assert.True(h.My.isLoaded);
            // The localisation table is loaded: the Humans key resolves to its text.
            Assert.Equal("Люди", h.My.localize.GetString("Humans"));
            // Every loaded font size, in load order; the settings test picks fonts from this list.
            Assert.Equal(new[] { 10, 12, 14, 16, 18, 20, 21, 24, 28, 30, 32, 40, 45, 60 }, h.My.Fonts.Select(f => f.Item1));
            Assert.True(MyGame.sprites["small_icons"].Texture.Width > 0);
            Assert.Contains("Paladin", MyGame.unitPrms.Keys);
            Assert.Equal(20, h.My.spells.Count);
            Assert.Contains("Undeads", RaceManager.Instance.All.Keys);
            Assert.NotEmpty(ProfileManager.Instance.All);
            // StartShown was taken right after the first frame, so these frames were shown before
            // any test touched the interface.
            Assert.Contains(h.Field<Frame>("frmBattle"), h.StartShown);
            Assert.Contains(h.Field<Frame>("frmMainMenu"), h.StartShown);
            Assert.Contains(h.Field<Frame>("frmRightMenu"), h.StartShown);
            Assert.Contains(h.StartShown, b => b is Label l && l.Text == "Играть");
        });

        [Fact]
        public void SetUp_PicksRacesAndModeThenOpensThePreGame() => GameHost.Run(h =>
        {
            h.Menu();
            var sw = h.Switchers;
            // One step on the first switcher and two on the second; the checks below expect Humans
            // and Undeads.
            h.Click(sw[0].Children[1]);
            h.Click(sw[1].Children[1]);
            h.Click(sw[1].Children[1]);

            // The cross-fade's end: a switcher drawn at alpha 0 leaves nothing on the screen.
            var gd = h.Game.GraphicsDevice;
            // An off-screen target the size of the back buffer, so the drawn pixels can be read
            // back.
            using var target = new RenderTarget2D(gd, gd.PresentationParameters.BackBufferWidth, gd.PresentationParameters.BackBufferHeight);
            using var sb = new SpriteBatch(gd);
            gd.SetRenderTarget(target);
            gd.Clear(Color.Black);
            sb.Begin();
            // Only the race switcher is drawn, so any colour other than black could only come from
            // it.
            sw[0].Draw(sb, 0);
            sb.End();
            gd.SetRenderTarget(null);
            var pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            // Distinct reduces the check to one assertion per colour value.
            Assert.All(pixels.Distinct(), c => Assert.Equal(Color.Black, c));

            // Net one step right. For example, from index 1 (StandartGT) it ends at index 2
            // (OffenceGT), following the enum's mapping.
            h.Key(Keys.Right);
            h.Key(Keys.Right);
            h.Key(Keys.Left);
            Assert.Equal("OffenceGT", sw[2].Titles[sw[2].Current]);
            // Enter opens the pre-game just as the play button does.
            h.Key(Keys.Enter);
            h.Tick(20);
            Assert.Equal("Humans", MyGame.plrs[0].race);
            Assert.Equal("Undeads", MyGame.plrs[1].race);
            Assert.Equal(GameType.OffenceGT, h.Field<GameType>("gType"));
            // The pre-game heading joins the two races' localised names.
            Assert.True(h.Shown("Люди VS Нежить"));
            Assert.True(h.Shown("В бой!"));
        });

        [Fact]
        public void PreGame_AddsShowsRemovesClearsAndGoesBack() => GameHost.Run(h =>
        {
            h.Menu();
            h.Click(h.Switchers[0].Children[1]);
            h.Click("Играть");
            h.Tick(20);
            var grid = h.Field<Grid>("cUnitsPreGame");
            var units = MyGame.plrs[0].unitsList;
            // The start button stays disabled while no slot is filled.
            Assert.True(h.Btn("В бой!").IsDisabled);

            // A pick puts the unit's icon in the first slot and disables its grid button.
            h.Click(grid.Children[0]);
            Assert.Equal(MyGame.unitPrms[units[0]].iconApp.img, Slot(h, 0).spriteRef.img);
            Assert.True(((Button)grid.Children[0]).IsDisabled);
            Assert.False(h.Btn("В бой!").IsDisabled);

            // Hovering a grid button fills the help panel with that unit's localised name.
            h.Hover(grid.Children[1]);
            Assert.Equal(h.My.localize.GetString(units[1]), h.Field<Label>("lblUnitNameHelpUnit").Text);

            // Every button is clicked, the one already picked included; seven slots end up filled
            // and every grid button is disabled.
            foreach (var b in grid.Children)
            {
                h.Click(b);
            }
            Assert.Equal(7, Filled(h));
            Assert.True(grid.Children.All(b => ((Button)b).IsDisabled));

            // Clicking a filled slot takes that pick out.
            h.Click(h.Field<Grid>("cSelectedPreGame").Children[0]);
            Assert.Equal(6, Filled(h));
            // Clearing empties all slots and disables the start button again.
            h.Click("Очистить");
            Assert.Equal(0, Filled(h));
            Assert.True(h.Btn("В бой!").IsDisabled);

            h.Click("Назад");
            h.Tick(20);
            Assert.True(h.Shown("Играть"));
            Assert.False(h.Shown("В бой!"));
        });

        [Fact]
        public void Production_QueuesPaysDeploysCancelsAndBuysTiers() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia", "Knight");
            var p = MyGame.plrs[0];
            // Resources are set by hand so costs can be read off the money: Militia costs 50,
            // since 1000 drops to 950.
            p.res = new TimeCost(1000, 30, 1, 0);
            // Number keys queue the race's units by their place; D1 is Militia here.
            h.Key(Keys.D1);
            Assert.Equal(new[] { "Militia" }, p.prdQ);
            Assert.Equal(950, p.res.Money);
            // D2 is Knight, which the tier of 1 does not reach, so the queue stays at one item.
            h.Key(Keys.D2);
            Assert.Single(p.prdQ);

            // One tick past the build time moves the unit to readyUnits, where it waits instead of
            // entering the field.
            h.Tick(MyGame.unitPrms["Militia"].Cost.Time + 1);
            Assert.Equal(new[] { "Militia" }, p.readyUnits);
            Assert.DoesNotContain(MyGame.units, u => u.owner == 0 && u.parameters.Name == "Militia");
            var slots = h.Field<Button[]>("btnsProduction");
            // Clicking the first production slot deploys the ready unit.
            h.Click(slots[0]);
            h.Tick(2);
            var militia = MyGame.units.Single(u => u.owner == 0 && u.parameters.Name == "Militia");
            float x = militia.x;
            h.Tick(30);
            // Player 0's units walk towards larger x.
            Assert.True(militia.x > x);

            // A second Militia is queued: 950 drops to 900.
            h.Key(Keys.D1);
            Assert.Equal(900, p.res.Money);
            h.Tick(10);
            // After the hover, the slot's third child cancels the queued unit and refunds its 50.
            h.Hover(slots[0]);
            h.Click(slots[0].Children[2]);
            Assert.Empty(p.prdQ);
            Assert.Equal(950, p.res.Money);

            // Enter queues the next tier as a queue item of its own.
            h.Key(Keys.Enter);
            Assert.Equal(new[] { "Tier_2" }, p.prdQ);
            h.Tick(MyGame.unitPrms["Tier_2"].Cost.Time + 1);
            // Deploying the finished tier raises res.Tier from 1 to 2, after which D2 can queue
            // Knight.
            h.Click(slots[0]);
            Assert.Equal(2, p.res.Tier);
            h.Tick();
            h.Key(Keys.D2);
            Assert.Equal(new[] { "Knight" }, p.prdQ);
        });

        [Fact]
        public void Spells_CastGlobalAtOnceAndTargetedOnAUnit() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia", "Arrowrain", "Magic_arrow");
            var p = MyGame.plrs[0];
            // Tier 3 and enough money, so both spells can be cast.
            p.res = new TimeCost(1000, 30, 3, 0);
            h.Click("Заклинания");
            var buttons = h.Field<Container>("cSpells").Children;
            int rain = p.spellsList.IndexOf("Arrowrain"), arrow = p.spellsList.IndexOf("Magic_arrow");

            // Arrowrain is cast at once: 80 is paid (1000 to 920), its recharge starts at its cost
            // time and ammo appears.
            h.Click(buttons[rain]);
            Assert.Equal(920, p.res.Money);
            Assert.Equal(h.My.spells["Arrowrain"].Cost.Time, p.spellsRchrg[rain]);
            Assert.NotEmpty(h.Field<List<Ammo>>("ammos"));
            // A second click while it recharges leaves the money at 920.
            h.Click(buttons[rain]);
            Assert.Equal(920, p.res.Money);

            // Magic_arrow instead enters spell mode and waits for a target.
            h.Click(buttons[arrow]);
            Assert.True(h.My.inSpellMode);
            var zombie = h.Spawn(1, "Zombie");
            // Clicking the zombie casts it: hp falls into 0 to 50, another 70 is paid (920 to
            // 850), spell mode ends and the recharge starts.
            h.ClickUnit(zombie);
            Assert.InRange(zombie.hp, 0, 50);
            Assert.Equal(850, p.res.Money);
            Assert.False(h.My.inSpellMode);
            Assert.True(p.spellsRchrg[arrow] > 0);
        });

        [Fact]
        public void Simulation_UnitsWalkFightDieEarnAndTheAIPlays() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia", "Archer");
            // Each side's hero sprite follows its race.
            Assert.Equal("hqs_human2", MyGame.plrs[0].heroUnit.parameters.spriteName);
            Assert.Equal("hqs_undead2", MyGame.plrs[1].heroUnit.parameters.spriteName);
            int money = MyGame.plrs[0].res.Money;
            var archer = h.Spawn(0, "Archer");
            var militia = h.Spawn(0, "Militia");
            var zombie = h.Spawn(1, "Zombie");
            float x = militia.x;
            h.Tick(60);
            Assert.True(militia.x > x);
            h.Tick(100);
            // Clicking the zombie opens the help frame with its localised name.
            h.ClickUnit(zombie);
            h.Tick();
            Assert.Equal("Зомби", h.Field<Label>("lblUnitNameHelpUnit").Text);
            Assert.True(h.Field<Frame>("frmHelp").Visible);

            bool shot = false;
            // Up to 3000 ticks for the zombie to die, noting whether any ammo fired by the archer
            // existed on some tick.
            for (int i = 0; i < 3000 && MyGame.units.Contains(zombie); i++)
            {
                h.Tick();
                shot |= h.Field<List<Ammo>>("ammos").Any(a => a.owner == archer);
            }
            Assert.True(shot);
            Assert.DoesNotContain(zombie, MyGame.units);
            // The enemy's death count holds the one zombie.
            Assert.Equal(1, MyGame.plrs[1].statDeaths);
            Assert.Contains(MyGame.pars, q => q is ImageParticle);
            // Money has grown by at least 50 since the units were spawned.
            Assert.True(MyGame.plrs[0].res.Money >= money + 50);
            Assert.True(MyGame.plrs[0].res.Death > 10);
            // The enemy AI has acted: something is queued, ready, or on the field that is not a
            // building.
            Assert.True(MyGame.plrs[1].prdQ.Count + MyGame.plrs[1].readyUnits.Count + MyGame.units.Count(u => u.owner == 1 && !u.parameters.isBuilding) > 0);

        });

        [Fact]
        public void Pause_HandsOverToTheAIRestartsAndResumes() => GameHost.Run(h =>
        {
            // Race place 2 and enemy place 1 put the player on the undead side this time.
            h.Fight(2, 1, 1, "Zombie");
            // One unit is queued so the restart can be seen clearing it.
            h.Key(Keys.D1);
            h.Key(Keys.Escape);
            Assert.True(h.My.Pause);
            Assert.True(h.Shown("Сдаться"));

            // The pause menu hands the player to the AI and back.
            h.Click("Переключить на ИИ");
            Assert.True(MyGame.plrs[0].AI);
            h.Click("Переключить на игрока");
            Assert.False(MyGame.plrs[0].AI);

            // Declining the restart keeps the queue. Accepting it clears the queue, sets money to
            // 500 and unpauses.
            h.Click("Перезапустить");
            h.Click("Нет");
            Assert.Single(MyGame.plrs[0].prdQ);
            h.Click("Перезапустить");
            h.Click("Да");
            Assert.Empty(MyGame.plrs[0].prdQ);
            Assert.Equal(500, MyGame.plrs[0].res.Money);
            Assert.False(h.My.Pause);

            // Declining the surrender keeps the battle running, and returning to the game unpauses
            // and hides the menu.
            h.Key(Keys.Escape);
            h.Click("Сдаться");
            h.Click("Нет");
            Assert.Equal(GameState.InGame, MyGame.gState);
            h.Click("Назад в игру");
            Assert.False(h.My.Pause);
            h.Tick(20);
            Assert.False(h.Shown("Сдаться"));
        });

        [Fact]
        public void End_CastleLostShowsResultAndRecordsTheProfile() => GameHost.Run(h =>
        {
            h.Fight(1, 2, 1, "Militia");
            // Counts taken before the battle; GetValueOrDefault covers a profile that has never
            // played Humans.
            int plays = h.Profile.racesPlays.GetValueOrDefault("Humans");
            int wins = h.Profile.racesWins.GetValueOrDefault("Humans");
            var zombie = h.Spawn(1, "Zombie");
            // The zombie is killed so the result screen reports one enemy loss.
            h.My.Harm(zombie, 1000, true);
            h.Tick(2);
            // Damage far above any hp on the enemy hero unit ends the battle in a win.
            h.My.Harm(MyGame.plrs[1].heroUnit, 100000, true);
            h.Tick(2);
            Assert.Equal(GameState.Win, MyGame.gState);
            Assert.True(h.Shown("Вы победили!"));
            Assert.True(h.Shown("Потери противника: 1"));

            // Once back at the menu, the profile holds one more play and one more win for Humans.
            h.Click("В меню");
            h.Tick(30);
            Assert.Equal(plays + 1, h.Profile.racesPlays["Humans"]);
            Assert.Equal(wins + 1, h.Profile.racesWins["Humans"]);
            Assert.Equal(0, h.Profile.minvictims);
            Assert.True(h.Profile.maxkills >= 1);
            Assert.Equal("", h.Profile.achivs["Startpath"]);
            Assert.Equal(GameState.MainMenu, MyGame.gState);
            Assert.True(h.Shown("Играть"));
        });

        [Fact]
        public void Profile_SlidesInWithTheProfileAndBattleSlidesBack() => GameHost.Run(h =>
        {
            h.Menu();
            var menu = h.Field<Frame>("frmMainMenu");
            // The main menu's second child opens the profile, and its first child brings the
            // set-up screen back.
            h.Click(menu.Children[1]);
            h.Tick(20);
            var labels = h.Field<List<Label>>("lblsfrmProfile");
            Assert.True(h.Field<Frame>("frmProfile").Visible);
            Assert.False(h.Shown("Играть"));
            Assert.Equal("Ник: Новичек", labels[0].Text);
            Assert.Equal("Сложность: Средне", labels[1].Text);

            h.Click(menu.Children[0]);
            h.Tick(20);
            Assert.False(h.Field<Frame>("frmProfile").Visible);
            // The set-up frame has slid back to x = 0.
            Assert.Equal(0, h.Field<Frame>("frmBattle").X);
            h.Click("Играть");
            h.Tick(20);
            Assert.True(h.Shown("В бой!"));
        });

        [Fact]
        public void Settings_ApplyResizesTheWindowAndTheInterface() => GameHost.Run(h =>
        {
            h.Menu();
            var open = h.Field<Frame>("frmRightMenu").Children[1];
            var formats = h.Field<Switcher>("resSwitcherFrmSettings");
            h.Click(open);
            h.Tick(10);
            // The second format gives a 1366-wide back buffer and a 1.5 scale for the interface
            // children.
            h.Click(formats.Children[1]);
            h.Click("Применить");
            Assert.Equal(1366, h.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(1366, h.My.MainContainer.W);
            Assert.Equal(1.5f, h.My.MainContainer.FinalChildrenScaleX);
            var labels = GameHost.Tree(h.Field<Frame>("frmBattle")).OfType<Label>().ToList();
            // Fonts follow the scaled size. For example, a label of size 14 at scale 1.5 needs 21
            // and gets the 21 entry of Fonts.
            Assert.Same(h.My.Fonts.Single(f => f.Item1 == 45).Item2, labels.Single(l => l.Text == "Битва").FinalFont);
            Assert.Same(h.My.Fonts.Single(f => f.Item1 == 21).Item2, labels.First(l => l.Size == 14).FinalFont);
            Assert.False(h.Shown("Применить"));

            h.Click(open);
            h.Tick(10);
            // The first format restores the 800-wide window, so later tests see the default size
            // again.
            h.Click(formats.Children[0]);
            h.Click("Применить");
            Assert.Equal(800, h.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            h.Click(open);
            h.Tick(10);
            // Back closes settings without applying anything.
            h.Click("Назад");
            Assert.False(h.Shown("Применить"));
        });

        [Fact]
        public void Exit_AsksThenCloses() => GameHost.Run(h =>
        {
            h.Menu();
            bool exited = false;
            MyGame.OnExitEventHandler record = () => exited = true;
            // The host's Exit is swapped for a recorder so the process keeps running; finally puts
            // it back for later tests.
            h.My.OnExit -= h.Game.Exit;
            h.My.OnExit += record;
            try
            {
                h.Click(h.Field<Frame>("frmRightMenu").Children[0]);
                Assert.True(h.Shown("что хотите выйти из игры?"));
                h.Click("Нет");
                Assert.False(exited);
                // Escape brings the question back, and confirming it fires OnExit.
                h.Key(Keys.Escape);
                h.Click("Да");
                Assert.True(exited);
            }
            finally
            {
                h.My.OnExit -= record;
                h.My.OnExit += h.Game.Exit;
            }
        });

        [Fact]
        public void PublicCalls_BuyBoostersAndAddACustomRace() => GameHost.Run(h =>
        {
            h.Menu();
            var unlocked = h.Field<List<string>>("unlockedUnits");
            // With 7 crystals Buster1T is affordable; buying it leaves 2 and unlocks four tier 1
            // units.
            h.Profile.crystals = 7;
            Assert.True(h.My.CheckPurchaseCost("Buster1T"));
            h.My.Buy("Buster1T");
            Assert.Equal(2, h.Profile.crystals);
            Assert.Equal(4, unlocked.Count);
            Assert.All(unlocked, u => Assert.Equal(1, MyGame.unitPrms[u].Cost.Tier));

            // With 2 crystals Buster2T is not affordable, and Buy then changes neither crystals
            // nor unlocks.
            Assert.False(h.My.CheckPurchaseCost("Buster2T"));
            h.My.Buy("Buster2T");
            Assert.Equal(2, h.Profile.crystals);
            Assert.Equal(4, unlocked.Count);

            // The custom race is placed right after Random in RaceManager's order.
            h.My.AddCustomRace("Custom1");
            var race = RaceManager.Instance.All["Custom1"];
            Assert.True(race.custom);
            Assert.Equal(11, race.symb);
            Assert.Equal(new[] { "Random", "Custom1" }, RaceManager.Instance.All.Keys.Take(2));
        });
    }
}

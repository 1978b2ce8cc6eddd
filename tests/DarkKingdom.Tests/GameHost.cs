/*
 * Runs one DesktopGame on a dedicated background thread for the whole test run and executes each
 * test's body on that thread. Window, device and game calls therefore all come from the thread
 * that created them. The constructor starts the thread, builds the game, runs one frame and
 * records what is shown, then loops over a blocking work queue. Run posts a body to that queue,
 * waits for it and rethrows a start failure or the body's exception on the caller. The helpers
 * drive the game as a player would: they tick Update, find shown labels by caption in the
 * interface tree, click or hover at a block's centre, send keys, and reach private MyGame members
 * by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DarkKingdomCore;
using DarkKingdomDesktop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonoInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DarkKingdom.Tests
{
    /// <summary>
    /// One started game for the whole run (its tables are static), driven on the thread that owns
    /// its window and graphics device, through the handlers, Update and the interface.
    /// </summary>
    public sealed class GameHost
    {
        /// <summary>
        /// Flags wide enough to find public or private, instance or static members of MyGame by
        /// name.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Only one host ever exists: it is built on the first Run and shared by every later test,
        /// so each test starts from the state the previous one left.
        /// </summary>
        static readonly Lazy<GameHost> instance = new(() => new GameHost());
        /// <summary>
        /// Bodies waiting for the game thread. GetConsumingEnumerable blocks until one is added,
        /// and nothing here completes the queue, so the thread keeps waiting for work while the
        /// process runs.
        /// </summary>
        readonly BlockingCollection<Action> work = new();
        /// <summary>
        /// Set when building the game or its first frame throws; Run then rethrows it for every
        /// test instead of queuing work.
        /// </summary>
        Exception startError;

        public DesktopGame Game { get; private set; }
        public MyGame My => Game.MyGame;
        /// <summary>What was on screen right after the start.</summary>
        public List<Block> StartShown { get; private set; }

        GameHost()
        {
            // The constructor waits on this until the thread has either started the game or
            // recorded why it could not.
            var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    Game = new DesktopGame();
                    // RunOneFrame initializes the game on this thread, so LoadContent has loaded
                    // the data and built the screen before anything is recorded.
                    Game.RunOneFrame();
                    // A snapshot of every shown block, taken before any test clicks anything.
                    StartShown = Tree(My.MainContainer).Where(Shown).ToList();
                }
                catch (Exception e)
                {
                    startError = e;
                }
                // Set after a failure too, so the constructor never hangs.
                ready.Set();
                // From here the thread only runs queued work, one body at a time, in the order
                // added.
                foreach (var act in work.GetConsumingEnumerable())
                {
                    act();
                }
            }) { IsBackground = true }.Start();
            // Returns once StartShown or startError is set.
            ready.Wait();
        }

        public static void Run(Action<GameHost> body)
        {
            // The first call builds the host and blocks until the game thread is up.
            var host = instance.Value;
            if (host.startError != null)
            {
                throw host.startError;
            }
            // Written on the game thread and read here only after done is set, which the wait
            // orders.
            Exception error = null;
            using var done = new ManualResetEventSlim();
            host.work.Add(() =>
            {
                // Catching here keeps a failing body from ending the game thread's loop, which
                // later tests still need.
                try { body(host); } catch (Exception e) { error = e; }
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                // Rethrown on the test thread, with the original kept as the inner exception so
                // its stack survives.
                throw new Exception(error.Message, error);
            }
        }

        /// <summary>
        /// Calls MyGame.Update directly rather than the host's Update, so no isLoaded check and no
        /// drawing happen between frames.
        /// </summary>
        public void Tick(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                My.Update();
            }
        }

        /// <summary>
        /// Looks for a field first and falls back to a property of the same name. A name that
        /// matches neither fails with a null reference on the property lookup.
        /// </summary>
        public T Field<T>(string name) => (T)(typeof(MyGame).GetField(name, Any)?.GetValue(My) ?? typeof(MyGame).GetProperty(name, Any).GetValue(My));

        /// <summary>
        /// Fields only; properties are not searched here.
        /// </summary>
        public void SetField(string name, object value) => typeof(MyGame).GetField(name, Any).SetValue(My, value);

        /// <summary>
        /// Depth-first list of a block and all its descendants, each parent before its children.
        /// </summary>
        public static IEnumerable<Block> Tree(Block b) => b is Container c ? new[] { b }.Concat(c.Children.SelectMany(Tree)) : new[] { b };

        /// <summary>
        /// A block counts as shown only when it and every ancestor are visible.
        /// </summary>
        public static bool Shown(Block b) => b.Visible && (b.Parent == null || Shown(b.Parent));

        /// <summary>
        /// The caption must equal the label's text exactly.
        /// </summary>
        public bool Shown(string caption) => Tree(My.MainContainer).OfType<Label>().Any(l => l.Text == caption && Shown(l));

        /// <summary>The shown button that carries this caption.</summary>
        public Button Btn(string caption) => Tree(My.MainContainer).OfType<Label>().Where(l => l.Text == caption && Shown(l)).Select(l => l.Parent).OfType<Button>().Last();

        public void Click(Block b)
        {
            // Recalc first, so FinalX, FinalY, FinalW and FinalH match the current layout before
            // the centre is taken.
            My.MainContainer.Recalc();
            // Clicks the block's centre. For example, a block at 100,40 that is 60 by 20 gets its
            // click at 130,50.
            My.MainContainer.ClickButton(b.FinalX + b.FinalW / 2, b.FinalY + b.FinalH / 2, false);
        }

        /// <summary>Lets the screen settle, clicks the button with this caption, lets it settle.</summary>
        public void Click(string caption)
        {
            Tick(10);
            Click(Btn(caption));
            Tick(25);
        }

        public void Hover(Block b)
        {
            My.MainContainer.Recalc();
            // Same centre as Click, sent to the highlight handler, which is how hover-only content
            // such as the help labels gets updated.
            My.MainContainer.HighlightButton(b.FinalX + b.FinalW / 2, b.FinalY + b.FinalH / 2, false);
        }

        /// <summary>
        /// Sent straight to the interface, with no ticks before or after.
        /// </summary>
        public void Key(Keys key) => My.MainContainer.ClickButton(key);

        /// <summary>A click on the battlefield, in game coordinates (the window is 800x480).</summary>
        public void ClickField(float x, float y) => typeof(MyGame).GetMethod("MouseClicked", Any).Invoke(My, new object[] { new Vector2(x, y), false });

        /// <summary>
        /// Aims at the middle of the unit's rectangle, measured down from the horizon line
        /// MyGame.hor.
        /// </summary>
        public void ClickUnit(Unit u) => ClickField(u.x, MyGame.hor + u.parameters.rect.Center.Y);

        /// <summary>
        /// Looked up afresh on each read, so it follows the profile the game currently selects.
        /// </summary>
        public Profile Profile => ProfileManager.Instance.All[My.curProfile];

        /// <summary>Races, then the enemy's races, then the mode.</summary>
        public List<Switcher> Switchers => Field<Frame>("frmBattle").Children.OfType<Switcher>().ToList();

        /// <summary>Back to the battle set-up screen from wherever a test left the game.</summary>
        public void Menu()
        {
            // A dialog left open by an earlier test is answered with "Нет" first, so it does not
            // take the clicks that follow.
            if (Shown("Да"))
            {
                Click("Нет");
            }
            // During a battle the pause menu is opened if needed, then the battle is surrendered
            // and confirmed.
            if (MyGame.gState == GameState.InGame)
            {
                if (!My.Pause)
                {
                    Key(Keys.Escape);
                }
                Click("Сдаться");
                Click("Да");
            }
            // Leaves a result screen if one is showing.
            if (Shown("В меню"))
            {
                Click("В меню");
            }
            // Escape closes whichever screen carries these captions.
            if (Shown("В бой!") || Shown("Применить"))
            {
                Key(Keys.Escape);
            }
            // The main menu's first child takes the profile frame back to the set-up screen; the
            // profile test relies on the same button.
            if (Field<Frame>("frmProfile").Visible)
            {
                Click(Field<Frame>("frmMainMenu").Children[0]);
            }
            // Lets transitions finish; the set-up screen counts as reached once the "Играть"
            // caption is shown.
            Tick(30);
            Assert.True(Shown("Играть"));
        }

        /// <summary>
        /// Starts a battle from the set-up screen: the races by their place in the switchers (1
        /// humans, 2 undeads), the mode by its index, and the picks by name.
        /// </summary>
        public void Fight(int race, int enemyRace, int mode, params string[] picks)
        {
            Menu();
            // A fixed seed, so random choices made during the battle repeat from run to run.
            MyGame.rnd = new Random(7);
            var sw = Switchers;
            // The race counts are steps: one click on a switcher's second child per step.
            for (int i = 0; i < race; i++) Click(sw[0].Children[1]);
            for (int i = 0; i < enemyRace; i++) Click(sw[1].Children[1]);
            // The mode is set directly rather than by clicks.
            sw[2].Current = mode;
            Click("Играть");
            Tick(20);
            foreach (var name in picks)
            {
                // Start buildings are picked in cBuildingsPreGame and other unit names in
                // cUnitsPreGame; any other name is taken as a spell from cSpellsPreGame. The
                // button index is the name's place in the list behind that grid, and a name
                // missing from that list gives index -1 and fails.
                var (tab, grid, list) = MyGame.unitPrms.ContainsKey(name) && MyGame.unitPrms[name].isStartBuilding ? ("Постройки", "cBuildingsPreGame", My.startBuildingsList)
                    : MyGame.unitPrms.ContainsKey(name) ? ("Существа", "cUnitsPreGame", MyGame.plrs[0].unitsList) : ("Заклинания", "cSpellsPreGame", MyGame.plrs[0].spellsList);
                Click(tab);
                Click(Field<Grid>(grid).Children[list.IndexOf(name)]);
            }
            Click("В бой!");
            Tick(20);
            // Confirms the battle actually started.
            Assert.Equal(GameState.InGame, MyGame.gState);
        }

        public Unit Spawn(int plr, string name)
        {
            // Produces the unit directly, bypassing the queue and payment that the production keys
            // go through.
            My.ProduceUnit(plr, name);
            Tick();
            // Last, so an older unit with the same name and owner is not returned.
            return MyGame.units.Last(u => u.parameters.Name == name && u.owner == plr);
        }
    }
}

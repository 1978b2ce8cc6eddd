/*
 * Loads the game's data from JSON through ResolveAssets and applies the core combat rules for
 * damage, healing, explosions and unit death. LoadData reads localization, fonts, sprites, unit
 * parameters, spells and races in that order, then calls Initialize. Unit parameters look up
 * entries in the sprites dictionary, so sprites must be loaded first. Harm, Heal and Explode
 * change hit points and add floating text or image particles. OnDead runs the other units'
 * reactions to a death, may cancel the death, and pays the Death reward; units spawned by these
 * reactions go into bornList rather than units. UpdateQueue and UpdateResources refresh the
 * production and resource frames from player 0's state in plrs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MonoInterface;
using System.Text.Json;
using System.Threading.Tasks;

namespace DarkKingdomCore
{
    public partial class MyGame
    {
        public string AppFolder;
        public string DataFolder;
        /// <summary>
        /// Each entry pairs the integer that ReadFonts parses from a font file name with the loaded
        /// font; the constructor creates the list, and duplicates are not rejected.
        /// </summary>
        public List<(int, SpriteFont)> Fonts;
        public Localization localize;
        MouseState oldMouseState;

        /// <summary>
        /// Maps a path built as DataFolder + "/" + file name to that file's text. It must be
        /// assigned before LoadData, because every LoadJSON call awaits it.
        /// </summary>
        public Func<string, Task<string>> ResolveAssets;

        public bool isLoaded = false;
        string landBmp = "Square";
        public int curProfile = 0;

        float sunAng;
        float dAng;
        GameType gType = GameType.Battle;
        LandscapeType gamelandscape = LandscapeType.Square;
        static Color goodAbilClr = new Color(0, 200, 0);
        float csS;
        float snS;
        float csD;
        float snD;
        float skyR;
        float skyB;
        float skyG;
        float skyR2;
        float skyB2;
        float skyG2;
        Vector2[] stars;
        Rectangle skyrect;
        int starsCnt;
        public bool _pause;
        Texture2D starTex;

        int machinenum;
        float oldsnS;
        float globalExplode = 0;
        int curM;
        int curD;
        bool updateSpells = false;
        bool startAutofight;
        Unit selU;
        float deltax;
        float deltay;
        List<string> races1;
        List<string> races2;
        bool _inSpellMode;
        List<Frame> menuCarousel = new List<Frame>();
        int curCarouselPos;
        TaskCompletionSource<bool> taskConfirm;

        Texture2D backFillTex;
        Texture2D healthBarBackTex;
        Texture2D healthBarLifeTex;
        Texture2D healthBarPoisonTex;
        Texture2D healthBarAbilTex;
        Texture2D skytexture;
        Texture2D sunsettexture;
        public const int elapse_Periodically = 1;
        KeyboardState oldKeyboardState;



        public GraphicsDeviceManager graphics { get; set; }
        public string Platform { get; set; }

        /// <summary>
        /// Fetches the file's text through ResolveAssets and deserializes it with IncludeFields on,
        /// so public fields of the data types are filled as well as properties.
        /// </summary>
        public async Task<T> LoadJSON<T>(string fname)
        {
            string txt = await ResolveAssets(DataFolder + "/" + fname);
            var rtn = JsonSerializer.Deserialize<T>(txt, new JsonSerializerOptions { IncludeFields = true });
            return rtn;
        }

        /// <summary>
        /// Order matters: ReadUnitsParams indexes the sprites dictionary that ReadSprites fills,
        /// and Initialize runs only after all tables are loaded. Each step is awaited, so a failed
        /// read stops the ones after it.
        /// </summary>
        public async Task LoadData(ContentManager content)
        {
            Console.WriteLine("Start Localize");
            await ReadLocalize();
            Console.WriteLine("Start Loading");
            await ReadFonts(content);
            await ReadSprites(content);
            await ReadUnitsParams();
            await ReadSpells();
            await ReadRaces();
            Console.WriteLine("Start Initializing");
            Initialize();
        }

        /// <summary>
        /// Font names are read from fonts.json and loaded from the "Fonts/" content folder.
        /// </summary>
        public async Task ReadFonts(ContentManager content)
        {
            var fontNames = await LoadJSON<string[]>("fonts.json");
           
            // The integer key is everything after the first three characters of the name, so a
            // name such as "abc24" gives key 24. int.Parse throws if that remainder is not a
            // number.
            foreach (var fontName in fontNames)
                Fonts.Add((int.Parse(fontName.Substring(3,fontName.Length-3)), content.Load<SpriteFont>("Fonts/" + fontName)));
        }

        /// <summary>
        /// Each sprite gets its texture from "Sprites/" plus its Name and is keyed by Name.
        /// ReadUnitsParams looks sprites up by the lowercased unit name, so sprite names must match
        /// that form.
        /// </summary>
        public async Task ReadSprites(ContentManager content)
        {
            var sprs = await LoadJSON<Sprite[]>("sprites.json");
            foreach (var s in sprs)
            {
                s.Texture = content.Load<Texture2D>("Sprites/" + s.Name);
                Console.WriteLine("Sprite '" + s.Name + "' loaded");
                sprites.Add(s.Name, s);
            }
        }

        public async Task ReadLocalize()
        {
            var raw = await LoadJSON<Dictionary<string, string>>("localize-ru.json");
            var dict = new Dictionary<string, string>();
            foreach (var kv in raw)
            {
                // The check is made on the raw value before replacement, so the log shows the text
                // as it was read.
                bool broken = kv.Value.Contains('�');
                dict.Add(kv.Key, kv.Value.Replace('�', '?'));
                if (broken)
                    Console.WriteLine(kv.Value);
            }
            localize = new Localization("Русский", dict);
        }

        /// <summary>
        /// Races are added to RaceManager.Instance.All keyed by each race's name.
        /// </summary>
        public async Task ReadRaces()
        {
            var racesPrms = await LoadJSON<Race[]>("races.json");
            foreach (var d in racesPrms)
            {
                RaceManager.Instance.All.Add(d.name, d);
            }

        }

        /// <summary>
        /// Spells are keyed by Name; Dictionary.Add throws on a repeated name, so spells.json must
        /// not repeat one.
        /// </summary>
        public async Task ReadSpells()
        {
            var sp = await LoadJSON<Spell[]>("spells.json");
            foreach (var d in sp)
                spells.Add(d.Name, d);
        }

        /// <summary>
        /// Derives the computed fields of each unit's parameters from its raw data and its
        /// abilities, then registers it in unitPrms under its Name. A repeated name makes Add
        /// throw.
        /// </summary>
        public async Task ReadUnitsParams()
        {
            var untsPrms = await LoadJSON<UnitParameters[]>("units.json");
            foreach (var u in untsPrms)
            {
                // Every derived value below is written through up, and up is what gets stored in
                // unitPrms.
                var up = u;
                up.spriteName = u.Name.ToLower();
                // A unit counts as animated only if its sprite defines an "Attack" frame range.
                // Indexing sprites throws if there is no sprite under the lowercased unit name.
                if (sprites[u.Name.ToLower()].Ranges.ContainsKey("Attack"))
                {
                    up.animated = true;
                }
                else
                {
                    up.animated = false;
                }
                // The icon is a frame of the shared "unit_icons" sprite, chosen by iconInd.
                up.iconApp = new Appearance(sprites["unit_icons"], up.iconInd);
                up.abils = new Dictionary<string, Ability>();
                // rawAbils may be absent in the JSON; abils then stays empty but is never null, so
                // the ContainsKey checks below are always valid.
                if (up.rawAbils != null)
                {
                   
                    foreach (var a in up.rawAbils)
                    {
                        up.abils.Add(a.name, a);
                    }
                }
                // With a width given, the rectangle is centred on the unit's x and extends up from
                // its base. For example, w 40 and h 60 give Rectangle(-20, -60, 40, 60).
                if (u.size.w >0)
                {
                    up.rect = new Rectangle(-u.size.w / 2, -u.size.h, u.size.w, u.size.h);
                }
                else
                {
                    // Without a size, the default square uses unitSize and us2. With 30 and 15
                    // this is Rectangle(-15, -30, 30, 30), so us2 must stay half of unitSize.
                    up.rect = new Rectangle(-us2, -unitSize, unitSize, unitSize);
                }
                
                if (up.abils.ContainsKey("Building"))
                {
                    up.isBuilding = true;
                }
                else
                {
                    up.isBuilding = false;
                }

                // Unique and Heroic cap the count at 1 and Elite at 3. Units with none of these
                // keep the maxLimit they were loaded with.
                if (up.abils.ContainsKey("Unique") || up.abils.ContainsKey("Heroic"))
                {
                    up.maxLimit = 1;
                }
                else if (up.abils.ContainsKey("Elite"))
                {
                    up.maxLimit = 3;
                }
                // isHeroic is set separately because Heroic and Unique share the same limit but
                // only Heroic sets this flag.
                up.isHeroic = up.abils.ContainsKey("Heroic");

                // Huge is checked before Flying, so a unit marked with both moves as Huge.
                if (up.abils.ContainsKey("Huge"))
                {
                    up.moveType = UnitMoveType.HugeMT;
                }
                else if (up.abils.ContainsKey("Flying"))
                {
                    up.moveType = UnitMoveType.FlyingMT;
                }
                else
                {
                    up.moveType = UnitMoveType.GroundMT;
                }

                // These marker abilities are removed only after the flags above have been derived
                // from them; moving this loop earlier would leave every flag at its default. The
                // empty-string key is removed as well.
                string[] unteditems = new string[] { "Heroic", "Unique", "Elite", "Flying", "Huge", "" };
                foreach (var item in unteditems)
                {
                    if (up.abils.ContainsKey(item))
                        up.abils.Remove(item);
                }

                // Units marked isStartBuilding are collected by name in startBuildingsList.
                if (u.isStartBuilding)
                {
                    startBuildingsList.Add(u.Name);
                }
                unitPrms.Add(u.Name, up);

            }
        }

        public Dictionary<string, Spell> spells = new Dictionary<string, Spell>();

        List<Particle> pdeathlist = new List<Particle>();

        Color lifeClr = new Color(255, 0, 0, 200);
        Color abilClr = new Color(0, 0, 255, 200);
        Color backClr = new Color(255, 255, 255, 150);
        Color condClr = new Color(100, 100, 100);

        /// <summary>
        /// Default unit size in pixels, used for the rectangle of units without a size in
        /// units.json; us2 holds half of it.
        /// </summary>
        public int unitSize = 30;
        public int us2 = 15;
        float cnstR = 50;
        float cnstG = 130;
        float cnstB = 200;
        float cnstR2 = 120;
        float cnstG2 = 190;
        float cnstB2 = 230;
        public List<string> startBuildingsList = new List<string>();
        List<Unit> deathlist = new List<Unit>();
        int flyHeight = 48;
        float wingsWaveStep = 0.03926991f;



        List<MatchCondition> conds = new List<MatchCondition>();
        List<string> edunits = new List<string>();
        Rectangle[] symbols = new Rectangle[4];
        string spellName = "";
        Color sunsetclr = Color.OrangeRed;

        List<Unit> bornList = new List<Unit>();


        List<string> unlockedUnits = new List<string>();
        List<string> unlockedAchivs = new List<string>();
        Color moneyClr = Color.Chocolate;
        Color deathClr = Color.RoyalBlue;

        List<string> AllUnitsList = new List<string>();
        Dictionary<string, Achievement> achivs = new Dictionary<string, Achievement>();
        Dictionary<string, Purchase> purchases = new Dictionary<string, Purchase>();
        
       
        List<string> standartRaces = new List<string>();

       
        #region PreGame
        List<string> preGameUnits = new List<string>();
        List<string> preGameSpells = new List<string>();
        List<string> preGameBonus = new List<string>();
        int preGameSlotCnt = 10;
        MonoInterface.Frame frmMainMenu;
        MonoInterface.Frame frmBattleMenu;
        Label lblAIFrmBattleMenu;
        MonoInterface.Frame frmRightMenu;

        Frame frmDialog;
        Label lblTitlefrmDialog;
        Label lblLine1FrmDialog;
        Label lblLine2FrmDialog;

        /// <summary>
        /// Seven keys, the same count as btnsProduction and prgsProduction.
        /// </summary>
        Keys[] numKeys = new Keys[] { Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7 };
        Frame frmResources;
        Picture pctTierFrmResources;
        Picture pctPauseFrmResources;
        Label lblGoldFrmResources;
        Label lblDeathFrmResources;
        Button btnTierUpFrmResources;

        List<string> unitsPreGame = new List<string>();
        List<string> spellsPreGame = new List<string>();

        List<Label> lblsFrmCustomRacesList = new();
        List<Button> btnsFrmCustomRacesList = new();

        Frame frmProfile;
        List<Label> lblsfrmProfile = new();

        #endregion
        #region ScreenSettings
        public int _screenWidth = 800;
        public int _screenHeight = 480;
        public float _uiScale = 1f;
        List<Vector3> screenFormats;
        double scaleX = 1;
        double scaleY = 1;
        #endregion ScreenSettings


        /// <summary>
        /// Shared vertical base line: the screen y of units, particles and floating text is hor
        /// plus an offset taken from the unit's rectangle.
        /// </summary>
        public static int hor;

        Keys[] listeningKeys = new Keys[] {Keys.Enter, Keys.Escape, Keys.Left, Keys.Right,
                Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7  };

        /// <summary>
        /// Creates the Fonts list, which ReadFonts needs to exist before it adds entries.
        /// </summary>
        public MyGame(string platform)
        {

            Platform = platform;
            Fonts = new List<(int, SpriteFont)>();

        }

        public Window MainContainer;
        Frame frmBack;
        Animator mainAnimator;

        Theme defaultTheme;
        Theme backTheme;

        Frame frmConfirm;
        Label lblTextFrmConfirm;

        Frame frmBattle;
        Switcher races1SwitcherFrmBattle;
        Switcher races2SwitcherFrmBattle;
        Switcher modeSwitcherFrmBattle;

        Frame frmUnits;
        Frame frmProduction;
        MonoInterface.Progress[] prgsProduction = new MonoInterface.Progress[7];
        MonoInterface.Button[] btnsProduction = new MonoInterface.Button[7];

        Label[] lblsBasicParams = new Label[3];
        LongLabel[] lblsAbils = new LongLabel[6];

        Frame frmPreGame;
        MonoInterface.Container cUnits;
        MonoInterface.Container cSpells;
        MonoInterface.Container cBuildings;
        

        MonoInterface.Button btnSelectUnits;
        MonoInterface.Button btnSelectSpells;
        MonoInterface.Button btnSelectBuildings;

        MonoInterface.Container cBattleParameters;

        Label lblUnitNameHelpUnit;
        Label lblRaceHelpUnit;
        Label lblCostMoneyHelpUnit;
        Label lblCostDeathHelpUnit;

        Label lblAttackBasicParams;
        
        Picture pctAttackBasicParams;




        Frame frmHelp;

        Label lblVsPreGame;
        Grid cUnitsPreGame;
        Grid cSpellsPreGame;
        Grid cBuildingsPreGame;
        Grid cSelectedPreGame;

        MonoInterface.Button btnFightPreGame;
        MonoInterface.Button btnUnitsPreGame;
        MonoInterface.Button btnSpellsPreGame;
        MonoInterface.Button btnBuildingsPreGame;

        #region Elements

        public static Texture2D frmFillTex;

        public static Texture2D btnFillTex;
        public static Texture2D btnSelectTex;
        public static Texture2D btnHlTex;
        public static Texture2D btnPressedTex;
        public static Texture2D btnDisabledTex;

        public static Texture2D prgFillTex;
        public static Texture2D prgBarTex;

        #endregion Elements
        #region PlayFieldElements

        #endregion PlayFieldElements

        public static GameState gState = GameState.Nothing;

        int landsTypesCount = 7;
        List<Ammo> ammos = new List<Ammo>();


        /// <summary>
        /// Damages every unit that u.Near reports as close to u. Allies are not excluded; only
        /// units with Explode_protect are spared.
        /// </summary>
        public void Explode(Unit u, bool ignoreArmor)
        {
            // The multiplier grows threefold for each unit on the field with Explode_bonus,
            // whatever its side or distance. Two such units give 9, so a roll of 80 deals 720
            // before armour.
            int bonus = 1;
            foreach (Unit enm in units)
            {
                if (enm.AbsContains("Explode_bonus"))
                {
                    bonus *= 3;
                }
            }
            // rnd.Next(70, 101) yields 70 to 100 inclusive, and each unit in range gets its own
            // roll.
            foreach (Unit enm in units)
            {
                if (u.Near(enm))
                    if (!enm.AbsContains("Explode_protect"))
                        Harm(enm, rnd.Next(70, 101) * bonus, ignoreArmor, EffectType.Normal);
            }
            // The armour-ignoring blast uses frame 3 of the "explode" sprite and the normal blast
            // frame 0. Both are drawn 25 pixels left of and above the unit's base point.
            if (ignoreArmor)
            {
                pars.Add(new ImageParticle(new Appearance(sprites["explode"], 3), u.x - 25, hor + u.parameters.rect.Bottom - us2 - 25, 0, 0, 20));
            }
            else
            {
                pars.Add(new ImageParticle(new Appearance(sprites["explode"], 0), u.x - 25, hor + u.parameters.rect.Bottom - us2 - 25, 0, 0, 20));
            }
        }

        /// <summary>
        /// Восстанавливает здоровье юнита
        /// </summary>
        /// <param name="u"></param>
        /// <param name="val"></param>
        public void Heal(Unit u, float val, bool repair = false)
        {
            // Healing needs missing hp. It never applies to Bodyless, Nonhealing_wounds or
            // Building units. Machinery units can be healed only when repair is true.
            if (u.hp < u.parameters.maxhp && !u.AbsContains("Bodyless", "Nonhealing_wounds", "Building") && (!u.AbsContains("Machinery") || repair))
            {
                // Healing is capped at the missing hp: with maxhp 100, hp 90 and val 30, only 10
                // is restored and "+10" is shown.
                var restored = Math.Min(val, u.parameters.maxhp - u.hp);
                u.hp += restored;
                ShowInfoPar($"+{restored}", goodAbilClr, u.x, hor + u.parameters.rect.Top, false, false);
                // Only a heal that is not a repair raises Attack through Life_rollback, and it
                // adds the ability's value once per heal regardless of the amount restored.
                if (!repair && u.AbsContains("Life_rollback"))
                {
                    u.Attack += u.abils["Life_rollback"].value;
                }
            }
        }

        /// <summary>
        /// Наносит урон юниту, если не неуязвим
        /// </summary>
        /// <param name="u"></param>
        /// <param name="val"></param>
        /// <param name="ignorearmor"></param>
        /// <param name="mirrored">the hit is itself mirrored damage, which is not mirrored again</param>
        public void Harm(Unit u, float val, bool ignorearmor, EffectType dt = EffectType.Normal, bool mirrored = false)
        {
            // Invulnerable units lose no hp and show "0" instead; none of the steps below,
            // including the mirror, then run.
            if (!u.AbsContains("Invulnerable"))
            {
                if (!ignorearmor)
                {
                    // _armor is a multiplier, so with val 80 and _armor 0.5 the unit loses 40.
                    val *= u.parameters._armor;
                }
                // Every hit that lands takes at least 1 hp, so a hit reduced to 0.2 by armour
                // still costs 1.
                if (val < 1)
                {
                    val = 1;
                }
                u.hp -= val;
                // The text colour follows the effect type. Types other than Normal, Bad and Poison
                // lower hp without showing any text.
                switch (dt)
                {
                    case EffectType.Normal:
                        ShowInfoPar("-" + val.ToString(), Color.Red, u.x, hor + u.parameters.rect.Top, false, false);
                        break;
                    case EffectType.Bad:
                        ShowInfoPar("-" + val.ToString(), badAbilClr, u.x, hor + u.parameters.rect.Top, false, false);
                        break;
                    case EffectType.Poison:
                        ShowInfoPar("-" + val.ToString(), poiAbilClr, u.x, hor + u.parameters.rect.Top, false, false);
                        break;
                }
                // Any damage, including armour-ignoring and mirrored damage, breaks invisibility.
                if (u.AbsContains("Invisible"))
                {
                    Deinvisible(u);
                }
                // Each On_harm ability that is not yet used is marked as triggered; the ability's
                // effect itself is applied elsewhere.
                foreach (var a in u.abils.Values)
                {
                    if (a.condition == "On_harm")
                    {
                        if (!a.used)
                        {
                            a.condCompleted = true;
                        }
                    }
                }
                // The mirrored damage goes to the opposing hero with armour ignored. It uses the
                // value after armour and the minimum of 1. It is not mirrored back, so two
                // mirror-bearing heroes do not bounce damage between them.
                if (u.AbsContains("Damage_mirror") && !mirrored)
                {
                    if (plrs[1 - u.owner].heroUnit != null)
                        Harm(plrs[1 - u.owner].heroUnit, val, true, EffectType.Bad, true);
                }
            }
            else
            {
                ShowInfoPar("0", goodAbilClr, u.x, hor + u.parameters.rect.Top, false, false);
            }
        }

        /// <summary>
        /// Снимет невидимость
        /// </summary>
        /// <param name="u"></param>
        public void Deinvisible(Unit u)
        {
            // Invisibility is ended by marking the ability used, not by removing it. Indexing
            // throws if the unit has no "Invisible" entry, so callers check for it first, as Harm
            // does.
            u.abils["Invisible"].used = true;
            pars.Add(new ImageParticle(new Appearance(sprites["explode"], 2), u.x - 25, hor + u.parameters.rect.Bottom - us2 - 25, 0, 0, 20));
        }

        
        /// <summary>
        /// Both players start with 30 passed as the last constructor argument. Player 0 moves
        /// toward increasing x (moveside 1) and player 1 toward decreasing x (moveside -1). OnDead
        /// and Harm index plrs by owner, so owners must be 0 or 1.
        /// </summary>
        public void SetPlayers()
        {
            plrs[0] = new Player(this, 0, false, 30);
            plrs[1] = new Player(this, 1, true, 30);
            plrs[0].moveside = 1;
            plrs[1].moveside = -1;
        }

        //Кол-во одновременных очерендей для кнопок
        public void UpdateQueue()
        {

            // Slots fill in order: ready units first, then queued ones, with spare buttons hidden.
            // With 2 ready and 3 queued, slots 0 and 1 show ready units, slot 2 shows the unit in
            // production, slots 3 and 4 wait, and slots 5 and 6 are hidden. Items past the seventh
            // slot are not shown.
            for (int i = 0; i < btnsProduction.Length; i++)
            {
                Button btn = btnsProduction[i];
                // Ready slots show the second child label and an empty progress bar.
                if (i < plrs[0].readyUnits.Count) //Готовы
                {
                    btn.Visible = true;
                    
                    (btn.Children[0] as Picture).spriteRef = unitPrms[plrs[0].readyUnits[i]].iconApp;                    
                    btn.Children[1].Visible = true; //Label бронирует лист
                    prgsProduction[i].CurrentValue = 0;
                }
                else if (i - plrs[0].readyUnits.Count < plrs[0].prdQ.Count) //В очереди на производство
                {
                    btn.Visible = true;
                    (btn.Children[0] as Picture).spriteRef = unitPrms[plrs[0].prdQ[i-plrs[0].readyUnits.Count]].iconApp;
                    btn.Children[1].Visible = false; //Label не бронирует лист
                    // Only the first queued slot shows progress: prdPrg out of the Cost.Time of
                    // prdQ[0]. For example, prdPrg 30 with Time 120 shows a quarter filled.
                    if (i == plrs[0].readyUnits.Count)
                    {
                        prgsProduction[i].CurrentValue = plrs[0].prdPrg;//Если в первом, идет производство 
                        prgsProduction[i].MaxValue = unitPrms[plrs[0].prdQ[0]].Cost.Time;
                    }
                    else prgsProduction[i].CurrentValue = 0;
                }
                else
                    btn.Visible = false;
            }
            // The production frame is hidden only when nothing is queued or ready, and it is shown
            // again as soon as either list has an entry.
            if (plrs[0].prdQ.Count == 0 && plrs[0].readyUnits.Count == 0)
                frmProduction.Hide(mainAnimator);
            else             
                frmProduction.Show(mainAnimator);
            
        }

        /// <summary>
        /// Refreshes the resource labels and enables or disables the unit, tier and spell buttons.
        /// It relies on cUnits and cSpells having their children in the same order as unitsList and
        /// spellsList.
        /// </summary>
        public void UpdateResources()
        {
            lblGoldFrmResources.Text = curM.ToString();
            lblDeathFrmResources.Text = curD.ToString();
            // A unit button is disabled whenever CheckForProduce refuses that unit.
            for (int i = 0; i < plrs[0].unitsList.Count; i++)
            {
                (cUnits.Children[i] as Button).IsDisabled = !plrs[0].CheckForProduce(plrs[0].unitsList[i]);
            }
            // Tier upgrades are stored as unit parameters named "Tier_2" and "Tier_3": tier 1
            // looks at Tier_2, and any other tier at Tier_3.
            string nextTier;
            if (plrs[0].res.Tier == 1)
                nextTier = "Tier_2";
            else 
                nextTier = "Tier_3";

            // The tier button is disabled when the cost cannot be paid, when that upgrade is
            // already in the queue, or when tier 3 has been reached.
            btnTierUpFrmResources.IsDisabled = !plrs[0].res.EnoughFor(unitPrms[nextTier].Cost)||plrs[0].prdQ.Contains(nextTier)|| plrs[0].res.Tier == 3;


            // Spell buttons depend only on whether the spell's Cost can be paid.
            for (int i = 0; i < plrs[0].spellsList.Count; i++)
            {
                (cSpells.Children[i] as Button).IsDisabled = !plrs[0].res.EnoughFor(spells[plrs[0].spellsList[i]].Cost);
            }
            
        }

        /// <summary>
        /// Processes a unit whose hp ran out. It returns false when Immortal, Incarnation or
        /// Unterminate keep the unit alive, and true when it really dies. The reactions of other
        /// units run before those checks, so they still fire when the death is then cancelled.
        /// </summary>
        public bool OnDead(Unit u)
        {
            

            // The dying unit's own On_death abilities are marked as triggered before
            // OnUnitsAbils(u) runs.
            foreach (var a in u.abils.Values)
            {
                if (a.condition == "On_death")
                {
                    a.condCompleted = true;
                }
            }


            OnUnitsAbils(u);


            // Only non-building deaths trigger the reactions of other units; a destroyed building
            // skips the whole loop.
            if (!u.parameters.isBuilding)
            {

                bool reacted;
                // Every unit is visited, including u itself. The first block skips it, and blocks
                // that need an enemy compare owners. Spawn_ghosts takes the hp it pays only from
                // its holder and skips Bodyless dead units. Flizard spawner and Execution check no
                // owner, so either side's units react.
                foreach (var unt in units)
                {
                    reacted = false;
                    if (unt != u)
                    {
                        if (unt.AbsContains("Death_reaper"))
                        {
                            unt.Attack += unt.abils["Death_reaper"].value;
                            reacted = true;
                        }
                        foreach (var a in unt.abils.Values)
                        {
                            // A Death condition counts down one per death seen and fires when it
                            // reaches 0. A condnum of 3 fires on the third death, after which the
                            // condition is cleared so it no longer counts.
                            if (a.condition == "Death")
                            {
                                a.condnum--;
                                if (a.condnum == 0)
                                {
                                    a.condition = "";
                                    a.condCompleted = true;
                                }
                                reacted = true;
                            }
                        }

                        if (unt.AbsContains("Spawn_ghosts") && !u.AbsContains("Bodyless"))
                        {
                            //спавн призрака
                            {
                                // Candidates are non-special Bodyless units of the dead unit's
                                // tier that the spawner's owner is still allowed to field under
                                // CheckForLimit. If there are none, nothing spawns and the spawner
                                // loses nothing.
                                var creatures = new List<string>();
                                foreach (var up in unitPrms.Values)
                                {
                                    if (!up.special && up.AbsContains("Bodyless") && up.Cost.Tier == u.parameters.Cost.Tier && plrs[unt.owner].CheckForLimit(up.Name))
                                    {
                                        creatures.Add(up.Name);
                                    }
                                }
                                if (creatures.Count > 0)
                                {
                                    // The ghost appears one step ahead of the spawner in its
                                    // moving direction and belongs to the spawner's owner. It goes
                                    // into bornList, not units, because units is being iterated
                                    // here.
                                    var ghost = new Unit(this, unt.x + unt.moveside, unt.moveside, unt.owner, unitPrms[creatures[rnd.Next(0, creatures.Count)]]);                                   
                                    // The ghost's hp is rolled from 70 to 100, and the spawner
                                    // pays exactly that amount from its own hp, ignoring armour.
                                    ghost.hp = rnd.Next(70, 101);
                                    Harm(unt, ghost.hp, true, EffectType.Bad);
                                    bornList.Add(ghost);
                                    reacted = true;
                                }
                            }

                        }
                        if (reacted)
                        {
                            ShowInfoPar("Смерть!", goodAbilClr, unt.x, hor + unt.parameters.rect.Top, true, false);
                        }   
                    }
                    if (unt.owner != u.owner && unt.AbsContains("Looter"))
                    {
                        if (u.Near(unt))
                        {
                            // Loot goes to the looter's owner as a TimeCost built from the ability
                            // value, and only when the dead enemy was near the looter.
                            plrs[unt.owner].Resources += new TimeCost(unt.abils["Looter"].value, 0,0,0);                            
                            ShowInfoPar($"+{unt.abils["Looter"].value}", moneyClr, unt.x, hor + unt.parameters.rect.Top, true, false);
                        }
                    }
                    if (unt.owner != u.owner && unt.AbsContains("Invisible_on_kill"))
                    {
                        if (u.Near(unt))
                        {
                            unt.AddAbility("Invisible", EffectType.Normal,false);
                            ShowInfoPar("Исчез!", goodAbilClr, unt.x, hor + unt.parameters.rect.Top, true, false);
                        }
                    }

                    // Necromancy raises a Skeleton_squad at the dead unit's position for the
                    // necromancer's side, at any distance. Undead and Machinery victims cannot be
                    // raised.
                    if (u.owner != unt.owner && unt.AbsContains("Necromancy"))
                    {
                        if (!u.AbsContains("Undead", "Machinery"))
                        {
                            bornList.Add(new Unit(this, u.x, unt.moveside, unt.owner, unitPrms["Skeleton_squad"]));                            
                            ShowInfoPar("Оживлен!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                        }
                    }
                    // Flizard spawner reacts only to deaths flagged deathFromPoison, and the new
                    // Flizard appears at the spawner's position.
                    if (u.deathFromPoison && unt.AbsContains("Flizard spawner"))
                    {
                        bornList.Add(new Unit(this, unt.x, unt.moveside, unt.owner, unitPrms["Flizard"]));
                        ShowInfoPar("Порожден!", poiAbilClr, unt.x, hor + unt.parameters.rect.Top, true, false);
                    }

                    // A Corpseeating unit near a dead enemy heals fully through Heal, so Heal's
                    // exclusions still apply. With Devour it also adds 50 to an existing Denying
                    // value.
                    if (unt.owner != u.owner && unt.AbsContains("Corpseeating"))
                    {
                        if (u.Near(unt))
                        {
                            if (unt.hp < unt.parameters.maxhp)
                            {
                                Heal(unt, unt.parameters.maxhp - unt.hp);
                            }
                            if (unt.AbsContains("Devour"))
                            {
                                if (unt.abils.ContainsKey("Denying"))
                                    unt.abils["Denying"].value = unt.abils["Denying"].value + 50;
                            }
                            ShowInfoPar("Обед!", goodAbilClr, unt.x, hor + unt.parameters.rect.Top, true, false);
                        }
                    }

                    // Execution counts nearby deaths into the owner's victimcount, the same
                    // counter that Victim uses below.
                    if (unt.AbsContains("Execution")) 
                    {
                        if(u.Near(unt))
                        {
                            //Точно убили рядом - посчитаем очки
                            plrs[unt.owner].victimcount += 1;
                            // At 13 or more, a random unit whose Subrace is "Monster" is summoned
                            // and 13 is subtracted. A count going from 12 to 13 summons and resets
                            // to 0; otherwise the number still needed is shown.
                            if (plrs[unt.owner].victimcount>=13)
                            {
                                    var monsters = new List<string>();
                                    foreach (var prms in unitPrms.Values)
                                    {
                                        if (prms.Subrace == "Monster")
                                        {
                                            monsters.Add(prms.Name);
                                        }
                                    }                                
                                // Unlike Spawn_ghosts, this summon ignores unit limits and tiers.
                                bornList.Add(new Unit(this, u.x, unt.moveside, unt.owner, unitPrms[monsters[rnd.Next(monsters.Count)]]));
                                plrs[unt.owner].victimcount -= 13;
                                ShowInfoPar("Вызван!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                            }
                            else
                            {
                                ShowInfoPar($"Еще {13- plrs[unt.owner].victimcount}", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                            }
                        }
                    }
                }


            }

            // A dying Victim adds one to its own owner's counter, with the same 13-death summon
            // rule.
            if (u.AbsContains("Victim"))
            {
                
                plrs[u.owner].victimcount += 1;
                if (plrs[u.owner].victimcount >= 13)
                {
                    var monsters = new List<string>();
                    foreach (var prms in unitPrms.Values)
                    {
                        if (prms.Subrace == "Monster")
                        {
                            monsters.Add(prms.Name);
                        }
                    }
                    bornList.Add(new Unit(this, u.x, u.moveside, u.owner, unitPrms[monsters[rnd.Next(monsters.Count)]]));
                    plrs[u.owner].victimcount -= 13;
                    ShowInfoPar("Вызван!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                }
                else
                {
                    ShowInfoPar($"Еще {13- plrs[u.owner].victimcount}", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                }
            }



            // Immortal is checked first and costs 5 of the owner's Death resource for a full
            // restore. With less than 5 the check falls through to the abilities below.
            if (u.AbsContains("Immortal"))
            {
                if (plrs[u.owner].res.Death >= 5)
                {
                    plrs[u.owner].res.Death -= 5;
                    u.hp = u.parameters.maxhp;
                    ShowInfoPar("Инкарнация", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                    return false;
                }
            }

            if (u.AbsContains("Incarnation"))
            {
                // rnd.Next(100) gives 0 to 99, so values 0 to 24 give a 25% chance of a full
                // restore.
                if (rnd.Next(100) < 25)
                {
                    u.hp = u.parameters.maxhp;
                    ShowInfoPar("Инкарнация", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                    return false;
                }
            }
            // Unterminate leaves the unit at 1 hp and grants Invulnerable with value 400. Marking
            // the ability used sets it to be spent after this.
            if (u.AbsContains("Unterminate"))
            {
                u.abils["Unterminate"].used=true;
                u.hp = 1;
                u.AddAbility("Invulnerable", 400, EffectType.Good, false);
                return false;
            }
            if (!u.AbsContains("Bodyless"))
            {
                // Corpses last 7200 ticks for units. Buildings use -1, so their ruins stay for good.
                int corpseLifetime = 7200;
                if (u.parameters.isBuilding)
                    corpseLifetime = -1;
                // The corpse image is the frame stored as Item2 of the sprite's "Corpse" range.
                // The particle is mirrored for units moving with moveside -1.
                var corpseFrame = sprites[u.parameters.spriteName].Ranges["Corpse"].Item2;
                pars.Add(new ImageParticle(new Appearance(sprites[u.parameters.spriteName], corpseFrame), u.x + u.parameters.imgx - us2, hor + u.parameters.rect.Bottom-30+2, 0, 5, corpseLifetime, u.moveside == -1));
            }


            // The reward depends on the unit's money cost: below 50 gives 1, below 150 gives 2,
            // below 250 gives 5, and anything higher gives 10. A unit costing 200 gives 5.
            int deathReward;
            if (u.parameters.Cost.Money < 50)
                deathReward = 1;
            else if (u.parameters.Cost.Money < 150)
                deathReward = 2;
            else if (u.parameters.Cost.Money < 250)
                deathReward = 5;
            else deathReward = 10;

            // The reward goes to the killer's side, the opponent of the unit's owner. Only player
            // 0's gain is shown as floating text.
            if (u.owner == 1)
            {
                plrs[0].res.Death += deathReward;
                ShowInfoPar("+" + deathReward.ToString(), deathClr, u.x, hor + u.parameters.rect.Top, true, false);
            }
            else if (u.owner == 0)
            {
                plrs[1].res.Death += deathReward;
            }
            // Clears the selection so the selected unit reference does not outlive the unit.
            if (u == selU)
                selU = null;           
            return true;
        }

        public bool inSpellMode
        {
            get { return _inSpellMode; }
            set { _inSpellMode = value; }
        }

    }
}

/*
 * Builds the whole in-game widget tree once, under a full-screen root Window. Its children are the
 * battle HUD panels (unit, spell and building tabs, the production queue, resources, and two
 * corner menus) and centred windows for battle setup, profile, settings, pre-game selection, the
 * unit tooltip, pause, result dialog and confirmation. Positions and sizes come from the Offsets
 * enum, with fractional anchor pairs tying each widget to an edge or centre of its parent. Slide
 * and fade effects are NumberAnimation objects that write a frame's X, Y or Alpha, and switchers
 * and backdrop Show/Hide calls share mainAnimator. Theme and localization are applied only after
 * every widget exists.
 */
namespace DarkKingdomCore
{
    using DarkKingdomCommon;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using MonoInterface;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>Класс игры.</summary>
    public partial class MyGame
    {
        /// <summary>
        /// Layout values in unscaled units, since the root passes _uiScale as its children's scale.
        /// Negative entries are either offsets paired with a far-edge anchor, as BottomMenuBottom
        /// with anchor 1f, or starting positions outside the view for slide animations, as
        /// ResPanelOutOfView and DialogWindowTop.
        /// </summary>
        enum Offsets
        {
            BottomMenuLeft = 5,
            BottomMenuBottom = -5,
            BottomMenuTop = 5,
            BottomMenuSpacing = 5,
            BottomMenuButtonWidth = 100,
            BottomMenuHeight = 30,
            ProdPanelWidth = 355,
            ProdPanelHeight = 55,
            ProdPanelSpacing = 50,
            ProdPanelOutOfViewButton = 45,
            ProdPanelInnerButton = 5,
            MainMenuButtonSide = 74,
            MainMenuInnerButton = 5,
            ResPanelHeight = 70,
            ResPanelWidth = 250,
            ResPanelSpacing = 15,
            /// <summary>
            /// Start Y for the resource panel's slide-in, also reused by frmUnits. The resource
            /// panel is 70 tall, so starting at -82 puts it fully above the top edge.
            /// </summary>
            ResPanelOutOfView = -82,
            ButtonWidthMainMenu = 150,
            /// <summary>
            /// Show animations start dialogs 300 above their centred rest position. Hide animations
            /// negate the value and run from 0 to +300, so windows leave downward rather than back
            /// the way they came.
            /// </summary>
            DialogWindowTop = -300,
        }
        enum AnimLengths
        {
            /// <summary>
            /// Passed as the third NumberAnimation argument for every dialog slide, the same slot
            /// where HUD panels pass 20 or ProdPanelSpacing. Hide animations pass the same value,
            /// sign-matched where the HUD panels negate it.
            /// </summary>
            WindowFast = 50,
        }

        /// <summary>Создание интерфейса.</summary>
        public void CreateInterface()
        {
            // Both themes are constructed before CreateInterfaceTextures runs and before
            // defaultTheme.EmptyTexture is read for the production slots. defaultTheme later goes
            // to the root and backTheme to frmBack.
            defaultTheme = new Theme();
            backTheme = new Theme();
            CreateInterfaceTextures();
            // Root window covering the screen, anchored at its centre. Every panel below is added
            // to it, so the final theme and localization calls on it reach them all.
            MainContainer = new Window(0, 0, _screenWidth, _screenHeight, 0.5f, 0.5f, true)
            {
                CurrentTheme = defaultTheme,
                ChildrenScaleX = _uiScale,
                ChildrenScaleY = _uiScale,
            };
            // Главный аниматор.
            mainAnimator = new Animator();
            // Панель юнитов.
            frmUnits = MainContainer.AddChild(new Frame(0, 0, 300, 110, 0f, 0f, false)
            {
                LeftBorder = false,
                TopBorder = false,
                ShowAnimation = new NumberAnimation((int)Offsets.ResPanelOutOfView, 0, 20, (float value) => frmUnits.Y = (int)value),
            });
            // Контейнеры юнитов.
            cUnits = frmUnits.AddChild(new Container((int)Offsets.BottomMenuLeft, (int)Offsets.BottomMenuTop, 290, 60, 0f, 0f, true));
            // The three tab containers share one rectangle at (5, 5) sized 290x60. Only the
            // visibility flags set by the tab handlers decide which one shows.
            cSpells = frmUnits.AddChild(new Container((int)Offsets.BottomMenuLeft, (int)Offsets.BottomMenuTop, 290, 60, 0f, 0f, true));
            cBuildings = frmUnits.AddChild(new Container((int)Offsets.BottomMenuLeft, (int)Offsets.BottomMenuTop, 290, 60, 0f, 0f, true));
            // btnSelectUnits.
            btnSelectUnits = frmUnits.AddChild(new Button((Button btn, bool is_touch) => {
                // This handler reads btnSelectSpells and btnSelectBuildings, which are assigned
                // further down in this method. It works because the fields are read when the
                // button is clicked, not when the lambda is built. Each of the three tab handlers
                // sets exactly one container visible and one tab button selected.
                cUnits.Visible = true;
                cSpells.Visible = false;
                cBuildings.Visible = false;
                btnSelectUnits.IsSelected = true;
                btnSelectSpells.IsSelected = false;
                btnSelectBuildings.IsSelected = false;
                // Resizes the panel to fit whichever is wider, the last unit in the container or
                // the right edge of the third tab button, plus the inner margin. A battle may be
                // fought with spells alone, so the units container can be empty here.
                frmUnits.W = Math.Max(cUnits.Children.LastOrDefault()?.Right ?? 0, btnSelectBuildings.Right) + (int)Offsets.ProdPanelInnerButton;
            }, (int)Offsets.BottomMenuLeft, (int)Offsets.BottomMenuBottom, (int)Offsets.BottomMenuButtonWidth, (int)Offsets.BottomMenuHeight, 0f, 1f, true));
            btnSelectUnits.AddChild(new Label("Существа", 16, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // btnSelectSpells.
            btnSelectSpells = frmUnits.AddChild(new Button((Button btn, bool is_touch) =>
            {
                cUnits.Visible = false;
                cSpells.Visible = true;
                cBuildings.Visible = false;
                btnSelectUnits.IsSelected = false;
                btnSelectSpells.IsSelected = true;
                btnSelectBuildings.IsSelected = false;
                // Same width rule as the units tab, measured on the spells container. The
                // buildings tab is the rightmost button, so its Right is the floor for the panel
                // width on every tab.
                frmUnits.W = Math.Max(cSpells.Children.Last().Right, btnSelectBuildings.Right) + (int)Offsets.ProdPanelInnerButton;
            }, (int)Offsets.BottomMenuLeft + (int)Offsets.BottomMenuButtonWidth + (int)Offsets.BottomMenuSpacing, (int)Offsets.BottomMenuBottom, (int)Offsets.BottomMenuButtonWidth, (int)Offsets.BottomMenuHeight, 0f, 1f, true));
            // The spells tab sits at 5 + 100 + 5 = 110, one button width and one spacing right of
            // the units tab. The buildings tab follows at 5 + 200 + 10 = 215.
            btnSelectSpells.AddChild(new Label("Заклинания", 16, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // btnSelectBuildings.
            btnSelectBuildings = frmUnits.AddChild(new Button((Button btn, bool is_touch) =>
            {
                cUnits.Visible = false;
                cSpells.Visible = false;
                cBuildings.Visible = true;
                btnSelectUnits.IsSelected = false;
                btnSelectSpells.IsSelected = false;
                btnSelectBuildings.IsSelected = true;
                frmUnits.W = Math.Max(cBuildings.Children.Last().Right, btnSelectBuildings.Right) + (int)Offsets.ProdPanelInnerButton;
            }, (int)Offsets.BottomMenuLeft + (int)Offsets.BottomMenuButtonWidth * 2 + (int)Offsets.BottomMenuSpacing * 2, (int)Offsets.BottomMenuBottom, (int)Offsets.BottomMenuButtonWidth, (int)Offsets.BottomMenuHeight, 0f, 1f, true));
            // The buildings tab starts disabled, and nothing in this method enables it.
            btnSelectBuildings.IsDisabled = true;
            btnSelectBuildings.AddChild(new Label("Постройки", 16, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Панель производства.
            frmProduction = MainContainer.AddChild(new Frame(0, 130, (int)Offsets.ProdPanelWidth, (int)Offsets.ProdPanelHeight, 0f, 0f, false)
            {
                LeftBorder = false,
                ShowAnimation = new NumberAnimation(-1 * (int)Offsets.ProdPanelWidth, 0, (int)Offsets.ProdPanelSpacing, (float value) => frmProduction.X = (int)value),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.ProdPanelWidth, -1 * (int)Offsets.ProdPanelSpacing, (float value) => frmProduction.X = (int)value),
            });
            // Создание элементов панели производства.
            for (int prod_btn_idx = 0; prod_btn_idx < btnsProduction.Length; prod_btn_idx++)
            {
                // Slots are placed every 50 units from x 5 and are 45 wide, leaving a 5-unit gap.
                // With seven slots the last spans 305 to 350, and the 5-unit inner margin brings
                // that to the 355 panel width. The panel itself slides its X from -355 to 0 on
                // show and back on hide. Every slot shares the same click and focus handlers.
                btnsProduction[prod_btn_idx] = frmProduction.AddChild(new Button(btnProduction_Clicked, btnProduction_Focused,
                    (int)Offsets.ProdPanelInnerButton + prod_btn_idx * (int)Offsets.ProdPanelSpacing, (int)Offsets.ProdPanelInnerButton, 45, 45, 0f, 0f, true));
                // Children of each slot, in order: a full-size picture that starts as the theme's
                // empty texture, a snowflake icon anchored bottom-right, a 16x16 remove button
                // anchored top-right with an X icon, and a Progress overlay.
                btnsProduction[prod_btn_idx].AddChild(new Picture(defaultTheme.EmptyTexture, 0, 0, (int)Offsets.ProdPanelOutOfViewButton, (int)Offsets.ProdPanelOutOfViewButton, 0.5f, 0.5f, true));
                btnsProduction[prod_btn_idx].AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.Snowflake), 0, 0, 20, 16, 1f, 1f, true));
                btnsProduction[prod_btn_idx].AddChild(new Button(btnProductionRemove_Clicked, 0, 0, 16, 16, 1f, 0f, true)).AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.X), 0, 0, 20, 16, 1f, 0f, true));
                // The Progress overlay is 45 square like its slot and is stored in prgsProduction
                // at the same index as its button, so the two arrays stay paired.
                prgsProduction[prod_btn_idx] = btnsProduction[prod_btn_idx].AddChild(new Progress(0d, 0d, 0, 0, (int)Offsets.ProdPanelOutOfViewButton, (int)Offsets.ProdPanelOutOfViewButton, 0d, true));
            }
            // Главное меню.
            frmMainMenu = MainContainer.AddChild(new Frame(0, 0, (int)Offsets.MainMenuButtonSide * 2 - (int)Offsets.MainMenuInnerButton, (int)Offsets.MainMenuButtonSide, 0f, 0f, false)
            {
                LeftBorder = false,
                TopBorder = false,
            });
            // Main menu buttons are 74 - 2*5 = 64 square and vertically centred. The frame is 74*2
            // - 5 = 143 wide, holding the battle button at x 5 and the profile button at x 74.
            frmMainMenu.AddChild(new Button(battleFrmMainMenu, (int)Offsets.MainMenuInnerButton, 0, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, 0f, 0.5f, true))
                .AddChild(new Picture(new Appearance(sprites["big_icons"], (int)BigIcons.BattleBtn), 0, 0, 0, 0, 0.5f, 0.5f, true));
            // The profile button sits right of the battle button, one button side further.
            frmMainMenu.AddChild(new Button(profileFrmMainMenu, (int)Offsets.MainMenuButtonSide, 0, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, 0f, 0.5f, true))
                .AddChild(new Picture(new Appearance(sprites["big_icons"], (int)BigIcons.ProfileBtn), 0, 0, 0, 0, 0.5f, 0.5f, true));
            // Панель ресурсов.
            frmResources = MainContainer.AddChild(new Frame(0, 0, (int)Offsets.ResPanelWidth, (int)Offsets.ResPanelHeight, 1f, 0f, false)
            {
                RightBorder = false,
                TopBorder = false,
                ShowAnimation = new NumberAnimation((int)Offsets.ResPanelOutOfView, 0, (int)Offsets.ResPanelSpacing / 0.75f, (float value) => frmResources.Y = (int)value),
            });
            // The tier-up button is 70 - 10 = 60 square at the left of the resource panel. It
            // fires on Enter and takes both a click and a focus handler.
            btnTierUpFrmResources = frmResources.AddChild(new Button(tierUpFrmResources_Clicked, tierUpFrmResources_Focused, Keys.Enter, (int)Offsets.MainMenuInnerButton, 0, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, 0f, 0.5f, true));
            // The button starts with the icon of unitPrms["Tier_2"], so that entry must exist
            // before CreateInterface runs.
            pctTierFrmResources = btnTierUpFrmResources.AddChild(new Picture(unitPrms["Tier_2"].iconApp, 0, 0, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, 0.5f, 0.5f, true));
            // The ruby and skull icons sit 72 left of the right edge, one above and one below the
            // vertical centre. The gold and death labels below line up with them 115 from the
            // edge.
            frmResources.AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.Ruby), -72, -17, 40, 32, 1f, 0.5f, true));
            frmResources.AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.Skull), -72, 15, 40, 32, 1f, 0.5f, true));
            // Both value labels start with empty text, coloured with moneyClr and deathClr.
            lblGoldFrmResources = frmResources.AddChild(new Label("", 20, moneyClr, -115, -10, 1f, 0.5f, true));
            lblDeathFrmResources = frmResources.AddChild(new Label("", 20, deathClr, -115, 20, 1f, 0.5f, true));
            // pctPauseFrmResources receives the result of the chained AddChild. As the field
            // assignments here show, AddChild hands back the widget it added, so the field holds
            // the pause Picture rather than its Button. The button sits 5 from the right edge and
            // reacts to Escape.
            pctPauseFrmResources = frmResources.AddChild(new Button(pauseFrmResources_Clicked, Keys.Escape, -5, 0, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, 1f, 0.5f, true))
                .AddChild(new Picture(new Appearance(sprites["medium_icons"], (int)MediumIcons.PauseBtn), 0, 0, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.ResPanelHeight - (int)Offsets.MainMenuInnerButton * 2, 0.5f, 0.5f, true));
            // Панель правого меню.
            frmRightMenu = MainContainer.AddChild(new Frame(0, 0, (int)Offsets.MainMenuButtonSide * 2 - (int)Offsets.MainMenuInnerButton, (int)Offsets.MainMenuButtonSide, 1f, 0, false)
            {
                RightBorder = false,
                TopBorder = false,
            });
            // Exit and settings buttons mirror the main menu layout at the right edge: 64 square
            // at x 5 and x 74 inside a 143-wide frame anchored right. Exit also answers Escape.
            frmRightMenu.AddChild(new Button(exitFrmMenuExit_Clicked, Keys.Escape, (int)Offsets.MainMenuInnerButton, 0, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, 0f, 0.5f, true))
                .AddChild(new Picture(new Appearance(sprites["medium_icons"], (int)MediumIcons.ExitBtn), 0, 0, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, 0.5f, 0.5f, true));
            frmRightMenu.AddChild(new Button(settingsFrmMenuExit_Clicked, (int)Offsets.MainMenuButtonSide, 0, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, 0f, 0.5f, true))
                .AddChild(new Picture(new Appearance(sprites["medium_icons"], (int)MediumIcons.SettingsBtn), 0, 0, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.MainMenuButtonSide - (int)Offsets.MainMenuInnerButton * 2, 0.5f, 0.5f, true));
            // Фрейм с надпись.
            frmBattle = MainContainer.AddChild(new Frame(0, 0, 450, 330, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation((int)Offsets.DialogWindowTop, 0, (int)AnimLengths.WindowFast, (float value) => frmBattle.Y = (int)value),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.DialogWindowTop, (int)AnimLengths.WindowFast, (float value) => frmBattle.Y = (int)value),
            });
            // Title and VS text are centred horizontally. The race switchers sit 100 left and
            // right of centre at y 60, with VS between them at y 55.
            frmBattle.AddChild(new Label("Битва", 30, Color.Black, 0, 7, 0.5f, 0f, true));
            frmBattle.AddChild(new Label("VS", 20, Color.Black, 0, 55, 0.5f, 0f, true));
            // Расы для свитчеров.
            var race1_appearances = new Appearance[races1.Count];
            // Three parallel arrays are filled in races1 order, so switcher index i refers to
            // races1[i]. Each entry takes its icon frame (symb), name and desc from
            // RaceManager.Instance.All.
            var race1_names = new string[races1.Count];
            var race1_descs = new string[races1.Count];
            for (int idx_race = 0; idx_race < races1.Count; idx_race++)
            {
                race1_appearances[idx_race] = new Appearance(sprites["race_icons"], RaceManager.Instance.All[races1[idx_race]].symb);
                race1_names[idx_race] = RaceManager.Instance.All[races1[idx_race]].name;
                race1_descs[idx_race] = RaceManager.Instance.All[races1[idx_race]].desc;
            }
            var race2_appearances = new Appearance[races2.Count];
            var race2_names = new string[races2.Count];
            var race2_descs = new string[races2.Count];
            // Same construction for the second side, driven by races2.
            for (int idx_race = 0; idx_race < races2.Count; idx_race++)
            {
                race2_appearances[idx_race] = new Appearance(sprites["race_icons"], RaceManager.Instance.All[races2[idx_race]].symb);
                race2_names[idx_race] = RaceManager.Instance.All[races2[idx_race]].name;
                race2_descs[idx_race] = RaceManager.Instance.All[races2[idx_race]].desc;
            }
            // Расы свитчеров.
            races1SwitcherFrmBattle = frmBattle.AddChild(new Switcher(race1_appearances, race1_names, race1_descs,
                0, mainAnimator, -100, 60, 150, 100, 0.5f, 0f, true));
            // Both race switchers start at index 0 and animate through the shared mainAnimator.
            races2SwitcherFrmBattle = frmBattle.AddChild(new Switcher(race2_appearances, race2_names, race2_descs,
                0, mainAnimator, 100, 60, 150, 100, 0.5f, 0f, true));
            // Свитчер режима игры.
            var gamemodes = new string[] { "RandomGT", "StandartGT", "OffenceGT", "DefenceGT", "FirstHeroGT" };
            // Mode names are the identifiers themselves, and each description is the identifier
            // plus "Desc", for example RandomGT and RandomGTDesc.
            var gamemode_names = new string[gamemodes.Length];
            var gamemode_descs = new string[gamemodes.Length];
            for (int idx_gm = 0; idx_gm < gamemodes.Length; idx_gm++)
            {
                gamemode_names[idx_gm] = gamemodes[idx_gm];
                gamemode_descs[idx_gm] = gamemodes[idx_gm] + "Desc";
            }
            // With null appearances this switcher shows text only. It is 350 wide and centred at y
            // 170, below the race switchers.
            modeSwitcherFrmBattle = frmBattle.AddChild(new Switcher(null, gamemode_names, gamemode_descs,
                0, mainAnimator, 0, 170, 350, 100, 0.5f, 0f, true));
            // Кнопка старта боя.
            frmBattle.AddChild(new Button(btnStartBattle, Keys.Enter, 0, -1 * (int)Offsets.MainMenuInnerButton * 2, (int)Offsets.ButtonWidthMainMenu, 45, 0.5f, 1f, true))
                .AddChild(new Label("Играть", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Экран профиля: стоит в карусели рядом с экраном битвы.
            frmProfile = MainContainer.AddChild(new Frame(0, 0, 450, 330, 0.5f, 0.5f, false));
            // frmProfile has no show or hide animations. It uses the same 450x330 centred size and
            // title placement as frmBattle.
            frmProfile.AddChild(new Label("Профиль", 30, Color.Black, 0, 7, 0.5f, 0f, true));
            // The bound is inclusive, so eight empty labels are created at y 60, 92 and so on up
            // to 60 + 7*32 = 284, inside the 330-high frame. They are appended to lblsfrmProfile
            // in that order.
            for (int idx_prof = 0; idx_prof <= 7; idx_prof++)
                lblsfrmProfile.Add(frmProfile.AddChild(new Label("", 16, Color.Black, 0, 60 + idx_prof * 32, 0.5f, 0f, true)));
            // Задний фон.
            frmBack = MainContainer.AddChild(new Frame(0, 0, -1, -1, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation(0, 1, 0.05f, (float value) => frmBack.Alpha = value),
                HideAnimation = new NumberAnimation(1, 0, -0.05f, (float value) => frmBack.Alpha = value),
            });
            // Панель настроек.
            frmSettings = MainContainer.AddChild(new Frame(0, 0, 350, 200, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation((int)Offsets.DialogWindowTop, 0, (int)AnimLengths.WindowFast, (float value) => frmSettings.Y = (int)value, () => frmBack.Show(mainAnimator)),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.DialogWindowTop, (int)AnimLengths.WindowFast, (float value) => frmSettings.Y = (int)value, () => frmBack.Hide(mainAnimator)),
            });
            // The settings window's show and hide animations each carry a callback that shows or
            // hides frmBack through mainAnimator, so the backdrop follows the window. frmBack
            // fades its Alpha between 0 and 1 in signed steps of 0.05.
            frmSettings.AddChild(new Label("Настройки", 30, Color.Black, 0, 7, 0.5f, 0.0f, true));
            // CreateScreenFormats has to run first because the names are read from screenFormats.
            // Each entry becomes "X x Y : Z" text built from its three components.
            CreateScreenFormats();
            var res_names = new string[screenFormats.Count];
            for (int idx_res = 0; idx_res < screenFormats.Count; idx_res++)
                res_names[idx_res] = string.Format("{0} x {1} : {2}", screenFormats[idx_res].X, screenFormats[idx_res].Y, screenFormats[idx_res].Z);
            // Descriptions are null, so this switcher shows names only, starting at format 0.
            resSwitcherFrmSettings = frmSettings.AddChild(new Switcher(null, res_names, null, 0, mainAnimator, 0, 40, 300, 100, 0.5f, 0.0f, true));
            // Back answers Escape and is anchored bottom-left; Apply answers Enter and is anchored
            // bottom-right. Both sit 10 in from their edges.
            frmSettings.AddChild(new Button(backFrmSettings, Keys.Escape, 10, -10, (int)Offsets.ButtonWidthMainMenu, 45, 0f, 1f, true))
                .AddChild(new Label("Назад", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            frmSettings.AddChild(new Button(applyFrmSettings, Keys.Enter, -10, -10, (int)Offsets.ButtonWidthMainMenu, 45, 1f, 1f, true))
                .AddChild(new Label("Применить", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Панель предигровой подготовки.
            frmPreGame = MainContainer.AddChild(new Frame(0, 0, 500, 400, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation((int)Offsets.DialogWindowTop, 0, (int)AnimLengths.WindowFast, (float value) => frmPreGame.Y = (int)value, () => frmBack.Show(mainAnimator)),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.DialogWindowTop, (int)AnimLengths.WindowFast, (float value) => frmPreGame.Y = (int)value, () => frmBack.Hide(mainAnimator)),
            });
            // Выбор юнитов.
            lblVsPreGame = frmPreGame.AddChild(new Label("", 20, Color.Black, 0, 7, 0.5f, 0.0f, true));
            // Кнопка выбора юнитов.
            btnUnitsPreGame = frmPreGame.AddChild(new Button((Button btn, bool isTouch) =>
            {
                // Pre-game tabs follow the same one-visible, one-selected pattern as the HUD tabs
                // but leave the frame size unchanged.
                cUnitsPreGame.Visible = true;
                cSpellsPreGame.Visible = false;
                cBuildingsPreGame.Visible = false;
                btnUnitsPreGame.IsSelected = true;
                btnSpellsPreGame.IsSelected = false;
                btnBuildingsPreGame.IsSelected = false;
            }, -160, 60, 150, 45, 0.5f, 0f, true));
            // Tabs are 150 wide at x -160, 0 and 160 from the centre, leaving 10 between
            // neighbours.
            btnUnitsPreGame.AddChild(new Label("Существа", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Кнопка выбора заклинаний.
            btnSpellsPreGame = frmPreGame.AddChild(new Button((Button btn, bool isTouch) =>
            {
                cUnitsPreGame.Visible = false;
                cSpellsPreGame.Visible = true;
                cBuildingsPreGame.Visible = false;
                btnUnitsPreGame.IsSelected = false;
                btnSpellsPreGame.IsSelected = true;
                btnBuildingsPreGame.IsSelected = false;
            }, 0, 60, 150, 45, 0.5f, 0f, true));
            btnSpellsPreGame.AddChild(new Label("Заклинания", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Кнопка выбора построек.
            btnBuildingsPreGame = frmPreGame.AddChild(new Button((Button btn, bool isTouch) =>
            {
                cUnitsPreGame.Visible = false;
                cSpellsPreGame.Visible = false;
                cBuildingsPreGame.Visible = true;
                btnUnitsPreGame.IsSelected = false;
                btnSpellsPreGame.IsSelected = false;
                btnBuildingsPreGame.IsSelected = true;
            }, 160, 60, 150, 45, 0.5f, 0f, true));
            btnBuildingsPreGame.AddChild(new Label("Постройки", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // cUnitsPreGame.
            cUnitsPreGame = frmPreGame.AddChild(new Grid(Grid.Orientations.LeftToRight, -2, 120, 500, 100, 0.5f, 0, false));
            // cSpellsPreGame.
            cSpellsPreGame = frmPreGame.AddChild(new Grid(Grid.Orientations.LeftToRight, -2, 120, 500, 100, 0.5f, 0, false));
            // cBuildingsPreGame.
            cBuildingsPreGame = frmPreGame.AddChild(new Grid(Grid.Orientations.LeftToRight, -2, 120, 500, 100, 0.5f, 0, false));
            // cSelected.
            cSelectedPreGame = frmPreGame.AddChild(new Grid(Grid.Orientations.LeftToRight, -2, -50, 500, 100, 0.5f, 1f, true));
            /* Создание кнопок снизу */
            frmPreGame.AddChild(new Button(backPreGame_Clicked, Keys.Escape, 15, -10, (int)Offsets.ButtonWidthMainMenu, 45, 0f, 1f, true))
                .AddChild(new Label("Назад", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Clear sits centred between Back (left, Escape) and Fight (right, Enter), all 10
            // above the bottom edge.
            frmPreGame.AddChild(new Button(clearPreGame_Clicked, 0, -10, (int)Offsets.ButtonWidthMainMenu, 45, 0.5f, 1f, true))
                .AddChild(new Label("Очистить", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Unlike Back and Clear, the Fight button is kept in a field.
            btnFightPreGame = frmPreGame.AddChild(new Button(fightPreGame_Clicked, Keys.Enter, -15, -10, (int)Offsets.ButtonWidthMainMenu, 45, 1f, 1f, true));
            btnFightPreGame.AddChild(new Label("В бой!", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Панель подсказки юнита.
            frmHelp = MainContainer.AddChild(new Frame(0, 0, 250, 0, 0f, 0f, true));
            // Tooltip rows: name at y 0, race at 23, and the cost labels at 43, each 20 right of
            // its ruby or skull icon at y 42.
            lblUnitNameHelpUnit = frmHelp.AddChild(new Label("Тигр", 14, Color.Black, 0, 0, 0f, 0f, true));
            lblRaceHelpUnit = frmHelp.AddChild(new Label("Тигр", 12, Color.Black, 0, 23, 0f, 0f, true));
            lblCostMoneyHelpUnit = frmHelp.AddChild(new Label("Тигр", 12, Color.Black, 20, 43, 0f, 0f, true));
            lblCostDeathHelpUnit = frmHelp.AddChild(new Label("Тигр", 12, Color.Black, 70, 43, 0f, 0f, true));
            frmHelp.AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.Ruby), 0, 42, 0, 0, 0f, 0f, true));
            frmHelp.AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.Skull), 50, 42, 0, 0, 0f, 0f, true));
            // cBattleParameters groups the attack row at y 0 and the parameter grid below it,
            // starting 65 down the tooltip.
            cBattleParameters = frmHelp.AddChild(new Container(0, 65, 250, 60, 0f, 0f, true));
            lblAttackBasicParams = cBattleParameters.AddChild(new Label("Тигр", 12, Color.Black, 20, 0, 0f, 0f, true));
            pctAttackBasicParams = cBattleParameters.AddChild(new Picture(new Appearance(sprites["small_icons"], (int)SmallIcons.Sword), 0, 0, 0, 0, 0f, 0f, true));
            for (int idx_bp = 0; idx_bp < lblsBasicParams.Length; idx_bp++)
            {
                // Two-column grid: idx % 2 picks the column (label x 20 or 120, icon x 0 or 100)
                // and idx / 2 the row at y 22 + row*22. For example, idx 3 gives the label at
                // (120, 44) and the icon at (100, 44).
                lblsBasicParams[idx_bp] = cBattleParameters.AddChild(new Label("Тигр", 12, Color.Black, 20 + 100 * (idx_bp % 2), 22 + idx_bp / 2 * 22, 0f, 0f, true));
                // The icon index is SmallIcons.HP + idx, so the SmallIcons entries for these
                // parameters must be consecutive from HP, in lblsBasicParams order.
                cBattleParameters.AddChild(new Picture(new Appearance(sprites["small_icons"], idx_bp + (int)SmallIcons.HP), 100 * (idx_bp % 2), 22 + idx_bp / 2 * 22, 0, 0, 0f, 0f, true));
            }
            // Every ability label is created at the same spot, y 140 and 250 wide; this method
            // gives them no vertical spread.
            for (int idx_abils = 0; idx_abils < lblsAbils.Length; idx_abils++)
                lblsAbils[idx_abils] = frmHelp.AddChild(new LongLabel("Тигр", 10, Color.Black, 0, 140, 250, 0f, 0f, true));
            // Меню паузы.
            frmBattleMenu = MainContainer.AddChild(new Frame(0, 0, 270, 310, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation((int)Offsets.DialogWindowTop, 0, (int)AnimLengths.WindowFast, (float value) => frmBattleMenu.Y = (int)value, () => { if (frmBack.Visible) mainAnimator.Animations.Remove(frmBack.HideAnimation); else frmBack.Show(mainAnimator); }),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.DialogWindowTop, (int)AnimLengths.WindowFast, (float value) => frmBattleMenu.Y = (int)value, () => frmBack.Hide(mainAnimator)),
            });
            // Pause, dialog and confirm windows share a show callback. If frmBack is still
            // visible, it removes frmBack's queued HideAnimation from mainAnimator instead of
            // showing it again, so a fade-out started by another window closing is dropped and the
            // backdrop stays.
            frmBattleMenu.AddChild(new Label("Пауза", 30, Color.Black, 0, 7, 0.5f, 0.0f, true));
            frmBattleMenu.AddChild(new Button(surrenderFrmBattleMenu_Clicked, 0, 60, 250, 45, 0.5f, 0.0f, true))
                .AddChild(new Label("Сдаться", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            frmBattleMenu.AddChild(new Button(restartFrmBattleMenu_Clicked, 0, 120, 250, 45, 0.5f, 0.0f, true))
                .AddChild(new Label("Перезапустить", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // lblAIFrmBattleMenu holds the Label returned by the chained AddChild, not its Button.
            lblAIFrmBattleMenu = frmBattleMenu.AddChild(new Button(AIFrmBattleMenu_Clicked, 0, 180, 250, 45, 0.5f, 0.0f, true))
                .AddChild(new Label("Переключить на ИИ", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Back to game answers Escape and is 225 wide, narrower than the 250-wide buttons
            // above it at y 60, 120 and 180.
            frmBattleMenu.AddChild(new Button(backFrmBattleMenu_Clicked, Keys.Escape, 0, 250, 225, 45, 0.5f, 0.0f, true))
                .AddChild(new Label("Назад в игру", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Диалоговое окно.
            frmDialog = MainContainer.AddChild(new Frame(0, 0, 375, 180, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation((int)Offsets.DialogWindowTop, 0, (int)AnimLengths.WindowFast, (float value) => frmDialog.Y = (int)value, () => { if (frmBack.Visible) mainAnimator.Animations.Remove(frmBack.HideAnimation); else frmBack.Show(mainAnimator); }),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.DialogWindowTop, (int)AnimLengths.WindowFast, (float value) => frmDialog.Y = (int)value, () => frmBack.Hide(mainAnimator)),
            });
            // Title and both text lines start empty.
            lblTitlefrmDialog = frmDialog.AddChild(new Label("", 30, Color.Black, 0, 7, 0.5f, 0.0f, true));
            lblLine1FrmDialog = frmDialog.AddChild(new Label("", 20, Color.Black, 0, 50, 0.5f, 0.0f, true));
            lblLine2FrmDialog = frmDialog.AddChild(new Label("", 20, Color.Black, 0, 70, 0.5f, 0.0f, true));
            // BottomMenuBottom * 3 = -15 places the single button 15 above the dialog's bottom
            // edge.
            frmDialog.AddChild(new Button(okayFrmDialog_Clicked, 0, (int)Offsets.BottomMenuBottom * 3, (int)Offsets.ButtonWidthMainMenu, 45, 0.5f, 1f, true))
                .AddChild(new Label("В меню", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Окно подтверждения.
            frmConfirm = MainContainer.AddChild(new Frame(0, 0, 375, 150, 0.5f, 0.5f, false)
            {
                ShowAnimation = new NumberAnimation((int)Offsets.DialogWindowTop, 0, (int)AnimLengths.WindowFast, (float value) => frmConfirm.Y = (int)value, () => { if (frmBack.Visible) mainAnimator.Animations.Remove(frmBack.HideAnimation); else frmBack.Show(mainAnimator); }),
                HideAnimation = new NumberAnimation(0, -1 * (int)Offsets.DialogWindowTop, (int)AnimLengths.WindowFast, (float value) => frmConfirm.Y = (int)value, () => frmBack.Hide(mainAnimator)),
            });
            frmConfirm.AddChild(new Label("Вы уверены", 30, Color.Black, 0, 7, 0.5f, 0.0f, true));
            // The confirmation text starts empty.
            lblTextFrmConfirm = frmConfirm.AddChild(new Label("", 20, Color.Black, 0, 50, 0.5f, 0.0f, true));
            // The window is hidden before the result is set, so code resumed by the awaiting task
            // sees the confirm window already closing. No result is set when no
            // confirmation is pending, or when a second press reaches the closing window.
            frmConfirm.AddChild(new Button((Button btn, bool isTouch) => { frmConfirm.Hide(mainAnimator); taskConfirm?.TrySetResult(true); }, Keys.Enter, 15, -10, (int)Offsets.ButtonWidthMainMenu, 45, 0f, 1f, true))
                .AddChild(new Label("Да", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Mirrors the Yes button with a false result, bound to Escape and anchored
            // bottom-right.
            frmConfirm.AddChild(new Button((Button btn, bool isTouch) => { frmConfirm.Hide(mainAnimator); taskConfirm?.TrySetResult(false); }, Keys.Escape, -15, -10, (int)Offsets.ButtonWidthMainMenu, 45, 1f, 1f, true))
                .AddChild(new Label("Нет", 20, Color.Black, 0, 0, 0.5f, 0.5f, true));
            // Theme and localization run last, once every widget has been added under
            // MainContainer.
            MainContainer.ApplyTheme(defaultTheme);
            MainContainer.ApplyLocalization(localize);
            // backTheme is applied after the container-wide call, so even if that call reaches
            // frmBack, frmBack ends up with backTheme.
            frmBack.ApplyTheme(backTheme);
        }
    }
}

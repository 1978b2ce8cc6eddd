/*
 * Handles game setup and the shared helpers used around a match. RandomizeUnits, RandomizeSpells
 * and RandomizeBuildings draw random picks from lists of names without replacement; the first two
 * spread the picks over cost tiers 1–3 using the unitPrms and spells dictionaries and the shared
 * rnd. SetSpells and SetUnits build the local player's button bars, and the click and focus
 * handlers map each button back to the same position in plrs[0]'s lists. Initialize builds
 * textures, difficulty conditions, the sorted AllUnitsList, stars and the sun, and then starts a
 * battle or a new profile. StartPreGame fills the selection screens before a match, and StartAgain
 * resets both players, places heroes, castles and buildings, and switches the state to InGame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonoInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DarkKingdomCore
{
    /// <summary>
    /// Главный класс
    /// </summary>
    public partial class MyGame
    {

        ///-------------------
        /// Основные общие функции
        ///-------------------

        /// <summary>
        /// Перемешивание существ
        /// </summary>
        /// <param name="ucnt">Количество выбираемых существ</param>
        /// <param name="uList">Список доступных существ</param>
        /// <param name="specialhero">Первому существу в списке выбирается именно такой тип</param>
        /// <returns>Список случайно выбранных существ из указанного списка</returns>
        public List<string> RandomizeUnits(int ucnt, List<string> uList, bool specialhero)
        {
            // This stays empty and is returned as is when ucnt is zero or negative.
            List<string> tlist = new();
            if (ucnt > 0)
            {
                List<string> low = new(), med = new(), high = new();
                int lcheck = 0;
                List<string> unitsRandomed = new(), specialsRandomed = new();
                // With specialhero set, heroic units go into their own pool so that one can fill
                // the first slot. Otherwise every unit goes into the regular pool.
                foreach (var u in uList)
                {
                    if (specialhero)
                    {
                        if (unitPrms[u].isHeroic)
                        {
                            specialsRandomed.Add(u);
                        }
                        else
                        {
                            unitsRandomed.Add(u);
                        }
                    }
                    else
                    {
                        unitsRandomed.Add(u);
                    }
                }
                // One heroic unit is drawn uniformly and uses up one of the requested slots. If
                // there are no heroic candidates, every slot goes to the regular tiers.
                if (specialhero && specialsRandomed.Count > 0)
                {
                    tlist.Add(specialsRandomed[rnd.Next(specialsRandomed.Count)]);
                    ucnt = ucnt - 1;
                }
                // Regular units are sorted into tier buckets. Units of a tier outside 1–3 are
                // never picked, but lcheck still counts them.
                foreach (var u in unitsRandomed)
                {
                    switch (unitPrms[u].Cost.Tier)
                    {
                        case 1:
                            low.Add(u);
                            break;
                        case 2:
                            med.Add(u);
                            break;
                        case 3:
                            high.Add(u);
                            break;
                        default:
                            break;
                    }
                    lcheck++;
                }
                // This caps the request at the number of regular candidates, so the slot split
                // below never asks for more than exist.
                if (lcheck < ucnt)
                {
                    ucnt = lcheck;
                }
                // One slot, if any is left, is reserved for the high tier; the rest splits with mid
                // getting the floor of half and low the remainder. Example: ucnt 6 gives high 1,
                // mid 2, low 3; ucnt 1 gives high 1, mid 0, low 0; ucnt 0 gives nothing.
                int highcur = Math.Min(ucnt, 1), medcur = (ucnt - highcur) / 2;
                int locur = ucnt - medcur - highcur;
                // When the single slot goes to high, mid also gets one slot if any mid unit
                // exists. A request for one unit can therefore return both a high and a mid unit.
                if (locur == 0 && medcur == 0 && highcur > 0 && med.Count > 0)
                {
                    medcur = 1;
                }
                // Each pick is removed from its bucket, so no unit appears twice.
                while (highcur > 0 && high.Count > 0) // Берем высших существ
                {
                    int ind = rnd.Next(high.Count);
                    tlist.Add(high[ind]);
                    high.RemoveAt(ind);
                    highcur--;
                }
                // High slots that could not be filled pass to low. Example: one high slot with an
                // empty high bucket raises locur by one.
                locur += highcur;
                while (locur > 0 && low.Count > 0) // Берем низших существ
                {
                    int ind = rnd.Next(low.Count);
                    tlist.Add(low[ind]);
                    low.RemoveAt(ind);
                    locur--;
                }
                // Low slots left unfilled pass to mid. Mid is the last bucket, so any slot it
                // cannot fill is dropped, and the result can be shorter than ucnt.
                medcur += locur;
                while (medcur > 0 && med.Count > 0) // Берем средних существ
                {
                    int ind = rnd.Next(med.Count);
                    tlist.Add(med[ind]);
                    med.RemoveAt(ind);
                    medcur--;
                }
                // The returned order comes from SortUnitsLists, not from the order of the draws.
                tlist = SortUnitsLists(tlist);
            }
            return tlist;
        }

        /// <summary>
        /// Случайный подбор заклинаний
        /// </summary>
        /// <param name="sCnt">Число выбираемых заклинаний</param>
        /// <param name="sList">Список доступных заклинаний</param>
        /// <returns>Список случайно выбранных заклинаний</returns>
        public List<string> RandomizeSpells(int sCnt, List<string> sList)
        {
            List<string> tlist = new();
            // A non-positive count returns an empty list.
            if (sCnt > 0)
            {
                List<string> low = new(), med = new(), high = new();
                foreach (var s in sList)
                {
                    // Spells whose tier is outside 1–3 are never chosen.
                    switch (spells[s].Cost.Tier)
                    {
                        case 1:
                            low.Add(s);
                            break;
                        case 2:
                            med.Add(s);
                            break;
                        case 3:
                            high.Add(s);
                            break;
                        default:
                            break;
                    }
                }
                // High and mid each take the floor of a third, and low takes the remainder.
                // Example: sCnt 7 gives high 2, mid 2, low 3. sCnt 2 gives high 0, mid 0, low 2.
                int highcur = sCnt / 3, medcur = sCnt / 3, locur = sCnt - medcur - highcur;
                while (locur > 0 && low.Count > 0) // Берем только низких треть
                {
                    int ind = rnd.Next(low.Count);
                    tlist.Add(low[ind]);
                    low.RemoveAt(ind);
                    locur--;
                }
                // Here the overflow moves upward, low to mid to high, which is the opposite
                // direction from RandomizeUnits. Slots the high bucket cannot fill are dropped.
                medcur += locur;
                while (medcur > 0 && med.Count > 0) // Берем только средних треть
                {
                    int ind = rnd.Next(med.Count);
                    tlist.Add(med[ind]);
                    med.RemoveAt(ind);
                    medcur--;
                }
                highcur += medcur;
                while (highcur > 0 && high.Count > 0) // Берем только высоких треть
                {
                    int ind = rnd.Next(high.Count);
                    tlist.Add(high[ind]);
                    high.RemoveAt(ind);
                    highcur--;
                }
                // The result is reordered by SortSpellsLists before it is returned.
                tlist = SortSpellsLists(tlist);
            }
            return tlist;
        }

        /// <summary>
        /// Случайный подбор улучшений
        /// </summary>
        /// <param name="bCnt">Число выбираемых улучшений</param>
        /// <param name="bList">Список доступных улучшений</param>
        /// <returns>Список случайно выбранных улучшений</returns>
        public List<string> RandomizeBuildings(int bCnt, List<string> bList)
        {
            List<string> tlist = new();
            if (bCnt > 0)
            {
                // Picks are removed from a copy, so the caller's bList keeps all its entries. The
                // result has at most bList.Count items and keeps the order of the draws, with no
                // sorting.
                List<string> pool = new();
                pool.AddRange(bList);
                while (bCnt > 0 && pool.Count > 0)
                {
                    int ind = rnd.Next(pool.Count);
                    tlist.Add(pool[ind]);
                    pool.RemoveAt(ind);
                    bCnt--;
                }
            }
            return tlist;
        }

        /// <summary>
        /// Обработка нажатия на кнопку заклинания
        /// </summary>
        /// <param name="btn">Кнопка</param>
        /// <param name="isTouch">Было ли касание</param>
        public void btnSpell_Clicked(Button btn, bool isTouch)
        {
            // The button index doubles as the index into spellsList and spellsRchrg, so buttons
            // must stay in the same order as the list.
            int ind = cSpells.Children.IndexOf(btn);
            // A spell reacts only when its recharge entry is exactly zero.
            if (plrs[0].spellsRchrg[ind]==0)
            {
                // Unit-targeted spells store the spell name and enter spell mode so a target can
                // be chosen next. Other spells are cast at once through DoGlobalSpells.
                if (spells[plrs[0].spellsList[ind]].Target == Spell.TargetType.Unit)
                {
                    inSpellMode = true;
                    spellName = plrs[0].spellsList[ind];
                }
                else
                {
                    DoGlobalSpells(plrs[0].spellsList[ind]);
                }
            }
        }

        /// <summary>
        /// Обработка фокуса на кнопке заклинания
        /// </summary>
        /// <param name="btn">Кнопка</param>
        /// <param name="isTouch">Было ли на экран</param>
        public void btnSpell_Focused(Button btn, bool isTouch)
        {
            // This uses the same mapping from button index to spell index as btnSpell_Clicked.
            int ind = cSpells.Children.IndexOf(btn);
            Spell sp = spells[plrs[0].spellsList[ind]];
            ShowMoreInfo(sp.Cost, true, new Point(), localize.GetString(sp.Name), localize.GetString(sp.School, sp.Cost.Tier), sp.Description);
        }

        /// <summary>
        /// Настройка кнопок заклинаний
        /// </summary>
        public void SetSpells()
        {
            // cSpells is cleared only in this branch. With an empty spell list, the selection
            // button is disabled and the existing children are left in place.
            if (plrs[0].spellsList.Count > 0)
            {
                cSpells.Children.Clear();
                // Buttons are 60 px wide and placed 70 px apart, with an extra 7 px gap at each
                // tier change. Example: tiers 1, 1, 2 give X positions 0, 70 and 147.
                int hinterval = 0;
                int lasttier = spells[plrs[0].spellsList[0]].Cost.Tier;
                for (int i = 0; i < plrs[0].spellsList.Count; i++)
                {
                    if (spells[plrs[0].spellsList[i]].Cost.Tier != lasttier)
                    {
                        hinterval += 7;
                        lasttier = spells[plrs[0].spellsList[i]].Cost.Tier;
                    }
                    // numKeys[i] supplies the hotkey, so numKeys needs at least as many entries as
                    // there are spells.
                    Button btn = cSpells.AddChild(new Button(btnSpell_Clicked, btnSpell_Focused, numKeys[i], i * (60 + 10) + hinterval, 0, 60, 60, 0f, 0.5f, true));
                    btn.AddChild<Picture>(new(new Appearance(sprites["spells_icons"], spells[plrs[0].spellsList[i]].Img), 0, 0, 60, 60));
                    btn.AddChild(new Progress(0, 0, 0, 0, 60, 60));
                    // One zero recharge entry is appended per button. Indices line up with the
                    // buttons only if spellsRchrg was empty before this loop.
                    plrs[0].spellsRchrg.Add(0f);
                }
                cSpells.ApplyTheme(defaultTheme); // Применяем тему к кнопкам
                // The bar is as wide as the right edge of its last button.
                cSpells.W = cSpells.Children.Last().Right;
                btnSelectSpells.IsDisabled = false;
            }
            else
            {
                btnSelectSpells.IsDisabled = true;
            }
        }

        /// <summary>
        /// Инициализация достижений
        /// </summary>
        public void CreateAchievements()
        {
            // Each achievement pairs an id with an icon from a sprite sheet and a reward string.
            achivs.Add("Startpath", new Achievement("Startpath", new Appearance(sprites["bonus_icons"], 3), "5crystals"));
            achivs.Add("Alittleharder", new Achievement("Alittleharder", new Appearance(sprites["medium_icons"], 11), "10crystals"));
            achivs.Add("Gentleleader", new Achievement("Gentleleader", new Appearance(sprites["bonus_icons"], 8), "25crystals"));
            achivs.Add("Truemage", new Achievement("Truemage", new Appearance(sprites["bonus_icons"], 1), "25crystals"));
            achivs.Add("Openeditor", new Achievement("Openeditor", new Appearance(sprites["big_icons"], 2), "1unit"));
            achivs.Add("Shamecheaters", new Achievement("Shamecheaters", new Appearance(sprites["bonus_icons"], 7), "1unit"));
            achivs.Add("Firstpurchase", new Achievement("Firstpurchase", new Appearance(sprites["bonus_icons"], 0), "1unit"));
        }

        /// <summary>
        /// Инициализация покупок
        /// </summary>
        public void CreatePurchases()
        {
            purchases.Add("Buster1T", new Purchase("Buster1T", new Appearance(sprites["purchase_icons"], 2), 5));
            purchases.Add("Buster2T", new Purchase("Buster2T", new Appearance(sprites["purchase_icons"], 3), 10));
            purchases.Add("Buster3T", new Purchase("Buster3T", new Appearance(sprites["purchase_icons"], 1), 25));
            purchases.Add("Herobuster", new Purchase("Herobuster", new Appearance(sprites["purchase_icons"], 0), 25));
        }

        /// <summary>
        /// Карусель экранов в меню
        /// </summary>
        /// <param name="frm">Новый показываемый экран</param>
        public void RotateCarousel(Frame frm)
        {
            // A frame that is not in menuCarousel is ignored, and the position stays unchanged.
            int newPos = menuCarousel.IndexOf(frm);
            if (newPos > -1) // Экран найден
            {
                // Moving forward, the old frame slides from 0 to -400 and is hidden when its
                // animation ends, while the new one slides in from 400. The backward branch
                // mirrors this, and the sign of the rate matches the direction of travel.
                if (newPos > curCarouselPos)
                {
                    Frame oldFrm = menuCarousel[curCarouselPos];
                    mainAnimator.AddChild<NumberAnimation>(new(0, -400, -2.5f * 20, delegate (float value) { oldFrm.X = (int)value; }, null, delegate () { oldFrm.Visible = false; })).Begin();
                    frm.Y = 0;
                    frm.Visible = true;
                    mainAnimator.AddChild<NumberAnimation>(new(400, 0, -2.5f * 20, delegate (float value) { frm.X = (int)value; })).Begin();
                }
                else if (newPos < curCarouselPos)
                {
                    Frame oldFrm = menuCarousel[curCarouselPos];
                    mainAnimator.AddChild<NumberAnimation>(new(0, 400, 2.5f * 20, delegate (float value) { oldFrm.X = (int)value; }, null, delegate () { oldFrm.Visible = false; })).Begin();
                    frm.Y = 0;
                    frm.Visible = true;
                    mainAnimator.AddChild<NumberAnimation>(new(-400, 0, 2.5f * 20, delegate (float value) { frm.X = (int)value; })).Begin();
                }
                else
                {
                    // When the frame is already current, it is made visible and slid vertically
                    // back to Y 0 from whichever side it is on.
                    frm.Visible = true;
                    if (frm.Y < 0)
                    {
                        mainAnimator.AddChild<NumberAnimation>(new(frm.Y, 0, 2.5f * 20, delegate (float value) { frm.Y = (int)value; })).Begin();
                    }
                    else if (frm.Y > 0)
                    {
                        mainAnimator.AddChild<NumberAnimation>(new(frm.Y, 0, -2.5f * 20, delegate (float value) { frm.Y = (int)value; })).Begin();
                    }
                }
                curCarouselPos = newPos;
            }
        }

        /// <summary>
        /// Инициализация игры
        /// </summary>
        public void Initialize()
        {
            // Создаем цвета интерфейса
            backFillTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 0, 0, 0, 150);
            // The arguments are red, green, blue and alpha for a single-color texture.
            frmFillTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 190, 190, 190, 220);
            btnFillTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 150, 150, 150, 255);
            btnSelectTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 200, 200, 200, 255);
            btnHlTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 220, 220, 220, 120);
            btnPressedTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 220, 220, 220, 180);
            btnDisabledTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 100, 100, 100, 200);
            prgFillTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 220, 220, 220, 255);
            prgBarTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 140, 140, 140, 255);
            // Спец цвета
            starTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 255, 255, 255, 255);
            healthBarBackTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 255, 255, 255, 180);
            healthBarLifeTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 255, 0, 0, 180);
            healthBarPoisonTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 0, 120, 0, 180);
            healthBarAbilTex = Theme.SolidColorTexture(graphics.GraphicsDevice, 0, 0, 255, 180);
            // Текстуры и пр.
            hor = gameHeight - 30;
            skyrect = new Rectangle(0, 0, gameWidth, hor);
            skytexture = new Texture2D(graphics.GraphicsDevice, 1, hor);
            sunsettexture = new Texture2D(graphics.GraphicsDevice, 1, hor);
            // These registries are filled before CreateInterface runs.
            CreateAchievements();
            CreatePurchases();
            OrderRaces();
            CreateRaceList();
            // Настройка условий
            conds.Add(new MatchCondition("Easy",
                new TimeCost(1000, 20, 1, 0),
                new TimeCost(500, 10, 1, 0),
                50, 25));
            conds.Add(new MatchCondition("Medium",
                new TimeCost(500, 10, 1, 0),
                new TimeCost(500, 10, 1, 0),
                50, 25));
            conds.Add(new MatchCondition("Hard",
                new TimeCost(250, 0, 1, 0),
                new TimeCost(500, 10, 1, 0),
                50, 25));
            // Упорядочиваем существ по возрастанию сложности
            foreach (UnitParameters u in unitPrms.Values)
            {
                // Special units are left out of AllUnitsList, which is the denominator of the
                // unlocked-units percentage.
                if (!u.special)
                {
                    AllUnitsList.Add(u.Name);
                }
            }
            // Each race gets an offset of 4000 times its position in RaceManager's enumeration
            // order.
            Dictionary<string, int> racescost = new();
            int racecurcost = 0;
            foreach (var item in RaceManager.Instance.All)
            {
                racescost.Add(item.Key, racecurcost * 4000);
                racecurcost += 1;
            }
            // The sort key is money, plus tier × 1000, plus the race offset, minus 500 for support
            // units. Example: a tier 2 unit costing 300 in the third race scores 300 + 2000 + 8000
            // = 10300, or 9800 if it is support. Races stay grouped as long as money plus tier
            // stays under 4000.
            AllUnitsList = AllUnitsList.OrderBy(unit => unitPrms[unit].Cost.Money + (unitPrms[unit].support ? -500 : 0) + unitPrms[unit].Cost.Tier * 1000 + racescost[unitPrms[unit].Race]).ToList();
            CreateInterface();
            // Объявляем массив экранов карусели в меню
            menuCarousel = new() { frmBattle, frmProfile };
            // Случайно генерируем звезды
            starsCnt = 88;
            stars = new Vector2[starsCnt];
            for (int i = 0; i < starsCnt; i++)
            {
                // X is anywhere across the screen width. Y = 20 + [0,1) × (hor − 60), so stars
                // fall between 20 and hor − 40.
                stars[i] = new Vector2(rnd.Next(0, gameWidth), (float)(20 + rnd.NextDouble() * (hor - 60)));
            }
            // Параметры солнца
            symbols[0] = new Rectangle(gameWidth - 9, hor - 75, 15, 25);
            symbols[1] = new Rectangle(gameWidth - 34, hor - 54, 15, 25);
            symbols[2] = new Rectangle(-7, hor - 75, 15, 25);
            symbols[3] = new Rectangle(21, hor - 54, 15, 25);
            sunAng = 0;
            // The per-step sun angle is 0.04 degrees converted to radians.
            dAng = 4.0f / 100 * (float)Math.PI / 180;
            // The starting landscape is picked uniformly from the first landsTypesCount values.
            gamelandscape = (LandscapeType)rnd.Next(landsTypesCount);
            gState = GameState.MainMenu;
            Pause = false;
            ChangeLandscape(gamelandscape);
            SetPlayers();
            ResetWorld(sunAng, dAng);
            frmMainMenu.Show(null);
            frmRightMenu.Show(null);
            // Existing profiles go straight to the battle screen. Otherwise a new profile is
            // created first.
            if (ProfileManager.Instance.All.Count > 0)
            {
                StartBattle();
            }
            else
            {
                StartNewProfile();
            }
            // isLoaded is set only after all setup above has finished.
            isLoaded = true;
        }

        /// <summary>
        /// Начало нового профиля
        /// </summary>
        public void StartNewProfile()
        {
            // A profile with default values is appended, and then the race order and race list are
            // rebuilt to include it.
            ProfileManager.Instance.All.Add(new(
                "Новичек",
                0,
                1,
                new(),
                new(),
                new(),
                -1, -1,
                new(),
                0, 3
                ));
            OrderRaces();
            CreateRaceList();
            StartBattle();
            frmBattle.Show(mainAnimator);
            ShowSomeChildren(frmMainMenu, frmRightMenu);
            StartBattle();
        }

        /// <summary>
        /// Показать список дочерних экранов
        /// </summary>
        /// <param name="frms">Список</param>
        public void ShowSomeChildren(params Block[] frms)
        {
            // Each block is shown through the shared mainAnimator.
            foreach (var f in frms)
            {
                f.Show(mainAnimator);
            }
        }

        /// <summary>
        /// Скрыть список дочерних экранов
        /// </summary>
        /// <param name="frms">Список</param>
        public void HideSomeChildren(params Block[] frms)
        {
            foreach (var f in frms)
            {
                // Each block is hidden through the shared mainAnimator.
                f.Hide(mainAnimator);
            }
        }

        /// <summary>
        /// Начало просмотра профиля
        /// </summary>
        public void StartProfile()
        {
            RotateCarousel(frmProfile);
            UpdateProfileInfoLabels();
        }

        /// <summary>
        /// Обновление данных в текстовых полях профиля
        /// </summary>
        public void UpdateProfileInfoLabels()
        {
            // Every value here is read from the profile at curProfile, which must be a valid
            // index.
            lblsfrmProfile[0].Text = "Ник: " + ProfileManager.Instance.All[curProfile].name;
            lblsfrmProfile[1].Text = "Сложность: " + localize.GetString(conds[ProfileManager.Instance.All[curProfile].difficult].name);
            int matches = 0;
            string mostplayedrace = "";
            int maxplays = 0;
            // Wins are summed over the keys of racesPlays, so racesWins must hold each of those
            // keys. The favourite race needs a strictly larger play count, so ties keep the first
            // race found and races with no plays are never picked.
            foreach (string item in ProfileManager.Instance.All[curProfile].racesPlays.Keys)
            {
                matches += ProfileManager.Instance.All[curProfile].racesWins[item];
                if (maxplays < ProfileManager.Instance.All[curProfile].racesPlays[item])
                {
                    maxplays = ProfileManager.Instance.All[curProfile].racesPlays[item];
                    mostplayedrace = item;
                }
            }
            lblsfrmProfile[2].Text = string.Format("Побед: {0}", matches);
            // The percentage is shown unrounded; AllUnitsList must be non-empty or the division
            // yields infinity or NaN.
            lblsfrmProfile[3].Text = string.Format("Открыто {0}% существ", (double)(100 * ProfileManager.Instance.All[curProfile].units.Count) / AllUnitsList.Count);
            int achunl = 0;
            foreach (string item in ProfileManager.Instance.All[curProfile].achivs.Keys)
            {
                if (ProfileManager.Instance.All[curProfile].achivs[item] == "")
                {
                    achunl++;
                }
            }
            // The percentage is taken over all registered achievements, so achivs must not be
            // empty.
            lblsfrmProfile[4].Text = string.Format("Открыто {0}% достижений", (double)(100 * achunl) / achivs.Count);
            lblsfrmProfile[6].Text = "Ник: " + ProfileManager.Instance.All[curProfile].name;
            lblsfrmProfile[7].Text = "Ник: " + ProfileManager.Instance.All[curProfile].name;
            if (!string.IsNullOrEmpty(mostplayedrace))
            {
                lblsfrmProfile[5].Text = string.Format("Любимая фракция: {0}", localize.GetString(mostplayedrace));
            }
            else
            {
                lblsfrmProfile[5].Text = "Любимая фракция: -";
            }
            // A stored value of -1 means no record yet and is shown as "-". The same rule applies
            // to maxkills below.
            if (ProfileManager.Instance.All[curProfile].minvictims == -1)
            {
                lblsfrmProfile[6].Text = "Минимум потерь: -";
            }
            else
            {
                lblsfrmProfile[6].Text = string.Format("Минимум потерь: {0}", ProfileManager.Instance.All[curProfile].minvictims);
            }
            if (ProfileManager.Instance.All[curProfile].maxkills == -1)
            {
                lblsfrmProfile[7].Text = "Максимум убийств: -";
            }
            else
            {
                lblsfrmProfile[7].Text = string.Format("Максимум убийств: {0}", ProfileManager.Instance.All[curProfile].maxkills);
            }
        }

        /// <summary>
        /// Сброс мира
        /// </summary>
        /// <param name="sunPos">Позиция солнца</param>
        /// <param name="sunV">Скорость солнца</param>
        public void ResetWorld(float sunPos, float sunV)
        {
            // Clouds are rebuilt on every reset rather than carried over.
            cloudpars.Clear();
            // The sine and cosine of the step angle and of the start angle are computed once here
            // and kept in fields.
            snD = (float)Math.Sin(sunV);
            csD = (float)Math.Cos(sunV);
            snS = (float)Math.Sin(sunPos);
            csS = (float)Math.Cos(sunPos);
            // Four clouds are made. Each starts 100–199 px left of the screen at height hor − 200
            // − 40i, with a random sprite frame from 2 to 5 and a speed between 0.2 and 0.6.
            for (int i = 0; i <= 3; i++)
            {
                cloudpars.Add(new ImageParticle(new Appearance(sprites["world"], rnd.Next(2, 6)),
                    -100 - rnd.Next(100), hor - 200 - i * 40, 0.2f + ((float)rnd.NextDouble()) * 0.4f, 0, -1, false));
            }
        }

        /// <summary>
        /// Обработка нажатия на кнопку существа
        /// </summary>
        /// <param name="btn">Кнопка</param>
        /// <param name="isTouch">Было ли касание</param>
        public void btnUnit_Clicked(Button btn, bool isTouch)
        {
            // A linear search finds the button's index, which matches plrs[0].unitsList because
            // SetUnits adds the buttons in list order.
            for (int i = 0; i < cUnits.Children.Count; i++)
            {
                if (cUnits.Children[i] == btn)
                {
                    TryAddToQueueUnit(plrs[0], plrs[0].unitsList[i]);
                }
            }
        }

        /// <summary>
        /// Обработка фокуса на кнопке существа
        /// </summary>
        /// <param name="btn">Кнопка</param>
        /// <param name="isTouch">Было ли на экран</param>
        public void btnUnit_Focused(Button btn, bool isTouch)
        {
            for (int i = 0; i < cUnits.Children.Count; i++)
            {
                if (cUnits.Children[i] == btn)
                {
                    // The info panel is anchored at the button's bottom-right corner. That corner
                    // is converted to unscaled coordinates by dividing by the container's scale.
                    ShowUnitInfo(unitPrms[plrs[0].unitsList[i]], 0, true, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)));
                }
            }
        }

        /// <summary>
        /// Настройка кнопок существа
        /// </summary>
        public void SetUnits()
        {
            // Unlike SetSpells, this always clears the bar, so an empty unit list leaves no
            // buttons.
            cUnits.Children.Clear();
            if (plrs[0].unitsList.Count > 0)
            {
                int hinterval = 0;
                int lasttier = unitPrms[plrs[0].unitsList[0]].Cost.Tier;
                for (int i = 0; i < plrs[0].unitsList.Count; i++)
                {
                    // Buttons are spaced 65 px apart. A 7 px gap is added at each tier change and
                    // also before any unit whose abilities contain "Target".
                    if (unitPrms[plrs[0].unitsList[i]].Cost.Tier != lasttier || unitPrms[plrs[0].unitsList[i]].AbsContains("Target"))
                    {
                        hinterval += 7;
                        lasttier = unitPrms[plrs[0].unitsList[i]].Cost.Tier;
                    }
                    cUnits.AddChild(new Button(btnUnit_Clicked, btnUnit_Focused, numKeys[i], i * (60 + 5) + hinterval, 0, 60, 60, 0f, 0.5f, true)).AddChild<Picture>(new(unitPrms[plrs[0].unitsList[i]].iconApp, 0, 0, 60, 60));
                    cUnits.W = cUnits.Children.Last().Right;
                }
                cUnits.ApplyTheme(defaultTheme); // Применяем тему к кнопкам
            }
        }

        /// <summary>
        /// Начинается игра
        /// </summary>
        public void StartAgain()
        {
            // Сбрасываем игроков
            plrs[0].Reset(conds[ProfileManager.Instance.All[curProfile].difficult]);
            plrs[1].Reset(conds[ProfileManager.Instance.All[curProfile].difficult]);
            pctTierFrmResources.spriteRef = unitPrms["Tier_2"].iconApp;
            // Очищаем все существующие объекты
            ammos.Clear();
            units.Clear();
            pars.Clear();
            deathlist.Clear();
            bornList.Clear();
            // Небольшие операции
            frmProduction.Hide(mainAnimator);
            UpdateQueue();
            // Сбрасываем юнитов
            int curInd = 0;
            // Standard and Defence matches give the local player a castle or hero at the left
            // edge, while Offence leaves player 0 with none. curInd tracks the index of the unit
            // just added so that heroUnit points at the right one.
            if (gType == GameType.StandartGT || gType == GameType.DefenceGT)
            {
                if (plrs[0].hero == "Castle")
                {
                    // The castle gets its sprite from castleFileName with "2" appended and a
                    // custom hit rectangle.
                    units.Add(new Unit(this, us2 - 1, 1, 0, unitPrms["Castle"]));
                    units[curInd].parameters.spriteName = plrs[0].castleFileName + "2";
                    units[curInd].parameters.rect = new Rectangle(-15, -60, 50, 63);
                    plrs[curInd].baseX = us2;
                }
                else
                {
                    units.Add(new Unit(this, unitSize - 1, 1, 0, unitPrms[plrs[0].hero]));
                    plrs[0].baseX = -us2;
                }
                plrs[0].heroUnit = units[curInd];
                curInd++;
            }
            else
            {
                plrs[0].hero = "";
                plrs[0].baseX = -unitSize;
                plrs[0].heroUnit = null;
            }
            // This mirrors the block above for player 1 at the right edge, facing direction -1.
            if (gType == GameType.StandartGT || gType == GameType.OffenceGT)
            {
                if (plrs[1].hero == "Castle")
                {
                    units.Add(new Unit(this, gameWidth - us2 + 1, -1, 1, unitPrms["Castle"]));
                    units[curInd].parameters.spriteName = plrs[1].castleFileName + "2";
                    units[curInd].parameters.imgx = -20;
                    units[curInd].parameters.rect = new Rectangle(-35, -59, 50, 63);
                    plrs[1].baseX = gameWidth - us2;
                }
                else
                {
                    units.Add(new Unit(this, gameWidth - unitSize + 1, -1, 1, unitPrms[plrs[1].hero]));
                    plrs[1].baseX = gameWidth + us2;
                }
                plrs[1].heroUnit = units[curInd];
                curInd++;
            }
            else
            {
                plrs[1].hero = "";
                plrs[1].baseX = gameWidth + unitSize;
                plrs[1].heroUnit = null;
            }
            // Назначаем начальные объекты
            curM = plrs[0].res.Money;
            curD = plrs[0].res.Death;
            selU = null;
            SetUnits();
            SetSpells();
            // Генерируем новый мир
            if (gType == GameType.DefenceGT)
            {
                ResetWorld((float)Math.PI, dAng / 3);
            }
            else if (gType == GameType.OffenceGT)
            {
                ResetWorld(0, dAng / 3);
            }
            else
            {
                ResetWorld(sunAng, dAng);
            }
            // The side without a hero or castle in Defence or Offence starts with double money and
            // double death resources.
            if (gType == GameType.DefenceGT)
            {
                plrs[1].res.Money *= 2;
                plrs[1].res.Death *= 2;
            }
            if (gType == GameType.OffenceGT)
            {
                plrs[0].res.Money *= 2;
                plrs[0].res.Death *= 2;
            }
            // Towers go a sixth of the width from the centre toward the owner's side. Other
            // buildings are spaced evenly from there toward us2. Example: width 900, us2 50 and
            // two buildings give a step of 250/3 = 83, so the left side places them at 217 and
            // 134.
            foreach (Player p in plrs)
            {
                List<string> buildsOut = new();
                foreach (var b in p.bonusList)
                {
                    if (b == "Tower")
                    {
                        units.Add(new Unit(this, gameWidth / 2 - p.moveside * gameWidth / 6, p.moveside, p.id, unitPrms["Tower"]));
                    }
                    else
                    {
                        buildsOut.Add(b);
                    }
                }
                for (int i = 0; i < buildsOut.Count; i++)
                {
                    Unit u = new Unit(this, gameWidth / 2 - p.moveside * gameWidth / 6 - p.moveside * (gameWidth / 3 - us2) / (buildsOut.Count + 1) * (i + 1), p.moveside, p.id, unitPrms[buildsOut[i]]);
                    units.Add(u);
                }
            }
            // The match begins only after every unit has been placed.
            gState = GameState.InGame;
            Pause = false;
        }

        /// <summary>
        /// Настройка всего перед началом игры
        /// </summary>
        public void StartPreGame()
        {
            // Временные списки для выбора пользователем войск, заклинаний и улучшений (все настраивается для локального игрока)
            unitsPreGame.Clear();
            spellsPreGame.Clear();
            // Выбор рассы и типа сражения
            gType = modeSwitcherFrmBattle.Current == 0 ? (GameType)rnd.Next(1, 5) : (GameType)modeSwitcherFrmBattle.Current;
            // For "Random", index 0 of the race list is never drawn. The race's name is then taken
            // from RaceManager.
            plrs[0].race = races1[races1SwitcherFrmBattle.Current] == "Random" ? RaceManager.Instance.All[races1[rnd.Next(1, races1.Count)]].name : races1[races1SwitcherFrmBattle.Current];
            plrs[1].race = races2[races2SwitcherFrmBattle.Current] == "Random" ? RaceManager.Instance.All[races2[rnd.Next(1, races2.Count)]].name : races2[races2SwitcherFrmBattle.Current];
            // Определяем символы заклинаний для рас
            plrs[0].symb = RaceManager.Instance.All[plrs[0].race].symb;
            plrs[1].symb = RaceManager.Instance.All[plrs[1].race].symb;
            // Перечисляем только те войска, которые есть у выбранных рас
            if (RaceManager.Instance.All[plrs[0].race].custom)
            {
                foreach (var item in new List<string>())
                {
                    unitsPreGame.Add(item);
                }
            }
            else
            {
                // A non-custom race gets every non-special unit that belongs to it, sorted by
                // SortUnitsLists.
                foreach (UnitParameters u in unitPrms.Values)
                {
                    if (u.Race == plrs[0].race && !u.special)
                    {
                        unitsPreGame.Add(u.Name);
                    }
                }
                unitsPreGame = SortUnitsLists(unitsPreGame);
            }
            // plrs[0].unitsList and unitsPreGame are the same list object after this assignment,
            // and the same holds for the spell list below.
            plrs[0].unitsList = unitsPreGame;
            lblVsPreGame.Text = localize.GetString(plrs[0].race) + " VS " + localize.GetString(plrs[1].race); // Выбранные расы подписаны
            // Перечисляем все заклинания
            foreach (Spell s in spells.Values)
            {
                spellsPreGame.Add(s.Name);
            }
            spellsPreGame = SortSpellsLists(spellsPreGame);
            // Присоединяем начальные улучшения
            plrs[0].spellsList = spellsPreGame;
            plrs[0].bonusList.Clear();
            plrs[1].bonusList.Clear();
            // Both players start from the same startBuildingsList.
            plrs[0].bonusList.AddRange(startBuildingsList);
            plrs[1].bonusList.AddRange(startBuildingsList);
            // Заполняем все списки кнопками юнитов, заклинаний и улучшений
            cUnitsPreGame.Children.Clear();
            foreach (string u in unitsPreGame)
            {
                cUnitsPreGame.AddChild(new Button(
                    btnUnitPreGame_Clicked,
                    btnUnitPreGame_Focused,
                    5, 5, 45, 45, 0f, 0f))
                    .AddChild<Picture>(new(unitPrms[u].iconApp, 0, 0, 45, 45));
            }
            cUnitsPreGame.ApplyTheme(defaultTheme); // Применяем тему к кнопкам
            cSpellsPreGame.Children.Clear();
            foreach (string s in spellsPreGame)
            {
                cSpellsPreGame.AddChild(new Button(
                    btnSpellsPreGame_Clicked,
                    btnSpellsPreGame_Focused,
                    5, 5, 45, 45, 0f, 0f))
                    .AddChild<Picture>(new(new(sprites["spells_icons"], spells[s].Img), 0, 0, 45, 45));
            }
            cSpellsPreGame.ApplyTheme(defaultTheme); // Применяем тему к кнопкам
            cBuildingsPreGame.Children.Clear();
            foreach (string b in startBuildingsList)
            {
                cBuildingsPreGame.AddChild(new Button(
                    btnBuildingPreGame_Clicked,
                    btnBuildingPreGame_Focused,
                    5, 5, 45, 45, 0f, 0f))
                    .AddChild<Picture>(new(unitPrms[b].iconApp, 0, 0, 45, 45));
            }
            cBuildingsPreGame.ApplyTheme(defaultTheme); // Применяем тему к кнопкам
            // Заполняем список выбранных кнопками юнитов, заклинаний и улучшений 
            cSelectedPreGame.Children.Clear();
            // preGameSlotCnt empty slots are created, each showing the theme's empty texture.
            for (int i = 0; i < preGameSlotCnt; i++)
            {
                cSelectedPreGame.AddChild(new Button(
                    btnSelectedPreGame_Clicked,
                    btnSelectedPreGame_Focused,
                    5, 5, 45, 45, 0f, 0.5f, true))
                    .AddChild<Picture>(new(defaultTheme.EmptyTexture, 0, 0, 45, 45, 0.5f, 0.5f));
            }
            cSelectedPreGame.ApplyTheme(defaultTheme); // Применяем тему к кнопкам
            // Previous selections are discarded so the new screen starts empty.
            preGameUnits.Clear();
            preGameSpells.Clear();
            preGameBonus.Clear();
            cUnitsPreGame.Visible = true;
            frmPreGame.Show(mainAnimator);
            // A simulated click opens the units tab before SetPreGameLists lays out the lists.
            btnUnitsPreGame.Click(0, 0, false);
            SetPreGameLists();
        }
    }
}

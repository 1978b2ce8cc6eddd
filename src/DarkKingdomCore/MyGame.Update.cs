/*
 * Runs one update of the battle and menus, and fills the shared help popup. Update first handles
 * input: the mouse release edge, one touch gesture, held touches and keys. It then shows hover
 * info and eases the displayed resource counters, and returns early when paused. Otherwise it
 * resets per-player bonuses and advances units, spell recharges, income, production queues, AI
 * ticks, projectiles, particles and clouds, then rotates the snS/csS pair and checks the end
 * conditions. EndOfBattle records race statistics and fills the result dialog, and
 * ClearVarsAndCalcEarned later empties battle state and moves pending unlocks into the current
 * profile. ShowUnitInfo and ShowMoreInfo write the same help form, which Update hides at the start
 * of every call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonoInterface;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace DarkKingdomCore
{
    public partial class MyGame
    {
        public void Update()
        {
            // The animator is advanced before any input is read, so it still runs on paused
            // updates.
            mainAnimator.Do();

            // The help form is hidden on every update and shown again only if a hover or a
            // selection below calls ShowUnitInfo in this same update, so it disappears as soon as
            // nothing is under the cursor.
            frmHelp.Visible = false;
            MouseState mstate = Mouse.GetState();
            // A click fires on the release edge: the button is released now but was pressed in the
            // stored previous state. Holding the button fires nothing, and each press fires
            // exactly once.
            if (mstate.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed)
            {
                MouseClicked(new Vector2(mstate.Position.X, mstate.Position.Y), false);
            }
            // The state must be stored after the edge test; storing it first would make the
            // previous and current states equal and no click would ever register.
            oldMouseState = mstate;
            // While the production form is open, child 2 of every production button is hidden on
            // each update.
            if (frmProduction.Visible)
            {
                foreach (Button btn in btnsProduction)
                {
                    btn.Children[2].Visible = false;
                }
            }

            // At most one gesture is read per update, so any further queued gestures wait for
            // later calls; only taps are turned into clicks, with the second argument true to mark
            // touch input.
            if (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();
                if (gesture.GestureType == GestureType.Tap)
                {
                    MouseClicked(new Vector2(gesture.Position.X, gesture.Position.Y), true);
                }
            }
            // Highlighting always follows the mouse position, even when the input came from touch.
            MainContainer.HighlightButton(mstate.X, mstate.Y, mstate.LeftButton == ButtonState.Pressed);
            List<TouchLocation> touches = new List<TouchLocation>(TouchPanel.GetState());
            if (touches.Count > 0)
            {
                // Only the first touch that is pressed or moving triggers tap-and-hold; the break
                // ignores any other fingers in this update.
                foreach (TouchLocation touch in touches)
                {
                    if (touch.State == TouchLocationState.Pressed || touch.State == TouchLocationState.Moved)
                    {
                        MainContainer.TapAndHoldButton((int)touch.Position.X, (int)touch.Position.Y);
                        break;
                    }
                }
            }
            if (gState == GameState.InGame)
            {
                // Hover test against each unit's rectangle, placed horizontally at u.x and
                // vertically at hor; the comparisons are strict, so a cursor exactly on an edge
                // does not count.
                foreach (Unit u in units)
                {
                    if (u.x + u.parameters.rect.Right > mstate.X && mstate.X > u.x + u.parameters.rect.Left && hor + u.parameters.rect.Bottom > mstate.Y && mstate.Y > hor + u.parameters.rect.Top)
                    {
                        // A unit is described if it belongs to player 0 or lacks the Invisible
                        // ability, so enemy invisible units give no hover info; the break shows
                        // only the first match in list order.
                        if (u.owner == 0 || !(u.AbsContains("Invisible")))
                        {
                            ShowUnitInfo(u.parameters, u.owner, false, null, u);
                            break;
                        }
                    }
                }
                // A selected unit is shown after the hover loop, so its info overwrites any
                // hovered unit's and wins whenever one is selected.
                if (selU != null)
                {
                    ShowUnitInfo(selU.parameters, selU.owner, false, null, selU);
                }
            }
            // CheckKeys runs before oldKeyboardState is overwritten below, so during that call the
            // stored state is still the previous update's.
            Keys key = CheckKeys();
            if (key != Keys.None)
            {
                MainContainer.ClickButton(key);
            }
            oldKeyboardState = Keyboard.GetState();

            if (gState == GameState.InGame)
            {
                // The displayed money curM moves toward the real value in steps of 20 while the
                // gap is over 50 and steps of 5 once it is 50 or less. Example: curM 100 and Money
                // 200 give 120, 140, 160, then 165, 170 and so on up to 200.
                if (curM < plrs[0].res.Money)
                {
                    if (plrs[0].res.Money - curM <= 50)
                    {
                        curM += 5;
                    }
                    else
                    {
                        curM += 20;
                    }
                }
                else if (curM > plrs[0].res.Money)
                {
                    if (curM - plrs[0].res.Money <= 50)
                    {
                        curM -= 5;
                    }
                    else
                    {
                        curM -= 20;
                    }
                }
                // The displayed death resource follows the real one by 1 per update in either
                // direction.
                if (curD < plrs[0].res.Death)
                {
                    curD += 1;
                }
                else if (curD > plrs[0].res.Death)
                {
                    curD -= 1;
                }
                UpdateResources();
            }
            MainContainer.Recalc();
            // Pausing stops here, after input, hover info, counters and UI layout, so menus stay
            // responsive while the simulation, particles, clouds and end checks do not advance.
            if (Pause)
            {
                return;
            }
            // The ability colours switch between dark and light shades depending on the sign of
            // snS.
            if (snS > 0)
            {
                goodAbilClr = Color.DarkBlue;
                poiAbilClr = Color.DarkGreen;
            }
            else
            {
                goodAbilClr = Color.LightBlue;
                poiAbilClr = Color.LightGreen;
            }

            if (gState == GameState.InGame)
            {
                // Per-player modifiers are reset to their base values before DoUnits and before
                // the production and income steps later in this update read prdSpd, moneyIncBonus,
                // magicIncBonus and banned.
                foreach (Player plr in plrs)
                {
                    plr.prdSpd = 1;
                    plr.magicIncBonus = 0;
                    plr.moneyIncBonus = 0;
                    plr.poisonBonus = 0;
                    plr.banned.Clear();
                }
                foreach (Player plr in plrs)
                {
                    // This runs as a second pass after every player's prdSpd has been reset to 1,
                    // so a rush bonus gives production speed 2 for the update.
                    if (plr.rushBonus > 0)
                    {
                        plr.prdSpd *= 2;
                    }
                }
                // machinenum is recounted on every update from units with the Machinery ability;
                // ShowUnitInfo reads it for the Machine_army condition.
                machinenum = 0;
                foreach(Unit u in units)
                {
                    if (u.AbsContains("Machinery"))
                    {
                        machinenum++;
                    }
                }

                DoUnits();

                // Only player 0's spells are recharged here, since this loop also drives the
                // on-screen progress bars of cSpells.
                for (int i = 0; i < plrs[0].spellsList.Count; i++)
                {
                    if (plrs[0].spellsRchrg[i] > 0) //перезарядка способностей
                    {
                        plrs[0].spellsRchrg[i] -= 1;
                        // The bar is refreshed only while time remains; on the update the counter
                        // reaches 0 the bar is left at its last value.
                        if (plrs[0].spellsRchrg[i] > 0)
                        {
                            ((Progress)((Button)cSpells.Children[i]).Children[1]).MaxValue = spells[plrs[0].spellsList[i]].Cost.Time;
                            ((Progress)((Button)cSpells.Children[i]).Children[1]).CurrentValue = plrs[0].spellsRchrg[i];
                        }
                    }
                }
                foreach (Player plr in plrs)
                {
                    // resDelay counts down, and when it is 0 this update pays income and sets it
                    // back to 450. Income therefore arrives every 451 updates.
                    if (plr.resDelay > 0)
                    {
                        plr.resDelay--;
                    }
                    else
                    {
                        // Income grows with tier above 1. Example: startInco 10, ipt 5, Tier 3 and
                        // moneyIncBonus 0 give 10 + 5·2 = 20 money. The magic part of the payment
                        // is only magicIncBonus.
                        int inco = plr.startInco + (plr.ipt * (plr.res.Tier - 1)) + plr.moneyIncBonus;
                        plr.Resources += new TimeCost(inco,plr.magicIncBonus,0,0);
                        if (plr.id == 0)
                        {
                            // The floating income text is shown only for player 0.
                            ShowInfoPar("+"+inco.ToString(), moneyClr, unitSize, hor - 60,true,false);
                        }
                        plr.resDelay = 450;
                    }
                    // Only the head of the queue progresses; prdPrg grows by prdSpd (1, or 2 under
                    // a rush bonus) until it reaches that unit's Cost.Time.
                    if (plr.prdQ.Count > 0)
                    {
                        plr.prdPrg += plr.prdSpd;
                        if (plr.id == 0)
                        {
                            UpdateQueue();
                        }
                        if (plr.prdPrg >= unitPrms[plr.prdQ[0]].Cost.Time)
                        {
                            // A finished unit uses up one rush charge, so rushBonus counts units
                            // produced at double speed.
                            if (plr.rushBonus > 0)
                            {
                                plr.rushBonus--;
                            }
                            // The unit is moved to the ready list before the queue head is
                            // removed, because both calls use index 0 of the queue.
                            AddToReadyUnits(plr, plr.prdQ[0]);
                            RemoveFromQueue(plr.id, 0);
                            if (plr.AI)
                            {
                                // AI players hold finished units until there are at least 3, then
                                // produce the whole batch at once.
                                if (plr.readyUnits.Count >= 3)
                                {
                                    foreach (string name in plr.readyUnits)
                                    {
                                        ProduceUnit(plr.id, name, 0, 0, "", null, false);                                 
                                    }
                                    // The list is cleared only after the loop, since changing a
                                    // List while a foreach is enumerating it throws.
                                    plr.readyUnits.Clear();
                                }
                            }
                        }
                    }
                    if (plr.AI)
                    {                  
                        // curAIVal counts down, so AITick runs once every maxAIVal + 1 updates and
                        // then restarts the countdown.
                        if(plr.curAIVal > 0)
                        {
                            plr.curAIVal--;
                        }
                        else
                        {
                            plr.AITick(this);
                            plr.curAIVal = plr.maxAIVal;
                        }
                    }

                }
                // An index loop is used because shots are removed while iterating; each removal is
                // followed by i-- so the item that moved into slot i is not skipped.
                for (int i = 0; i < ammos.Count; i++)
                {
                    Ammo am = ammos[i];
                    // Position is advanced with the old velocity before homing recomputes vy, so
                    // the new vy takes effect on the next update.
                    am.x += am.vx;
                    am.y += am.vy;
                    am.lifetime--;
                    if (am.target != null)
                    {
                        // framesToTarget is the number of frames the shot needs to cover the
                        // horizontal gap to the target at speed vx. For example, a gap of 100 with
                        // vx 5 gives 20 frames.
                        float framesToTarget = (am.target.x - am.x) / am.vx;
                        if (framesToTarget != 0)
                        {
                            // vy is recomputed every frame, so a homing shot lands 15 px below the
                            // target's top even if the target moves. It solves y + vy·n + ay·n²/2
                            // = aim for n = framesToTarget. Example: aim 40 above the shot, n = 20
                            // and ay = 0.2 give vy = -40/20 - 0.2·20/2 = -4.
                            am.vy = ((hor + am.target.parameters.rect.Top + 15) - am.y) / framesToTarget - am.ay * framesToTarget / 2;
                        }
                        else
                        {
                            // When the shot is level with the target horizontally, the division
                            // above would be by zero, so it just moves upward by 1 per update.
                            am.vy = -1;
                        }
                    }
                    else
                    {
                        // A shot with no target follows a plain ballistic arc with constant
                        // acceleration ay.
                        am.vy += am.ay;
                    }

                    bool removed = false;
                    foreach (Unit u in units)
                    {
                        // A shot hits the first unit in list order whose rectangle contains its
                        // point, edges included, and only if the unit's owner differs from am.plr.
                        if (am.plr != u.owner && u.x + u.parameters.rect.Right >= am.x && am.x >= u.x + u.parameters.rect.Left && hor + u.parameters.rect.Bottom >= am.y && am.y >= hor + u.parameters.rect.Top)
                        {
                            // Agil shots apply OnAgil instead of damage; ordinary shots with an
                            // owner go through OnSuccessfulAttack, and ownerless shots deal raw
                            // damage through Harm. In the owned cases, the Mage ability of the
                            // owner sets the explosion's flag.
                            if (am.agil)
                            {
                                OnAgil(am.owner, u);
                                if (am.explosive)
                                {
                                    Explode(u, am.owner.AbsContains("Mage"));
                                }
                            }
                            else if (am.owner != null)
                            {
                                OnSuccessfulAttack(am.dmg, am.owner, u, am.ignoreArmor);
                                if (am.explosive)
                                {
                                    Explode(u, am.owner.AbsContains("Mage"));
                                }
                            }
                            else
                            {
                                if (am.explosive)
                                {
                                    Explode(u, false);
                                }
                                Harm(u, am.dmg, am.ignoreArmor);
                            }
                            if (am.type == Ammo.AmmoType.Bomb)
                            {
                                // The explosion sprite is offset by 12 in both axes around the hit
                                // point.
                                pars.Add(new ImageParticle(new Appearance(sprites["explode"], 1), am.x - 12, am.y - 12, 0, 0, 20, false));
                            }
                            ammos.RemoveAt(i);
                            i--;
                            removed = true;
                            break;
                        }
                    }
                    // A shot that did not hit a unit is removed once it reaches the line hor, and
                    // a bomb leaves the same explosion there.
                    if (!removed && am.y >= hor)
                    {
                        if (am.type == Ammo.AmmoType.Bomb)
                        {
                            pars.Add(new ImageParticle(new Appearance(sprites["explode"], 1), am.x - 12, am.y - 12, 0, 0, 20, false));
                        }
                        ammos.RemoveAt(i);
                        i--;
                        removed = true;
                    }

                    // Lifetime is tested last and only for shots still in the list, so one shot is
                    // never removed twice in the same pass.
                    if (!removed && am.lifetime <= 0)
                    {
                        ammos.RemoveAt(i);
                        i--;
                    }
                }
            }
            // The loop has no increment because removal already brings the next particle into slot
            // i; i advances only when the current particle stays.
            for (int i = 0; i < pars.Count;)
            {
                Particle pr = pars[i];
                pr.ltime--;
                pr.x += pr.dx;
                pr.y += pr.dy;
                // Velocity is updated after position, so gravity ay affects movement from the next
                // update.
                pr.dy += pr.ay;
                pr.a -= pr.ast;
                // A falling particle that reaches hor - unitSize + 2 is snapped just below that
                // line and stops moving vertically; horizontal motion continues.
                if (pr.dy > 0 && pr.y >= hor - unitSize + 2)
                {
                    pr.y = hor - unitSize + 3;
                    pr.dy = 0;
                }
                // Removal happens only when the countdown lands exactly on 0.
                if (pr.ltime == 0)
                {
                    pars.RemoveAt(i);
                }
                else
                {
                    i++;
                }

            }
            foreach (Particle pr in cloudpars)
            {
                pr.x += pr.dx;
                // Clouds drift right and wrap around to x = -100 once they pass 75 beyond the game
                // width.
                if (pr.x >= gameWidth + 75)
                {
                    pr.x = -1 * 100;
                }
            }
            // The flag makes SetSpells run at most once per update however many times it was
            // requested.
            if (updateSpells)
            {
                SetSpells();
                updateSpells = false;
            }
            // In defence games a positive snS is a win; in offence games a negative snS is a loss.
            // Both checks see the value from before this update's rotation.
            if (gState == GameState.InGame && snS > 0 && gType == GameType.DefenceGT)
            {
                gState = GameState.Win;
            }
            if (gState == GameState.InGame && snS < 0 && gType == GameType.OffenceGT)
            {
                gState = GameState.Lose;
            }
            // The two lines apply the angle-addition formulas, turning the pair (snS, csS) by the
            // step whose sine and cosine are snD and csD. snS is saved first because the csS line
            // needs its value from before the update.
            oldsnS = snS;
            snS = snS * csD + csS * snD;
            csS = csS * csD - oldsnS * snD;
            // This call is skipped on updates that return early while paused.
            if (gState == GameState.Lose || gState == GameState.Win)
            {
                EndOfBattle();
            }
        }

        /// <summary>
        /// Pauses play, opens the result dialog and records one play of player 0's race in the
        /// current profile, plus a win when the state is Win.
        /// </summary>
        public void EndOfBattle()
        {
            _pause = true;
            frmDialog.Show(mainAnimator);
            // For a race already played only its counters are incremented, which assumes racesWins
            // holds a key for it. The first play adds the race to both dictionaries, with a wins
            // count of 1 or 0.
            if (ProfileManager.Instance.All[curProfile].racesPlays.ContainsKey(plrs[0].race))
            {
                ProfileManager.Instance.All[curProfile].racesPlays[plrs[0].race] += 1;
                if (gState == GameState.Win)
                {
                    ProfileManager.Instance.All[curProfile].racesWins[plrs[0].race] += 1;
                }
            }
            else
            {
                ProfileManager.Instance.All[curProfile].racesPlays.Add(plrs[0].race, 1);
                if (gState == GameState.Win)
                {
                    ProfileManager.Instance.All[curProfile].racesWins.Add(plrs[0].race, 1);
                }
                else if (gState == GameState.Lose)
                {
                    ProfileManager.Instance.All[curProfile].racesWins.Add(plrs[0].race, 0);
                }
            }
            switch (gState) 
            {
                case GameState.Win:
                    lblTitlefrmDialog.Text = "Вы победили!";
                    break;
                case GameState.Lose:
                    lblTitlefrmDialog.Text = "Вы проиграли!";
                    break;
            }
            // The result lines show player 0's own losses and player 1's losses.
            lblLine1FrmDialog.Text = $"Ваши потери: {plrs[0].statDeaths}";
            lblLine2FrmDialog.Text = $"Потери противника: {plrs[1].statDeaths}";
        }

        /// <summary>
        /// Fills the help form for a unit type or, when unt is given, for a live unit, marking
        /// stats that differ from the base parameters in unitPrms. Blue and violet show the
        /// direction of each difference. With no pnt, the form goes to a default position near the
        /// top right.
        /// </summary>
        public void ShowUnitInfo(UnitParameters up, int own, bool cstHighlight, Point? pnt = null, Unit unt = null)
        {
            lblUnitNameHelpUnit.Text = localize.GetString(up.Name);
            if (up.Subrace == "")
            {
                lblRaceHelpUnit.Text = localize.GetString(up.Race);
            }
            else
            {
                lblRaceHelpUnit.Text = localize.GetString(up.Race) + " - " + localize.GetString(up.Subrace);
            }
            lblCostMoneyHelpUnit.Text = up.Cost.Money.ToString();
            // The non-short-circuit & still evaluates both sides; the cost turns red only when
            // highlighting is asked for and player 0 cannot afford it.
            if (plrs[0].res.Money < up.Cost.Money & cstHighlight)
            {
                lblCostMoneyHelpUnit.TextColor = Color.Red;
            }
            else
            {
                lblCostMoneyHelpUnit.TextColor = moneyClr;
            }
            if (up.Cost.Death > 0)
            {
                lblCostDeathHelpUnit.Text = up.Cost.Death.ToString();

                if (plrs[0].res.Death < up.Cost.Death & cstHighlight)
                {
                    lblCostDeathHelpUnit.TextColor = Color.Red;
                }
                else
                {
                    lblCostDeathHelpUnit.TextColor = deathClr;
                }
            }
            else
            {
                // The death-cost colour is not reset in this branch, so it keeps its colour from
                // the last call.
                lblCostDeathHelpUnit.Text = "-";
            }
            cBattleParameters.Visible = true;
            Color attackDmgClr = Color.Black;
            Attack attack = up.Attack;
            long range = up.Attack.Range;
            string attackSpeed = localize.GetString($"AttackSpeed{up.Attack.Speed}");
            // A live unit's attack modifier is added to damage and range. The colour shows
            // DarkBlue if any of min, max or range is above the base and DarkViolet if any is
            // below, with the higher case checked first.
            if (unt != null)
            {
                attack += unt.atkMod;
                range += unt.atkMod.Range;
                if (up.Attack.MaxDamage > 0)
                {
                    if (attack.MinDamage > unitPrms[up.Name].Attack.MinDamage || attack.MaxDamage > unitPrms[up.Name].Attack.MaxDamage || range > unitPrms[up.Name].Attack.Range)
                    {
                        attackDmgClr = Color.DarkBlue;
                    }
                    else if (attack.MinDamage < unitPrms[up.Name].Attack.MinDamage || attack.MaxDamage < unitPrms[up.Name].Attack.MaxDamage || range < unitPrms[up.Name].Attack.Range)
                    {
                        attackDmgClr = Color.DarkViolet;
                    }
                }
            }
            lblAttackBasicParams.TextColor = attackDmgClr;
            // A range above 1 picks icon 0, and above 100 the range is shown as infinite. The
            // thresholds use the unmodified range, but the text shows modified values.
            if (up.Attack.Range > 1)
            {
                pctAttackBasicParams.spriteRef = new Appearance(sprites["small_icons"], 0);
                if (up.Attack.MaxDamage > 0)
                {
                    if (up.Attack.Range > 100)
                    {
                        lblAttackBasicParams.Text = $"{attack.MinDamage}-{attack.MaxDamage}, дальность ∞, {attackSpeed}";
                    }
                    else
                    {
                        lblAttackBasicParams.Text = $"{attack.MinDamage}-{attack.MaxDamage}, дальность {range}, {attackSpeed}";
                    }
                }
                else
                {
                    lblAttackBasicParams.Text = "Нет";
                }
            }
            else
            {
                // Melee attacks use icon 1; a negative MaxDamage is shown as not specified, while
                // 0 means no attack.
                pctAttackBasicParams.spriteRef = new Appearance(sprites["small_icons"], 1);
                if (up.Attack.MaxDamage > 0)
                {
                    lblAttackBasicParams.Text = $"{attack.MinDamage}-{attack.MaxDamage}, {attackSpeed}";
                }
                else if(up.Attack.MaxDamage == 0)
                {
                    lblAttackBasicParams.Text = "Нет";
                }
                else
                {
                    lblAttackBasicParams.Text = "Не указана";
                }

            }
            if (unt != null)
            {
                // A live unit shows current/max HP; max HP is coloured against the base value.
                lblsBasicParams[0].Text = $"{unt.hp}/{up.maxhp}";
                if (up.maxhp > unitPrms[up.Name].maxhp)
                {
                    lblsBasicParams[0].TextColor = Color.DarkBlue;
                }
                else if (up.maxhp < unitPrms[up.Name].maxhp)
                {
                    lblsBasicParams[0].TextColor = Color.DarkViolet;
                }
                else
                {
                    lblsBasicParams[0].TextColor = Color.Black;
                }
            }
            else
            {
                if (up.maxhp > 0)
                {
                    lblsBasicParams[0].Text = up.maxhp.ToString();
                    lblsBasicParams[0].TextColor = Color.Black;
                }
                else
                {
                    lblsBasicParams[0].Text = "Не указано";
                    lblsBasicParams[0].TextColor = Color.Black;
                }
            }
            lblsBasicParams[1].Text = localize.GetString(up.Armor);
            // Armor colours compare _armor: a value below the base gives DarkBlue, above gives
            // DarkViolet.
            if (up._armor < unitPrms[up.Name]._armor)
            {
                lblsBasicParams[1].TextColor = Color.DarkBlue;
            }
            else if (up._armor > unitPrms[up.Name]._armor)
            {
                lblsBasicParams[1].TextColor = Color.DarkViolet;
            }
            else
            {
                lblsBasicParams[1].TextColor = Color.Black;
            }
            lblsBasicParams[2].Text = localize.GetString(up.Speed + "S") + ", " + localize.GetString(up.moveType.ToString());
            // Speed colours compare _speed: faster than the base gives DarkBlue, slower gives
            // DarkViolet.
            if (up._speed > unitPrms[up.Name]._speed)
            {
                lblsBasicParams[2].TextColor = Color.DarkBlue;
            }
            else if (up._speed < unitPrms[up.Name]._speed)
            {
                lblsBasicParams[2].TextColor = Color.DarkViolet;
            }
            else
            {
                lblsBasicParams[2].TextColor = Color.Black;
            }
            int shownCount = 0;
            int cury = cBattleParameters.Bottom;
            // A live unit's own ability set is listed, so gained or lost abilities show; otherwise
            // the type's abilities are. Hidden abilities take no label.
            foreach (Ability abl in unt != null ? unt.abils.Values : up.abils.Values)
            {
                if (!abl.hidden)
                {
                    Color color;
                    switch (abl.typ)
                    {
                        case EffectType.Normal:
                            color = Color.Black;
                            break;
                        case EffectType.Good:
                            color = Color.DarkBlue;
                            break;
                        case EffectType.Bad:
                            color = Color.DarkViolet;
                            break;
                        case EffectType.Poison:
                            color = Color.DarkGreen;
                            break;
                        default:
                            color = Color.Black;
                            break;
                    }
                    if (abl.condition == "")
                    {
                        // For unconditional abilities the localized text is a format string given
                        // value for both placeholders.
                        lblsAbils[shownCount].Text = "• " + string.Format(localize.GetString(abl.name), abl.value, abl.value);
                        lblsAbils[shownCount].TextColor = color;
                        lblsAbils[shownCount].Visible = true;
                    }
                    else
                    {
                        // A conditional, long-lasting ability not yet used or completed is drawn
                        // in condClr. Without a unit this happens only while its Tier or
                        // Machine_army condition is unmet. Example: condition Tier with condnum 3
                        // and player tier 2 shows condClr.
                        if (abl.longTime && !abl.used && !abl.condCompleted)
                        {
                            if (unt != null || ((abl.condition != "Tier" || plrs[own].res.Tier < abl.condnum) && (abl.condition != "Machine_army" || machinenum < abl.condnum)))
                            {
                                color = condClr;
                            }
                        }
                        // value doubles as a unit ID here; when no parameters match, the unit name
                        // placeholder gets an empty string.
                        UnitParameters? uP = GetUnitParametersFromID(abl.value);
                        string uName = uP.HasValue ? localize.GetString(uP.Value.Name) : "";
                        lblsAbils[shownCount].Text = "• " + string.Format(localize.GetString(abl.condition), abl.condnum, GetEnding(abl.condnum)) + " " + string.Format(localize.GetString(abl.name), abl.value, uName);
                        lblsAbils[shownCount].TextColor = color;
                        lblsAbils[shownCount].Visible = true;
                    }
                    // Labels are stacked downward from the bottom of the battle parameters panel,
                    // 5 pixels apart, and cury ends at the last label's bottom for sizing the
                    // form.
                    lblsAbils[shownCount].Y = cury + 5;
                    cury = lblsAbils[shownCount].Bottom;
                    // A completed Mage, Shooter or Arbalester condition replaces the attack icon
                    // chosen earlier.
                    if (abl.condCompleted)
                    {
                        if (abl.name == "Mage")
                        {
                            pctAttackBasicParams.spriteRef = new Appearance(sprites["small_icons"], 2);
                        }
                        else if (abl.name == "Shooter")
                        {
                            pctAttackBasicParams.spriteRef = new Appearance(sprites["small_icons"], 17);
                        }
                        else if (abl.name == "Arbalester")
                        {
                            pctAttackBasicParams.spriteRef = new Appearance(sprites["small_icons"], 18);
                        }
                    }
                    shownCount++;
                }
            }
            // Labels not used by this unit are hidden so text left over from an earlier call does
            // not show.
            for (int i = shownCount; i < lblsAbils.Length; i++)
            {
                lblsAbils[i].Visible = false;
            }
            // The form is sized to the content; clamping after placement keeps a 20 pixel margin
            // on the right and bottom, but the left and top edges are not clamped.
            frmHelp.H = cury + 5;
            if (pnt == null)
            {
                pnt = new Point(gameWidth - frmHelp.W - 30, 90);
            }
            frmHelp.X = pnt.Value.X + 10;
            frmHelp.Y = pnt.Value.Y + 10;
            if (frmHelp.Right > gameWidth - 20)
            {
                frmHelp.Right = gameWidth - 20;
            }
            if (frmHelp.Bottom > gameHeight - 20)
            {
                frmHelp.Bottom = gameHeight - 20;
            }
            frmHelp.Visible = true;
        }

        /// <summary>
        /// Returns the suffix passed as the second format argument of condition texts. Any n above
        /// 4 gives an empty string, exactly 1 gives one suffix, and every other value, including 0
        /// and negatives, gives the other.
        /// </summary>
        public string GetEnding(int n)
        {
            if (n > 4)
            {
                return "";
            }
            else if (n == 1)
            {
                return "о";
            }
            else
            {
                return "а";
            }
        }

        /// <summary>
        /// Plain text popup: zero cost and no affordability highlighting.
        /// </summary>
        public void ShowInfo(Point pnt, params string[] lines)
        {
            ShowMoreInfo(new TimeCost(0, 0, 0, 0), false, pnt, lines);
        }

        /// <summary>
        /// Shows free text in the same help form used for units. lines[0] is the title and lines[1]
        /// the subtitle, so at least two lines are required; the rest fill the ability labels in
        /// order.
        /// </summary>
        public void ShowMoreInfo(TimeCost cost, bool cstHighlight, Point? pnt, params string[] lines)
        {
            lblUnitNameHelpUnit.Text = lines[0];
            lblRaceHelpUnit.Text = lines[1];
            lblCostMoneyHelpUnit.Text = cost.Money.ToString();
            if (plrs[0].res.Money < cost.Money & cstHighlight)
            {
                lblCostMoneyHelpUnit.TextColor = Color.Red;
            }
            else
            {
                lblCostMoneyHelpUnit.TextColor = moneyClr;
            }
            if (cost.Death > 0)
            {
                lblCostDeathHelpUnit.Text = cost.Death.ToString();

                if (plrs[0].res.Death < cost.Death & cstHighlight)
                {
                    lblCostDeathHelpUnit.TextColor = Color.Red;
                }
                else
                {
                    lblCostDeathHelpUnit.TextColor = deathClr;
                }
            }
            else
            {
                lblCostDeathHelpUnit.Text = "-";
            }
            // The battle parameters panel is hidden, so stacking starts under the money cost label
            // instead.
            cBattleParameters.Visible = false;
            int i = 0;
            int cury = lblCostMoneyHelpUnit.Bottom;
            // i is declared outside the loop so it survives it. Afterwards it equals lines.Length,
            // or 2 when there are only two lines, and hiding starts at label lines.Length - 2.
            for (i = 2; i < lines.Length; i++)
            {
                lblsAbils[i - 2].Text = lines[i];
                lblsAbils[i - 2].TextColor = Color.Black;
                lblsAbils[i - 2].Visible = true;
                lblsAbils[i - 2].Y = cury + 5;
                cury = lblsAbils[i - 2].Bottom;
            }
            for (int b = i - 2; b < lblsAbils.Length; b++)
            {
                lblsAbils[b].Visible = false;
            }
            frmHelp.H = cury + 5;
            // The default position and offset differ from ShowUnitInfo: 40 and 80 for the default,
            // 20 for the offset.
            if (pnt == null)
            {
                pnt = new Point(gameWidth - frmHelp.W - 40, 80);
            }
            frmHelp.X = pnt.Value.X + 20;
            frmHelp.Y = pnt.Value.Y + 20;
            if (frmHelp.Right > gameWidth - 20)
            {
                frmHelp.Right = gameWidth - 20;
            }
            if (frmHelp.Bottom > gameHeight - 20)
            {
                frmHelp.Bottom = gameHeight - 20;
            }
            frmHelp.Visible = true;
        }

        /// <summary>
        /// Builds three name lists from the race dictionary, skipping special races. races1 has all
        /// the others, races2 only those playable by the AI, and standartRaces those that are
        /// neither custom nor Random. Order follows the dictionary as OrderRaces arranged it.
        /// </summary>
        public void CreateRaceList()
        {
            races1 = new List<string>();
            races2 = new List<string>();
            standartRaces = new List<string>();
            foreach (Race race in RaceManager.Instance.All.Values)
            {
                if (!race.special)
                {
                    races1.Add(race.name);
                    if (!race.noAI)
                    {
                        races2.Add(race.name);
                    }
                    if (!race.custom && race.name != "Random")
                    {
                        standartRaces.Add(race.name);
                    }
                }
            }

        }

        public void AddCustomRace(string name)
        {
            string nick = localize.GetString(name);
            string desc;
            // The race icon is 10 plus the last character of the name, so the name must end in a
            // digit or int.Parse throws. Example: "Custom2" gives 12. A duplicate name makes Add
            // throw.
            int symb = 10 + int.Parse(name[name.Length - 1].ToString());
            desc = "Сделано своими руками";
            bool noAI = false;
            // Add throws if the name already exists; OrderRaces then moves the new race into the
            // custom slot order.
            RaceManager.Instance.All.Add(name,new Race(name, desc, nick, symb, noAI, true, false, false) );
            OrderRaces();
        }

        /// <summary>
        /// Rebuilds the race dictionary in a fixed insertion order. Random comes first and is
        /// recreated on each call, then Custom0 up to maxCustomRaces - 1, then every other
        /// non-custom race. A custom race outside that index range, or with another name, is
        /// dropped; with maxCustomRaces 2, Custom2 would not survive.
        /// </summary>
        public void OrderRaces()
        {
            Dictionary<string, Race> ordered = new Dictionary<string, Race>();
            ordered.Add("Random", new Race("Random", "Случайный выбор фракции", localize.GetString("Random"), 4, false, false, false, false));
            // With no profiles loaded no custom races are kept at all.
            if (ProfileManager.Instance.All.Count > 0)
            {
                for (int i = 0; i < ProfileManager.Instance.All[curProfile].maxCustomRaces; i++)
                {
                    if (RaceManager.Instance.All.ContainsKey($"Custom{i}"))
                    {
                        ordered.Add($"Custom{i}", RaceManager.Instance.All[$"Custom{i}"]);
                    }
                }
            }
            foreach (Race race in RaceManager.Instance.All.Values)
            {
                if (!race.custom && race.name != "Random")
                {
                    ordered.Add(race.name, race);
                }
            }
            RaceManager.Instance.All = ordered;
        }

        public void SaveCurrentEdRace()
        {
        }

        /// <summary>
        /// Ends a battle or leaves a menu. It clears selection, particles, shots, units and the
        /// death and birth lists, then resets the world only when leaving a battle. Pending rewards
        /// are applied to the current profile or discarded, and the state returns to the main menu
        /// unpaused.
        /// </summary>
        public void ClearVarsAndCalcEarned()
        {
            selU = null;
            pars.Clear();
            ammos.Clear();
            units.Clear();
            deathlist.Clear();
            bornList.Clear();
            if (gState == GameState.InGame || gState == GameState.Win || gState == GameState.Lose)
            {
                ResetWorld(sunAng, dAng);
            }
            // Races with disableRewards discard everything unlocked during the battle.
            if (RaceManager.Instance.All[plrs[0].race].disableRewards)
            {
                unlockedAchivs.Clear();
                unlockedUnits.Clear();
            }
            else
            {
                if (gState == GameState.Win)
                {
                    UnlockAchievement("Startpath");
                    if (plrs[0].statDeaths == 0)
                    {
                        UnlockAchievement("Gentleleader");
                    }
                    // Hard wins use a countdown stored as text under the achievement. The first
                    // Hard win stores 2, the next ones decrement it, and reaching 0 queues the
                    // unlock, so it opens on the third Hard win. It is queued directly because
                    // UnlockAchievement would skip a key already in the profile.
                    if (conds[ProfileManager.Instance.All[curProfile].difficult].name == "Hard")
                    {
                        if (!ProfileManager.Instance.All[curProfile].achivs.ContainsKey("Alittleharder"))
                        {
                            ProfileManager.Instance.All[curProfile].achivs.Add("Alittleharder", "2");
                        }
                        else if (!string.IsNullOrEmpty(ProfileManager.Instance.All[curProfile].achivs["Alittleharder"]))
                        {
                            ProfileManager.Instance.All[curProfile].achivs["Alittleharder"] = (int.Parse(ProfileManager.Instance.All[curProfile].achivs["Alittleharder"]) - 1).ToString();
                            if (ProfileManager.Instance.All[curProfile].achivs["Alittleharder"] == "0")
                            {
                                unlockedAchivs.Add("Alittleharder");
                            }
                        }
                    }
                    if (plrs[0].unitsList.Count == 0) 
                    {
                        UnlockAchievement("Truemage");
                    }
                }

                // These records are updated on every rewarded result, not only wins. -1 means no
                // record yet; minvictims keeps the lowest own loss count and maxkills the highest
                // enemy loss count.
                if (ProfileManager.Instance.All[curProfile].minvictims == -1 || ProfileManager.Instance.All[curProfile].minvictims > plrs[0].statDeaths)
                {
                    ProfileManager.Instance.All[curProfile].minvictims = plrs[0].statDeaths;
                }

                if (ProfileManager.Instance.All[curProfile].maxkills == -1 || ProfileManager.Instance.All[curProfile].maxkills < plrs[1].statDeaths)
                {
                    ProfileManager.Instance.All[curProfile].maxkills = plrs[1].statDeaths;
                }

                // What was unlocked is handed on to the profile, where an empty value marks an
                // opened achievement.
                foreach (string achiv in unlockedAchivs)
                {
                    ProfileManager.Instance.All[curProfile].achivs[achiv] = "";
                }
                ProfileManager.Instance.All[curProfile].units.AddRange(unlockedUnits);
                // The pending lists are emptied after transfer so the next battle starts with
                // none.
                unlockedAchivs.Clear();
                unlockedUnits.Clear();
            }
            gState = GameState.MainMenu;
            Pause = false;
        }

        /// <summary>
        /// Queues an achievement only if the profile lacks it and it is not already pending, so
        /// repeated calls within one battle add it once.
        /// </summary>
        public void UnlockAchievement(string achiv)
        {
            if (!ProfileManager.Instance.All[curProfile].achivs.ContainsKey(achiv) && !unlockedAchivs.Contains(achiv))
            {
                unlockedAchivs.Add(achiv);
            }
        }

        /// <summary>
        /// Tells whether a shop item can be bought now; nothing is deducted here. The profile's
        /// crystals must cover the price, and then the item must still have something to grant.
        /// Unknown item names return false.
        /// </summary>
        public bool CheckPurchaseCost(string prch)
        {
            if (ProfileManager.Instance.All[curProfile].crystals >= purchases[prch].crystals)
            {
                switch (purchases[prch].name)
                {
                    // A tier pack is buyable only while some non-heroic unit of that tier is not
                    // yet in the profile's units; the three tier cases differ only in cTier.
                    case "Buster1T":
                        List<string> canBuy1 = new List<string>();
                        int cTier = 1;
                        foreach (string unit in AllUnitsList)
                        {
                            if (unitPrms[unit].Cost.Tier == cTier && !unitPrms[unit].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unit))
                            {
                                canBuy1.Add(unit);
                            }
                        }
                        if (canBuy1.Count > 0)
                        {
                            return true;
                        }
                        break;
                    case "Buster2T":
                        List<string> canBuy2 = new List<string>();
                        cTier = 2;
                        foreach (string unit in AllUnitsList)
                        {
                            if (unitPrms[unit].Cost.Tier == cTier && !unitPrms[unit].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unit))
                            {
                                canBuy2.Add(unit);
                            }
                        }
                        if (canBuy2.Count > 0)
                        {
                            return true;
                        }
                        break;
                    case "Buster3T":
                        List<string> canBuy3 = new List<string>();
                        cTier = 3;
                        foreach (string unit in AllUnitsList)
                        {
                            if (unitPrms[unit].Cost.Tier == cTier && !unitPrms[unit].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unit))
                            {
                                canBuy3.Add(unit);
                            }
                        }
                        if (canBuy3.Count > 0)
                        {
                            return true;
                        }
                        break;
                    // The hero pack needs at least one heroic unit not yet owned, of any tier.
                    case "Herobuster":
                        List<string> canBuy4 = new List<string>();
                        foreach (string unit in AllUnitsList)
                        {
                            if (unitPrms[unit].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unit))
                            {
                                canBuy4.Add(unit);
                            }
                        }
                        if (canBuy4.Count > 0)
                        {
                            return true;
                        }
                        break;
                    // Extra custom race slots can be bought until the profile has 3.
                    case "AdditionSlot":
                        if (ProfileManager.Instance.All[curProfile].maxCustomRaces < 3)
                        {
                            return true;
                        }
                        break;
                    default:
                        break;
                }
            }
            return false;
        }
    }
}

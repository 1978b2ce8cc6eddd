/*
 * Handles the meta-game shop, pre-battle loadout picking, spell casting, menu and production-panel
 * button handlers, and interface theme setup for the game. Spell casting starts in MouseClicked:
 * it hit-tests units and passes the hits to DoUnitsSpells while spell mode is on. DoUnitsSpells,
 * and also DoGlobalSpells, end in SpellComplete, which charges player 0, starts the spell's
 * recharge and triggers the spell-reactive unit abilities. The pre-game handlers share three lists
 * (preGameUnits, preGameSpells, preGameBonus) whose combined size is capped by preGameSlotCnt, and
 * the selected-items panel shows them in that order. The production handlers map button index i
 * first onto plrs[0].readyUnits and then onto plrs[0].prdQ.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoInterface;
using System;
using System.Collections.Generic;

namespace DarkKingdomCore
{
    public partial class MyGame
    {
        /// <summary>
        /// Raised only by exitFrmMenuExit_Clicked after the player confirms; the null-conditional
        /// call makes a missing subscriber harmless.
        /// </summary>
        public event OnExitEventHandler? OnExit;
        /// <summary>
        /// Settings frame that settingsFrmMenuExit_Clicked shows; it is assigned outside this file.
        /// </summary>
        Frame? frmSettings { get; set; }
        Switcher? resSwitcherFrmSettings { get; set; }

        #region Purchases

        /// <summary>
        /// Spends crystals from the current profile on the purchase keyed by prch. The switch
        /// matches on the purchase's name field rather than on the key itself. Units granted by the
        /// packs go into unlockedUnits, not into the profile's units list.
        /// </summary>
        public void Buy(string prch)
        {
            // Refund rule: crystals are deducted only when the purchase actually grants something.
            // Each case below sets skipCharge when nothing is left to grant, and the deduction
            // at the end is skipped. An unknown purchase name matches no case and is still
            // charged.
            if(ProfileManager.Instance.All[curProfile].crystals >= purchases[prch].crystals)
            {
                // Starts false, so a purchase whose name matches no case falls through to the
                // charge below.
                bool skipCharge = false;
                switch(purchases[prch].name)
                {
                    // Tier-1 pack: unlocks up to four distinct random units. With only three
                    // eligible units, all three are unlocked, the loop breaks, and the full price
                    // is still charged.
                    case "Buster1T":
                        List<string> listU1T = new List<string>();
                        // Number of picks still to make; each successful pick decrements it.
                        int amnt = 4;
                        int tier1=1;
                        foreach(string unt in AllUnitsList)
                        {
                            // A unit is eligible only if it has the pack's tier, is not heroic, is
                            // not owned by the profile and is not already in unlockedUnits, so
                            // repeated purchases never grant a duplicate.
                            if(unitPrms[unt].Cost.Tier == tier1 && !unitPrms[unt].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unt) && !unlockedUnits.Contains(unt))
                            {
                                listU1T.Add(unt);
                            }
                        }
                        
                        if (listU1T.Count > 0)
                        {
                            // Each pick is removed from the pool so one pack cannot grant the same
                            // unit twice, and the inner break ends the loop once the pool runs dry
                            // before amnt reaches zero.
                            while (amnt > 0)
                            {
                                if (listU1T.Count > 0)
                                {
                                    string add = listU1T[rnd.Next(listU1T.Count)];
                                    unlockedUnits.Add(add);
                                    listU1T.Remove(add);
                                    amnt--;
                                    continue;
                                }
                                break;
                            }
                            
                        }
                        else
                        {
                            // An empty pool means every eligible unit is already owned or
                            // unlocked. Setting skipCharge skips the charge.
                            skipCharge = true;
                        }
                        break;
                    
                    // Tier-2 pack: same selection and loop as the tier-1 pack, but with two picks.
                    case "Buster2T":
                        List<string> listU2T = new List<string>();
                        int ami = 2;
                        int tier2 = 2;
                        foreach (string unt in AllUnitsList)
                        {
                            if (unitPrms[unt].Cost.Tier == tier2 && !unitPrms[unt].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unt) && !unlockedUnits.Contains(unt))
                            {
                                listU2T.Add(unt);
                            }
                        }

                        if (listU2T.Count > 0)
                        {
                            while (ami > 0)
                            {
                                if (listU2T.Count > 0)
                                {
                                string add = listU2T[rnd.Next(listU2T.Count)];
                                unlockedUnits.Add(add);
                                listU2T.Remove(add);
                                    ami--;
                                    continue;
                                }
                                break;
                            }

                        }
                        else
                        {
                            // Nothing eligible remains at tier 2, so this purchase is not charged.
                            skipCharge = true;
                        }
                        break;
                    // Tier-3 pack: a single random pick from the same kind of filtered pool, so no
                    // loop is needed.
                    case "Buster3T":
                        List<string> listU3T = new List<string>();
                        int tier3 = 3;
                        foreach (string unt in AllUnitsList)
                        {
                            if (unitPrms[unt].Cost.Tier == tier3 && !unitPrms[unt].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unt) && !unlockedUnits.Contains(unt))
                            {
                                listU3T.Add(unt);
                            }
                        }
                        if (listU3T.Count > 0)
                        {
                            unlockedUnits.Add(listU3T[rnd.Next(listU3T.Count)]);
                            
                        }
                        else
                        {
                            // No tier-3 unit is left to grant, so the charge is skipped.
                            skipCharge = true;
                        }
                        break;
                    
                    // Hero pack: the pool holds heroic units of any tier that are neither owned
                    // nor unlocked, and one random unit is granted.
                    case "Herobuster":
                        List<string> listHeroes = new List<string>();
                        foreach (string unt in AllUnitsList)
                        {
                            if (unitPrms[unt].isHeroic && !ProfileManager.Instance.All[curProfile].units.Contains(unt) && !unlockedUnits.Contains(unt))
                            {
                                listHeroes.Add(unt);
                            }
                        }
                        if (listHeroes.Count > 0)
                        {
                            unlockedUnits.Add(listHeroes[rnd.Next(listHeroes.Count)]);

                        }
                        else
                        {
                            // Every heroic unit is already owned or unlocked, so the charge is
                            // skipped.
                            skipCharge = true;
                        }
                        break;
                    
                    // Raises the profile's custom-race cap by one, up to 3. At 3 nothing changes
                    // and nothing is charged.
                    case "AdditionSlot":
                        if (ProfileManager.Instance.All[curProfile].maxCustomRaces < 3)
                        {
                            ProfileManager.Instance.All[curProfile].maxCustomRaces++;
                        }
                        else
                        {
                            skipCharge = true;
                        }
                        break;
                }
                // The crystal deduction and the achievement unlock happen together, so a skipped
                // charge also skips the achievement call.
                if (!skipCharge)
                {
                    ProfileManager.Instance.All[curProfile].crystals -= purchases[prch].crystals;
                    UnlockAchievement("Firstpurchase");
                }
            }
        }
        #endregion
        #region Pre-game
        /// <summary>
        /// The clicked button's position in cUnitsPreGame.Children indexes unitsPreGame, so the
        /// container must hold one button per list entry in the same order. The unit is added only
        /// if it is not already picked and the three pick lists together are below preGameSlotCnt.
        /// For example, with a limit of 5 and picks of 2 units, 2 spells and 1 building (5 in
        /// total), the click is ignored.
        /// </summary>
        public void btnUnitPreGame_Clicked(Button btn, bool isTouch)
        {
            string name = unitsPreGame[cUnitsPreGame.Children.IndexOf(btn)];
            if(!preGameUnits.Contains(name) && preGameUnits.Count+preGameSpells.Count+preGameBonus.Count<preGameSlotCnt)
            {
                preGameUnits.Add(name);
                // SortUnitsLists returns a list that replaces the field. SetPreGameLists then
                // rebuilds the buttons from the updated lists.
                preGameUnits = SortUnitsLists(preGameUnits);
                SetPreGameLists();
            }
                
        }

        /// <summary>
        /// Same rule as the unit handler, applied to spells: index into spellsPreGame by child
        /// position, no duplicates, and a shared slot limit.
        /// </summary>
        public void btnSpellsPreGame_Clicked(Button btn, bool isTouch)
        {
            string name = spellsPreGame[cSpellsPreGame.Children.IndexOf(btn)];
            if(!preGameSpells.Contains(name) && preGameUnits.Count + preGameSpells.Count + preGameBonus.Count < preGameSlotCnt)
            {
                preGameSpells.Add(name);
                preGameSpells = SortSpellsLists(preGameSpells);
                SetPreGameLists();
            }
          
        }

        /// <summary>
        /// Starting buildings use the same shared slot limit but are not re-sorted, so they keep
        /// the order in which they were picked.
        /// </summary>
        public void btnBuildingPreGame_Clicked(Button btn, bool isTouch)
        {
            string name = startBuildingsList[cBuildingsPreGame.Children.IndexOf(btn)];
            if (!preGameBonus.Contains(name) && preGameUnits.Count + preGameSpells.Count + preGameBonus.Count < preGameSlotCnt)
            {
                preGameBonus.Add(name);
                SetPreGameLists();
            }

        }

        /// <summary>
        /// The selected panel lists units, then spells, then buildings, so the child index is split
        /// across the three lists. With 2 units and 3 spells, index 4 gives 4-2=2, which maps to
        /// preGameSpells[2]. Index 5 gives 5-2=3, which is not below 3, so it goes on to 5-2-3=0
        /// and preGameBonus[0].
        /// </summary>
        public void btnSelectedPreGame_Clicked(Button btn, bool isTouch)
        {
            int index = cSelectedPreGame.Children.IndexOf(btn);
            if(index< preGameUnits.Count)
            {
                string name = preGameUnits[index];
                preGameUnits.Remove(name);
                SetPreGameLists();

            }
            else if (index - preGameUnits.Count < preGameSpells.Count )
            {
                string name = preGameSpells[index - preGameUnits.Count];
                preGameSpells.Remove(name);
                SetPreGameLists();
            }
            else if (index - preGameUnits.Count - preGameSpells.Count < preGameBonus.Count)
            {
                string name = preGameBonus[index - preGameUnits.Count - preGameSpells.Count];
                preGameBonus.Remove(name);
                SetPreGameLists();
            }
        }


        /// <summary>
        /// The tooltip is shown only when the container's child count equals the list length, which
        /// keeps the index lookup in range while the buttons are being rebuilt.
        /// </summary>
        public void btnUnitPreGame_Focused(Button btn, bool isTouch)
        {
            if (cUnitsPreGame.Children.Count == unitsPreGame.Count)
            {
                string name = unitsPreGame[cUnitsPreGame.Children.IndexOf(btn)];
                // The button's final right and bottom edges are divided by the container's child
                // scale to give the tooltip anchor in unscaled interface coordinates.
                ShowUnitInfo(unitPrms[name],0, false, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)));
            }
        }

        public void btnSpellsPreGame_Focused(Button btn, bool isTouch)
        {
            if (cSpellsPreGame.Children.Count == spellsPreGame.Count)
            {
                string name = spellsPreGame[cSpellsPreGame.Children.IndexOf(btn)];
                // The three tooltip lines are the localized spell name, the localized school text
                // formatted with the spell's tier, and the description as stored.
                ShowMoreInfo(spells[name].Cost, false, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)),
                    new string[] { localize.GetString(spells[name].Name),
                     localize.GetString(spells[name].School, new object[] { spells[name].Cost.Tier }),
                     spells[name].Description }
                    );
            }
        }

        /// <summary>
        /// Unlike the unit and spell handlers, this one has no child-count guard before indexing
        /// startBuildingsList.
        /// </summary>
        public void btnBuildingPreGame_Focused(Button btn, bool isTouch)
        {
            string name = startBuildingsList[cBuildingsPreGame.Children.IndexOf(btn)];
            ShowUnitInfo(unitPrms[name], 0, false, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)));
        }

        /// <summary>
        /// Uses the same units, spells, buildings index split as btnSelectedPreGame_Clicked, so
        /// each selected button shows the tooltip for the item it removes when clicked.
        /// </summary>
        public void btnSelectedPreGame_Focused(Button btn, bool isTouch)
        {
            int index = cSelectedPreGame.Children.IndexOf(btn);
            if (index < preGameUnits.Count)
            {
                string name = preGameUnits[index];
                ShowUnitInfo(unitPrms[name], 0, false, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)));
            }
            else if (index - preGameUnits.Count < preGameSpells.Count)
            {
                string name = preGameSpells[index - preGameUnits.Count];
                ShowMoreInfo(spells[name].Cost, true, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)),
                    new string[] { localize.GetString(spells[name].Name),
                     localize.GetString(spells[name].School, new object[] { spells[name].Cost.Tier.ToString() }),
                     spells[name].Description }
                    );
            }
            else if (index - preGameUnits.Count - preGameSpells.Count < preGameBonus.Count)
            {
                string name = preGameBonus[index - preGameUnits.Count - preGameSpells.Count];
                ShowUnitInfo(unitPrms[name], 0, false, new Point((int)(btn.FinalRight / MainContainer.FinalChildrenScaleX), (int)(btn.FinalBottom / MainContainer.FinalChildrenScaleY)));
            }
        }
        #endregion
        #region Spells
        /// <summary>
        /// Applies the targeted spell name to every unit in trgs and returns true only if at least
        /// one target accepted it. In that case SpellComplete runs exactly once, however many
        /// targets were hit. An empty or fully rejected trgs returns false and charges nothing, so
        /// MouseClicked keeps spell mode on.
        /// </summary>
        public bool DoUnitsSpells(string name, List<Unit> trgs)
        {
            bool isFail = true;
            bool isDone = false;
            foreach(Unit un in trgs)
            {
                // Each rejection shows floating text over the unit and skips to the next target
                // without touching isFail, so a rejected target alone never makes the cast count.
                if (un.parameters.isBuilding)
                {
                    ShowInfoPar("Не существо", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                    continue;
                }

                if (un.AbsContains("Spellproof"))
                {
                    ShowInfoPar("Защита от магии", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                    continue;
                }

                // Blocks stacking Magic_armor on a unit that already has Invulnerable.
                if(name == "Magic_armor" && un.AbsContains("Invulnerable"))
                {
                    ShowInfoPar("Уже защищен", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                    continue;
                }

                // Dark_arrow only accepts living, bodied targets at 200 hp or less. A target at
                // exactly 200 hp passes, and one at 201 is rejected.
                if (name == "Dark_arrow")
                {
                    if (un.AbsContains("Machinery"))
                    {
                        ShowInfoPar("Нельзя добить механизм", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        continue;
                    }
                    if (un.AbsContains("Bodyless"))
                    {
                        ShowInfoPar("Нельзя добить бестелесного", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        continue;
                    }
                    if (un.hp > 200)
                    {
                        ShowInfoPar("Слишком много здоровья", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        continue;
                    }
                }

                // Oblivion is refused for units that are already Purified and for Eternal ones.
                if(name == "Oblivion")
                {
                    if (un.AbsContains("Purified"))
                    {
                        ShowInfoPar("Уже лишен", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        continue;
                    }
                    if (un.AbsContains("Eternal"))
                    {
                        ShowInfoPar("Защищен от лишения способностей", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        continue;
                    }
                }

                // Cleared before the switch. Polymorph and Transmutation set isFail back to true
                // when they find no replacement; a success on any target in the batch makes the
                // cast count.
                isFail = false;
                switch (name)
                {
                    // Heals by the unit's full maxhp, so the unit is restored to full health.
                    case "Heal":
                        Heal(un, un.parameters.maxhp, false);
                        break;

                    // Haste overwrites the Speed setting and adds Agility with value 20. Weakness
                    // below mirrors this with Slow and Clumsiness.
                    case "Haste":
                        un.parameters.Speed = "Very_fast";
                        un.AddAbility("Agility", 20, EffectType.Good, false);
                        break;

                    case "Weakness":
                        un.parameters.Speed = "Slow";
                        un.AddAbility("Clumsiness", EffectType.Bad, false);
                        break;
                    // Moves the unit back to its owner's base x, offset by the unit's moveside.
                    case "Rescue":
                        un.x = plrs[un.owner].baseX + un.moveside;
                        break;

                    // Makes the unit Undead and Bodyless and removes Poison from it.
                    case "Ghost_mode":
                        un.AddAbility("Undead", EffectType.Good, false);
                        un.AddAbility("Bodyless", EffectType.Good, false);
                        un.RemoveAbil("Poison");
                        break;

                    // Sacrifices the target and subtracts its current hp from units[1 - owner],
                    // which assumes owner is 0 or 1. A target owned by player 0 with 150 hp takes
                    // 150 hp from units[1] and shows "-150" over that unit before the target is
                    // killed.
                    case "The_Covenant":
                        units[1 - un.owner].hp -= un.hp;
                        ShowInfoPar("-" + un.hp.ToString(), badAbilClr, units[1 - un.owner].x, hor + units[1 - un.owner].parameters.rect.Top, false);
                        Kill(un);
                        break;

                    // Random.Next excludes its upper bound, so the damage roll is 100 to 150
                    // inclusive.
                    case "Magic_arrow":
                        Harm(un, rnd.Next(100, 151), true, EffectType.Bad);
                        break;

                    // Picks a random non-special form of the same tier that the owner's limit
                    // still allows; the unit's current form can be among the candidates.
                    case "Polymorph":
                        List<string> forms = new List<string>();
                        foreach(UnitParameters prm in unitPrms.Values)
                        {
                            if(!prm.special && prm.Cost.Tier ==  un.parameters.Cost.Tier && plrs[un.owner].CheckForLimit(prm.Name))
                            {
                                forms.Add(prm.Name);
                            }
                        }
                        if (forms.Count > 0)
                        {
                            int rand = rnd.Next(0, forms.Count);
                            un.SetParams(unitPrms[forms[rand]], true);
                            // These flags are reset so the new form starts without a prior
                            // Oblivion effect or any take-off or landing state.
                            un.purified = false;
                            un.takedOff = false;
                            un.landing = false;
                        }
                        else
                        {
                            // No valid form exists, so this target does not count toward success.
                            isFail = true;
                            ShowInfoPar("Нет подходящих существ", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        }
                        break;

                    // Kills the target, then adds a random non-special Undead unit of the same
                    // tier to bornList at the target's x, checked against player 0's limit
                    // whatever the target's owner was. If no such unit exists, only a message is
                    // shown, but the cast still counts as successful.
                    case "Dark_arrow":
                        Kill(un);
                        List<string> toBorn = new List<string>();
                        foreach(UnitParameters prm in unitPrms.Values)
                        {
                            if (!prm.special && prm.Cost.Tier == un.parameters.Cost.Tier && prm.AbsContains("Undead") && plrs[0].CheckForLimit(prm.Name))
                            {
                                toBorn.Add(prm.Name);
                            }
                        }
                        if (toBorn.Count > 0)
                        {
                            int rand = rnd.Next(0, toBorn.Count);
                            bornList.Add(new Unit(this, un.x, 1, 0, unitPrms[toBorn[rand]]));
                        }
                        else
                        {
                            ShowInfoPar("Нет подходящих существ", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        }
                        break;

                    // Upgrades the target to a random non-special unit of the next tier and the
                    // same race within player 0's limit. It succeeds only if unitPrms holds a unit
                    // of tier+1 for that race.
                    case "Transmutation":
                        List<string> upgrades = new List<string>();
                        foreach (UnitParameters prm in unitPrms.Values)
                        {
                            if (!prm.special && prm.Cost.Tier == un.parameters.Cost.Tier +1 && prm.Race ==  un.parameters.Race && plrs[0].CheckForLimit(prm.Name))
                            {
                                upgrades.Add(prm.Name);
                            }
                        }
                        if (upgrades.Count > 0)
                        {
                            int rand = rnd.Next(0, upgrades.Count);
                            un.SetParams(unitPrms[upgrades[rand]], false);
                            // SetParams may leave current hp above the new maximum, so hp is
                            // clamped. For example, 300 hp under a new maxhp of 250 becomes 250.
                            if (un.hp > un.parameters.maxhp)
                            {
                                un.hp = un.parameters.maxhp;
                            }
                            un.purified = false;
                            un.takedOff = false;
                            un.landing = false;
                        }
                        else
                        {
                            isFail = true;
                            ShowInfoPar("Нет подходящих существ", badAbilClr, un.x, hor + un.parameters.rect.Top, true);
                        }
                        break;

                    // Grants Mage. A melee unit (range 1) also becomes a range-3 hammer thrower
                    // with attack speed raised to at least 60: a speed of 40 becomes 60, while 80
                    // is left unchanged. Units that already have range keep their attack.
                    case "Googlehammer":
                        un.AddAbility("Mage", EffectType.Good, false);
                        if(un.parameters.Attack.Range == 1)
                        {
                            un.parameters.Attack.Range = 3;
                            un.parameters.ammoType = Ammo.AmmoType.Hammer;
                            if (un.parameters.Attack.Speed < 60)
                            {
                                un.parameters.Attack.Speed = 60;
                            }
                        }
                        break;

                    case "Magic_armor":
                        // Adds Invulnerable with value 400; the check earlier in the loop stops
                        // this from stacking.
                        un.AddAbility("Invulnerable", 400, EffectType.Good, false);
                        break;

                    case "Oblivion":
                        // Marks the unit as purified. Polymorph and Transmutation clear this flag
                        // again.
                        un.purified = true;
                        break;
                }
                // Accumulates success across the batch, so one successful target is enough even if
                // later targets fail.
                isDone |= !isFail;
            }

            if (isDone)
            {
                SpellComplete(name);
                return true; 
            }

            return false;
        }

        /// <summary>
        /// Applies an untargeted spell across the whole units list of both sides. It always calls
        /// SpellComplete and returns true, even for a name that matches no case, so the cost and
        /// recharge are applied either way.
        /// </summary>
        public bool DoGlobalSpells(string name)
        {
            switch (name)
            {
                // Hits every building, friendly ones included, that is not Spellproof, for 250 to
                // 500 damage.
                case "Earthquake":
                    foreach(Unit un in units)
                    {
                        if (un.parameters.isBuilding && !un.AbsContains("Spellproof"))
                        {
                            Harm(un, rnd.Next(250, 501), true, EffectType.Bad);
                        }
                    }
                    break;

                // Every non-Spellproof Mage unit on either side explodes and has its armor set to
                // None. Units that received Mage from Googlehammer are included.
                case "Mana_blast":
                    foreach(Unit un in units)
                    {
                        if (un.AbsContains("Mage") && !un.AbsContains("Spellproof"))
                        {
                            Explode(un, true);
                            if (un.parameters.Armor != "None")
                            {
                                un.parameters.Armor = "None";
                            }
                        }
                    }
                    break;

                // Affects only non-building flying units not owned by player 0: each takes 70 to
                // 100 damage and is set to land.
                case "Storm":
                    foreach(Unit un in units)
                    {
                        if(un.owner !=0 && !un.parameters.isBuilding && un.parameters.moveType == UnitMoveType.FlyingMT && !un.AbsContains("Spellproof"))
                        {
                            Harm(un, rnd.Next(70, 101), false, EffectType.Bad);
                            un.landing = true;
                        }
                    }
                    break;

                // Reshapes every non-building, non-Spellproof unit on both sides. The forms list
                // is cleared for each unit because candidates depend on that unit's tier and
                // owner. A unit with no candidate is left unchanged and no message is shown.
                case "Mass_polymorph":
                    List<string> forms = new List<string>();
                    foreach (Unit un in units)
                    {
                        if (!un.parameters.isBuilding && !un.AbsContains("Spellproof"))
                        {
                            forms.Clear();
                            foreach (UnitParameters prm in unitPrms.Values)
                            {
                                if (!prm.special && prm.Cost.Tier == un.parameters.Cost.Tier && plrs[un.owner].CheckForLimit(prm.Name))
                                {
                                    forms.Add(prm.Name);
                                }
                            }
                            if (forms.Count > 0)
                            {
                                int rand = rnd.Next(0, forms.Count);
                                un.SetParams(unitPrms[forms[rand]], true);
                                un.purified = false;
                                un.takedOff = false;
                                un.landing = false;
                            }
                        }
                    }
                    break;

                // Re-rolls player 0's spell list from every spell key, keeping the list length,
                // and sets updateSpells so the spell display is refreshed.
                case "Jackpot":
                    List<string> allSpells = new List<string>();
                    foreach (string spell in spells.Keys)
                    {
                        allSpells.Add(spell);
                    }
                    plrs[0].spellsList = RandomizeSpells(plrs[0].spellsList.Count, allSpells);
                    updateSpells = true;
                    break;

                // Creates one Arrow ammo for each player-1 unit other than player 1's hero. Each
                // ammo receives plrs[0].uCount times a random value from 5 to 10; with uCount 4,
                // that is 20 to 40.
                case "Arrowrain":
                    foreach(Unit un in units)
                    {
                        if(un.owner == 1 && un.parameters.Name != plrs[1].hero)
                        {
                            ammos.Add(new Ammo(0, Ammo.AmmoType.Arrow, -us2, hor, null, un, plrs[0].uCount * rnd.Next(5,11), false, false,7200, false));
                        }
                    }
                    break;

                // Removes Poison from every non-Spellproof poisoned unit. Player 0's units are
                // healed for 70 to 100, and player 1's units take 70 to 100 poison damage.
                case "Poison_wave":
                    foreach(Unit un in units)
                    {
                        if (!un.AbsContains("Spellproof") && un.AbsContains("Poison"))
                        {
                            un.RemoveAbil("Poison");
                            if(un.owner == 0)
                            {
                                Heal(un, rnd.Next(70, 101), false);
                            }
                            else if(un.owner == 1)
                            {
                                Harm(un, rnd.Next(70,101), true, EffectType.Poison);
                            }
                        }
                    }
                    break;
            }
            SpellComplete(name);
            return true;
        }

        /// <summary>
        /// Charges player 0 the spell cost through the Resources subtraction, starts the recharge
        /// and shows the localized spell name at the screen centre. It then makes every unit on
        /// both sides with Antimage or Magic_power react to the cast.
        /// </summary>
        public void SpellComplete(string name)
        {
            plrs[0].Resources = plrs[0].Resources - spells[name].Cost;
            // The recharge slot is located by the spell's position in spellsList. A Jackpot that
            // rolled itself out of the list has no slot left to recharge.
            int slot = plrs[0].spellsList.IndexOf(name);
            if (slot > -1)
                plrs[0].spellsRchrg[slot] = spells[name].Cost.Time;

            ShowInfoPar(localize.GetString(name), goodAbilClr, gameWidth/2, gameHeight/2, true, true);

            foreach (Unit un in units)
            {
                if (un.AbsContains("Antimage"))
                {
                    // Antimage adds its ability value to Attack on every completed spell, so the
                    // bonus grows with each cast and is never reset here.
                    un.Attack += un.abils["Antimage"].value;
                    ShowInfoPar("Магия!", goodAbilClr, un.x, hor + un.parameters.rect.Top, true);
                }
                if (un.AbsContains("Magic_power"))
                {
                    // Magic_power adds one to attack range on every completed spell. A unit at
                    // range 3 reaches range 5 after two casts.
                    un.parameters.Attack.Range += 1;
                    ShowInfoPar("Магия!", goodAbilClr, un.x, hor + un.parameters.rect.Top, true);
                }
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// The click is first forwarded to the interface, and only then hit-tested against units,
        /// so a click on a button during a battle also reaches any units underneath it.
        /// </summary>
        private void MouseClicked(Vector2 pos, bool isTouch = false)
        {
            if (selU != null)
            {
                // The previous selection is always dropped, so a click that hits no unit leaves
                // nothing selected.
                selU = null;
            }

            MainContainer.ClickButton((int)pos.X, (int)pos.Y, isTouch);

            if(gState == GameState.InGame)
            {
                // Converts the screen position into game coordinates using scaleX and scaleY
                // before comparing it against unit rectangles.
                Vector2 mp2 = new Vector2(pos.X * (float)scaleX, pos.Y * (float)scaleY);
                List<Unit> selUns = new List<Unit>();
                foreach (Unit un in units)
                {
                    // Each unit's rectangle is offset by its x and by the horizon line hor, and
                    // the comparisons are strict, so a click exactly on an edge misses.
                    if (un.x + un.parameters.rect.Right > mp2.X && mp2.X > un.x + un.parameters.rect.Left
                        && hor + un.parameters.rect.Bottom > mp2.Y && mp2.Y > hor + un.parameters.rect.Top)
                    {
                        // Invisible units are hidden from clicks unless they belong to player 1.
                        // When several units overlap, selU ends up as the last hit unit in list
                        // order, while selUns keeps all of them.
                        if (un.owner == 1 || !un.AbsContains("Invisible"))
                        {
                            selU = un; 
                            selUns.Add(un);
                        }
                    }
                }
                // Spell mode ends only when at least one clicked unit accepted the spell;
                // otherwise the player can click again.
                if (inSpellMode && DoUnitsSpells(spellName, selUns))
                {
                    inSpellMode = false;
                }
            }
        }

        /// <summary>
        /// Replaces a Crowd unit with a random skeleton before adding it to the ready list; any
        /// other unit is added under its own name.
        /// </summary>
        private void AddToReadyUnits(Player plr, string unitName)
        {
            string readyName = unitName;
            if (unitPrms[unitName].AbsContains("Crowd"))
            {
                // For Crowd2 at tier 2 the draws are independent: archer with 0.5, warrior with
                // 0.5 × 0.8 = 0.4, and knight with the remaining 0.1. Crowd2 at any other tier
                // falls through to the archer/warrior branch.
                if (unitPrms[unitName].AbsContains("Crowd2") && plr.res.Tier == 2)
                {
                    if (rnd.NextDouble() < 0.5)
                    {
                        readyName = "Skeleton_archer";
                    }
                    else if (rnd.NextDouble() < 0.8)
                    {
                        readyName = "Skeleton_warrior";
                    }
                    else
                    {
                        readyName = "Skeleton_knight";
                    }
                }
                else
                {
                    // An even split between archer and warrior.
                    if (rnd.NextDouble() < 0.5)
                    {
                        readyName = "Skeleton_archer";
                    }
                    else
                    {
                        readyName = "Skeleton_warrior";
                    }
                }
            }
            plr.readyUnits.Add(readyName);
        }
        #endregion
        #region HomeMenu

        public void DrawInterface(SpriteBatch sb)
        {
            MainContainer.Draw(sb, 1f);
        }

        /// <summary>
        /// Rotates the menu carousel to the battle frame before starting the battle.
        /// </summary>
        public void battleFrmMainMenu(Button btn, bool isTouch)
        {
            RotateCarousel(frmBattle);
            StartBattle();
        }

        public void profileFrmMainMenu(Button btn, bool isTouch)
        {
            StartProfile();
        }

        /// <summary>
        /// Hides the battle menu while the confirmation dialog is open. Confirming counts as a loss
        /// and ends the battle, and cancelling shows the menu again.
        /// </summary>
        public async void surrenderFrmBattleMenu_Clicked(Button btn, bool isTouch)
        {
            frmBattleMenu!.Hide(mainAnimator);
            if (await ShowDialogConfirmation("что хотите сдаться?"))
            {
                gState = GameState.Lose;
                EndOfBattle();
            }
            else
            {
                frmBattleMenu.Show(mainAnimator);
            }
        }

        /// <summary>
        /// Same hide, confirm, reshow flow as surrender, but confirming restarts the battle through
        /// StartAgain.
        /// </summary>
        public async void restartFrmBattleMenu_Clicked(Button btn, bool isTouch)
        {
            frmBattleMenu.Hide(mainAnimator);
            if (await ShowDialogConfirmation("что хотите начать заново?"))
            {
                StartAgain();
            }
            else
            {
                frmBattleMenu.Show(mainAnimator);
            }
        }

        /// <summary>
        /// Toggles whether player 0 is controlled by the AI.
        /// </summary>
        public void AIFrmBattleMenu_Clicked(Button btn, bool is_touch)
        {
            SetPlayerAI(!plrs[0].AI);
        }

        public void backFrmBattleMenu_Clicked(Button btn, bool isTouch)
        {
            Pause = false;
        }

        /// <summary>
        /// Raises OnExit only after the player confirms.
        /// </summary>
        public async void exitFrmMenuExit_Clicked(Button btn, bool isTouch)
        {
            if(await ShowDialogConfirmation("что хотите выйти из игры?"))
            {
                OnExit?.Invoke();
            }
        }

        void settingsFrmMenuExit_Clicked(Button btn, bool isTouch)
        {
            frmSettings.Show(mainAnimator);
        }

        /// <summary>
        /// Clears the battle state and calculates the earnings first, then swaps the battle frames
        /// for the main menu frames, hides the dialog and starts a new battle.
        /// </summary>
        public void okayFrmDialog_Clicked(Button btn, bool isTouch)
        {
            ClearVarsAndCalcEarned();
            HideSomeChildren(new Block[] { frmResources, frmUnits, frmProduction });
            ShowSomeChildren(new Block[] { frmMainMenu, frmRightMenu });
            frmDialog.Hide(mainAnimator);
            StartBattle();
        }

        #endregion
        #region ResBar
        /// <summary>
        /// Pausing is toggled only during a battle; in other game states the button does nothing.
        /// </summary>
        public void pauseFrmResources_Clicked(Button btn, bool isTouch)
        {
            if(gState == GameState.InGame)
            {
                Pause = !Pause;
            }
        }

        /// <summary>
        /// From tier 1 it queues Tier_2, and from any other tier Tier_3; whether that entry is
        /// accepted is decided by TryAddToQueueUnit.
        /// </summary>
        public void tierUpFrmResources_Clicked(Button btn, bool isTouch)
        {
            string name;
            if (plrs[0].res.Tier == 1)
            {
                name = "Tier_2";
            }
            else
            {
                name = "Tier_3";
            }
            TryAddToQueueUnit(plrs[0], name);
        }

        public void tierUpFrmResources_Focused(Button btn, bool isTouch)
        {
            // Uses the same tier choice as the click handler, so the tooltip describes the entry
            // that a click would queue.
            string name;
            if (plrs[0].res.Tier == 1)
            {
                name = "Tier_2";
            }
            else
            {
                name = "Tier_3";
            }
            // The tooltip is anchored at the origin, and its middle line is left empty.
            ShowMoreInfo(unitPrms[name].Cost, true, new Point(),
                    new string[] { localize.GetString(unitPrms[name].Name),
                     "",
                     unitPrms[name].Description }
                    );
        }
        #endregion

        /// <summary>
        /// Starts the pre-game loadout step and hides the battle frame.
        /// </summary>
        public void btnStartBattle(Button btn, bool isTouch)
        {
            StartPreGame();
            frmBattle.Hide(mainAnimator);
        }

        #region BaseUnitPanel

        /// <summary>
        /// Production buttons list ready units first and queued units after them. With 2 ready
        /// units and 3 queued, button 3 maps to prdQ[1]. Clicking a ready unit produces it and
        /// removes it from the ready list; a touch on a queued unit refunds its full cost and
        /// removes it from the queue.
        /// </summary>
        public void btnProduction_Clicked(Button btn, bool isTouch)
        {
            for (int i = 0; i < btnsProduction.Length; i++)
            {
                if (btn == btnsProduction[i])
                {
                    if (i < plrs[0].readyUnits.Count)
                    {
                        ProduceUnit(0, plrs[0].readyUnits[i]);
                        plrs[0].readyUnits.RemoveAt(i);
                        UpdateQueue();
                        break;
                    }
                    else if (i - plrs[0].readyUnits.Count < plrs[0].prdQ.Count && isTouch)
                    {
                        plrs[0].Resources = plrs[0].Resources + unitPrms[plrs[0].prdQ[i - plrs[0].readyUnits.Count]].Cost;
                        RemoveFromQueue(0, i - plrs[0].readyUnits.Count);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the remove button nested inside a production button, found through btn.Parent,
        /// and acts only on mouse input; touch input refunds through btnProduction_Clicked instead.
        /// </summary>
        public void btnProductionRemove_Clicked(Button btn, bool isTouch)
        {
            for (int i = 0; i < btnsProduction.Length; i++)
            {
                if (btn.Parent == btnsProduction[i] && i - plrs[0].readyUnits.Count < plrs[0].prdQ.Count && !isTouch)
                {
                    plrs[0].Resources = plrs[0].Resources + unitPrms[plrs[0].prdQ[i - plrs[0].readyUnits.Count]].Cost;
                    RemoveFromQueue(0, i - plrs[0].readyUnits.Count);
                    break;
                }
            }
        }

        /// <summary>
        /// For queued units, the production button's child at index 2 is shown only for mouse
        /// focus, which pairs with the mouse-only removal above.
        /// </summary>
        public void btnProduction_Focused(Button btn, bool isTouch)
        {
            for (int i = 0; i < btnsProduction.Length; i++)
            {
                if (btn == btnsProduction[i])
                {
                    if (i < plrs[0].readyUnits.Count)
                    {
                        // Unlike the pre-game tooltips, this position is not divided by the
                        // container scale.
                        ShowUnitInfo(unitPrms[plrs[0].readyUnits[i]],0, false, new Point(btn.FinalRight, btn.FinalBottom));
                    }
                    else if (i - plrs[0].readyUnits.Count < plrs[0].prdQ.Count)
                    {
                        btn.Children[2].Visible = !isTouch;
                        ShowUnitInfo(unitPrms[plrs[0].prdQ[i - plrs[0].readyUnits.Count]],0, false, new Point(btn.FinalRight, btn.FinalBottom));
                    }
                }
            }
        }

        #endregion

        #region DarkMagic

        /// <summary>
        /// Reads the texture's first pixel into a one-element array, writes it to the console, and
        /// wraps the texture in a 1×1 sprite Appearance at index 0.
        /// </summary>
        public Appearance TextureToApp(Texture2D tex)
        {
            Color[] file = new Color[1];
            tex.GetData(file);
            Console.WriteLine(file[0]);
            return new Appearance(new Sprite() { Texture = tex, W = 1, H = 1 }, 0) { }; 
        }

        #endregion
        #region Interface

        /// <summary>
        /// Fills the default theme from loaded sprite sheets, so it must run after sprites, Fonts
        /// and the graphics device are available. Frames 0 to 6 of "empty" give the frame, button
        /// and progress textures, frames 2 and 3 of "medium_icons" give the switcher arrows, and
        /// frame 7 of "empty" goes to backTheme.
        /// </summary>
        public void CreateInterfaceTextures()
        {
            defaultTheme.EmptyTexture = Theme.GetEmptyApp(graphics.GraphicsDevice);
            defaultTheme.FrameBackTexture = new Appearance(sprites["empty"], 0);
            defaultTheme.ButtonBackTexture = new Appearance(sprites["empty"], 1);
            defaultTheme.ButtonSelectedTexture = new Appearance(sprites["empty"], 2);
            defaultTheme.ButtonFrontTexture = new Appearance(sprites["empty"], 3);
            defaultTheme.ButtonPressedTexture = new Appearance(sprites["empty"], 4);
            defaultTheme.ButtonDisabledTexture = new Appearance(sprites["empty"], 5);
            // The progress bar back reuses the empty texture, so only the front fill has its own
            // frame.
            defaultTheme.ProgressBackTexture = defaultTheme.EmptyTexture;
            defaultTheme.ProgressFrontTexture = new Appearance(sprites["empty"], 6);
            defaultTheme.SwitcherButtonLeftTexture = new Appearance(sprites["medium_icons"], 2);
            defaultTheme.SwitcherButtonRightTexture = new Appearance(sprites["medium_icons"], 3);

            defaultTheme.SwitcherDescriptionFontSize = 14;
            defaultTheme.SwitcherDescriptionColor = Color.Black;

            defaultTheme.SwitcherMainFontSize = 20;
            defaultTheme.SwitcherMainColor = Color.Black;
            Appearance[] a = new Appearance[10];
            // The loop fills frames 0 through 8 of the nineframe sheet, which make up the nine
            // pieces of the border.
            for (int i = 0; i <= 8; i++)
            {
                a[i] = new Appearance(sprites["nineframe"], i);
            }
            defaultTheme.NineFrameBorderTexture = a;
            defaultTheme.Fonts = Fonts;

            backTheme.FrameBackTexture = new Appearance(sprites["empty"], 7);
        }

        #endregion
    }
}

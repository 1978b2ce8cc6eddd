/*
 * Runs the per-pass battle simulation for owners 0 and 1, along with helpers for production queues
 * and key releases. DoUnits walks units once per pass. For each unit it refreshes ability
 * conditions through CheckBasicConditions, resolves blocking and pickups, and picks targets. Each
 * attack goes through OnPreAttack to adjust damage and roll a miss, then to OnAgil on a
 * projectile-less miss, to a projectile for ranged shots, or to OnSuccessfulAttack for a direct
 * hit. Spawns and deaths wait in bornList and deathlist, and are applied after the pass only while
 * gState stays InGame.
 */
using MonoInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DarkKingdomCore
{
    public partial class MyGame
    {
        /// <summary>
        /// Applies a landed hit to trg, then fires every attacker ability whose condCompleted is
        /// set. The hit itself goes through Harm first, so abilities that test trg.hp see the value
        /// after the blow. Ranged attackers also get extra damage from friendly Support_archers
        /// units standing near the target.
        /// </summary>
        public void OnSuccessfulAttack(float dmg, Unit u, Unit trg, bool ignoreArmor)
        {
            Harm(trg, dmg, ignoreArmor, EffectType.Normal);

            // From here on, dmg is the armor-adjusted amount. For example, a raw 40 against _armor
            // 0.5 becomes 20, so Vampirism heals 10, and Spikes_bomb or Crippling_injury cut maxhp
            // by 20.
            if (!ignoreArmor)
            {
                dmg *= trg.parameters._armor;
            }

            // Abilities run in the order the collection yields them, and each case reads a.value
            // as its own tuning number.
            foreach (Ability a in u.abils.Values)
            {
                if (a.condCompleted)
                {
                    switch (a.name)
                    {
                        case "Selfdamage":
                            {
                                Harm(u,dmg,true, EffectType.Bad);
                                break;
                            }

                        case "Denying":
                            {
                                // This check runs after Harm. A target with 30 hp hit for 20, with
                                // a.value 15, is finished because the remaining 10 is at or below
                                // 15. Bodyless units, Machinery units and buildings are never
                                // finished this way.
                                if (!trg.AbsContains("Bodyless", "Machinery") && !trg.parameters.isBuilding && trg.hp <= a.value)
                                {
                                    Kill(trg);
                                    ShowInfoPar("Добивание", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Vampirism":
                            {
                                // Heals half of the armor-adjusted damage; buildings, undead and
                                // machinery give nothing back.
                                if (!trg.AbsContains("Building", "Undead", "Machinery"))
                                    Heal(u, dmg / 2, false);
                                break;
                            }

                        case "Crasher":
                            {
                                // Strips armor only when a single adjusted hit reaches a.value;
                                // the check uses the post-armor number, so heavily armored targets
                                // need a larger raw hit.
                                if (!trg.parameters.isBuilding && dmg >= a.value && trg.parameters.Armor != "None")
                                {
                                    trg.parameters.Armor = "None";
                                    ShowInfoPar("Броня разрушена", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Enjoy pain":
                            {
                                // Heals the attacker by the full adjusted damage, but only against
                                // a poisoned target that is not a building.
                                if (!trg.parameters.isBuilding && trg.AbsContains("Poison"))
                                    Heal(u , dmg, false);
                                break;
                            }

                        case "Evil_eye":
                            {
                                // Evil_eye only weakens targets with no armor left, and it skips
                                // targets already carrying Clumsiness so the ability is not added
                                // twice. Curser below does the same without the armor test. While
                                // Clumsiness is active on the weakened unit, 20 percent of that
                                // unit's own attacks miss in OnPreAttack.
                                if (!trg.parameters.isBuilding && trg.parameters.Armor == "None" && !trg.AbsContains("Clumsiness"))
                                {
                                    trg.AddAbility("Clumsiness", EffectType.Bad);
                                    ShowInfoPar("Ослаблен", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Curser":
                            {
                                if (!trg.parameters.isBuilding && !trg.AbsContains("Clumsiness"))
                                {
                                    trg.AddAbility("Clumsiness", EffectType.Bad);
                                    ShowInfoPar("Ослаблен", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Spikes_bomb":
                            {
                                // Spikes_bomb also doubles damage against unarmored targets in
                                // OnPreAttack. Here the adjusted damage is truncated to int and
                                // taken off maxhp, so 37.8 removes 37.
                                if ((trg.parameters.Armor == "None") && !trg.AbsContains("Building", "Undead", "Bodyless", "Machinery"))
                                {
                                    trg.parameters.maxhp -= (int)dmg;
                                }

                                break;
                            }

                        case "Destroy_light_armor":
                            {
                                // Each of the three Destroy_ cases strips only its own armor class
                                // by setting Armor to None. That in turn opens the target to
                                // Evil_eye and the Spikes_bomb effects.
                                if (!trg.parameters.isBuilding && trg.parameters.Armor == "Light")
                                {
                                    trg.parameters.Armor = "None";
                                    ShowInfoPar("Броня разрушена", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Destroy_heavy_armor":
                            {
                                if (!trg.parameters.isBuilding && trg.parameters.Armor == "Heavy")
                                {
                                    trg.parameters.Armor = "None";
                                    ShowInfoPar("Броня разрушена", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Destroy_ethereal_armor":
                            {
                                if (!trg.parameters.isBuilding && trg.parameters.Armor == "Ethereal")
                                {
                                    trg.parameters.Armor = "None";
                                    ShowInfoPar("Броня разрушена", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Levitation":
                            {
                                // Levitation only queues the lift. takedOff is read at the end of
                                // the target's own DoUnits step, which switches the target to
                                // flying unless it has Durability. Ranged attacks never lift.
                                if (trg.parameters.moveType == UnitMoveType.GroundMT && !trg.parameters.isBuilding && !u.isInRangeCombat)
                                {
                                    trg.takedOff = true;
                                }

                                break;
                            }

                        case "Purification":
                            {
                                // purified is consumed in DoUnits: on the target's step, every
                                // unused ability is marked used. CheckBasicConditions then keeps
                                // those abilities off from that point on.
                                trg.purified = true;
                                break;
                            }

                        case "Purification_on_first_attack":
                            {
                                // Marking the ability used makes CheckBasicConditions switch it
                                // off on the attacker's next step. As a result, only the first hit
                                // on a non-building purifies.
                                if (!trg.parameters.isBuilding)
                                {
                                    trg.purified = true;
                                    u.abils["Purification_on_first_attack"].used = true;
                                }

                                break;
                            }

                        case "CatchAbil":
                            {
                                // A melee hit on a flier grounds both units through their landing
                                // flags, which are resolved in each unit's DoUnits step. The hit
                                // also spends the ability.
                                if (!trg.parameters.isBuilding && !u.isInRangeCombat && trg.parameters.moveType == UnitMoveType.FlyingMT)
                                {
                                    u.landing = true;
                                    trg.landing = true;
                                    a.used = true;
                                }

                                break;
                            }

                        case "Instant_kill":
                            {
                                // a.value is a percent chance; rnd.Next(100) yields 0 to 99, so 25
                                // means a 25 percent chance.
                                if (!trg.parameters.isBuilding && rnd.Next(100) < a.value)
                                {
                                    Kill(trg);
                                    u.hp -= trg.hp;
                                    ShowInfoPar("Убит!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Crippling_injury":
                            {
                                // Same maxhp cut as Spikes_bomb, but applied whatever armor the
                                // target has.
                                if (!trg.AbsContains("Building", "Undead", "Bodyless", "Machinery"))
                                {
                                    trg.parameters.maxhp -= (int)dmg;
                                }

                                break;
                            }

                        case "Plaguer":
                            {
                                // Plague only marks the target here. Its periodic step in DoUnits
                                // then hurts the living and heals undead around the plagued unit.
                                if (!trg.parameters.isBuilding && !trg.AbsContains("Plague"))
                                {
                                    trg.AddAbility("Plague", EffectType.Bad);
                                    ShowInfoPar("Зачумлен!", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Activate plague":
                            {
                                // The blast is centred on the attacker, not the target. Every unit
                                // within 2 unitSize of u, of any owner and including u itself,
                                // takes 10 to 20 ignoring armor, unless it is undead, machinery or
                                // a building.
                                if (trg.AbsContains("Plague"))
                                {
                                    foreach (Unit nearby in units)
                                    {
                                        if (!nearby.AbsContains("Undead", "Machinery") && !nearby.parameters.isBuilding && Math.Abs(u.x - nearby.x) <= 2 * unitSize)
                                        {
                                            Harm(nearby, rnd.Next(10, 21),true, EffectType.Bad);
                                        }
                                    }
                                }

                                break;
                            }

                        case "Heavy_arrows":
                            {
                                // a.value is the percent chance to ground a flying target through
                                // its landing flag.
                                if (!trg.parameters.isBuilding && trg.parameters.moveType == UnitMoveType.FlyingMT && rnd.Next(100) < a.value)
                                {
                                    trg.landing = true;
                                }

                                break;
                            }

                        case "Slower":
                            {
                                // The slowdown text is shown only when Speed actually changes to
                                // Slow.
                                if (!trg.parameters.isBuilding && trg.parameters.Speed != "Slow")
                                {
                                    trg.parameters.Speed = "Slow";
                                    ShowInfoPar("Замедлен!", badAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Poisoner":
                            {
                                // a.value is the percent chance; Poison itself still refuses
                                // targets that are immune or already poisoned.
                                if (rnd.Next(100) < a.value)
                                {
                                    Poison(trg);
                                }

                                break;
                            }
                    }
                }
            }

            // rnd.Next(10, 15) yields 10 to 14, ignoring armor. This applies once for every
            // friendly Support_archers unit near the target, so two such archers add 20 to 28.
            if (u.isInRangeCombat)
            {
                foreach (Unit unit in units)
                {
                    if (unit.owner == u.owner && trg.Near(unit) && unit.AbsContains("Support_archers"))
                    {
                        Harm(trg, rnd.Next(10, 15), true, EffectType.Bad);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the Poison ability to trg unless it is already poisoned, a building, or
        /// Poisonproof, Bodyless or Machinery. The poison damage itself comes later, from the
        /// periodic step in DoUnits.
        /// </summary>
        public void Poison(Unit trg)
        {
            if (!trg.AbsContains("Poison") && !trg.parameters.isBuilding &&
                !trg.AbsContains("Poisonproof", "Bodyless", "Machinery"))
            {
                trg.AddAbility("Poison", EffectType.Poison);
                ShowInfoPar("Отравлен!", poiAbilClr, trg.x, hor + trg.parameters.rect.Top, true, false);
            }
        }

        /// <summary>
        /// Adjusts dmg in place from the attacker's active abilities and returns whether the attack
        /// misses. The attacker's abilities run first, then the target's Agility and Evasion; last,
        /// Accuracy on the attacker overrides any miss. Modifiers stack in yield order: with dmg
        /// 30, Attack_bonus 10 and Hate_flyers against a flier, the bonus first gives 80, while
        /// doubling first gives 70. Side effects such as explosions and summons happen even when
        /// the attack then misses.
        /// </summary>
        public bool OnPreAttack(Unit u, Unit trg, ref float dmg)
        {
            var attackMissed = false;
            foreach (Ability a in u.abils.Values)
            {
                if (a.condCompleted)
                {
                    switch (a.name)
                    {
                        case "We are pirates":
                            {
                                // One of three lines is shown, with roughly equal odds split at
                                // 0.33 and 0.66.
                                var r = rnd.NextDouble();
                                if (r < 0.33)
                                {
                                    ShowInfoPar("Йаррр!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }
                                else if (r < 0.66)
                                {
                                    ShowInfoPar("Сухопутная крррыса!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }
                                else
                                {
                                    ShowInfoPar("Тысяча чертей!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Attack_bonus":
                            {
                                dmg = dmg + a.value;
                                break;
                            }

                        case "Shrapnel":
                            {
                                if (u.isInRangeCombat)
                                {
                                    // Damage falls by 20 per unitSize of distance, so a target 3
                                    // unitSize away loses 60. Nothing here keeps the result above
                                    // zero.
                                    dmg -= 20 * Math.Abs(u.x - trg.x) / unitSize;
                                }

                                break;
                            }

                        case "Snipering":
                            {
                                // The bonus applies only when the target sits within us2 of the
                                // far edge of reach, which is Attack.Range * unitSize.
                                if (u.isInRangeCombat && Math.Abs(u.x - trg.x) >= u.Attack.Range*unitSize - us2)
                                {
                                    dmg = dmg + a.value;
                                }

                                break;
                            }

                        case "Landshooter":
                            {
                                if (trg.parameters.moveType == UnitMoveType.FlyingMT)
                                {
                                    // Landshooter halves damage against fliers while Hate_flyers
                                    // doubles it, so a unit with both ends at its original damage
                                    // in either order.
                                    dmg = dmg / 2;
                                }

                                break;
                            }

                        case "Hate_flyers":
                            {
                                if (trg.parameters.moveType == UnitMoveType.FlyingMT)
                                {
                                    dmg = dmg * 2;
                                }

                                break;
                            }

                        case "Hate_giants":
                            {
                                if (trg.parameters.moveType == UnitMoveType.HugeMT)
                                {
                                    dmg = dmg * 2;
                                }

                                break;
                            }

                        case "Hate_poisoned":
                            {
                                if (trg.AbsContains("Poison"))
                                {
                                    dmg = dmg * 2;
                                }

                                break;
                            }

                        case "Hate mages":
                            {
                                if (trg.AbsContains("Mage"))
                                {
                                    dmg = dmg * 2;
                                }

                                break;
                            }

                        case "Spikes_bomb":
                            {
                                if (trg.parameters.Armor == "None")
                                {
                                    dmg = dmg * 2;
                                }

                                break;
                            }

                        case "Brave":
                            {
                                if (rnd.Next(100) <= a.value)
                                {
                                    dmg = 3 * dmg;
                                    ShowInfoPar("Крит!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Kamikaze":
                            {
                                // The attacker always dies here, but it explodes only when it
                                // lacks Explosive. The rest of this attack is still resolved by
                                // DoUnits afterwards.
                                if (!u.AbsContains("Explosive"))
                                {
                                    Explode(u, u.AbsContains("Mage"));
                                }

                                Kill(u);
                                break;
                            }

                        case "Burst":
                            {
                                // On the first melee contact, Burst resets Speed to Normal and
                                // spends itself. While Burst is active, DoUnits also lets the unit
                                // pass through friends.
                                if (!u.isInRangeCombat)
                                {
                                    u.parameters.Speed = "Normal";
                                    u.abils["Burst"].used = true;
                                    ShowInfoPar("Битва!", badAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Instability":
                            {
                                // The unit self-destructs against huge targets, or in melee
                                // against targets with Durability.
                                if (trg.parameters.moveType == UnitMoveType.HugeMT || (trg.AbsContains("Durability") && !u.isInRangeCombat))
                                {
                                    Explode(u, u.AbsContains("Mage"));
                                    Kill(u);
                                }

                                break;
                            }

                        case "Spawn_demons":
                            {
                                // Takes the head of the owner's production queue and summons it
                                // beside the target, on the attacker's side. The new unit goes
                                // into bornList rather than units, because DoUnits is still
                                // iterating units at this point; it joins at the end of the pass.
                                // RemoveFromQueue then drops that entry and resets production
                                // progress.
                                if (u.isInRangeCombat && plrs[u.owner].prdQ.Count > 0)
                                {
                                    var summoned = new Unit(this, trg.x - us2*u.moveside, u.moveside, u.owner,
                                        unitPrms[plrs[u.owner].prdQ[0]]);
                                    bornList.Add(summoned);
                                    ShowInfoPar("Призван!", goodAbilClr, summoned.x, hor + summoned.parameters.rect.Top, true, false);
                                    pars.Add(new ImageParticle(new Appearance(sprites["explode"], 2), summoned.x - 25, hor + summoned.parameters.rect.Bottom - us2 - 25, 0, 0, 20, false));
                                    RemoveFromQueue(u.owner, 0);
                                }

                                break;
                            }

                        case "Melee_penalty":
                            {
                                // Melee_penalty and Range_penalty each halve damage only in their
                                // own combat mode.
                                if (!u.isInRangeCombat)
                                {
                                    dmg = dmg / 2;
                                }

                                break;
                            }

                        case "Range_penalty":
                            {
                                if (u.isInRangeCombat)
                                {
                                    dmg = dmg / 2;
                                }

                                break;
                            }

                        case "First_shoot":
                            {
                                // Adds a.value to the first ranged shot and then spends itself;
                                // melee swings leave it ready for later.
                                if (u.isInRangeCombat)
                                {
                                    dmg = dmg + a.value;
                                    u.abils["First_shoot"].used = true;
                                    ShowInfoPar("Усиленный выстрел!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                }

                                break;
                            }

                        case "Soullink":
                            {
                                // Adds 10 to 20 damage at a cost of 5 to 10 to the attacker, taken
                                // ignoring its armor.
                                dmg = dmg + rnd.Next(10, 21);
                                Harm(u, rnd.Next(5, 11),true, EffectType.Bad);
                                break;
                            }

                        case "Invisible":
                            {
                                // Attacking reveals the unit. While Invisible, the unit is skipped
                                // when DoUnits collects targets.
                                Deinvisible(u);
                                break;
                            }

                        case "Clumsiness":
                            {
                                // Clumsiness gives a flat 20 percent miss chance, regardless of
                                // any value on the ability.
                                if (rnd.Next(100) < 20)
                                {
                                    attackMissed = true;
                                }

                                break;
                            }
                    }
                }
            }

            // The target's abilities only decide misses: Agility by a.value percent, and Evasion
            // against every ranged attack.
            foreach (Ability a in trg.abils.Values)
            {
                if (a.condCompleted)
                {
                    switch (a.name)
                    {
                        case "Agility":
                            {
                                if (rnd.Next(100) < a.value)
                                {
                                    attackMissed = true;
                                }
                                break;
                            }

                        case "Evasion":
                            {
                                if (u.isInRangeCombat)
                                {
                                    attackMissed = true;
                                }

                                break;
                            }
                    }
                }
            }

            // This is checked after both loops, so Accuracy cancels Clumsiness, Agility and
            // Evasion alike.
            if (u.AbsContains("Accuracy"))
            {
                attackMissed = false;
            }

            return attackMissed;
        }

        /// <summary>
        /// Handles a miss that fires no projectile: a melee miss, or a ranged miss by a unit
        /// without ammo. Punishments stack: each enemy of the attacker with Punishment_on_miss,
        /// anywhere on the field, deals 20 to 39. The target's own abilities can then raise its
        /// Attack, kill or hurt the attacker, and either heal the target or show the 0 popup.
        /// </summary>
        public void OnAgil(Unit u, Unit trg)
        {
            foreach (Unit tunit in units)
            {
                if (tunit.owner != u.owner && tunit.AbsContains("Punishment_on_miss"))
                {
                    Harm(u, rnd.Next(20, 40),true, EffectType.Bad);
                }
            }

            if (trg.AbsContains("Agility_rollback"))
            {
                trg.Attack += trg.abils["Agility_rollback"].value;
            }

            if (trg.AbsContains("Kill_on_agil"))
            {
                Kill(u);
                ShowInfoPar("Аааааа", badAbilClr, u.x, hor + u.parameters.rect.Top, false, false);
            }

            if (trg.AbsContains("Harm_on_agil"))
            {
                Harm(u, rnd.Next(20, 41),true, EffectType.Bad);
            }

            if (trg.AbsContains("Trick"))
            {
                // With Trick, the target is healed by an amount equal to its maxhp, and the 0
                // popup is not shown.
                Heal(trg, trg.parameters.maxhp, false);
            }
            else
            {
                ShowInfoPar("0", goodAbilClr, trg.x, hor + trg.parameters.rect.Top, false, false);
            }
        }

        /// <summary>
        /// Recomputes condCompleted for every ability of u at the start of its DoUnits step. A used
        /// ability is forced off and skips its condition, and an empty condition is always on. A
        /// condition with no case here, such as On_attack, keeps its previous value; DoUnits
        /// switches On_attack abilities on when the unit attacks.
        /// </summary>
        public void CheckBasicConditions(Unit u)
        {
            foreach (Ability a in u.abils.Values)
            {
                if (a.used)
                {
                    a.condCompleted = false;
                    continue;
                }

                if (a.condition != "")
                {
                    switch (a.condition)
                    {
                        case "Tier":
                            {
                                // condnum is the threshold for Tier and Machine_army. With condnum
                                // 2, a Tier ability turns on once the owner's res.Tier reaches 2.
                                if (plrs[u.owner].res.Tier >= a.condnum)
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                        case "Poisoned":
                            {
                                if (u.AbsContains("Poison"))
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                        case "Low_health":
                            {
                                // On at half health or less, so with maxhp 200 it holds from hp
                                // 100 downward.
                                if (u.hp <= 0.5 * u.parameters.maxhp)
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                        case "On_enemy_side":
                            {
                                // With gameWidth 1000, a unit with moveside 1 counts as on the
                                // enemy side from x 500 upward, and a unit with moveside -1 from x
                                // 500 downward. Both hold exactly at the midpoint.
                                if ((u.moveside == 1 && u.x >= (double)gameWidth / 2) ||
                                    (u.moveside == -1 && u.x <= (double)gameWidth / 2))
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                        case "At_night":
                            {
                                // At_night and By_day split on the sign of snS, so exactly one of
                                // them holds on any pass.
                                if (snS < 0)
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                        case "By_day":
                            {
                                if (snS >= 0)
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                        case "Machine_army":
                            {
                                if (machinenum >= a.condnum)
                                {
                                    a.condCompleted = true;
                                }
                                else
                                {
                                    a.condCompleted = false;
                                }

                                break;
                            }

                            case "On_enter": 
                            {
                                // On_enter is on whenever it is checked; only marking the ability
                                // used turns it off.
                                a.condCompleted = true;
                                break;
                            }
                    }
                }
                else
                {
                    // Abilities without a condition stay active until something marks them used.
                    a.condCompleted = true;
                }
            }
        }

        /// <summary>
        /// Returns the owner's grounded, non-building unit that is furthest along its move
        /// direction, or null if none. The first candidate is taken unconditionally so the initial
        /// frontX of 0 does not matter.
        /// </summary>
        public Unit FindFirstUnflyUnit(int plr)
        {
            float frontX = 0;
            Unit first = null;
            foreach (Unit u in units)
            {
                if (u.owner == plr && u.parameters.moveType != UnitMoveType.FlyingMT && !u.parameters.isBuilding)
                {
                    // Each unit is compared along its own moveside. For units at x 100, 300 and
                    // 200 with moveside 1, the one at 300 wins; with moveside -1, the one at 100
                    // would.
                    if (first == null || ((u.x - frontX) * u.moveside > 0))
                    {
                        frontX = u.x;
                        first = u;
                    }
                }
            }

            return first;
        }

        /// <summary>
        /// Picks uniformly among the owner's non-flying, non-building units, since rnd.Next(count)
        /// yields 0 to count - 1. Returns null when there are none.
        /// </summary>
        public Unit FindRandomUnflyUnit(int plr)
        {
            var candidates = new List<Unit>();
            foreach (Unit u in units)
            {
                if (u.owner == plr && u.parameters.moveType != UnitMoveType.FlyingMT && !u.parameters.isBuilding)
                {
                    candidates.Add(u);
                }
            }

            if (candidates.Count > 0)
            {
                return candidates[rnd.Next(candidates.Count)];
            }

            return null;
        }

        /// <summary>
        /// Like FindRandomUnflyUnit, but for fliers at or below hpLim. An hpLim of 100 only
        /// considers fliers with hp of 100 or less.
        /// </summary>
        public Unit FindRandomFlyUnit(int plr, int hpLim)
        {
            var candidates = new List<Unit>();
            foreach (Unit u in units)
            {
                if (u.owner == plr && u.parameters.moveType == UnitMoveType.FlyingMT && u.hp <= hpLim &&
                    !u.parameters.isBuilding)
                {
                    candidates.Add(u);
                }
            }

            if (candidates.Count > 0)
            {
                return candidates[rnd.Next(candidates.Count)];
            }

            return null;
        }

        /// <summary>
        /// Advances the battle by one pass. Each unit is handled fully in turn: conditions, contact
        /// with every other unit, targeting and attack, periodic effects, deferred flags, exits,
        /// movement, height and timers. Units handled later in the pass therefore see changes made
        /// by earlier ones. Summons and deaths wait in bornList and deathlist, and if gState leaves
        /// InGame mid-pass, the loop stops and those lists are left untouched.
        /// </summary>
        public void DoUnits()
        {
            var unitTargets = new List<Unit>();
            var rangeTargets = new List<Unit>();
            foreach (Unit u in units)
            {
                if (u.AbsContains("Power_of_unity"))
                {
                    // Damage scales with the owner's unitCount: with 5 units, the range is 50 to
                    // 100.
                    u.parameters.Attack.MinDamage = 10 * plrs[u.owner].unitCount;
                    u.parameters.Attack.MaxDamage = 20 * plrs[u.owner].unitCount;
                }

                var collisionFlag = false;
                unitTargets.Clear();

                // nearestTarget is an index into unitTargets, or -1 while no target has been
                // found.
                var nearestTarget = -1;

                // atkMod.Range and isIgnoreUnits are reset before CheckBasicConditions and
                // OnUnitsAbils run. Any value for this pass must therefore be set again after this
                // point.
                u.atkMod.Range = 0;

                u.parameters.isIgnoreUnits = false;

                CheckBasicConditions(u);

                OnUnitsAbils(u);

                u.isInCombat = false;
                foreach (Unit u2 in units)
                {
                    if (u != u2)
                    {
                        // Only moving units test blocking and pickups. A unit with zero speed is
                        // marked blocked in the else branch and never advances.
                        if (u.parameters._speed > 0)
                        {
                            if (!u.parameters.isIgnoreUnits && u.parameters.Near(u2.parameters))
                            {
                                // u2 blocks when it is ahead of u in its direction of travel and
                                // less than one unitSize away.
                                if (u.moveside * (u2.x - u.x) > 0 && u.moveside * (u2.x - u.x) < unitSize)
                                {
                                    if (!u2.parameters.isIgnoreUnits)
                                    {
                                        // By operator precedence, any enemy blocks. A friend
                                        // blocks only when both agree on Bodyless, u lacks both
                                        // Ignore_friends and Burst, and the friend is neither
                                        // Weaponry nor a building.
                                        if (u.owner != u2.owner ||
                                            u.AbsContains("Bodyless") == u2.AbsContains("Bodyless") &&
                                            !u.AbsContains("Ignore_friends") && !u.AbsContains("Burst")
                                            && !u2.AbsContains("Weaponry") && !u2.parameters.isBuilding)
                                        {
                                            collisionFlag = true;
                                        }
                                    }

                                    // A non-mage friend touching a Weaponry unit is absorbed. It
                                    // is killed, and its hp, its hp truncated into maxhp, and its
                                    // damage range are added to the Weaponry unit. The owner's
                                    // unitCount drops by one, which also lowers Power_of_unity
                                    // damage.
                                    if (u.owner == u2.owner && !u.AbsContains("Mage") && u2.AbsContains("Weaponry"))
                                    {
                                        Kill(u);
                                        u2.hp += u.hp;
                                        u2.parameters.maxhp += (int)u.hp;
                                        u2.parameters.Attack.MinDamage += u.parameters.Attack.MinDamage;
                                        u2.parameters.Attack.MaxDamage += u.parameters.Attack.MaxDamage;
                                        plrs[u.owner].unitCount -= 1;
                                    }
                                }
                            }

                            // Checks whether u2 lies ahead within the distance the two units cover
                            // together in one step, so contact effects fire as they meet.
                            if (u.moveside * (u2.x - u.x) >= 0 && u.moveside * (u2.x - u.x) < u.parameters._speed + u2.parameters._speed)
                            {
                                if (u.parameters.Near(u2.parameters))
                                {
                                    if (u.owner != u2.owner)
                                    {
                                        if (u.AbsContains("Damage_on_move"))
                                        {
                                            // Mages deal this contact damage ignoring armor as a
                                            // Bad effect; other units deal it as Normal damage
                                            // subject to armor.
                                            if (u.AbsContains("Mage"))
                                            Harm(u2, rnd.Next(50, 71), true, EffectType.Bad);
                                            else
                                            Harm(u2, rnd.Next(50, 71), false, EffectType.Normal);
                                        }
                                    }

                                    if (u.owner == u2.owner && u2.AbsContains("Money_treasure"))
                                    {
                                        // Collecting a friendly treasure marks it used, queues it
                                        // in deathlist and pays its value to the owner's money.
                                        u2.abils["Money_treasure"].used = true;
                                        deathlist.Add(u2);
                                        plrs[u.owner].res.Money += u2.abils["Money_treasure"].value;
                                        ShowInfoPar($"+{u2.abils["Money_treasure"].value}", 
                                            moneyClr, u2.x, hor + u2.parameters.rect.Top, true, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            collisionFlag = true;
                        }

                        // For targeting, an attacker with MaxDamage above 0 collects every visible
                        // enemy ahead within Attack.Range * unitSize. It must also either be Near
                        // the enemy or have a Range above 1.
                        if (u.parameters.Attack.MaxDamage > 0 && u.owner != u2.owner)
                        {
                            if (u.parameters.Near(u2.parameters) || (u.Attack.Range > 1))
                            {
                                if (u.moveside * (u2.x - u.x) > 0 && u.moveside * (u2.x - u.x) < u.Attack.Range * unitSize && !u2.AbsContains("Invisible"))
                                {
                                    if (nearestTarget == -1)
                                    {
                                        // unitTargets.Count is the index u2 is about to take. A
                                        // later candidate replaces the nearest when it is closer
                                        // to u. For example, moving with moveside 1 from x 0,
                                        // targets found at 150 and then 80 leave the one at 80
                                        // chosen.
                                        nearestTarget = unitTargets.Count;
                                    }
                                    else
                                    {
                                        if (u.moveside * (unitTargets[nearestTarget].x - u2.x) > 0)
                                        {
                                            nearestTarget = unitTargets.Count;
                                        }
                                    }

                                    unitTargets.Add(u2);
                                    u.isInCombat = true;
                                }
                            }
                        }
                    }
                }

                // Targets that are Near u count as melee targets, and all of them are struck. Only
                // when none is Near does the unit shoot. A human player's Attack selected unit
                // fires only at selU, and only if selU is in reach; any other unit fires at the
                // nearest target. Dragon_breath strikes every collected target as a ranged attack.
                u.isInRangeCombat = false;
                rangeTargets.Clear();
                if (unitTargets.Count > 0)
                {
                    if (!u.AbsContains("Dragon_breath"))
                    {
                        foreach (Unit trg in unitTargets)
                        {
                            if (u.Near(trg))
                            {
                                rangeTargets.Add(trg);
                            }
                        }

                        if (rangeTargets.Count == 0)
                        {
                            if (u.AbsContains("Attack selected") && !plrs[u.owner].AI)
                            {
                                if (unitTargets.Contains(selU))
                                {
                                    rangeTargets.Add(selU);
                                    u.isInRangeCombat = true;
                                }
                            }
                            else
                            {
                                rangeTargets.Add(unitTargets[nearestTarget]);
                                u.isInRangeCombat = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (Unit trg in unitTargets)
                        {
                            rangeTargets.Add(trg);
                        }

                        u.isInRangeCombat = true;
                    }
                }

                if (rangeTargets.Count > 0)
                {
                    // A Hover unit stops moving while it has any target.
                    if (u.AbsContains("Hover"))
                    {
                        collisionFlag = true;
                    }

                    // atkRecharge is set to Attack.Speed after an attack and decremented at the
                    // end of every pass. With Speed 30 the unit attacks once every 30 passes; with
                    // Speed 0 it attacks every pass.
                    if (u.atkRecharge == 0)
                    {
                        if (u.parameters.animated)
                        u.StartAnimation("Attack", mainAnimator);

                        foreach (Unit trg in rangeTargets)
                        {
                            foreach (Ability a in u.abils.Values)
                            {
                                // On_attack has no case in CheckBasicConditions, so it is switched
                                // on here, just before each target's damage roll.
                                if (a.condition == "On_attack")
                                {
                                    a.condCompleted = true;
                                }
                            }

                            // Next's upper bound is exclusive, hence the + 1: MinDamage 10 and
                            // MaxDamage 20 roll 10 to 20.
                            var dmg = (float)rnd.Next(u.Attack.MinDamage, u.Attack.MaxDamage + 1);

                            var attackMissed = OnPreAttack(u, trg, ref dmg);

                            if (attackMissed)
                            {
                                // A ranged miss still fires a projectile, built with 0 damage.
                                // Rocket_shoot gives a percent chance, taken from its value, to
                                // fire a RedBall instead.
                                if (u.isInRangeCombat && u.parameters.ammoType != Ammo.AmmoType.None)
                                {
                                    if (u.AbsContains("Rocket_shoot") && rnd.Next(100) < u.abils["Rocket_shoot"].value)
                                    {
                                        ammos.Add(new Ammo(u.owner,Ammo.AmmoType.RedBall, 
                                            u.x,hor + u.parameters.rect.Top + us2,u,trg,0,false,true,7200,true));
                                    }
                                    else
                                    {
                                        ammos.Add(new Ammo(u.owner, u.parameters.ammoType,
                                            u.x, hor + u.parameters.rect.Top + us2, u, trg, 0, false, true));
                                    }
                                }
                                else
                                {
                                    OnAgil(u, trg);
                                }
                            }
                            else
                            {
                                foreach (Unit tunit in units)
                                {
                                    // Every friendly Ragequit unit, u included, has a 1 in 5
                                    // chance to hurt itself by the current damage and then triple
                                    // it. The rolls chain: with dmg 20, a first success costs 20
                                    // and makes 60, and a second costs 60 and makes 180.
                                    if (tunit.owner == u.owner && tunit.AbsContains("Ragequit") && rnd.Next(5) == 0)
                                    {
                                        Harm(tunit,dmg,true, EffectType.Bad);
                                        dmg *= 3;
                                        ShowInfoPar("Крит!", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                                    }
                                }

                                // Armor is bypassed by Arbalester against Light, by Shooter
                                // against Light or Heavy, and by Mage against anything.
                                var ignoreArmor = u.AbsContains("Arbalester") && trg.parameters.Armor == "Light" ||
                                    u.AbsContains("Shooter") && (trg.parameters.Armor == "Light" || trg.parameters.Armor == "Heavy") ||
                                    u.AbsContains("Mage");

                                // With ammo, the projectile carries dmg and ignoreArmor. The hit
                                // is resolved right here only for melee attacks or units without
                                // ammo.
                                if (u.isInRangeCombat && u.parameters.ammoType != Ammo.AmmoType.None)
                                {
                                    if (u.AbsContains("Rocket_shoot") && rnd.Next(100) < u.abils["Rocket_shoot"].value)
                                    {
                                        ammos.Add(new Ammo(u.owner, Ammo.AmmoType.RedBall,
                                            u.x, hor + u.parameters.rect.Top + us2, u, trg, dmg, ignoreArmor, false, 7200, true));
                                    }
                                    else
                                    {
                                        ammos.Add(new Ammo(u.owner, u.parameters.ammoType,
                                            u.x, hor + u.parameters.rect.Top + us2, u, trg, dmg, ignoreArmor, false));
                                    }
                                }
                                else
                                {
                                    OnSuccessfulAttack(dmg, u, trg, ignoreArmor);
                                }
                            }
                        }

                        u.atkRecharge = u.parameters.Attack.Speed;
                    }
                }

                // Periodic effects share poiRecharge, which is set to 120 after each run and
                // counts down one per pass. They therefore fire every 121 passes.
                if (u.poiRecharge > 0)
                {
                    u.poiRecharge -= 1;
                }
                else
                {
                    if (u.AbsContains("Regeneration"))
                    {
                        Heal(u , rnd.Next(20, 41), false);
                    }

                    if (u.AbsContains("Healing_aura"))
                    {
                        foreach (Unit tunit in units)
                        {
                            // Heals friends within 2 unitSize by 10 to 20 each, excluding u itself
                            // and undead units.
                            if (u != tunit && tunit.owner == u.owner &&
                                Math.Abs(u.x - tunit.x) <= 2 * unitSize && !tunit.AbsContains("Undead"))
                            {
                                Heal(tunit, rnd.Next(10, 21), false);
                            }
                        }
                    }

                    if (u.AbsContains("Heal_first"))
                    {
                        // Heals the owner's ground unit furthest along its direction, which can be
                        // u itself.
                        var firstUnit = FindFirstUnflyUnit(u.owner);
                        if (firstUnit != null)
                        {
                            Heal(firstUnit, rnd.Next(5, 11), false);
                        }
                    }

                    if (u.AbsContains("Mass_healing"))
                    {
                        foreach (Unit tunit in units)
                        {
                            if (u != tunit && tunit.owner == u.owner && !tunit.AbsContains("Undead"))
                            {
                                Heal(tunit, rnd.Next(10, 21), false);
                            }
                        }
                    }

                    if (u.AbsContains("Mass_repair"))
                    {
                        foreach (Unit tunit in units)
                        {
                            if (u != tunit && tunit.owner == u.owner && tunit.AbsContains("Machinery"))
                            {
                                Heal(tunit,rnd.Next(20,41), true);
                            }
                        }
                    }

                    // A plagued unit affects every unit within 2 unitSize, on either side and
                    // including itself. Undead heal 10 to 20, machinery is spared, and all others
                    // take 10 to 20 ignoring armor.
                    if (u.AbsContains("Plague"))
                    {
                        foreach (Unit tunit in units)
                        {
                            if (!tunit.parameters.isBuilding && 
                                Math.Abs(u.x - tunit.x) <= 2 * unitSize)
                            {
                                if (tunit.AbsContains("Undead"))
                                {
                                    Heal(tunit, rnd.Next(10, 21), false);
                                }
                                else
                                {
                                    if (!tunit.AbsContains("Machinery"))
                                    {
                                        Harm(tunit, rnd.Next(10, 21), true, EffectType.Bad);
                                    }
                                }
                            }
                        }
                    }

                    if (u.AbsContains("Extinction"))
                    {
                        // Extinction costs the unit 20 to 40 each period, ignoring armor.
                        Harm(u, rnd.Next(20,41), true, EffectType.Normal);
                    }

                    if (u.AbsContains("Poison"))
                    {
                        // Poison deals 20 to 40 with resistance, or 40 to 80 without, plus the
                        // opposing player's poisonBonus. plrs[1 - u.owner] picks the other of
                        // owners 0 and 1.
                        if (u.AbsContains("Poison resistance"))
                        {
                            Harm(u, rnd.Next(20, 41) + plrs[1 - u.owner].poisonBonus,
                                true,EffectType.Poison);
                        }
                        else
                        {
                            Harm(u, rnd.Next(40, 81) + plrs[1 - u.owner].poisonBonus,
                                true, EffectType.Poison);
                        }

                        // Records that this period's poison brought hp to 0 or below; the unit is
                        // then killed further down in this same step.
                        if (u.hp <= 0)
                        {
                            u.deathFromPoison = true;
                        }

                        foreach (Unit tunit in units)
                        {
                            // Each Pain_absorber unit near the poisoned one, of either owner,
                            // heals 20 to 40 per poison period.
                            if (tunit != u && Math.Abs(tunit.x - u.x) <= 2 * unitSize && tunit.AbsContains("Pain_absorber"))
                            {
                                Heal(tunit, rnd.Next(20, 41), false);
                            }

                            // Each Epidemy unit anywhere rolls its value as a percent chance to
                            // poison every unit within 2 unitSize of u, u included. Poison skips
                            // units that are already poisoned or immune.
                            if (tunit.AbsContains("Epidemy") && rnd.Next(100) < tunit.abils["Epidemy"].value)
                            {
                                foreach (Unit nearby in units)
                                {
                                    if (Math.Abs(u.x - nearby.x) <= 2 * unitSize)
                                    {
                                        Poison(nearby);
                                    }
                                }
                            }
                        }
                    }

                    u.poiRecharge = 120;
                }

                // Flags set by attacks (purified, landing, takedOff) are applied only while u is
                // still alive; otherwise u is killed here.
                if (u.hp > 0)
                {
                    if (u.purified)
                    {
                        // Building, Bodyless and Eternal units resist purification, but the flag
                        // is still cleared so it acts only once.
                        if (!u.AbsContains("Building", "Bodyless", "Eternal"))
                        {
                            bool forgotten = false;
                            foreach (Ability a in u.abils.Values)
                            {
                                if (!a.used)
                                {
                                    a.used = true;
                                    forgotten = true;
                                }
                            }

                            if (forgotten)
                            {
                                ShowInfoPar("Забвение", badAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
                            }
                        }

                        u.purified = false;
                    }

                    if (u.landing)
                    {
                        // Durability blocks both grounding and lifting. The flags are cleared
                        // either way, so each request acts once.
                        if (!u.AbsContains("Durability"))
                        {
                            u.parameters.moveType = UnitMoveType.GroundMT;
                        }

                        u.landing = false;
                    }

                    if (u.takedOff)
                    {
                        if (!u.AbsContains("Durability"))
                        {
                            u.parameters.moveType = UnitMoveType.FlyingMT;
                        }

                        u.takedOff = false;
                    }
                }
                else
                {
                    Kill(u);
                }

                // Owner 0 advances toward larger x and owner 1 toward smaller x, and a unit
                // passing us2 beyond the far edge leaves the field. In FirstHeroGT, the first unit
                // to get through decides the game: owner 0 crossing wins, owner 1 crossing makes
                // the player lose.
                if (u.owner == 0 && u.x > gameWidth + us2)
                {
                    Kill(u);

                    if (gType == GameType.FirstHeroGT)
                    {
                        gState = GameState.Win;
                    }
                }

                if (u.owner == 1 && u.x < -us2)
                {
                    Kill(u);
                    
                    if (gType == GameType.FirstHeroGT)
                    {
                        gState = GameState.Lose;
                    }
                }

                // An unblocked unit steps by speed times moveside. Speed 2 with moveside -1 moves
                // x by -2, or by -4 with Speed_bonus.
                if (!collisionFlag)
                {
                    if (u.AbsContains("Speed_bonus"))
                    {
                        u.x += u.parameters._speed*u.moveside*2;
                    }
                    else
                    {
                        u.x += u.parameters._speed * u.moveside;
                    }
                }

                // Take a ground unit with Height 40 and Top -100: -Top is 100, which exceeds 40,
                // so Y grows by 3 each pass until Top reaches -40 or more. Fliers move 3 per pass
                // toward a height where -Top equals flyHeight + Height, from above or below.
                if ((-u.parameters.rect.Top > u.parameters.rect.Height &&
                     u.parameters.moveType != UnitMoveType.FlyingMT) ||
                    (-u.parameters.rect.Top > flyHeight + u.parameters.rect.Height &&
                     u.parameters.moveType == UnitMoveType.FlyingMT))
                {
                    u.parameters.rect.Y += 3;
                }

                if ((-u.parameters.rect.Top < flyHeight + u.parameters.rect.Height &&
                     u.parameters.moveType == UnitMoveType.FlyingMT))
                {
                    u.parameters.rect.Y -= 3;
                }

                // wingsWave climbs by wingsWaveStep until it reaches 2π, then restarts at 0.
                if (u.wingsWave < Math.PI * 2)
                {
                    u.wingsWave += wingsWaveStep;
                }
                else
                {
                    u.wingsWave = 0;
                }

                if (u.atkRecharge > 0)
                {
                    u.atkRecharge -= 1;
                }

                // Once the game is decided, the remaining units are not processed, and the birth
                // and death handling below is skipped.
                if (gState != GameState.InGame)
                {
                    break;
                }
            }

            if (gState == GameState.InGame)
            {
                // Summoned units join units only now, after iteration over units has ended, and
                // each one counts toward its owner's uCount.
                if (bornList.Count > 0)
                {
                    foreach (Unit u in bornList)
                    {
                        plrs[u.owner].uCount += 1;
                        units.Add(u);
                    }

                    bornList.Clear();
                }

                if (deathlist.Count > 0)
                {
                    for (int i = 0; i < deathlist.Count; i++)
                    {
                        var currentUnit = deathlist[i];
                        // A hero in deathlist ends the game instead of being removed: owner 0's
                        // hero loses, and owner 1's hero wins. Its hp is zeroed and it is
                        // deselected, but it stays in units.
                        if (currentUnit.parameters.Name == plrs[0].hero || currentUnit.parameters.Name == plrs[1].hero)
                        {
                            currentUnit.hp = 0;
                            if (deathlist[i] == selU)
                            {
                                selU = null;
                            }

                            if (currentUnit.owner == 0)
                            {
                                gState = GameState.Lose;
                            }

                            if (currentUnit.owner == 1)
                            {
                                gState = GameState.Win;
                            }
                        }
                        else if (OnDead(deathlist[i]))
                        {
                            // The unit is removed and counted as a death only when OnDead returns
                            // true. Projectiles aimed at it have their target set to null.
                            plrs[currentUnit.owner].uCount -= 1;
                            plrs[currentUnit.owner].statDeaths += 1;
                            units.Remove(deathlist[i]);

                            foreach (var ammo in ammos)
                            {
                                if (ammo.target == deathlist[i])
                                {
                                    ammo.target = null;
                                }
                            }
                        }
                    }

                    // The list is cleared whether or not OnDead released each unit.
                    deathlist.Clear();
                }
            }
        }

        /// <summary>
        /// Queues unit name for plr if CheckForProduce allows it, paying Cost from res at once, and
        /// returns true when queued. The AI streak counters track runs of one kind: three
        /// non-support orders in a row leave aidefencestreak at 3 and aisupportstreak at 0. Only
        /// player 0 triggers UpdateQueue.
        /// </summary>
        public bool TryAddToQueueUnit(Player plr, string name)
        {
            if (plr.CheckForProduce(name))
            {
                plr.res -= unitPrms[name].Cost;
                plr.prdQ.Add(name);

                if (unitPrms[name].support)
                {
                    plr.aisupportstreak++;
                    plr.aidefencestreak = 0;
                }
                else
                {
                    plr.aidefencestreak++;
                    plr.aisupportstreak = 0;
                }

                if (plr.id == 0)
                {
                    UpdateQueue();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removing the head, position 0, restarts prdPrg at 0 for the next entry, while removing a
        /// later position leaves progress as it is. Player 0 also refreshes the queue display
        /// through UpdateQueue.
        /// </summary>
        public void RemoveFromQueue(int plr, int pos)
        {
            plrs[plr].prdQ.RemoveAt(pos);

            if (pos == 0)
            {
                plrs[plr].prdPrg = 0;
            }

            if (plr == 0)
            {
                UpdateQueue();
            }
        }

        /// <summary>
        /// A unit type stacks when it has Stack itself, or when it flies and the owner already
        /// fields a Dragon_boss unit. The search runs only for flying types and stops at the first
        /// match.
        /// </summary>
        public bool CheckStack(string uname, int plr)
        {
            bool dragonBossFlag = false;
            if (unitPrms[uname].moveType == UnitMoveType.FlyingMT)
            {
                foreach (Unit unit in units)
                {
                    if (unit.owner == plr && unit.AbsContains("Dragon_boss"))
                    {
                        dragonBossFlag = true;
                        break;
                    }
                }
            }

            return (unitPrms[uname].AbsContains("Stack")) || dragonBossFlag;
        }

        /// <summary>
        /// Returns the first key in listeningKeys that was down in oldKeyboardState and is up now,
        /// meaning it was released since that snapshot; otherwise it returns Keys.None. Only one
        /// release is reported per call, so when several keys are released together, their order in
        /// listeningKeys decides which is returned.
        /// </summary>
        public Keys CheckKeys()
        {
            foreach (var key in listeningKeys)
            {
                if (Keyboard.GetState().IsKeyUp(key) && oldKeyboardState.IsKeyDown(key))
                {
                    return key;
                }
            }

            return Keys.None;
        }
    }
}

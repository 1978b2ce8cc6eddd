/*
 * Sets up a match from the pre-game picks, spawns units with their arrival effects, and draws the
 * battlefield each frame. StartPlaying copies the player's selections into plrs[0], builds a
 * roster for plrs[1], gives both sides a castle, then calls StartAgain and tags the first two
 * entries of units with each side's race. ProduceUnit either builds a unit, runs Newborn on it and
 * queues it in bornList, or applies an upgrade. ChangeLandscape fills the backdrop particle lists
 * that Draw later paints. Draw works back to front: sky, scenery, units, ammo, particles, castles,
 * the world sprite, clouds, health bars and UI particles.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoInterface;
using System.Threading.Tasks;

namespace DarkKingdomCore
{
  public partial class MyGame
  {
    /// <summary>
    /// Returns a task that completes only when something else sets a result on taskConfirm. Each
    /// call replaces taskConfirm with a new source, so only the latest dialog's task can be
    /// completed through that field.
    /// </summary>
    public Task<bool> ShowDialogConfirmation(string str)
    {
      lblTextFrmConfirm.Text = str;
      frmConfirm.Show(mainAnimator);
      taskConfirm = new TaskCompletionSource<bool>();

      return taskConfirm.Task;
    }

    /// <summary>
    /// Affects only the local player, plrs[0]; the battle-menu label is switched to the text
    /// matching the current mode.
    /// </summary>
    public void SetPlayerAI(bool val)
    {
      plrs[0].AI = val;
      lblAIFrmBattleMenu.Text = val ? "Переключить на игрока" : "Переключить на ИИ";
    }

    /// <summary>
    /// Counts units per race and tracks the running leader. Because the test is strictly greater, a
    /// tie stays with the race that reached that count first. Example: [Elves unit, Humans unit,
    /// Humans unit] gives Elves at 1, Humans tying at 1 (no change), then Humans at 2, so the
    /// result is "Humans". An empty list returns "".
    /// </summary>
    public static string SelectPlayingRace(List<string> uList)
    {
      Dictionary<string, int> p = new Dictionary<string, int>();
      string result = "";
      int max = 0;

      foreach (string n in uList)
      {
        if (p.ContainsKey(unitPrms[n].Race))
        {
          p[unitPrms[n].Race] = p[unitPrms[n].Race] + 1;
        }
        else
        {
          p.Add(unitPrms[n].Race, 1);
        }

        if(p[unitPrms[n].Race] > max)
        {
          max = p[unitPrms[n].Race];
          result = unitPrms[n].Race;
        }
      }

      return result;
    }

    public void StartPlaying()
    {
      ShowSomeChildren(frmUnits, frmResources);
      HideSomeChildren(frmMainMenu, frmRightMenu);
      SetPlayerAI(startAutofight);

      // Clearing before AddRange stops picks from an earlier game from carrying over into this
      // one.
      plrs[0].unitsList.Clear();
      plrs[0].spellsList.Clear();
      plrs[0].bonusList.Clear();
      plrs[0].unitsList.AddRange(preGameUnits);
      plrs[0].spellsList.AddRange(preGameSpells);
      plrs[0].bonusList.AddRange(preGameBonus);

      // A custom race gets RandomizeUnits with an empty candidate list and false. Other races get
      // the names of that race's non-special units and true.
      if(RaceManager.Instance.All[plrs[1].race].custom)
      {
        plrs[1].unitsList = RandomizeUnits(7, new List<string>(), false);
      }
      else
      {
        List<string> strlst = new List<string>();

        foreach (UnitParameters prm in unitPrms.Values)
        {
          if ((prm.Race == plrs[1].race) && !prm.special)
            strlst.Add(prm.Name);
        }
        plrs[1].unitsList = RandomizeUnits(7, strlst, true);
      }

      // Bonus slots take whatever the roster left free. For example, if preGameSlotCnt were 10 and
      // 7 units were chosen, 3 would be passed.
      plrs[1].bonusList = RandomizeBuildings(preGameSlotCnt - plrs[1].unitsList.Count, plrs[1].bonusList);

      // Both heroes are "Castle" here, so both branches below run. Draw also uses this value to
      // decide whether to paint the castles.
      plrs[0].hero = "Castle";
      plrs[1].hero = "Castle";
      plrs[0].castleFileName = GetCastleFileName(plrs[0].race);
      plrs[1].castleFileName = GetCastleFileName(plrs[1].race);

      // StartAgain runs after rosters, heroes and castle names are set. The race tagging below
      // assumes units has entries at indices 0 and 1 afterwards.
      StartAgain();
      if (plrs[0].hero != "")
        units[0].parameters.Race = plrs[0].race;
      if (plrs[1].hero != "")
      {
        if (plrs[0].hero == "")
        {
          units[0].parameters.Race = plrs[1].race;
        } 
        else
        {
          units[1].parameters.Race = plrs[1].race;
        }
      }

      // Simulates a click on the unit-selection button, then shows the localized description for
      // gType centred on screen, using the harm and big options.
      btnSelectUnits.Click(0, 0, true);
      ShowInfoPar(localize.GetString(gType.ToString() + "Desc"), goodAbilClr, gameWidth / 2, gameHeight / 2, true, true);

    }

    /// <summary>
    /// Maps a race to a castle sprite base name; Draw appends "1" to it. Any race not listed,
    /// including custom ones, falls back to "hqs".
    /// </summary>
    public string GetCastleFileName(string race)
    {
      switch (race)
      {
        case "Humans": return "hqs_human";
        case "Demons": return "hqs_daemonic";
        case "Dwarfs": return "hqs_dvarven";
        case "Elves": return "hqs_elvish";
        case "Horde": return "hqs_orcish";
        case "Steampunk": return "hqs_steampunk";
        case "Swampers": return "hqs_swampclan";
        case "Undeads": return "hqs_undead";
        default: return "hqs";
      }
    }

    /// <summary>
    /// Resets all three switchers, so the battle form always opens on race index 0 for both sides
    /// and mode 1.
    /// </summary>
    public void StartBattle()
    {
      frmBattle.Show(mainAnimator);
      frmPreGame.Hide(mainAnimator);
      races1SwitcherFrmBattle.Current = 0;
      races2SwitcherFrmBattle.Current = 0;
      modeSwitcherFrmBattle.Current = 1;
    }

    /// <summary>
    /// Slots are filled in order: units first, then spells, then bonuses, then empty textures. With
    /// 2 units and 1 spell, slot 2 maps to spell 0 (2-2), slot 3 maps to bonus 0 (3-2-1), and the
    /// remaining slots are left empty.
    /// </summary>
    public void SetPreGameLists()
    {
      Picture child;
      for (int index = 0; index < preGameSlotCnt; index++)
      {
        child = (Picture)((Button)cSelectedPreGame.Children[index]).Children[0];
        if (preGameUnits.Count > index)
          child.spriteRef = unitPrms[preGameUnits[index]].iconApp;
        else if (preGameSpells.Count > index - preGameUnits.Count)
          child.spriteRef = new Appearance(sprites["spells_icons"], spells[preGameSpells[index - preGameUnits.Count]].Img);
        else if (preGameBonus.Count > index - preGameUnits.Count - preGameSpells.Count)
          child.spriteRef = unitPrms[preGameBonus[index - preGameUnits.Count - preGameSpells.Count]].iconApp;
        else
          child.spriteRef = defaultTheme.EmptyTexture;
      }
      // An add button is disabled when its item is already picked (which prevents duplicates),
      // when every slot is full, or when its own category already holds 7. Each loop assumes the
      // container's children are in the same order as the matching name list.
      bool allSlotsFull = preGameUnits.Count + preGameSpells.Count + preGameBonus.Count == preGameSlotCnt;
      for (int index = 0; index < unitsPreGame.Count; ++index)
        ((Button)cUnitsPreGame.Children[index]).IsDisabled = preGameUnits.Contains(unitsPreGame[index]) || allSlotsFull || preGameUnits.Count == 7;
      for (int index = 0; index < spellsPreGame.Count; ++index)
        ((Button)cSpellsPreGame.Children[index]).IsDisabled = preGameSpells.Contains(spellsPreGame[index]) || allSlotsFull || preGameSpells.Count == 7;
      for (int index = 0; index < startBuildingsList.Count; ++index)
        ((Button)cBuildingsPreGame.Children[index]).IsDisabled = preGameBonus.Contains(startBuildingsList[index]) || allSlotsFull || preGameBonus.Count == 7;
      // Fighting is blocked only when nothing at all has been picked.
      btnFightPreGame.IsDisabled = preGameUnits.Count + preGameSpells.Count + preGameBonus.Count == 0;
    }

    public void SetEditorUnits()
    {
    }

    /// <summary>
    /// Orders by tier, then by money cost within a tier. OrderBy is stable, so equal keys keep
    /// their input order.
    /// </summary>
    public List<string> SortUnitsLists(List<string> units) => units.OrderBy(unit => unitPrms[unit].Cost.Tier).ThenBy(unit => unitPrms[unit].Cost.Money).ToList();

    /// <summary>
    /// Spells use tier, then the Death cost, as the tiebreak.
    /// </summary>
    public List<string> SortSpellsLists(List<string> spells) => spells.OrderBy(spell => this.spells[spell].Cost.Tier).ThenBy(spell => this.spells[spell].Cost.Death).ToList();

    /// <summary>
    /// The flag is always stored, but the pause icon and battle menu change only while gState is
    /// InGame.
    /// </summary>
    public bool Pause
    {
      get => _pause;
      set
      {
        _pause = value;
        if (gState != GameState.InGame)
          return;
        if (_pause)
        {
          pctPauseFrmResources.spriteRef = new Appearance(sprites["medium_icons"], 8);
          frmBattleMenu.Show(mainAnimator);
        }
        else
        {
          pctPauseFrmResources.spriteRef = new Appearance(sprites["medium_icons"], 1);
          frmBattleMenu.Hide(mainAnimator);
        }
      }
    }

    /// <summary>
    /// Applies placement and arrival effects to a new unit before it joins the field. Later checks
    /// can override earlier placement: Random_position and then Sacrifice or Assault have the last
    /// word on x.
    /// </summary>
    public void Newborn(int plr, Unit u, bool inStack)
    {
      // Every matching unit overwrites x, so the last match in units wins. Example: moveside 1 and
      // a WombAbil unit at x 100 give u.x = 105. Stack_helper placement applies only when inStack
      // is true.
      foreach (Unit other in units)
      {
        if (other.owner == plrs[plr].id && other.AbsContains("WombAbil"))
          u.x = other.x + 5 * plrs[plr].moveside;
        if ((other.owner == plrs[plr].id && other.AbsContains("Stack_helper")) & inStack)
          u.x = other.x + 10 * plrs[plr].moveside;
      }

      if (u.AbsContains("Random_position"))
      {
        // rnd.Next(50, gameWidth - 49) yields 50 through gameWidth - 50 inclusive.
        u.x = rnd.Next(50, gameWidth - 49);
        pars.Add(new ImageParticle(new Appearance(sprites["explode"], 2), u.x - 25f, hor + u.parameters.rect.Bottom - us2 - 25, 0f, 0f, 20, false));
      }

      // Free units get cost 80 and are owned by whichever half of the field they land in; x
      // exactly at the midpoint goes to player 0.
      if (u.AbsContains("Free"))
      {
        u.parameters.Cost.Money = 80;
        if (u.x <= gameWidth / 2.0)
        {
          u.owner = 0;
          u.moveside = plrs[0].moveside;
        }
        else
        {
          u.owner = 1;
          u.moveside = plrs[1].moveside;
        }
      }

      // Takes a ground unit from the opposing side (1 - plr) and spawns on its spot. The victim
      // only goes onto deathlist here and is removed later.
      if (u.abils.ContainsKey("Sacrifice"))
      {
        Unit victim = FindRandomUnflyUnit(1 - plr);
        if (victim != null)
        {
          u.x = victim.x;
          Kill(victim);
          ShowInfoPar("Призван", goodAbilClr, u.x, hor + u.parameters.rect.Top, true, false);
        }
      }

      // Places the unit us2 behind that side's front ground unit, measured against moveside.
      if (u.abils.ContainsKey("Assault"))
      {
        Unit first = FindFirstUnflyUnit(plr);
        if (first != null)
        {
          u.x = first.x - us2 * plrs[plr].moveside;
          pars.Add(new ImageParticle(new Appearance(sprites["explode"], 2), u.x - 25f, hor + u.parameters.rect.Bottom - us2 - 25, 0f, 0f, 20, false));
        }
      }

      if (u.abils.ContainsKey("Encourage_first"))
      {
        // Uses u.owner rather than plr, which matters when the Free branch above changed the
        // owner.
        Unit first = FindFirstUnflyUnit(u.owner);
        if (first != null)
        {
          u.abils["Encourage_first"].used = true;
          first.parameters.Armor = "Heavy";
          first.Attack += u.abils["Encourage_first"].value;
          ShowInfoPar("Усилен", goodAbilClr, first.x, hor + first.parameters.rect.Top, true, false);
        }
      }

      // Only the other Swarm units gain attack from this one; the new unit gets no boost from them
      // here.
      if (u.abils.ContainsKey("Swarm"))
      {
        foreach (Unit other in units)
        {
          if (other != u && other.owner == u.owner && other.AbsContains("Swarm"))
            other.Attack += u.abils["Swarm"].value;
        }
      }

      // Each enemy with Poison_on_prod rolls separately, with value as a percent chance:
      // rnd.Next(100) gives 0..99, so a value of 30 succeeds 30% of the time. Several enemies can
      // each add Poison.
      foreach (Unit enemy in units)
      {
        if (enemy.owner != u.owner && enemy.AbsContains("Poison_on_prod") && rnd.Next(100) < enemy.abils["Poison_on_prod"].value)
        {
          u.AddAbility("Poison", EffectType.Poison, false);
          ShowInfoPar("Враг отравлен", goodAbilClr, enemy.x, hor + enemy.parameters.rect.Top, true, false);
        }
      }
    }

    /// <summary>
    /// Non-upgrade names build a unit at the owner's base, apply the extra abilities, stat bonuses
    /// and armor override, run Newborn, then queue the unit in bornList instead of adding it to
    /// units directly. Upgrade names fall through to the tier switch and the Refresh heal.
    /// </summary>
    public void ProduceUnit(int plr, string name, int atkbonus = 0, int hpbonus = 0, string armorChange = "", List<Ability> addabils = null, bool inStack = false)
    {
      if (!unitPrms[name].upgrade)
      {
        Unit unit = new Unit(this, plrs[plr].baseX + plrs[plr].moveside, plrs[plr].moveside, plrs[plr].id, unitPrms[name]);
        if (addabils != null)
        {
          foreach (Ability abil in addabils)
            unit.AddAbility(abil);
        }
        unit.Attack += atkbonus;
        // Raising both maxhp and hp keeps the unit at full health after the bonus.
        unit.parameters.maxhp += hpbonus;
        unit.hp += hpbonus;
        if (armorChange != "")
          unit.parameters.Armor = armorChange;
        Newborn(plr, unit, inStack);
        bornList.Add(unit);
        return;
      }

      switch (name)
      {
        case "Tier_2":
          plrs[plr].res.Tier++;
          // After reaching tier 2, the local player's tier icon switches to the Tier_3 icon.
          if (plr == 0)
            pctTierFrmResources.spriteRef = unitPrms["Tier_3"].iconApp;
          break;
        case "Tier_3":
          plrs[plr].res.Tier++;
          break;
      }

      // Any upgrade, whether or not it is a tier, heals every damaged Refresh unit whose owner
      // equals plr.
      foreach (Unit unit in units)
      {
        if (unit.owner == plr && unit.AbsContains("Refresh") && unit.hp < unit.parameters.maxhp)
        {
          unit.hp = unit.parameters.maxhp;
          ShowInfoPar("Восстановлен", goodAbilClr, unit.x, hor + unit.parameters.rect.Top, true, false);
        }
      }
    }

    /// <summary>
    /// Death is deferred through deathlist, and the Contains check keeps a unit killed twice in one
    /// frame from being listed twice.
    /// </summary>
    public void Kill(Unit u)
    {
      if (!deathlist.Contains(u))
        deathlist.Add(u);
    }

    /// <summary>
    /// Clears the scenery, sets the ground tile, and for some landscapes scatters backdrop sprites
    /// evenly across gameWidth - 250 starting at 125, with random jitter and random mirroring.
    /// Example: gameWidth 1000 and count 6 give a spacing of 150, and the first item sits at 83 to
    /// 123. Every count is at least 5, so count - 1 is never zero. Desert, Mechanics and Inferno
    /// leave both lists empty.
    /// </summary>
    public void ChangeLandscape(LandscapeType newl)
    {
      backpars.Clear();
      bushpars.Clear();
      switch (newl)
      {
        case LandscapeType.PlainLS:
          {
            landBmp = "ground";
            int count = rnd.Next(5, 11);
            for (int i = 0; i < count; i++)
              backpars.Add(new ImageParticle(new Appearance(sprites["back0"], rnd.Next(4)), (float)(125 + (gameWidth - 250) / (count - 1) * i - 42 + 40.0 * rnd.NextDouble()), hor - 70, 0f, 0f, -1, rnd.NextDouble() > 0.5));
            count = rnd.Next(40, 51);
            // Bushes are spread over the full width and appear only on the plain landscape.
            for (int i = 0; i < count; i++)
              bushpars.Add(new ImageParticle(new Appearance(sprites["bush0"], rnd.Next(5)), (float)(gameWidth / (count - 1) * i - 42 + 40.0 * rnd.NextDouble()), hor - 15, 0f, 0f, -1, false));
            break;
          }
        case LandscapeType.DesertLS:
          landBmp = "desert";
          break;
        case LandscapeType.SwampLS:
          {
            landBmp = "swamp";
            // rnd.Next(10, 11) always returns 10.
            int count = rnd.Next(10, 11);
            for (int i = 0; i < count; i++)
              backpars.Add(new ImageParticle(new Appearance(sprites["back1"], rnd.Next(3)), (float)(125 + (gameWidth - 250) / (count - 1) * i - 42 + 40.0 * rnd.NextDouble()), hor - 70, 0f, 0f, -1, rnd.NextDouble() > 0.5));
            break;
          }
        case LandscapeType.DeathlandLS:
          {
            landBmp = "deathland";
            int count = rnd.Next(5, 11);
            for (int i = 0; i < count; i++)
              backpars.Add(new ImageParticle(new Appearance(sprites["back2"], rnd.Next(4)), (float)(125 + (gameWidth - 250) / (count - 1) * i - 50 + 40.0 * rnd.NextDouble()), hor - 70, 0f, 0f, -1, rnd.NextDouble() > 0.5));
            break;
          }
        case LandscapeType.MechanicsLS:
          landBmp = "mechanics";
          break;
        case LandscapeType.ForestLS:
          {
            landBmp = "forest";
            int count = rnd.Next(10, 16);
            for (int i = 0; i < count; i++)
              backpars.Add(new ImageParticle(new Appearance(sprites["back0"], rnd.Next(4)), 125 + (gameWidth - 250) / (count - 1) * i - 32 + 20f * (float)rnd.NextDouble(), hor - 70, 0f, 0f, -1, rnd.NextDouble() > 0.5));
            break;
          }
        case LandscapeType.InfernoLS:
          landBmp = "infernoland";
          break;
      }
    }

    /// <summary>
    /// Writes a vertical linear gradient of h colours, one per row, with channels truncated by the
    /// int cast. Row 0 is clr1 and the last row is clr1 + (h-1)*step, so clr2 is never quite
    /// reached: from 0 to 200 over h = 100, the last row is 198. tex must hold h texels.
    /// </summary>
    public void UpdateSkyTexture(Texture2D tex, int h, double clr1R, double clr1G, double clr1B, double clr1A, double clr2R, double clr2G, double clr2B, double clr2A)
    {
      double stepR = (clr2R - clr1R) / h;
      double stepG = (clr2G - clr1G) / h;
      double stepB = (clr2B - clr1B) / h;
      double stepA = (clr2A - clr1A) / h;
      Color[] data = new Color[h];
      for (int i = 0; i < h; i++)
      {
        data[i] = new Color((int)clr1R, (int)clr1G, (int)clr1B, (int)clr1A);
        clr1R += stepR;
        clr1G += stepG;
        clr1B += stepB;
        clr1A += stepA;
      }
      tex.SetData(data, 0, h);
    }

    public void Draw(SpriteBatch spriteBatch)
    {
      // Sky brightness follows snS. The top colour scales from 0 at snS -1 to full at snS 1. The
      // bottom colour scales from about a third to full.
      skyR = cnstR * (0.5f + snS / 2f);
      skyG = cnstG * (0.5f + snS / 2f);
      skyB = cnstB * (0.5f + snS / 2f);
      skyR2 = cnstR2 * (0.66f + snS / 3f);
      skyG2 = cnstG2 * (0.66f + snS / 3f);
      skyB2 = cnstB2 * (0.66f + snS / 3f);
      UpdateSkyTexture(skytexture, skyrect.Height, skyR, skyG, skyB, 255.0, skyR2, skyG2, skyB2, 255.0);
      FillRectangle(spriteBatch, skytexture, skyrect);

      // The sunset overlay's alpha is (1 - 2|snS|)*100: 100 at snS 0, fading to 0 at ±0.5.
      if (snS > -0.5 && snS < 0.5)
      {
        UpdateSkyTexture(sunsettexture, skyrect.Height, 0.0, 0.0, 0.0, 0.0, sunsetclr.R, sunsetclr.G, sunsetclr.B, (1f - Math.Abs(snS) * 2f) * 100f);
        FillRectangle(spriteBatch, sunsettexture, skyrect);
      }

      if (snS < 0f)
      {
        for (int i = 0; i < starsCnt; i++)
          FillRectangle(spriteBatch, starTex, (int)stars[i].X, (int)stars[i].Y, 1, 1);
      }

      foreach (ImageParticle back in backpars)
        back.XNADraw(spriteBatch);

      // The ground sprite is tiled every 100 pixels across the width.
      for (int x = 0; x < gameWidth; x += 100)
        sprites[landBmp].Draw(0, x, hor - 20, spriteBatch, SpriteEffects.None, 1f);

      foreach (ImageParticle bush in bushpars)
        bush.XNADraw(spriteBatch);

      if (selU != null)
        sprites["effects"].Draw(0, selU.x + deltax - 14f, hor - 22, spriteBatch, SpriteEffects.None, 1f);

      foreach (Unit unit in units)
      {
        // Invisible units are drawn only for player 0, and they get an extra effect frame above
        // them.
        if (unit.owner == 0 || !unit.AbsContains("Invisible"))
        {
          deltay = 0f;
          deltax = 0f;
          // During the last 30 ticks before atkRecharge reaches the attack speed, the sprite
          // shifts forward along moveside by (atkRecharge - Speed + 30)/10, up to about 3 pixels.
          if (!unit.parameters.isBuilding && unit.atkRecharge > unit.parameters.Attack.Speed - 30 && unit.atkRecharge < unit.parameters.Attack.Speed)
            deltax = unit.moveside * (unit.atkRecharge - unit.parameters.Attack.Speed + 30) / 10;

          // Flying units bob on the sine of wingsWave while not in combat, with amplitude 3 for
          // Bodyless units and 2 otherwise.
          if (!unit.isInCombat && unit.parameters.moveType == UnitMoveType.FlyingMT)
          {
            if (unit.AbsContains("Bodyless"))
              deltay = 3f * (float)Math.Sin(unit.wingsWave);
            else
              deltay = 2f * (float)Math.Sin(unit.wingsWave);
          }

          sprites["effects"].Draw(1, unit.x + deltax - 15f, hor - 22, spriteBatch, SpriteEffects.None, 1f);
          // Right-facing sprites anchor on rect.Left. Left-facing ones are flipped and anchored on
          // rect.Right minus the sprite width, with imgx mirrored.
          if (unit.moveside == 1)
            unit.DrawCurrent((int)(unit.x + unit.parameters.rect.Left + deltax + unit.parameters.imgx), (int)(hor + unit.parameters.rect.Top + deltay + unit.parameters.imgy + 1f), spriteBatch, SpriteEffects.None);
          else
            unit.DrawCurrent((int)(unit.x + unit.parameters.rect.Right + deltax - sprites[unit.parameters.spriteName].W - unit.parameters.imgx), (int)(hor + unit.parameters.rect.Top + deltay + unit.parameters.imgy + 1f), spriteBatch, SpriteEffects.FlipHorizontally);

          if (unit.AbsContains("Invisible"))
            sprites["effects"].Draw(2, unit.x - 16f, hor + unit.parameters.rect.Y - 32, spriteBatch, SpriteEffects.None, 1f);
        }
      }

      foreach (Ammo ammo in ammos)
      {
        // Arrow-type ammo is skipped by this loop. The rest are flipped when moving left.
        if (ammo.type == Ammo.AmmoType.Arrow || ammo.type == Ammo.AmmoType.BigArrow || ammo.type == Ammo.AmmoType.FastArrow)
          continue;

        if (ammo.vx >= 0f)
          sprites["ammos"].Draw(ammo.img, ammo.x - 5f, ammo.y - 5f, spriteBatch, SpriteEffects.None, 1f);
        else
          sprites["ammos"].Draw(ammo.img, ammo.x - 5f, ammo.y - 5f, spriteBatch, SpriteEffects.FlipHorizontally, 1f);
      }

      foreach (Particle particle in pars)
        particle.XNADraw(spriteBatch);

      // Castles appear only in InGame, Win or Lose. Player 0 uses frame 0 at the left edge, and
      // player 1 uses frame 1 at gameWidth - unitSize.
      if (gState == GameState.InGame || gState == GameState.Win || gState == GameState.Lose)
      {
        if (plrs[0].hero == "Castle")
        {
          string castle = plrs[0].castleFileName + "1";
          sprites[castle].Draw(0, 0f, hor - 2 * unitSize + 1, spriteBatch, SpriteEffects.None, 1f);
        }
        if (plrs[1].hero == "Castle")
        {
          string castle = plrs[1].castleFileName + "1";
          sprites[castle].Draw(1, gameWidth - unitSize + 1, hor - 2 * unitSize + 2, spriteBatch, SpriteEffects.None, 1f);
        }
      }

      // The world sprite uses frame 0 while snS > 0 and frame 1 otherwise, positioned from csS and
      // snS. Example: snS 1 and csS 0 put frame 0 at x = gameWidth/2 - 60 and y = 80.
      if (snS > 0f)
        sprites["world"].Draw(0, gameWidth / 2 - (gameWidth / 2 + 80) * csS - 60f, gameHeight - (gameHeight - 140) * snS - 60f, spriteBatch, SpriteEffects.None, 1f);
      else
        sprites["world"].Draw(1, gameWidth / 2 + (gameWidth / 2 + 80) * csS - 60f, gameHeight + (gameHeight - 140) * snS - 60f, spriteBatch, SpriteEffects.None, 1f);

      foreach (ImageParticle cloud in cloudpars)
        cloud.XNADraw(spriteBatch);

      // A second pass over the units, so bars draw above castles and clouds. A bar appears when
      // the unit is damaged, selected or showing an ability. Example bar width: rect.Width 30 with
      // hp 50 of 100 gives 50*24/100 = 12 pixels.
      foreach (Unit unit in units)
      {
        if (!unit.AbsContains("Invisible") || unit.owner == 0)
        {
          if (unit.hp < unit.parameters.maxhp || unit == selU || unit.shownAbil != "")
          {
            // hpBotom units get a bar at ground level below them instead of above.
            if (!unit.parameters.hpBotom)
            {
              if (unit.shownAbil == "")
              {
                FillRectangle(spriteBatch, healthBarBackTex, 2 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 6, unit.parameters.rect.Width - 4, 4);
                if (unit.AbsContains("Poison"))
                  FillRectangle(spriteBatch, healthBarPoisonTex, 3 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 5, (int)(unit.hp * (unit.parameters.rect.Width - 6) / unit.parameters.maxhp), 2);
                else
                  FillRectangle(spriteBatch, healthBarLifeTex, 3 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 5, (int)((double)(unit.hp * (unit.parameters.rect.Width - 6)) / (double)unit.parameters.maxhp), 2);
              }
              else if (unit.abils.ContainsKey(unit.shownAbil))
              {
                // With shownAbil set, a taller back bar holds the hp line plus an ability line
                // scaled by shownAbilMaxVal.
                FillRectangle(spriteBatch, healthBarBackTex, 2 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 9, unit.parameters.rect.Width - 4, 7);
                if (unit.AbsContains("Poison"))
                  FillRectangle(spriteBatch, healthBarPoisonTex, 3 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 5, (int)(unit.hp * (unit.parameters.rect.Width - 6) / unit.parameters.maxhp), 2);
                else
                  FillRectangle(spriteBatch, healthBarLifeTex, 3 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 5, (int)unit.hp * (unit.parameters.rect.Width - 6) / unit.parameters.maxhp, 2);
                FillRectangle(spriteBatch, healthBarAbilTex, 3 + (int)unit.x + unit.parameters.rect.X, hor + unit.parameters.rect.Y - 8, unit.abils[unit.shownAbil].value * (unit.parameters.rect.Width - 6) / unit.shownAbilMaxVal, 2);
              }
              else
              {
                // The ability is no longer on the unit, so shownAbil is reset and bars return to
                // normal next frame.
                unit.shownAbil = "";
              }
            }
            else
            {
              FillRectangle(spriteBatch, healthBarBackTex, 2 + (int)unit.x + unit.parameters.rect.X, hor + 6, unit.parameters.rect.Width - 4, 5);
              FillRectangle(spriteBatch, healthBarLifeTex, 3 + (int)unit.x + unit.parameters.rect.X, hor + 7, (int)((double)(unit.hp * (unit.parameters.rect.Width - 6)) / (double)unit.parameters.maxhp), 3);
            }
          }
        }
      }

      foreach (Particle particle in uipars)
        particle.XNADraw(spriteBatch);

      // globalExplode decays by 2 per Draw call, so its timing depends on how often frames are
      // drawn.
      if (globalExplode > 0f)
        globalExplode -= 2f;
    }

    /// <summary>
    /// scaleX and scaleY map screen pixels to game units. Example: gameWidth 800 on a 1600-pixel
    /// screen gives 0.5. UI layout is updated only when MainContainer exists, and ApplyChanges
    /// commits the back-buffer, fullscreen and landscape-orientation settings.
    /// </summary>
    public void Resize(int ww, int hh, bool fullscreen, float uiScale = 1f)
    {
      _screenWidth = ww;
      _screenHeight = hh;
      _uiScale = uiScale;
      scaleX = (double)gameWidth / _screenWidth;
      scaleY = (double)gameHeight / _screenHeight;
      if (MainContainer != null)
      {
        MainContainer.W = _screenWidth;
        MainContainer.H = _screenHeight;
        MainContainer.ChildrenScaleX = _uiScale;
        MainContainer.ChildrenScaleY = _uiScale;
        MainContainer.IsNeedRecalc = true;
      }
      graphics.PreferredBackBufferWidth = _screenWidth;
      graphics.PreferredBackBufferHeight = _screenHeight;
      graphics.IsFullScreen = fullscreen;
      graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;
      graphics.ApplyChanges();
    }

    /// <summary>
    /// With harm false, the text particle gets a random value of -1.0 to 1.0 (rnd.Next(-10, 11)/10)
    /// and lasts 50. With harm true, it gets fixed motion values and lasts 75.
    /// </summary>
    public void ShowInfoPar(string txt, Color clr, float x, float y, bool harm = true, bool big = false)
    {
      if (!harm)
      {
        pars.Add(new TextParticle(defaultTheme.GetFont(12), clr, x, y, rnd.Next(-10, 11) / 10f, -2f, 0.1f, 50, txt));
        return;
      }
      if (big)
        pars.Add(new TextParticle(defaultTheme.GetFont(12), clr, x, y, 0f, -0.35f, -0.05f, 75, txt));
      else
        pars.Add(new TextParticle(defaultTheme.GetFont(12), clr, x, y, 0f, -0.35f, -0.05f, 75, txt));
    }
  }
}

/*
 * Holds one side's match state: resources, unit, spell and bonus lists, the production queue,
 * counters and bonuses changed by abilities, and AI streak counters. Reset reloads values from a
 * MatchCondition before a match. CheckForProduce and CheckForLimit decide whether a unit may be
 * queued. AITick uses them to choose what the AI queues through MyGame.TryAddToQueueUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DarkKingdomCore
{
    public class Player
    {
        /// <summary>
        /// id is 0 or 1. It selects res1 or res2 in Reset and is compared with Unit.owner.
        /// </summary>
        public int id;

        public int moveside;

        public int baseX;

        public string hero;

        public Unit heroUnit;

        public TimeCost res;

        public bool AI;

        public string race = "";

        public int resDelay = 450;

        public List<string> unitsList = new List<string>();
        public List<string> spellsList = new List<string>();
        public List<string> bonusList = new List<string>();

        public List<string> readyUnits = new List<string>();
        public List<string> prdQ = new List<string>();

        public string castleFileName = "hqs";
        
        public int curAIVal;
        public int maxAIVal;
        /// <summary>
        /// The Chaos helper ability fills this list. CheckForProduce refuses names found here.
        /// </summary>
        public List<string> banned = new List<string>();
        public int uCount;
        public int startInco;
        public int magicIncBonus;
        public int moneyIncBonus;
        public int ipt;
        public int symb;
        public float prdPrg;
        /// <summary>
        /// Abilities in MyGame.OnUnitsAbils multiply, divide or zero this value.
        /// </summary>
        public float prdSpd;
        public int statDeaths;
        public int poisonBonus;
        public int victimcount;

        public List<float> spellsRchrg;
        public int rushBonus;

        public MyGame game;

        public int aidefencestreak = 0;
        public int aisupportstreak = 0;
        private bool prodsupport = false;

        /// <summary>
        /// A new player starts at Tier 1, with both AI counters set to aitick.
        /// </summary>
        public Player(MyGame game, int id, bool ai, int aitick)
        {
            this.game = game;
            this.id = id;
            AI = ai;
            res.Tier = 1;
            curAIVal = aitick;
            maxAIVal = aitick;
        }

        public void Reset(MatchCondition cond)
        {

            if (id == 0)
            {
                Resources = cond.res1;
            }
            else Resources = cond.res2;
            res.Tier = cond.res1.Tier;
            startInco = cond.income;
            ipt = cond.ipt;

            unitCount = 0;
            prdQ.Clear();
            readyUnits.Clear();
            prdPrg = 0;

            statDeaths = 0;
            resDelay = 450;
            victimcount = 0;
            banned.Clear();
            // A fresh recharge list replaces the old one on every reset.
            spellsRchrg = new List<float>();
            rushBonus = 0;
        }

        /// <summary>
        /// This scans every live unit for one owned by this player with the given name.
        /// </summary>
        public bool hasUnit(string name)
        {
            foreach (Unit u in MyGame.units)
            {
                if (u.owner == id && u.parameters.Name == name) { return true; }
            }
            return false;
        }

        // для ai

        public bool CheckForProduce(string name)
        {
            // Four checks must pass. Queued plus ready units must number fewer than 7, the
            // resources must cover the cost, the limit must allow it, and the name must not be
            // banned.
            return prdQ.Count+readyUnits.Count < 7 && res.EnoughFor(MyGame.unitPrms[name].Cost) && CheckForLimit(name) && !banned.Contains(name);
        }
        public bool CheckForLimit(string name) {
            // Heroic units: any heroic unit on the field, in the queue or ready counts. One is
            // enough to refuse.
            if (MyGame.unitPrms[name].isHeroic) {
                int i = 0;
                foreach (Unit u in MyGame.units)
                {
                    if (u.owner == id && u.parameters.isHeroic) { i++; }
                }
                foreach (string s in prdQ) { if (MyGame.unitPrms[s].isHeroic) { i++; } }
                foreach (string s in readyUnits) { if (MyGame.unitPrms[s].isHeroic) { i++; } }
                return i == 0; }
            else {
                // A maxLimit of 0 means no limit.
                if (MyGame.unitPrms[name].maxLimit == 0) { return true; }
                
                else { 
                    int i = 0;
                    foreach (Unit u in MyGame.units) { if (u.owner == id && u.parameters.Name == name) { i++; } }
                    foreach (string s in prdQ) { if (s == name) { i++; } }
                    foreach (string s in readyUnits) { if (s == name) { i++; } }
                    // Units on the field, queued and ready all count. With maxLimit 2, one on the
                    // field and one queued gives 2, which is refused.
                    return i < MyGame.unitPrms[name].maxLimit; }
            }
        }

        public void AITick(MyGame myGame)
        {
			// With Death at 15 or more on Tier 1 or 2, the else-if chain stops here. If Money is
			// under 150, nothing is queued this tick.
			if (res.Death >= 15 && res.Tier == 1) { if (res.Money >= 150) { myGame.TryAddToQueueUnit(this, "Tier_2"); return; } }
            else if (res.Death >= 15 && res.Tier == 2) { if (res.Money >= 150) { myGame.TryAddToQueueUnit(this, "Tier_3"); return; } }

            else if (unitCount < 13 && prdQ.Count < 2) {
                // solo holds when there are no units and no defence streak. In that case only
                // non-support units are candidates.
                bool solo = unitCount == 0 && aidefencestreak == 0;
                
                List<string> products = new List<string>();
                prodsupport = false;
                // prodsupport is true when not solo and either the support streak is exactly 1 or
                // the defence streak is at least 1.
                if (!solo && ((aisupportstreak > 0 && aisupportstreak < 2) || aidefencestreak >= 1)) prodsupport = true;

                
                foreach (string p in unitsList) { if (MyGame.unitPrms[p].support == prodsupport) { if (CheckForProduce(p)) { products.Add(p); } } }
                if (products.Count > 0)
                {
                    myGame.TryAddToQueueUnit(this, products[MyGame.rnd.Next(0, products.Count)]);
                    return;
                }
                else 
                    if (unitsList.Count > 0)
                {
                    // When no candidate passes, a random name from the whole unit list is passed
                    // on without running CheckForProduce here.
                    myGame.TryAddToQueueUnit(this, unitsList[MyGame.rnd.Next(0, unitsList.Count)]);
                    return;
                }
            }
        }



        /// <summary>
        /// These properties wrap res and uCount directly, with no checks.
        /// </summary>
        public TimeCost Resources { get => res; set { res = value; } }
        public int unitCount { get => uCount; set { uCount = value; } }
    }
}

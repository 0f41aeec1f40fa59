// Stand-in for the game's HTTP server: the battle-end endpoints (explore/end2, pvp/end3) that apply a battle's result.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        /// <summary>A battle handed out by a start endpoint and not yet ended.</summary>
        class OpenBattle { public Account Player; public string State; public int StageId; }

        readonly Dictionary<string, OpenBattle> battles = new Dictionary<string, OpenBattle>();

        void AddCombatRoutes()
        {
            // The end form carries no token: the battle's key names the player.
            routes["explore/end2"] = r => EndBattle(r, "explore");
            routes["pvp/end3"] = r => EndBattle(r, "pvp");
        }

        /// <summary>Records a battle a start reply hands out under its "Key" (state "explore" with the stage id, or
        /// "pvp"), so that its end can be applied once. The start endpoints call it.</summary>
        void RecordBattle(Account a, string key, string state, int stageId = 0)
        {
            lock (gate) battles[key] = new OpenBattle { Player = a, State = state, StageId = stageId };
        }

        /// <summary>The result as CombatEndPanelUnityUI reads it. combatDetails holds each team ship's hp left (0..1): a
        /// battle is won while one of them lives. Rating 1..4 = 1 + special finish + no losses + unscathed; on a win the
        /// stage's RewardXp goes to the player and the team's crews, RewardCredits (x1, 1.3, 1.6, 2 by rating) to the player,
        /// and a first clear of a stage gives the first part of its enemy fleet as loot, and resource nodes as below. PvP wins give pvp points.</summary>
        object EndBattle(Request r, string state)
        {
            OpenBattle b;
            if (r["key"] == null || !battles.TryGetValue(r["key"], out b) || b.State != state)
                return Error("This battle has already ended or does not exist.");
            JObject hp;
            try { hp = JObject.Parse(r["combatDetails"] ?? ""); } catch (Exception) { return Error("Missing combat details."); }
            battles.Remove(r["key"]);
            Account a = b.Player;
            double[] left = hp.Properties().Select(p => (double)p.Value).ToArray();
            bool win = left.Any(x => x > 0), special = r["isSpecial"] == "1" && win, noDeath = win && left.All(x => x > 0), unscathed = win && left.All(x => x >= 1);
            int rating = win ? 1 + (special ? 1 : 0) + (noDeath ? 1 : 0) + (unscathed ? 1 : 0) : 0;
            var reply = new JObject { { "IsWin", win }, { "Rating", rating }, { "IsSpecial", special }, { "IsNoDeath", noDeath }, { "IsUnscathed", unscathed },
                { "Loot", new JObject() } };
            if (state == "pvp")
            {
                int points = win ? (int)Math.Round(10 * Prop("pvp_point_multi")) : 0;
                a.Me["PvpPoint"] = (int)a.Me["PvpPoint"] + points;
                if (win) CountDailyTask(a, "DailyPVP");
                reply["XpGain"] = 0;
                reply["CreditsGain"] = 0;
                reply["PvpPointGain"] = points;
                return reply;
            }
            JObject stage = Row("stage", b.StageId);
            JObject ps = List(a, "Stages").Children<JObject>().FirstOrDefault(s => (int)s["StageId"] == b.StageId);
            int xp = win ? (int)stage["RewardXp"] : 0, credits = win ? (int)((int)stage["RewardCredits"] * new[] { 1, 1, 1.3, 1.6, 2 }[rating]) : 0;
            reply["XpGain"] = xp;
            reply["CreditsGain"] = credits;
            reply["NewStage"] = new JArray();
            reply["NewArea"] = new JArray();
            if (ps != null)
            {
                ps["Attempt"] = (int)ps["Attempt"] + 1;
                if (win && rating > (int)ps["Score"]) ps["Score"] = rating;
                if (win && (int)ps["Status"] == 0)
                {
                    ps["Status"] = 1;
                    ps["CompleteTime"] = Now;
                    JObject part = Table("aifleetship").Children<JObject>().Where(f => (int)f["FleetId"] == (int)stage["FleetId"])
                        .SelectMany(f => Table("aiinventory").Children<JObject>().Where(i => (long)i["ShipId"] == (long)f["ShipId"])).FirstOrDefault();
                    if (part != null) reply["Loot"] = LootRow(a, GiveItem(a, (int)part["ItemId"], (int)part["ItemRarity"], 0, 0));
                }
            }
            if (win)
            {
                a.Me["Xp"] = (int)a.Me["Xp"] + xp;
                a.Me["CurrencyIngame"] = (int)a.Me["CurrencyIngame"] + credits;
                int level = Math.Max((int)a.Me["Level"], Math.Min((int)Prop("level_cap_player"), (int)Math.Floor(Math.Sqrt(((int)a.Me["Xp"] + 500) * 0.002))));
                if (level > (int)a.Me["Level"])
                {
                    a.Me["Level"] = level;
                    a.Me["Energy"] = Math.Max((int)a.Me["Energy"], MaxFuel(level));
                    a.Me["EnergyPvp"] = Math.Max((int)a.Me["EnergyPvp"], MaxBounty(level));
                    a.Me["RegenStarted"] = 0;
                    a.Me["RegenStartedPvp"] = 0;
                    int before = List(a, "Areas").Count;
                    UnlockAreas(a);
                    foreach (JObject area in List(a, "Areas").Skip(before))
                    {
                        ((JArray)reply["NewArea"]).Add(area);
                        foreach (JObject s in List(a, "Stages").Where(s => (int)Row("stage", (int)s["StageId"])["AreaId"] == (int)area["AreaId"]))
                            ((JArray)reply["NewStage"]).Add(s);
                    }
                }
                // Crews aboard the team's ships gain the same XP, up to their rarity's level cap (level = sqrt(xp+100)/10).
                var shipIds = new HashSet<string>(hp.Properties().Select(p => p.Name));
                foreach (JObject crew in List(a, "Inventories").Children<JObject>().Where(i => (int)i["ItemType"] == 5 && shipIds.Contains((string)i["ShipId"])))
                {
                    JObject rarity = Row("rarity", (int)crew["ItemRarity"]);
                    int cap = rarity != null && rarity["MaxLevel"] != null ? (int)rarity["MaxLevel"] : int.MaxValue;
                    if ((int)crew["Level"] >= cap) continue;
                    crew["Xp"] = (int)crew["Xp"] + xp;
                    crew["Level"] = Math.Max((int)crew["Level"], Math.Max(1, (int)Math.Floor(Math.Sqrt((int)crew["Xp"] + 100) * 0.1)));
                }
            }
            // A won stage that the resource-node table ties to a node (StageId) gives that node; a won battle against a held
            // node's invaders (its resourceNodeId sent, the stage its InvadeStageId) puts the next invasion InvadeTime seconds on.
            var nodes = new JArray();
            JArray held = List(a, "ResourceNodes");
            JObject invaded = held.Children<JObject>().FirstOrDefault(h => (int)h["ResourceNodeId"] == r.Int("resourceNodeId") && (int)h["InvadeStageId"] == b.StageId);
            if (win && invaded != null)
            {
                invaded["InvadeTime"] = IsoTime(Now + (int)Row("resourcenode", r.Int("resourceNodeId"))["InvadeTime"]);
                nodes.Add(invaded.DeepClone());
            }
            foreach (JObject node in Table("resourcenode"))
                if (win && (int)node["StageId"] == b.StageId && !held.Any(h => (int)h["ResourceNodeId"] == (int)node["Id"])) nodes.Add(HoldNode(a, (int)node["Id"], 1).DeepClone());
            reply["NewResourceNodes"] = nodes;
            reply["VisibleStages"] = new JArray(List(a, "Stages").Children<JObject>().Where(s => (bool)s["Visible"]).Select(s => new JObject { { "Id", s["Id"] } }));
            return reply;
        }

        /// <summary>An inventory row with its skills, as PlayerInventory.initInventory reads it.</summary>
        JObject LootRow(Account a, JObject row)
        {
            var loot = (JObject)row.DeepClone();
            loot["Skills"] = new JArray(List(a, "Skills").Children<JObject>().Where(s => (long)s["InventoryId"] == (long)row["Id"]).Select(s => s.DeepClone()));
            return loot;
        }
    }
}

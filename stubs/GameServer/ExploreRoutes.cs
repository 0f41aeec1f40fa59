// Stand-in for the game's HTTP server: the sortie map's endpoints (battle starts, bounty targets, search events, resource nodes).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        // Per player: the bounty targets offered (PlayerCombatFleet records, as on the wire), how many times they were
        // re-rolled, and the formation last sent into a bounty battle (the fleet others then meet).
        readonly Dictionary<Account, JArray> bounties = new Dictionary<Account, JArray>();
        readonly Dictionary<Account, int> bountyRolls = new Dictionary<Account, int>();
        readonly Dictionary<Account, JArray> defenceFleets = new Dictionary<Account, JArray>();

        void AddExploreRoutes()
        {
            routes["explore/start_str"] = Signed(ExploreStart);
            routes["pvp/start_str"] = Signed(PvpStart);
            routes["pvp/reset"] = Signed(PvpReset);
            routes["explore/search_event"] = Signed(SearchEventSearch);
            // No path in the game's code: ResourceNodeController's collection (see README).
            routes["explore/resource_node/collect"] = Signed(ResourceNodeCollect);
        }

        /// <summary>The player's bounty targets, rolled on first use.</summary>
        JArray PvpMatchups(Account a)
        {
            if (!bounties.ContainsKey(a)) RollBounties(a);
            return (JArray)bounties[a].DeepClone();
        }

        /// <summary>Three targets: other players (nearest in infamy first), then AI fleets to make up three; each re-roll
        /// moves three places on in both lists.</summary>
        void RollBounties(Account a)
        {
            int mine = (int?)a.Me["PvpPoint"] ?? 0, roll;
            bountyRolls.TryGetValue(a, out roll);
            bountyRolls[a] = roll + 1;
            List<Account> rivals = byToken.Values.Where(o => o != a && List(o, "Ships").Count > 0)
                .OrderBy(o => Math.Abs(((int?)o.Me["PvpPoint"] ?? 0) - mine)).ThenBy(o => UserId(o)).ToList();
            JArray fleets = Table("aifleet");
            var list = new JArray();
            for (int i = 0; i < Math.Min(3, rivals.Count); i++) list.Add(RivalMatchup(rivals[(roll * 3 + i) % rivals.Count]));
            for (int i = 0; list.Count < 3 && i < fleets.Count; i++) list.Add(AiMatchup((JObject)fleets[(roll * 3 + i) % fleets.Count]));
            bounties[a] = list;
        }

        JObject Matchup(long userId, string name, string guild, JToken profile, JToken level, int pvpPoint, int combatPoint, JArray ships)
        {
            return new JObject { { "Key", "b" + NewId() }, { "UserId", userId }, { "Name", name }, { "GuildName", guild }, { "Profile", profile ?? 0 },
                { "Level", level ?? 1 }, { "PvpPoint", pvpPoint }, { "CombatPoint", combatPoint }, { "WinStreak", 0 }, { "Ships", ships } };
        }

        /// <summary>Another player with the fleet last sent into a bounty battle, or else the best five ships in a row.</summary>
        JObject RivalMatchup(Account o)
        {
            JArray fleet;
            JArray ships = defenceFleets.TryGetValue(o, out fleet) ? fleet : new JArray(List(o, "Ships").Children<JObject>()
                .OrderByDescending(s => (int)s["Level"]).Take(5).Select((s, i) => CombatShip(o, s, i / 3, i % 3)));
            GuildRecord g = GuildOf(o);
            return Matchup(UserId(o), (string)o.Me["Name"], g == null ? "" : g.Name, o.Me["Profile"], o.Me["Level"],
                (int?)o.Me["PvpPoint"] ?? 0, (int?)o.Me["CombatPoint"] ?? 0, (JArray)ships.DeepClone());
        }

        /// <summary>An AI fleet, with the threat level of the stage that uses it.</summary>
        JObject AiMatchup(JObject fleet)
        {
            JObject stage = Table("stage").Children<JObject>().FirstOrDefault(s => (int)s["FleetId"] == (int)fleet["Id"]);
            JArray ships = AiFleet((int)fleet["Id"]);
            return Matchup(0, (string)fleet["FleetName"], "", 0, ships.Max(s => (int)s["Level"]), 0, stage == null ? 0 : (int)stage["ThreatLevel"], ships);
        }

        /// <summary>A ship as a battle's Team/Enemy and a matchup's Ships list it, with its equipped parts.</summary>
        JObject CombatShip(Account a, JObject ship, int row, int col)
        {
            return new JObject { { "PlayerShipId", ship["Id"] }, { "ShipId", ship["ShipId"] }, { "Level", ship["Level"] }, { "Xp", ship["Xp"] },
                { "SkinId", ship["SkinId"] ?? 0 }, { "Row", row }, { "Col", col },
                { "Parts", new JArray(List(a, "Inventories").Children<JObject>().Where(i => (long)i["ShipId"] == (long)ship["Id"]).Select(i => LootRow(a, i))) } };
        }

        /// <summary>An AI fleet's ships (aifleetship → aiship, parts from aiinventory).</summary>
        JArray AiFleet(int fleetId)
        {
            return new JArray(Table("aifleetship").Children<JObject>().Where(f => (int)f["FleetId"] == fleetId).Select(f =>
            {
                JObject ai = Row("aiship", (long)f["ShipId"]);
                return new JObject { { "PlayerShipId", ai["Id"] }, { "ShipId", ai["ShipId"] }, { "Level", ai["Level"] }, { "Xp", ai["Xp"] },
                    { "SkinId", ai["SkinId"] }, { "Row", f["Row"] }, { "Col", f["Col"] },
                    { "Parts", new JArray(Table("aiinventory").Children<JObject>().Where(i => (long)i["ShipId"] == (long)ai["Id"]).Select(i => i.DeepClone())) } };
            }));
        }

        /// <summary>The sent formation ([{"ShipId","Row","Col"}]) as the battle's Team: 1 to 5 of the player's own ships,
        /// each on its own cell of the 3x3 grid; null if it is not that.</summary>
        JArray Team(Account a, string fleet)
        {
            JArray sent;
            try { sent = JArray.Parse(fleet ?? ""); } catch (Exception) { return null; }
            var team = new JArray();
            foreach (JObject f in sent.Children<JObject>())
            {
                long id; int row = (int?)f["Row"] ?? -1, col = (int?)f["Col"] ?? -1;
                JObject ship = long.TryParse((string)f["ShipId"], out id) ? List(a, "Ships").Children<JObject>().FirstOrDefault(s => (long)s["Id"] == id) : null;
                if (ship == null || row < 0 || row > 2 || col < 0 || col > 2 || team.Any(t => (int)t["Row"] == row && (int)t["Col"] == col || (long)t["PlayerShipId"] == id)) return null;
                team.Add(CombatShip(a, ship, row, col));
            }
            return team.Count >= 1 && team.Count <= 5 ? team : null;
        }

        static JObject BattleReply(string key, JArray team, JArray enemy, JToken regenStarted)
        {
            return new JObject { { "Key", key }, { "Team", team }, { "Enemy", enemy }, { "RegenStarted", regenStarted } };
        }

        /// <summary>stageId is the player's stage record; the stage's FuelCost is spent and its AI fleet is the enemy.</summary>
        object ExploreStart(Request r)
        {
            Account a = r.Player;
            JObject ps = List(a, "Stages").Children<JObject>().FirstOrDefault(s => (long)s["Id"] == r.Long("stageId"));
            JObject stage = ps == null ? null : Row("stage", (int)ps["StageId"]);
            if (stage == null) return Error("This stage is not open to you.");
            if ((int)ps["Attempt"] >= (int)ps["DailyLimit"]) return Error("No attempts left on this stage today.");
            JArray team = Team(a, r["fleet"]);
            if (team == null) return Error("Choose 1 to 5 of your ships.");
            if (!SpendEnergy(a, "Energy", (int)stage["FuelCost"])) return Error("Insufficient fuel. Need " + stage["FuelCost"] + " fuel.");
            string key = "explore:" + NewId();
            RecordBattle(a, key, "explore", (int)stage["Id"]);
            return BattleReply(key, team, AiFleet((int)stage["FleetId"]), a.Me["RegenStarted"]);
        }

        /// <summary>key names one of the player's bounty targets; one bounty contract is spent. The battle's key is
        /// "pvp:" + the target's key (CombatState strips the four-character prefix).</summary>
        object PvpStart(Request r)
        {
            Account a = r.Player;
            JObject target = PvpMatchups(a).Children<JObject>().FirstOrDefault(m => (string)m["Key"] == r["key"]);
            if (target == null) return Error("This bounty target is gone. Reset the targets.");
            JArray team = Team(a, r["fleet"]);
            if (team == null) return Error("Choose 1 to 5 of your ships.");
            if (!SpendEnergy(a, "EnergyPvp", 1)) return Error("Insufficient Bounty Contracts.");
            defenceFleets[a] = team;
            string key = "pvp:" + target["Key"];
            RecordBattle(a, key, "pvp");
            return BattleReply(key, team, (JArray)target["Ships"], a.Me["RegenStartedPvp"]);
        }

        /// <summary>New bounty targets for level x 100 credits.</summary>
        object PvpReset(Request r)
        {
            JObject me = r.Player.Me;
            int fee = (int)me["Level"] * 100;
            if ((int)me["CurrencyIngame"] < fee) return Error("You do not have enough credits.");
            me["CurrencyIngame"] = (int)me["CurrencyIngame"] - fee;
            RollBounties(r.Player);
            return new JObject { { "Matchups", PvpMatchups(r.Player) } };
        }

        /// <summary>The player's search event: a new account gets the table's first, open at once.</summary>
        JArray SearchEvents(Account a)
        {
            JArray list = List(a, "SearchEvents");
            JObject first = (JObject)Table("searchevent").FirstOrDefault();
            if (list.Count == 0 && first != null)
                list.Add(new JObject { { "SearchEventId", first["Id"] }, { "SectorId", 1 }, { "CellId", 0 }, { "StartTime", IsoTime(Now) } });
            return list;
        }

        /// <summary>Searches the player's open event: its FuelCost is spent and its reward given (searchevent row: LootItemId,
        /// or ResourceType "Credit"/"Mineral"/"Unobtainium" with ResourceQty); the table's next event opens Cooldown seconds later.</summary>
        object SearchEventSearch(Request r)
        {
            Account a = r.Player;
            JObject pe = SearchEvents(a).Children<JObject>().FirstOrDefault(e => (int)e["SearchEventId"] == r.Int("searchEventId"));
            JObject ev = pe == null ? null : Row("searchevent", (int)pe["SearchEventId"]);
            if (ev == null) return Error("There is no such search event.");
            if (DateTimeOffset.Parse((string)pe["StartTime"]).ToUnixTimeSeconds() > Now) return Error("This search event has not begun yet.");
            if (!SpendEnergy(a, "Energy", (int)ev["FuelCost"])) return Error("Insufficient fuel. Need " + ev["FuelCost"] + " fuel.");
            var reply = new JObject { { "RegenStarted", a.Me["RegenStarted"] } };
            if (ev["LootItemId"] != null) reply["Loot"] = LootRow(a, GiveItem(a, (int)ev["LootItemId"], 0, 0, 0));
            string type = (string)ev["ResourceType"];
            if (type != null && rewardKeysByName.ContainsKey(type))
            {
                a.Me[rewardKeysByName[type]] = (int)a.Me[rewardKeysByName[type]] + (int)ev["ResourceQty"];
                reply["ResourceLoot"] = new JObject { { "Qty", ev["ResourceQty"] }, { "Type", type } };
            }
            JArray table = Table("searchevent");
            JObject next = (JObject)table[(table.IndexOf(ev) + 1) % table.Count];
            pe["SearchEventId"] = next["Id"];
            pe["StartTime"] = IsoTime(Now + ((int?)ev["Cooldown"] ?? 0));
            reply["NewPlayerSearchEvent"] = pe.DeepClone();
            return reply;
        }

        /// <summary>Gives the player a resource node (resourcenode row): collectable at once, and invaded by its InvadeStageId's
        /// fleet InvadeTime seconds later.</summary>
        JObject HoldNode(Account a, int nodeId, int level)
        {
            JObject node = Row("resourcenode", nodeId);
            var held = new JObject { { "ResourceNodeId", nodeId }, { "Level", level }, { "CollectionTime", IsoTime(Now) },
                { "InvadeStageId", node["InvadeStageId"] ?? 0 }, { "InvadeTime", IsoTime(Now + ((int?)node["InvadeTime"] ?? 0)) } };
            List(a, "ResourceNodes").Add(held);
            return held;
        }

        /// <summary>Collects a held resource node whose CollectionTime has come: ResourceBase + ResourcePerLvl per level
        /// above 1 of its ResourceType (Constants.RESOURCE_TYPE: 1 credits, 2 fuel, 3 bounty, 4 mineral, 5 unobtainium,
        /// 6 gas); the next collection is CollectionTime seconds later.</summary>
        object ResourceNodeCollect(Request r)
        {
            Account a = r.Player;
            JObject pn = List(a, "ResourceNodes").Children<JObject>().FirstOrDefault(n => (int)n["ResourceNodeId"] == r.Int("resourceNodeId"));
            JObject node = pn == null ? null : Row("resourcenode", (int)pn["ResourceNodeId"]);
            if (node == null) return Error("You do not hold this resource node.");
            if (DateTimeOffset.Parse((string)pn["CollectionTime"]).ToUnixTimeSeconds() > Now) return Error("Not ready for collection.");
            string[] meKeys = { null, "CurrencyIngame", "Energy", "EnergyPvp", "Mineral", "CurrencyPremium", "Gas" };
            int type = (int)node["ResourceType"], qty = (int)node["ResourceBase"] + (int)node["ResourcePerLvl"] * ((int)pn["Level"] - 1);
            if (type < 1 || type >= meKeys.Length) return Error("Unknown resource.");
            if (type == 2 || type == 3) Regen(a);
            a.Me[meKeys[type]] = (int)a.Me[meKeys[type]] + qty;
            pn["CollectionTime"] = IsoTime(Now + (int)node["CollectionTime"]);
            return new JObject { { "Qty", qty }, { "ResourceNode", pn.DeepClone() } };
        }
    }
}

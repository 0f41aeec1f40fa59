// Stand-in for the game's HTTP server: the tutorial endpoints (tutorial stage, one-off achievements, the tutorial ship unlock).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        void AddTutorialRoutes()
        {
            routes["player/tutorial"] = Signed(SaveTutorial);
            routes["player/achievement/add"] = Signed(AddAchievement);
            routes["player/ship/unlock3"] = Signed(UnlockShip3);
        }

        /// <summary>Form {token, tutorial}: stores the stage as user/me "TutorialStage" (the client ignores the reply).</summary>
        object SaveTutorial(Request r)
        {
            int stage;
            if (!int.TryParse(r["tutorial"], out stage) || stage < 0) return Error("Invalid tutorial stage.");
            r.Player.Me["TutorialStage"] = stage;
            return new JObject { { "TutorialStage", stage } };
        }

        /// <summary>Form {token, achievementId, progress}: adds progress to the player's row (made if missing). An
        /// OBJECTIVE achievement pays its RewardParam at once when completed (its requirement counts met, or any
        /// progress when it has none) and is done after that; the others are claimed with get_reward. Reply: the row.</summary>
        object AddAchievement(Request r)
        {
            JObject def = Row("achievement", r.Int("achievementId"));
            if (def == null || r.Int("progress") <= 0) return Error("No such achievement.");
            JObject row = List(r.Player, "Achievements").Children<JObject>().FirstOrDefault(x => (int)x["AchievementId"] == (int)def["Id"]);
            bool objective = (string)def["Achtype"] == "OBJECTIVE";
            if (row != null && objective && (bool)row["RewardClaimed"]) return Error("This achievement is already done.");
            if (row == null)
                List(r.Player, "Achievements").Add(row = new JObject { { "Id", NewId() }, { "UserId", r.Player.Me["Id"] }, { "AchievementId", def["Id"] }, { "RewardClaimed", false }, { "Progress", 0 } });
            row["Progress"] = (int)row["Progress"] + r.Int("progress");
            if (objective && (bool)AchievementRow(r.Player, row)["IsCompleted"])
            {
                row["RewardClaimed"] = true;
                foreach (string reward in ((string)def["RewardParam"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string key = rewardKeys[int.Parse(reward.Split(':')[0]) - 1][0];
                    r.Player.Me[key] = (int)r.Player.Me[key] + int.Parse(reward.Split(':')[1]);
                }
            }
            return AchievementRow(r.Player, row);
        }

        /// <summary>Form {token, shipId}: gives the player the ship (once), paying its Credits, Mineral, Gas and
        /// Unobtainium as the client deducts them, and its starting parts (the ship row's Items) fitted to it;
        /// {"status":1,"id":player ship id,"items":[those inventory rows, with Skills]}.
        /// As the client's checks: an open ship must have no premium unlock price, a locked one needs the player to
        /// have bought at least that much premium currency.</summary>
        object UnlockShip3(Request r)
        {
            JObject ship = Row("ship", r.Int("shipId"));
            if (ship == null) return Error("No such ship.");
            if (List(r.Player, "Ships").Any(s => (int)s["ShipId"] == (int)ship["Id"])) return Error("You already own this ship.");
            JObject me = r.Player.Me;
            int premium = (int)ship["UnlockUnobtainium"];
            if ((int)ship["IsLocked"] != 0 ? premium == 0 || (int)me["CurrencyPremiumPurchased"] < premium : premium > 0) return Error("This ship cannot be unlocked.");
            string[][] costs = { new[] { "CurrencyIngame", "Credits" }, new[] { "Mineral", "Mineral" }, new[] { "Gas", "Gas" }, new[] { "CurrencyPremium", "Unobtainium" } };
            if (costs.Any(c => (int)me[c[0]] < (int)ship[c[1]])) return Error("Not enough resources to unlock this ship.");
            foreach (string[] c in costs) me[c[0]] = (int)me[c[0]] - (int)ship[c[1]];
            long id = NewId();
            List(r.Player, "Ships").Add(new JObject { { "Id", id }, { "ShipId", ship["Id"] }, { "SkinId", 0 }, { "Xp", 0 }, { "Level", 1 }, { "Status", 1 } });
            var items = new JArray();
            foreach (JObject i in ship["Items"] ?? new JArray())
                items.Add(LootRow(r.Player, GiveItem(r.Player, (int)i["ItemId"], 0, id, (int)i["ItemOrder"])));
            return new JObject { { "status", 1 }, { "id", id }, { "items", items } };
        }
    }
}

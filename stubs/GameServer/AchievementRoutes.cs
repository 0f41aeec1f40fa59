// Stand-in for the game's HTTP server: achievements and their rewards, the daily task, the item collection, selling one item.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        // A reward's resource type (Constants.RESOURCE_TYPE, 1..6): the user/me key it adds to and the reply key of the gain.
        static readonly string[][] rewardKeys =
        {
            new[] { "CurrencyIngame", "CreditsGain" }, new[] { "Energy", "FuelGain" }, new[] { "EnergyPvp", "FuelPvpGain" },
            new[] { "Mineral", "MineralGain" }, new[] { "CurrencyPremium", "UnobtainiumGain" }, new[] { "Gas", "GasGain" },
        };

        void AddAchievementRoutes()
        {
            routes["player/achievement/get"] = Signed(r => new JArray(List(r.Player, "Achievements").Children<JObject>().Select(row => AchievementRow(r.Player, row))));
            routes["player/achievement/get_reward"] = Signed(AchievementReward);
            routes["player/dailytask/get"] = Signed(r => new JArray(new JObject { { "Task", "DailyPVP" }, { "Counter", (int?)DailyTasks(r.Player)["DailyPVP"] ?? 0 } }));
            routes["player/item_unlock/get"] = Signed(ItemUnlocks);
            routes["player/inventory/sell"] = Signed(r => SellList(new Request { Player = r.Player, Form = { { "sellList", new JArray(new JObject { { "Id", r["inventoryId"] } }).ToString() } } }));
        }

        /// <summary>Brings a player achievement row up to date, and returns a copy: each requirement's value as
        /// "reqId:value,..." in ProgressParam (the level, the ship count, 1 for today's login, else the row's own Progress
        /// counter) and IsCompleted once every value reaches its target (RequirementParam for a level, else RequirementCount).</summary>
        JObject AchievementRow(Account a, JObject row)
        {
            var reqs = Table("achievementrequirement").Children<JObject>().Where(q => (int)q["AchievementId"] == (int)row["AchievementId"]).ToList();
            Func<JObject, int> value = q =>
            {
                switch ((string)q["RequirementType"])
                {
                    case "REACH_LEVEL_X": return (int)a.Me["Level"];
                    case "REQ_HAVE_X_SHIPS": return List(a, "Ships").Count;
                    case "DAILY_LOGIN": return 1;
                    default: return (int?)row["Progress"] ?? 0;
                }
            };
            Func<JObject, int> target = q => int.Parse((string)q[(string)q["RequirementType"] == "REACH_LEVEL_X" ? "RequirementParam" : "RequirementCount"]);
            row["ProgressParam"] = string.Join(",", reqs.Select(q => q["Id"] + ":" + value(q)));
            row["IsCompleted"] = reqs.Count > 0 ? reqs.All(q => value(q) >= target(q)) : ((int?)row["Progress"] ?? 0) > 0;
            if (row["RewardClaimed"] == null) row["RewardClaimed"] = false;
            return (JObject)row.DeepClone();
        }

        /// <summary>Form {token, achievementId}: pays the achievement's RewardParam ("type:qty,...") once it is completed
        /// and not yet claimed; {"UpdatedAchievements":[row],"CreditsGain":n,...}.</summary>
        object AchievementReward(Request r)
        {
            JObject row = List(r.Player, "Achievements").Children<JObject>().FirstOrDefault(x => (int)x["AchievementId"] == r.Int("achievementId"));
            JObject def = Row("achievement", r.Int("achievementId"));
            if (row == null || def == null) return Error("No such achievement.");
            if (!(bool)AchievementRow(r.Player, row)["IsCompleted"]) return Error("This achievement is not completed yet.");
            if ((bool)row["RewardClaimed"]) return Error("This reward was already claimed.");
            row["RewardClaimed"] = true;
            var reply = new JObject();
            foreach (string reward in ((string)def["RewardParam"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] tq = reward.Split(':');
                string[] keys = rewardKeys[int.Parse(tq[0]) - 1];
                int qty = int.Parse(tq[1]);
                if (keys[0].StartsWith("Energy")) Regen(r.Player);
                r.Player.Me[keys[0]] = (int)r.Player.Me[keys[0]] + qty;
                if (keys[0].StartsWith("Energy")) Regen(r.Player);
                reply[keys[1]] = ((int?)reply[keys[1]] ?? 0) + qty;
            }
            reply["UpdatedAchievements"] = new JArray(AchievementRow(r.Player, row));
            return reply;
        }

        /// <summary>Today's task counters ({"Day":"yyyy-MM-dd","DailyPVP":n}), started afresh each day (UTC).</summary>
        JObject DailyTasks(Account a)
        {
            string today = IsoTime(Now).Substring(0, 10);
            if (a.Data["DailyTasks"] == null || (string)a.Data["DailyTasks"]["Day"] != today) a.Data["DailyTasks"] = new JObject { { "Day", today } };
            return (JObject)a.Data["DailyTasks"];
        }

        /// <summary>Counts one more of today's task (e.g. "DailyPVP" for a bounty battle won).</summary>
        void CountDailyTask(Account a, string task)
        {
            JObject tasks = DailyTasks(a);
            tasks[task] = ((int?)tasks[task] ?? 0) + 1;
        }

        /// <summary>Every item the player ever obtained (sold or not), each once with its best rarity;
        /// {"Status":1,"PlayerItemUnlockResult":[{"Id","Rarity"}]}.</summary>
        object ItemUnlocks(Request r)
        {
            var unlocks = r.Player.Unlocked.Select(u => new JObject { { "Id", u.Key }, { "Rarity", u.Value } });
            return new JObject { { "Status", 1 }, { "PlayerItemUnlockResult", new JArray(unlocks) } };
        }
    }
}

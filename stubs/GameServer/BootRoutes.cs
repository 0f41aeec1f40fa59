// Stand-in for the game's HTTP server: the boot endpoints (clock, sign-in, sign-up, profile, player data, energy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        readonly HashSet<string> registers = new HashSet<string>();

        void AddBootRoutes()
        {
            routes["time"] = r => Now.ToString();
            routes["user/initsession2"] = InitSession;
            routes["user/new_autoname"] = NewAutoname;
            routes["user/me"] = Signed(UserMe);
            routes["player/data"] = Signed(PlayerData);
            routes["player/energycheck"] = Signed(EnergyCheck);
        }

        /// <summary>Sign-in by platform token (a device id for "DEV"): the account's session token, or a
        /// "register" code that user/new_autoname then takes.</summary>
        object InitSession(Request r)
        {
            if (string.IsNullOrEmpty(r["platform_type"]) || string.IsNullOrEmpty(r["platform_token"])) return Error("Missing platform token.");
            Account a;
            if (byLogin.TryGetValue(r["platform_type"] + ":" + r["platform_token"], out a))
            {
                DailyLogin(a);
                return new JObject { { "token", a.Token } };
            }
            string register = Guid.NewGuid().ToString("N");
            registers.Add(register);
            return new JObject { { "register", register } };
        }

        // A reward's resource type (a daily login reward's Type, a search event's ResourceType): the user/me key it adds to
        // (an "Item" login reward gives the item instead).
        static readonly Dictionary<string, string> rewardKeysByName = new Dictionary<string, string> {
            { "Credit", "CurrencyIngame" }, { "Mineral", "Mineral" }, { "Gas", "Gas" }, { "Unobtainium", "CurrencyPremium" } };

        /// <summary>The first sign-in of a new UTC day moves DailyLogin on to the next row of the DailyLoginReward
        /// table (after the last, the first again) and credits that day's reward.</summary>
        void DailyLogin(Account a)
        {
            string today = IsoTime(Now).Substring(0, 10);
            if (a.LoginDay == today) return;
            a.LoginDay = today;
            JObject reward = Row("dailyloginreward", (int)a.Me["DailyLogin"] + 1) ?? (JObject)Table("dailyloginreward").First;
            a.Me["DailyLogin"] = reward["Id"];
            int qty = (int)reward["Qty"];
            if ((string)reward["Type"] == "Item")
                for (int n = 0; n < qty; n++) GiveItem(a, (int)reward["ItemId"], 0, 0, 0);
            else
            {
                string key = rewardKeysByName[(string)reward["Type"]];
                a.Me[key] = (int)a.Me[key] + qty;
            }
        }

        /// <summary>Sign-up with a generated name: a guest by "device", else by the portal fields.</summary>
        object NewAutoname(Request r)
        {
            if (r["register"] == null || !registers.Remove(r["register"])) return Error("Registration expired. Please restart the game.");
            bool guest = !string.IsNullOrEmpty(r["device"]);
            if (!guest && (string.IsNullOrEmpty(r["platform"]) || string.IsNullOrEmpty(r["platformToken"]))) return Error("Missing device or platform account.");
            string login = guest ? "DEV:" + r["device"] : r["platform"] + ":" + r["platformToken"];
            if (byLogin.ContainsKey(login)) return Error("This account already exists.");
            Account a = NewAccount(login, r["lang"]);
            if (!guest)
                List(a, "Platforms").Add(new JObject {
                    { "Platform", r["platform"] }, { "PlatformId", r["platformId"] }, { "PlatformToken", r["platformToken"] },
                    { "PlatformName", r["platformName"] }, { "PlatformEmail", r["platformEmail"] }, { "PlatformVerified", r.Int("platformVerified") } });
            var reply = new JObject { { "token", a.Token } };
            if (guest) reply["device_platform_token"] = r["device"];
            return reply;
        }

        object UserMe(Request r)
        {
            Regen(r.Player);
            return r.Player.Me;
        }

        object PlayerData(Request r)
        {
            SearchEvents(r.Player);   // a new player's first search event opens
            var data = (JObject)r.Player.Data.DeepClone();
            data["Matchups"] = PvpMatchups(r.Player);
            return data;
        }

        object EnergyCheck(Request r)
        {
            JObject me = r.Player.Me;
            Regen(r.Player);
            return new JObject { { "NewEnergy", me["Energy"] }, { "NewRegen", me["RegenStarted"] }, { "NewEnergyPvp", me["EnergyPvp"] }, { "NewRegenPvp", me["RegenStartedPvp"] } };
        }

        /// <summary>Makes an account from data/newplayer.json: profile, starter ships and items (equipped where the
        /// template names a starter ShipId), the areas and stages of the player's level, and the achievement rows.
        /// A test may call it to make a guest for a device id ("DEV:" + id) without the sign-up screens.</summary>
        public Account NewAccount(string login, string lang = null)
        {
            lock (gate)
            {
                JObject t = JObject.Parse(File.ReadAllText(DataFile("newplayer")));
                long uid = nextUserId++;
                var a = new Account { Token = Guid.NewGuid().ToString("N"), Login = login, Me = (JObject)t["Me"], Data = new JObject() };
                JObject me = a.Me;
                me["Id"] = uid;
                me["Name"] = "Captain" + uid;
                me["Code"] = "SB" + uid;
                me["Language"] = string.IsNullOrEmpty(lang) ? "EN" : lang;
                me["CreatedDate"] = IsoTime(Now);
                a.LoginDay = IsoTime(Now).Substring(0, 10);   // the sign-up day is day 1
                me["Energy"] = MaxFuel((int)me["Level"]);
                me["RegenStarted"] = 0;
                me["EnergyPvp"] = MaxBounty((int)me["Level"]);
                me["RegenStartedPvp"] = 0;
                foreach (string key in new[] { "Ships", "ShipSkins", "Achievements", "Inventories", "Skills", "Stages", "SearchEvents", "ResourceNodes", "Areas", "Platforms" })
                    a.Data[key] = new JArray();
                foreach (JObject s in t["Ships"])
                    List(a, "Ships").Add(new JObject { { "Id", NewId() }, { "ShipId", s["ShipId"] }, { "SkinId", 0 }, { "Xp", 0 }, { "Level", s["Level"] ?? 1 }, { "Status", 1 } });
                foreach (JObject i in t["Inventories"])
                {
                    int starterShip = (int?)i["ShipId"] ?? 0;
                    JObject ship = List(a, "Ships").Children<JObject>().FirstOrDefault(s => (int)s["ShipId"] == starterShip);
                    for (int n = (int?)i["Count"] ?? 1; n > 0; n--)
                        GiveItem(a, (int)i["ItemId"], (int?)i["ItemRarity"] ?? 0, ship == null ? 0 : (long)ship["Id"], (int?)i["ItemOrder"] ?? 0);
                }
                foreach (JObject n in t["ResourceNodes"])
                    HoldNode(a, (int)n["ResourceNodeId"], (int)n["Level"]);
                foreach (JObject ach in Table("achievement"))
                    if ((string)ach["Achtype"] == "DAILY" || (string)ach["Achtype"] == "LONGTERM")
                        List(a, "Achievements").Add(new JObject { { "Id", NewId() }, { "UserId", uid }, { "AchievementId", ach["Id"] }, { "RewardClaimed", false }, { "Progress", 0 } });
                UnlockAreas(a);
                byToken[a.Token] = a;
                byLogin[login] = a;
                return a;
            }
        }

        /// <summary>Adds one inventory row (rarity 0 = the item's own; shipId 0 = in storage) and its skills from the
        /// itemskill table at level 1.</summary>
        JObject GiveItem(Account a, int itemId, int rarity, long shipId, int itemOrder)
        {
            int type;
            JObject item = Item(itemId, out type);
            if (item == null) throw new InvalidDataException("No item " + itemId + " in the data");
            var row = new JObject {
                { "Id", NewId() }, { "ItemId", itemId }, { "ItemType", type }, { "Xp", 0 }, { "Level", 1 },
                { "ItemRarity", rarity > 0 ? rarity : (int?)item["Rarity"] ?? 1 }, { "Status", shipId > 0 ? 2 : 1 },
                { "ItemOrder", itemOrder }, { "ShipId", shipId } };
            List(a, "Inventories").Add(row);
            Unlock(a, row);
            foreach (JObject s in Table("itemskill").Children<JObject>().Where(s => (int)s["ItemId"] == itemId))
                List(a, "Skills").Add(new JObject { { "Id", NewId() }, { "InventoryId", row["Id"] }, { "SkillId", s["SkillId"] }, { "SkillLevel", 1 } });
            return row;
        }

        /// <summary>Keeps an inventory row's item in the player's collection, at the best rarity it reached.</summary>
        static void Unlock(Account a, JObject row)
        {
            int itemId = (int)row["ItemId"], rarity = (int)row["ItemRarity"], best;
            if (!a.Unlocked.TryGetValue(itemId, out best) || rarity > best) a.Unlocked[itemId] = rarity;
        }

        /// <summary>Gives the player an area row, and a row for each of its stages, for every area whose MinLevel the
        /// player has reached and that the player lacks.</summary>
        void UnlockAreas(Account a)
        {
            int level = (int)a.Me["Level"];
            foreach (JObject area in Table("area"))
            {
                int areaId = (int)area["Id"];
                if ((int)area["MinLevel"] > level || List(a, "Areas").Any(x => (int)x["AreaId"] == areaId)) continue;
                var stages = Table("stage").Children<JObject>().Where(s => (int)s["AreaId"] == areaId).ToList();
                List(a, "Areas").Add(new JObject { { "Id", NewId() }, { "UserId", a.Me["Id"] }, { "AreaId", areaId }, { "UnlockLevel", area["MinLevel"] }, { "ClearCount", 0 }, { "TotalCount", stages.Count } });
                foreach (JObject s in stages)
                    List(a, "Stages").Add(new JObject {
                        { "Id", NewId() }, { "UserId", a.Me["Id"] }, { "StageId", s["Id"] }, { "Score", 0 }, { "Attempt", 0 },
                        { "DailyLimit", s["DailyLimit"] }, { "Status", 0 }, { "CompleteTime", 0 }, { "Visible", true } });
            }
        }

        // Fuel and bounty contracts as the client counts them (Player.maxEnergy, maxEnergyPvp).
        int MaxFuel(int level) { return Math.Min(49 + level, (int)Prop("capacity_limit_fuel")); }
        int MaxBounty(int level) { return Math.Min(3 + level / 10, (int)Prop("capacity_limit_bounty")); }

        /// <summary>One point of fuel per regen_rate_fuel seconds since RegenStarted, and one bounty contract per
        /// regen_rate_bounty seconds since RegenStartedPvp, up to the maximum; a full gauge has RegenStarted 0.</summary>
        void Regen(Account a)
        {
            int level = (int)a.Me["Level"];
            Regen(a.Me, "Energy", "RegenStarted", MaxFuel(level), (long)Prop("regen_rate_fuel"));
            Regen(a.Me, "EnergyPvp", "RegenStartedPvp", MaxBounty(level), (long)Prop("regen_rate_bounty"));
        }

        void Regen(JObject me, string energyKey, string startKey, int max, long rate)
        {
            int energy = (int)me[energyKey];
            long start = (long)me[startKey];
            if (energy >= max) { me[startKey] = 0; return; }
            if (start <= 0) { me[startKey] = Now; return; }
            long points = (Now - start) / rate;
            energy = (int)Math.Min(max, energy + points);
            me[energyKey] = energy;
            me[startKey] = energy >= max ? 0 : start + points * rate;
        }

        /// <summary>Spends fuel ("Energy") or bounty contracts ("EnergyPvp"); the regeneration clock starts when a
        /// full gauge drops. False (nothing spent) if the player has too few.</summary>
        bool SpendEnergy(Account a, string energyKey, int amount)
        {
            Regen(a);
            int energy = (int)a.Me[energyKey];
            if (energy < amount) return false;
            a.Me[energyKey] = energy - amount;
            Regen(a);
            return true;
        }
    }
}

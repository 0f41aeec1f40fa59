// Stand-in for the game's HTTP server: storage (selling parts and crew), base research and the gacha.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        /// <summary>The gacha's draws; a test may replace it with a seeded one.</summary>
        public Random GachaRandom = new Random();

        void AddStorageRoutes()
        {
            routes["player/inventory/sell_list_str"] = Signed(SellList);
            routes["player/research/get_base_info"] = Signed(ResearchInfo);
            routes["player/research/upgrade_base"] = Signed(UpgradeBase);
            routes["player/gacha/open"] = Signed(OpenGacha);
        }

        /// <summary>Form {token, sellList:[{"Id":"n"},...]}: removes those unequipped items (and their skills) and pays
        /// rarity²·100 credits each (PlayerInventory.GetSellPrice); {"Status":1,"Price":n}.</summary>
        object SellList(Request r)
        {
            JArray list;
            try { list = JArray.Parse(r["sellList"] ?? ""); } catch (Exception) { return Error("Invalid sell list."); }
            var rows = list.Select(o => List(r.Player, "Inventories").Children<JObject>().FirstOrDefault(i => (string)i["Id"] == (string)o["Id"])).ToList();
            if (rows.Count == 0 || rows.Any(i => i == null)) return Error("Item not found.");
            if (rows.Any(i => (int)i["Status"] == 2)) return Error("Equipped items cannot be sold.");
            int price = 0;
            foreach (JObject row in rows.Distinct())
            {
                price += (int)row["ItemRarity"] * (int)row["ItemRarity"] * 100;
                row.Remove();
                foreach (JToken s in List(r.Player, "Skills").Where(s => (long)s["InventoryId"] == (long)row["Id"]).ToList()) s.Remove();
            }
            r.Player.Me["CurrencyIngame"] = (int)r.Player.Me["CurrencyIngame"] + price;
            return new JObject { { "Status", 1 }, { "Price", price } };
        }

        // The research table (data/research.json): per Type (1 credit, 2 mineral, 3 gas) the base capacity, the step
        // per level, the cost per level, the top level, and the user/me keys of the capacity and of the balance paid.
        JArray ResearchLevels(Account a)
        {
            if (a.Data["PlayerResearchBase"] == null)
                a.Data["PlayerResearchBase"] = new JArray(Table("research").Select(t => new JObject { { "Type", t["Type"] }, { "Level", 0 } }));
            return (JArray)a.Data["PlayerResearchBase"];
        }

        /// <summary>Form {token}: the research table and the player's levels, keyed as StorageController reads them.</summary>
        object ResearchInfo(Request r)
        {
            var reply = new JObject { { "Status", 1 } };
            foreach (JObject t in Table("research"))
            {
                string n = (string)t["Name"];
                reply["Base" + n] = t["Base"];
                reply["Max" + n + "ResearchLevel"] = t["MaxLevel"];
                reply[n + "IncreasePerLevel"] = t["IncreasePerLevel"];
                reply[n + "CostPerLevel"] = t["CostPerLevel"];
            }
            reply["PlayerResearchBase"] = ResearchLevels(r.Player).DeepClone();
            return reply;
        }

        /// <summary>Form {token, type}: one level more; pays level·CostPerLevel of that resource and sets the capacity to
        /// Base + level·IncreasePerLevel; {"Status":1,"Level":n}.</summary>
        object UpgradeBase(Request r)
        {
            JObject t = Table("research").Children<JObject>().FirstOrDefault(x => (int)x["Type"] == r.Int("type"));
            if (t == null) return Error("Invalid research type.");
            JObject mine = ResearchLevels(r.Player).Children<JObject>().First(x => (int)x["Type"] == r.Int("type"));
            int level = (int)mine["Level"] + 1, cost = level * (int)t["CostPerLevel"];
            JObject me = r.Player.Me;
            string balance = (string)t["BalanceKey"];
            if (level > (int)t["MaxLevel"]) return Error("This storage is at its maximum level.");
            if ((int)me[balance] < cost) return Error("Not enough " + t["Name"] + ".");
            me[balance] = (int)me[balance] - cost;
            me[(string)t["CapacityKey"]] = (int)t["Base"] + level * (int)t["IncreasePerLevel"];
            mine["Level"] = level;
            return new JObject { { "Status", 1 }, { "Level", level } };
        }

        /// <summary>Form {token, id, isPurchase?}: a purchase pays the box's Price in premium currency; otherwise one owned
        /// box of that id is used up and its Cost paid in credits. Replies with one new inventory row (with Skills) drawn
        /// from the box's Pool.</summary>
        object OpenGacha(Request r)
        {
            JObject box = Row("gacha", r.Int("id"));
            if (box == null || box["Pool"] == null) return Error("Invalid gacha.");
            JObject me = r.Player.Me;
            if (r["isPurchase"] == "1")
            {
                int price = (int)box["Price"];
                if (price <= 0) return Error("This box cannot be bought.");
                if ((int)me["CurrencyPremium"] < price) return Error("Not enough Unobtainium.");
                me["CurrencyPremium"] = (int)me["CurrencyPremium"] - price;
            }
            else
            {
                JObject owned = List(r.Player, "Inventories").Children<JObject>().FirstOrDefault(i => (int)i["ItemId"] == (int)box["Id"]);
                int cost = (int)box["Cost"];
                if (owned == null) return Error("You do not have this box.");
                if ((int)me["CurrencyIngame"] < cost) return Error("Not enough credits.");
                me["CurrencyIngame"] = (int)me["CurrencyIngame"] - cost;
                owned.Remove();
            }
            JArray pool = (JArray)box["Pool"];
            JObject row = (JObject)GiveItem(r.Player, (int)pool[GachaRandom.Next(pool.Count)], 0, 0, 0).DeepClone();
            row["Skills"] = new JArray(List(r.Player, "Skills").Where(s => (long)s["InventoryId"] == (long)row["Id"]).Select(s => s.DeepClone()));
            return row;
        }
    }
}

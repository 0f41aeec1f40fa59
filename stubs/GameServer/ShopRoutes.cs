// Stand-in for the game's HTTP server: the shop endpoints (resource packages for premium currency, storage slots).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        // The packages the client sells (ShopPopupController.PACKAGES): id → premium cost, amount, the field it adds to.
        static readonly Dictionary<string, object[]> packages = new Dictionary<string, object[]>
        {
            { "credits_10k", new object[] { 50, 10000, "CurrencyIngame" } },
            { "credits_75k", new object[] { 250, 75000, "CurrencyIngame" } },
            { "credits_200k", new object[] { 500, 200000, "CurrencyIngame" } },
            { "credits_500k", new object[] { 1000, 500000, "CurrencyIngame" } },
            { "fuel_50", new object[] { 50, 50, "Energy" } },
            { "fuel_120", new object[] { 100, 120, "Energy" } },
            { "bounty_3", new object[] { 50, 3, "EnergyPvp" } },
            { "bounty_7", new object[] { 100, 7, "EnergyPvp" } },
            { "mineral_50", new object[] { 100, 50, "Mineral" } },
            { "mineral_500", new object[] { 750, 500, "Mineral" } },
            { "gas_50", new object[] { 100, 50, "Gas" } },
            { "gas_500", new object[] { 750, 500, "Gas" } },
        };

        // One storage expansion (UtilityShopController, Player.*InventoryMax): 20 slots, +5 a level, 50 premium, 200 at most.
        const int ExpandSlotCost = 50, MaxStorageSlots = 200;


        void AddShopRoutes()
        {
            routes["buycredits"] = Signed(r => BuyPackage(r, "CurrencyIngame"));
            routes["buyfuel"] = Signed(r => BuyPackage(r, "Energy"));
            routes["buybounty"] = Signed(r => BuyPackage(r, "EnergyPvp"));
            routes["buyminerals"] = Signed(r => BuyPackage(r, "Mineral"));
            routes["buygas"] = Signed(r => BuyPackage(r, "Gas"));
            routes["player/inventory/crews/upgrade"] = Signed(r => ExpandStorage(r, "CrewsInventoryLevel"));
            routes["player/inventory/parts/upgrade"] = Signed(r => ExpandStorage(r, "PartsInventoryLevel"));
        }

        /// <summary>Form {token, id}: takes the package's premium cost and adds its amount; {"Status":1}.</summary>
        object BuyPackage(Request r, string field)
        {
            object[] p;
            if (r["id"] == null || !packages.TryGetValue(r["id"], out p) || (string)p[2] != field) return Error("Invalid package.");
            JObject me = r.Player.Me;
            if ((int)me["CurrencyPremium"] < (int)p[0]) return Error("Not enough Unobtainium.");
            if (field == "Energy" || field == "EnergyPvp") Regen(r.Player);
            me["CurrencyPremium"] = (int)me["CurrencyPremium"] - (int)p[0];
            me[field] = (int)me[field] + (int)p[1];
            if (field == "Energy" || field == "EnergyPvp") Regen(r.Player);
            return new JObject { { "Status", 1 } };
        }

        /// <summary>Form {token}: five more slots (one level) for 50 premium currency; {"Status":1,"NewLevel":n}.</summary>
        object ExpandStorage(Request r, string levelKey)
        {
            JObject me = r.Player.Me;
            int level = (int)me[levelKey];
            if (20 + level * 5 >= MaxStorageSlots) return Error("You have reached the storage slot limit.");
            if ((int)me["CurrencyPremium"] < ExpandSlotCost) return Error("You have insufficient unobtainium.");
            me["CurrencyPremium"] = (int)me["CurrencyPremium"] - ExpandSlotCost;
            me[levelKey] = level + 1;
            return new JObject { { "Status", 1 }, { "NewLevel", level + 1 } };
        }
    }
}

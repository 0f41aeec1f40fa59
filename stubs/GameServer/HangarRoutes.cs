// Stand-in for the game's HTTP server: the hangar (loadouts, profile picture, flagship, ship skins) and the power-up
// endpoints (upgrade and evolve items and crew, upgrade ships).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    public partial class StandInServer
    {
        void AddHangarRoutes()
        {
            routes["player/ship/equip_str"] = Signed(EquipShip);
            routes["player/profile"] = Signed(SetProfile);
            routes["player/profile_flagship"] = Signed(SetFlagship);
            routes["player/ship/equipskin"] = Signed(EquipSkin);
            routes["player/ship/unlockskin"] = Signed(UnlockSkin);
            routes["player/equip/enhance_str"] = Signed(r => Enhance(r, false));
            routes["player/ship/enhance_str"] = Signed(r => Enhance(r, true));
            routes["player/equip/evolve_str"] = Signed(Evolve);
        }

        static JObject StatusOk { get { return new JObject { { "Status", 1 } }; } }

        JObject OwnedRow(Account a, string list, long id)
        {
            return List(a, list).Children<JObject>().FirstOrDefault(o => (long)o["Id"] == id);
        }

        /// <summary>Form {token, shipId: player ship, shipInfo:[{"InventoryId":"n","ItemOrder":n,"shipId":n}]}: the
        /// ship's loadout becomes exactly that list (Status 2, ShipId, ItemOrder); what left it goes back to storage.</summary>
        object EquipShip(Request r)
        {
            long ship = r.Long("shipId");
            if (OwnedRow(r.Player, "Ships", ship) == null) return Error("No such ship.");
            JArray info;
            try { info = JArray.Parse(r["shipInfo"] ?? ""); } catch (Exception) { return Error("Invalid equipment list."); }
            var rows = info.Select(o => OwnedRow(r.Player, "Inventories", (long)o["InventoryId"])).ToList();
            if (rows.Any(i => i == null || (int)i["ItemType"] < 1 || (int)i["ItemType"] > 5)) return Error("Item not found.");
            foreach (JObject i in List(r.Player, "Inventories").Children<JObject>().Where(i => (long)i["ShipId"] == ship))
            {
                i["Status"] = 1; i["ShipId"] = 0; i["ItemOrder"] = 0;
            }
            for (int n = 0; n < rows.Count; n++)
            {
                rows[n]["Status"] = 2; rows[n]["ShipId"] = ship; rows[n]["ItemOrder"] = (int)info[n]["ItemOrder"];
            }
            return StatusOk;
        }

        /// <summary>Form {token, profile: crew item id}: the player's picture, a crew member the player has.</summary>
        object SetProfile(Request r)
        {
            if (!List(r.Player, "Inventories").Any(i => (int)i["ItemType"] == 5 && (int)i["ItemId"] == r.Int("profile"))) return Error("You do not have this crew.");
            r.Player.Me["Profile"] = r.Int("profile");
            return StatusOk;
        }

        /// <summary>Form {token, flagship: ship config id}: the player's flagship, a ship the player has.</summary>
        object SetFlagship(Request r)
        {
            if (!List(r.Player, "Ships").Any(s => (int)s["ShipId"] == r.Int("flagship"))) return Error("You do not have this ship.");
            r.Player.Me["Flagship"] = r.Int("flagship");
            return StatusOk;
        }

        /// <summary>Form {token, userShipId, userShipSkinId: a ShipSkins row of that ship, 0 = the default look}.</summary>
        object EquipSkin(Request r)
        {
            JObject ship = OwnedRow(r.Player, "Ships", r.Long("userShipId"));
            JObject skin = OwnedRow(r.Player, "ShipSkins", r.Long("userShipSkinId"));
            if (ship == null || (r.Long("userShipSkinId") != 0 && (skin == null || (long)skin["ShipId"] != (long)ship["Id"]))) return Error("No such style.");
            ship["SkinId"] = skin == null ? 0 : skin["SkinId"];
            return StatusOk;
        }

        /// <summary>Form {token, userShipId, shipSkinId: config skin}: buys a style of that ship for its Credits, Mineral and
        /// Unobtainium (none priced, or 100000+ Unobtainium, is not for sale); {"status":1,"id":new ShipSkins row}.</summary>
        object UnlockSkin(Request r)
        {
            JObject ship = OwnedRow(r.Player, "Ships", r.Long("userShipId"));
            JObject skin = Row("shipskin", r.Long("shipSkinId"));
            if (ship == null || skin == null || (int)skin["ShipId"] != (int)ship["ShipId"]) return Error("No such style.");
            if (List(r.Player, "ShipSkins").Any(s => (long)s["ShipId"] == (long)ship["Id"] && (int)s["SkinId"] == (int)skin["Id"])) return Error("You already have this style.");
            string[][] costs = { new[] { "CurrencyIngame", "Credits" }, new[] { "Mineral", "Mineral" }, new[] { "CurrencyPremium", "Unobtainium" } };
            if (costs.All(c => (int)skin[c[1]] <= 0) || (int)skin["Unobtainium"] >= 100000) return Error("This style is not available.");
            JObject me = r.Player.Me;
            string[] short_ = costs.FirstOrDefault(c => (int)me[c[0]] < (int)skin[c[1]]);
            if (short_ != null) return Error("Not enough " + short_[1] + ".");
            foreach (string[] c in costs) me[c[0]] = (int)me[c[0]] - (int)skin[c[1]];
            long id = NewId();
            List(r.Player, "ShipSkins").Add(new JObject { { "Id", id }, { "UserId", me["Id"] }, { "ShipId", ship["Id"] }, { "SkinId", skin["Id"] } });
            return new JObject { { "status", 1 }, { "id", id } };
        }

        // The item level curve (Level.GetXpByLevel2 / GetLevelByXp2) and the rarity's level cap (rarity table, else 10).
        static int XpOfLevel(int level) { return (level * level - 1) * 100; }
        static int LevelOfXp(int xp) { return Math.Max(1, (int)Math.Floor(Math.Sqrt(xp + 100.0) * 0.1)); }
        int MaxLevel(int rarity) { JObject row = Row("rarity", rarity); return row == null ? 10 : (int)row["MaxLevel"]; }

        /// <summary>The sacrificeList's rows ([{"Id":"n"}]): owned, in storage, not the target, each once; null if any is not.</summary>
        List<JObject> Sacrifices(Request r, long targetId)
        {
            JArray list;
            try { list = JArray.Parse(r["sacrificeList"] ?? ""); } catch (Exception) { return null; }
            var rows = list.Select(o => OwnedRow(r.Player, "Inventories", (long)o["Id"])).ToList();
            if (rows.Count == 0 || rows.Any(i => i == null || (int)i["Status"] == 2 || (long)i["Id"] == targetId) || rows.Distinct().Count() != rows.Count) return null;
            return rows;
        }

        void RemoveSacrifices(Account a, List<JObject> rows)
        {
            foreach (JObject row in rows)
            {
                row.Remove();
                foreach (JToken s in List(a, "Skills").Where(s => (long)s["InventoryId"] == (long)row["Id"]).ToList()) s.Remove();
            }
        }

        /// <summary>player/equip/enhance_str (an item or crew, fed up to 6 parts or crew as the target is) and
        /// player/ship/enhance_str (a ship, fed parts), form {token, targetId, sacrificeList}. Each sacrifice gives
        /// (500·r² + XP of its level)·(1 + 0.1·(r−1))·0.25 XP; the fee is round(level^1.5·10 + 20·rarity²) credits a
        /// sacrifice for items, level·100 for ships. Reply {"TotalXp": XP gained, "TotalCost": fee, "NewLevel": n}.</summary>
        object Enhance(Request r, bool ship)
        {
            long targetId = r.Long("targetId");
            JObject target = OwnedRow(r.Player, ship ? "Ships" : "Inventories", targetId);
            if (target == null || (!ship && (int)target["ItemType"] > 5)) return Error("No such target.");
            int level = (int)target["Level"], rarity = ship ? 0 : (int)target["ItemRarity"], cap = ship ? 50 : MaxLevel(rarity);
            if (level >= cap) return Error("This is already at its maximum level.");
            List<JObject> rows = Sacrifices(r, targetId);
            bool crew = !ship && (int)target["ItemType"] == 5;
            if (rows == null || rows.Count > 6 || rows.Any(i => crew ? (int)i["ItemType"] != 5 : (int)i["ItemType"] > 4)) return Error("Invalid power-up components.");
            if (!ship && rows.Any(i => { int t; JObject item = Item((int)i["ItemId"], out t); return (bool?)item["CanUseForEnhance"] == false; })) return Error("Invalid power-up components.");
            int fee = ship ? level * 100 * rows.Count : (int)Math.Round(Math.Pow(level, 1.5) * 10 + 20 * rarity * rarity) * rows.Count;
            if ((int)r.Player.Me["CurrencyIngame"] < fee) return Error("Not enough credits.");
            double gain = 0;
            foreach (JObject i in rows)
            {
                int ir = (int)i["ItemRarity"];
                gain += (500.0 * ir * ir + XpOfLevel((int)i["Level"])) * (ir > 1 ? 1 + (ir - 1) * 0.1 : 1) * 0.25;
            }
            int xp = (int)target["Xp"] + (int)Math.Floor(gain);
            int newLevel = Math.Min(cap, Math.Max(level, LevelOfXp(xp)));
            RemoveSacrifices(r.Player, rows);
            r.Player.Me["CurrencyIngame"] = (int)r.Player.Me["CurrencyIngame"] - fee;
            target["Xp"] = xp;
            target["Level"] = newLevel;
            return new JObject { { "TotalXp", (int)Math.Floor(gain) }, { "TotalCost", fee }, { "NewLevel", newLevel } };
        }

        /// <summary>Form {token, targetId, sacrificeList}: a part or crew member at its level cap whose item has an EvolveTo
        /// goes up one rarity (parts below 5, crew below 7) and back to level 1. A part takes one material of set 701 a
        /// rarity above it; a crew member takes as many crew of its rarity as that rarity. Fee (r+1)³·200 credits and
        /// (r+1)³·5 mineral. Reply {"EvolveId": the evolved inventory id}.</summary>
        object Evolve(Request r)
        {
            long targetId = r.Long("targetId");
            JObject target = OwnedRow(r.Player, "Inventories", targetId);
            int type;
            JObject item = target == null ? null : Item((int)target["ItemId"], out type);
            if (item == null || (int)target["ItemType"] > 5) return Error("No such target.");
            bool crew = (int)target["ItemType"] == 5;
            int rarity = (int)target["ItemRarity"];
            if ((int)target["Level"] < MaxLevel(rarity) || ((int?)item["EvolveTo"] ?? 0) == 0 || rarity >= (crew ? 7 : 5)) return Error("This cannot evolve yet.");
            List<JObject> rows = Sacrifices(r, targetId);
            Func<JObject, bool> fits = i =>
            {
                int t;
                JObject it = Item((int)i["ItemId"], out t);
                return crew ? t == 5 && (int)i["ItemRarity"] == rarity : (int?)it["SetId"] == 701 && (int)it["Rarity"] == rarity + 1;
            };
            if (rows == null || rows.Count != (crew ? rarity : 1) || !rows.All(fits)) return Error("Invalid evolve components.");
            int step = (rarity + 1) * (rarity + 1) * (rarity + 1);
            JObject me = r.Player.Me;
            if ((int)me["CurrencyIngame"] < step * 200 || (int)me["Mineral"] < step * 5) return Error("Not enough credits or mineral.");
            RemoveSacrifices(r.Player, rows);
            me["CurrencyIngame"] = (int)me["CurrencyIngame"] - step * 200;
            me["Mineral"] = (int)me["Mineral"] - step * 5;
            target["ItemRarity"] = rarity + 1;
            Unlock(r.Player, target);
            target["Level"] = 1;
            target["Xp"] = 0;
            return new JObject { { "EvolveId", targetId } };
        }
    }
}

/*
 * Builds an opponent fleet for combat from server JSON: player summary fields plus one ShipCombat
 * for each entry in the Ships array. Each ship's static data comes from the Ship config table,
 * which is cached in a static field shared by all instances. Parts, when present, are handed to
 * CombatState.SetParts. init appends to ships, so calling it twice on one instance duplicates
 * every ship.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerCombatFleet {
    public string key;
    public long userId;
    public string name;
    public string guildName;
    public int profile;
    public int level;
    public int pvpPoint;
    public int combatPoint;
    public int winStreak;
    public List<ShipCombat> ships = new List<ShipCombat>();

    /// <summary>
    /// Loaded on the first init call and never reloaded after that.
    /// </summary>
    static Hashtable configShip;

    public PlayerCombatFleet() {
        
    }

    public void init(SimpleJSON.JSONNode json) {
        if (configShip == null) {
            configShip = GameState.configs["Ship"] as Hashtable;
        }
        if (json["Key"] != null)
            this.key = (string)json["Key"];
        if (json["UserId"] != null)
            this.userId = json["UserId"].AsLong;
        if (json["Name"] != null)
            this.name = (string)json["Name"];
        if (json["GuildName"] != null)
            this.guildName = (string)json["GuildName"];
        if (json["Profile"] != null)
            this.profile = json["Profile"].AsInt;
        if (json["Level"] != null)
            this.level = json["Level"].AsInt;
        if (json["PvpPoint"] != null)
            this.pvpPoint = json["PvpPoint"].AsInt;
        if (json["CombatPoint"] != null)
            this.combatPoint = json["CombatPoint"].AsInt;
        if (json["WinStreak"] != null)
            this.winStreak = json["WinStreak"].AsInt;

        SimpleJSON.JSONArray jsonShips = json["Ships"] as SimpleJSON.JSONArray;
        foreach (SimpleJSON.JSONNode jsonShip in jsonShips) {
            ShipCombat ship = new ShipCombat();
            ship.id = jsonShip["PlayerShipId"].AsLong;
            ship.level = jsonShip["Level"].AsInt;
            ship.row = jsonShip["Row"].AsInt;
            ship.col = jsonShip["Col"].AsInt;
            int shipId = jsonShip["ShipId"].AsInt;
            // A ShipId missing from the config still adds a ship to the list, but with ship,
            // shipclass and skin left unset.
            if (configShip.ContainsKey(shipId)) {
                ship.ship = configShip[shipId] as Ship;
                ship.shipclass = ship.ship.shipClass;
				if(jsonShip["SkinId"] != null){
					ship.skinId = jsonShip["SkinId"].AsInt;
					// A skin is used only when SkinId is positive and listed in the ship's own
					// skinList. Otherwise skin stays unset while skinId keeps the value read.
					if(ship.ship != null && ship.skinId > 0 && ship.ship.skinList.ContainsKey(ship.skinId)){
						ship.skin = ship.ship.skinList[ship.skinId];
					} 
				}
            }

            SimpleJSON.JSONArray jsonParts = jsonShip["Parts"] as SimpleJSON.JSONArray;
            if (jsonParts != null) {
                CombatState.SetParts(jsonParts, ship);
            }

            ships.Add(ship);
        }
    }
}

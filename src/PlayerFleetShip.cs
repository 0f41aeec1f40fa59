/*
 * Places one ship in a fleet at a row and column, linked by fleet id and ship id. init copies only
 * the keys present in the JSON and never sets the ship reference.
 */
using UnityEngine;

public class PlayerFleetShip {
    public long id;
    public long fleetId;
    public long shipId;
    public int row;
    public int col;
    public PlayerShip ship;
    
    public PlayerFleetShip()
    {
        
    }
    
    public long Id()
    {
        return this.id;
    }

    public void init(SimpleJSON.JSONNode json)
    {
        if (json["Id"] != null)
            this.id = json["Id"].AsLong;
        if (json["ShipId"] != null)
            this.shipId = json["ShipId"].AsLong;
        if (json["FleetId"] != null)
            this.fleetId = json["FleetId"].AsLong;
        if (json["Row"] != null)
            this.row = json["Row"].AsInt;
        if (json["Col"] != null)
            this.col = json["Col"].AsInt;
    }
}

/*
 * Holds one fleet's id and name from JSON. init reads only those two keys, so ships and list stay
 * empty and player, status and level keep their defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerFleet
{
    public long id;
    public string name;
    public Player player;
    public int status;
    public int level;
    public List<PlayerShip> ships;
    public List<PlayerFleetShip> list;

    public PlayerFleet()
    {
        ships = new List<PlayerShip>();
        list = new List<PlayerFleetShip>();
    }
    
    public long Id()
    {
        return this.id;
    }

    public void init(SimpleJSON.JSONNode json)
    {
        if (json["Id"] != null)
            this.id = json["Id"].AsLong;
        if (json["FleetName"] != null)
            this.name = (string)json["FleetName"];
    }
}

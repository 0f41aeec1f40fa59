/*
 * Describes a map area read from JSON: id, name, minimum level and a position, plus a stages list
 * that starts empty and is not filled by init.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using static Utils;

public class Area
{
    public int id;
    public string name;
    public int minLevel;
    public int posX;
    public int posY;
    public string spriteName;
    public List<Stage> stages = new List<Stage>();
    public int Id ()
	{
        return id; 
    }
	public void init(JSONNode json)
	{
		if (json["Id"] != null) {
			id = json["Id"].AsInt;
			// The sprite name follows the id, e.g. Id 3 gives area_3; with no Id key it stays
			// null.
			this.spriteName =  "area_"+this.id.ToString();
		}
		if (json["Name"] != null) {
			name = (string)json["Name"];
		}
		if (json["MinLevel"] != null) {
			minLevel = json["MinLevel"].AsInt;
		}
        if (json["PosX"] != null)
        {
            posX = json["PosX"].AsInt;
        }
        if (json["PosY"] != null)
        {
            posY = json["PosY"].AsInt;
        }
    }
}

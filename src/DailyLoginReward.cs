/*
 * One daily login reward read from JSON.
 */
using System;
using SimpleJSON;
using UnityEngine;
using static Utils;

public class DailyLoginReward
{
    public int id;
	public string type;
	public int itemId;
	public int qty;
    
    public int Id ()
	{
        return id; 
    }
	public void init(JSONNode json)
	{
		// Id, Type and Qty are read with no presence check; only ItemId falls back to 0 when
		// absent.
		id = json["Id"].AsInt;
		type = json["Type"].Value;
		itemId = json["ItemId"] == null ? 0 : json["ItemId"].AsInt;
		qty = json["Qty"].AsInt;
	}
}

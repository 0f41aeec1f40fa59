/*
 * Plain data record of one PvP opponent, with their fleet as a ShipCombat list.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class PvpMatchup
{
	public string key;
	public long userId;
	public long fleetId;
	public string name;
	public int profile;
	public int level;
	public int status;
	public List<ShipCombat> fleet = new List<ShipCombat>();
	
	
}

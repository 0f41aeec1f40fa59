/*
 * Data record for one powerup: identity, type, level, xp, flags, display names, rarity and a stat
 * dictionary, plus a link to its icon on the enhancement screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PowerupObject : ScriptableObject
{
	public long id;
	public int type;
	public int level;
	public int xp;
	public bool enabled = true;
	public bool equipped = false;
	public string itemName;
	public string iconName;
	public int rarity;
	public Dictionary<string,string> stats;

	//Used for enhancement screen
	public PowerupInventoryItemIcon enhanceInventoryItemIcon;

	/// <summary>
	/// Defaults are level 1 and enabled true. Everything else is zero, empty or false, and stats
	/// starts as an empty dictionary.
	/// </summary>
	public PowerupObject()
	{
		id = 0;
		type = 0;
		level = 1;
		xp = 0;
		enabled = true;
		equipped = false;
		itemName = string.Empty;
		iconName = string.Empty;
		rarity = 0;
		stats = new Dictionary<string, string>();
	}

	public void Init(long id, int type, int level, int xp, string itemName, string iconName, int rarity = 0, bool enabled = true, bool equipped = false)
	{
		this.id = id;
		this.type = type;
		this.level = level;
		this.xp = xp;
		this.enabled = enabled;
		this.equipped = equipped;
		this.itemName = itemName;
		this.iconName = iconName;
		this.rarity = rarity;
	}

	/// <summary>
	/// Use this factory instead of new, since ScriptableObject instances come from CreateInstance.
	/// Init overwrites every field except stats and the icon link.
	/// </summary>
	public static PowerupObject CreateInstance( long id, int type, int level, int xp, string itemName, string iconName, int rarity = 0, bool enabled = true, bool equipped = false)
	{
		PowerupObject instance = ScriptableObject.CreateInstance<PowerupObject>();
		instance.Init( id, type, level, xp, itemName, iconName, rarity, enabled, equipped);
		return instance;
	}
}

/*
 * Static template for a ship type, filled from JSON by init with costs, prefabs, lore, and base
 * and per-level stats. PlayerShip reads the base and level values to build its stats. init does
 * not set shipClass, special, texture or skinList, which stay at their defaults unless assigned
 * elsewhere.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using LocalizationPackage;

public class Ship 
{
	public int id;
	public string shipName;
	/// <summary>
	/// Raw class id read from the "ShipClass" key; init does not resolve the shipClass object.
	/// </summary>
	public int shipClassId;
	public string shipPrefab;
	public string shipPrefabSimple;
	public string shipIcon;
	public string faction;
	public string manufacturer;
	public string lore;
	public bool forSale;
	public bool isLocked;
	public string lockReason;
	public int credits;
	public int unobtainium;
	public int unlockUnobtainium;
	public int mineral;
	public int gas;
	public int skillUlti;
	public Skill special;
	public string enginePrefab;
	public string weaponRotateSfx;
	public float explosiveForce;

	public string textureBody;
	public string textureWeapon;

	public float baseHp;
	public float baseCritical;
	public float baseArmor;
	public float baseResist;
	public float baseSpeed;
	/// <summary>
	/// PlayerShip reports this as Power, adding levelCharge times the level.
	/// </summary>
	public float baseCharge;
	public float baseEvasion;

	public float levelHp;
	public float levelArmor;
	public float levelResist;
	public float levelCharge;
	
	public Texture2D texture;
	public ShipClass shipClass;

	public Dictionary<int, ShipSkin> skinList = new Dictionary<int, ShipSkin>();	
	
	// Constructor
	public Ship(){}
	
	// Access the Id field
	public int Id()
	{
		return id;
	}
	
	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		if(json["Id"] != null){id = json["Id"].AsInt;}
		if(json["ShipName"] != null){shipName =  (string)json["ShipName"];}
		if(json["ShipClass"] != null){shipClassId = json["ShipClass"].AsInt;}
		// Derives the simplified prefab name with a suffix, so "Raider" gives "RaiderSimple".
		if(json["ShipPrefab"] != null){shipPrefab = (string)json["ShipPrefab"];shipPrefabSimple = shipPrefab+"Simple";}
		if(json["Manufacturer"] != null){manufacturer = (string)json["Manufacturer"];}
		if(json["Faction"] != null){faction = (string)json["Faction"];}
		if(json["Lore"] != null){lore = (string)json["Lore"];}
		if(json["Credits"] != null){credits = json["Credits"].AsInt;}
		if(json["Unobtainium"] != null){unobtainium = json["Unobtainium"].AsInt;}	
		if(json["UnlockUnobtainium"] != null){unlockUnobtainium = json["UnlockUnobtainium"].AsInt;}
		if(json["Mineral"] != null){mineral = json["Mineral"].AsInt;}
		if(json["Gas"] != null){gas = json["Gas"].AsInt;}
		// Accepts a number, where nonzero means true and 0 means false, or the literal text
		// "true". The text check runs second, so it can set true after the numeric read.
		if(json["ForSale"] != null){int b = json["ForSale"].AsInt; forSale = Convert.ToBoolean(b);
		string forSaleText = (string)json["ForSale"];if(forSaleText == "true"){forSale = true;}}
		if(json["IsLocked"] != null){int b = json["IsLocked"].AsInt; isLocked = Convert.ToBoolean(b);
		string isLockedText = (string)json["IsLocked"];if(isLockedText == "true"){isLocked = true;}}
		if(json["LockReason"] != null){lockReason = (string)json["LockReason"];}
		if(json["SkillUlti"] != null){skillUlti = json["SkillUlti"].AsInt;}
		if(json["EnginePrefab"] != null){enginePrefab = (string)json["EnginePrefab"];}
		if(json["WeaponRotateSfx"] != null){weaponRotateSfx = (string)json["WeaponRotateSfx"];}
		if(json["ExplosiveForce"] != null){explosiveForce = json["ExplosiveForce"].AsFloat;}
		
		if(json["TextureBody"] != null){textureBody = (string)json["TextureBody"];}
		if(json["TextureWeapon"] != null){textureWeapon = (string)json["TextureWeapon"];}
		
		if(json["BaseHp"] != null){baseHp = json["BaseHp"].AsFloat;}
		if(json["BaseCritical"] != null){baseCritical = json["BaseCritical"].AsFloat;}
		if(json["BaseArmor"] != null){baseArmor = json["BaseArmor"].AsFloat;}
		if(json["BaseResist"] != null){baseResist = json["BaseResist"].AsFloat;}
		if(json["BaseSpeed"] != null){baseSpeed = json["BaseSpeed"].AsFloat;}
		if(json["BaseCharge"] != null){baseCharge = json["BaseCharge"].AsFloat;}
		if(json["BaseEvasion"] != null){baseEvasion = json["BaseEvasion"].AsFloat;}
		
		if(json["LevelHp"] != null){levelHp = json["LevelHp"].AsFloat;}
		if(json["LevelArmor"] != null){levelArmor = json["LevelArmor"].AsFloat;}
		if(json["LevelResist"] != null){levelResist = json["LevelResist"].AsFloat;}
		if(json["LevelCharge"] != null){levelCharge = json["LevelCharge"].AsFloat;}
	}
	
	public string translatedName() {	
		string name = this.shipName;
		
		string sheet = "Ships and Specials"; 
		// The key is "SHIP" plus the id in the "Ships and Specials" sheet, so id 12 gives
		// "SHIP12". shipName is passed to Language.Get as the third argument.
		string key = "SHIP" + this.id;
		
		if ( key != "" && sheet != "") {
			name = Language.Get(key, sheet, shipName );
		}
		
		return name;
	}
}

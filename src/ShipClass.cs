/*
 * Ship class definitions: the Class enum of server ids, a grouping of classes into five ShipTypes,
 * and per-class slot counts and stat modifiers read from JSON. GetShipType maps the id to a type.
 * The translated-name methods build localization keys from the class or the type, then call
 * Language.Get on the "Ships and Specials" sheet.
 */
using UnityEngine;
using System;
using SimpleJSON;
using LocalizationPackage;

public class ShipClass 
{
	/// <summary>
	/// Values match the id read from ShipClassId; GetShipType and translatedName switch on this id
	/// cast to Class.
	/// </summary>
	public enum Class{
		Dreadnought = 1, //Tank
		Battleship = 2, //Heavy
		Cruiser = 3, //Medium
		Frigate = 4, //Tactical
		Corvette = 5, //Light
		Destroyer = 6,
		Carrier = 7,
		Mech = 8, //Light
		StarBase = 9,
		SupportFrigate = 10, //Tactical
		BattleCruiser = 11,
	}
	public enum ShipClassID { Transport = 13, TransportCloaked = 14 } // server ShipClassId values past Class and Data.ShipClass.Fighter
	
	/// <summary>
	/// A coarser grouping used for type names and descriptions.
	/// </summary>
	public enum ShipType
	{
		Light = 1,
		Medium = 2,
		Heavy = 3,
		Tank = 4,
		Tactical = 5
	}
	public int id;
	public string name;
	public string spriteName;
	public string description;
	
	public int slotWeapon;
	public int slotArmor;
	public int slotShield;
	public int slotEngine;
	public int slotCrew;

	public float modHp;
	public float modDamage;
	public int modRange;
	public float modArmor;
	public float modResist;
	public float modSpeed;
	public float modOutput;
	public int modCapacity;
	public float modEvasion;
	public float modCritical;
	
	// Constructor
	public ShipClass(){}
	
	// Access the Id field
	public int Id()
	{
		return id;
	}
	
	/// <summary>
	/// Maps each Class to a type. Any other id, such as Transport at 13, falls through to Medium.
	/// </summary>
	public ShipType GetShipType()
	{
		switch((Class)id)
	    {
		case Class.Corvette:
		case Class.Mech:
			return ShipType.Light;
		case Class.Cruiser:
		case Class.Destroyer:
			return ShipType.Medium;
		case Class.Battleship:
		case Class.BattleCruiser:
				return ShipType.Heavy;
		case Class.Frigate:
		case Class.SupportFrigate:
			return ShipType.Tactical;
		case Class.Dreadnought:
		case Class.Carrier:
		case Class.StarBase:
			return ShipType.Tank;
		default:
			return ShipType.Medium;
		}
	}
	
	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		// The id comes from the "ShipClassId" key, not from "Id".
		if(json["ShipClassId"] != null){id = json["ShipClassId"].AsInt;}
		// spriteName is the lowercased class name with a prefix, so "Cruiser" gives
		// "class_cruiser" and "Star Base" gives "class_star base".
		if(json["ClassName"] != null){name = (string)json["ClassName"];spriteName = "class_"+name.ToLower();}
		if(json["ClassDescription"] != null){description = (string)json["ClassDescription"];}
		if(json["SlotWeapon"] != null){slotWeapon = json["SlotWeapon"].AsInt;}
		if(json["SlotArmor"] != null){slotArmor = json["SlotArmor"].AsInt;}
		if(json["SlotShield"] != null){slotShield = json["SlotShield"].AsInt;}
		if(json["SlotEngine"] != null){slotEngine = json["SlotEngine"].AsInt;}
		if(json["SlotCrew"] != null){slotCrew = json["SlotCrew"].AsInt;}
		
		if(json["ModHp"] != null){modHp = json["ModHp"].AsFloat;}
		if(json["ModDamage"] != null){modDamage = json["ModDamage"].AsFloat;}
		if(json["ModRange"] != null){modRange = json["ModRange"].AsInt;}
		if(json["ModArmor"] != null){modArmor = json["ModArmor"].AsFloat;}
		if(json["ModResist"] != null){modResist = json["ModResist"].AsFloat;}
		if(json["ModSpeed"] != null){modSpeed = json["ModSpeed"].AsFloat;}
		if(json["ModOutput"] != null){modOutput = json["ModOutput"].AsFloat;}
		if(json["ModCapacity"] != null){modCapacity = json["ModCapacity"].AsInt;}
		if(json["ModEvasion"] != null){modEvasion = json["ModEvasion"].AsFloat;}
		if(json["ModCritical"] != null){modCritical = json["ModCritical"].AsFloat;}
	}
	
	public string translatedName() {	
		string name = this.name;
		
		string sheet = "Ships and Specials"; 
		string shipclass = string.Empty;
		
		// Keys are the English class names, with two-word classes spaced, so id 9 gives "Star
		// Base". Ids outside Class leave the key empty, and the stored name is returned
		// untranslated.
		switch((Class)id)
		{
		case Class.Dreadnought:
			shipclass = "Dreadnought";
			break;
			
		case Class.Battleship:
			shipclass = "Battleship";
			break;
			
		case Class.Cruiser:
			shipclass = "Cruiser";
			break;
			
		case Class.Frigate:
			shipclass = "Frigate";
			break;
			
		case Class.Corvette:
			shipclass = "Corvette";
			break;
			
		case Class.Destroyer:
			shipclass = "Destroyer";
			break;
			
		case Class.Carrier:
			shipclass = "Carrier";
			break;
			
		case Class.Mech:
			shipclass = "Mech";
			break;
			
		case Class.StarBase:
			shipclass = "Star Base";
			break;
			
		case Class.SupportFrigate:
			shipclass = "Support Frigate";
			break;
			
		case Class.BattleCruiser:
			shipclass = "Battle Cruiser";
			break;
		}
		
		if ( shipclass != string.Empty ) {
			name = Language.Get(shipclass, sheet, this.name );
		}
		
		return name;
	}
	
	public string translatedShipTypeName() {	
		string name = this.name;
		
		string sheet = "Ships and Specials"; 
		string shipType = string.Empty;
		// GetShipType always returns one of these five types, so a key is always set and
		// Language.Get is always called.
		switch(GetShipType())
		{
		case ShipType.Light:
			shipType = "Light";
			break;
			
		case ShipType.Medium:
			shipType = "Medium";
			break;
			
		case ShipType.Heavy:
			shipType = "Heavy";
			break;
			
		case ShipType.Tactical:
			shipType = "Tactical";
			break;
			
		case ShipType.Tank:
			shipType = "Tank";
			break;
		}
		
		if ( shipType != string.Empty ) {
			name = Language.Get(shipType, sheet, this.name );
		}
		
		return name;
	}
	
	public string translatedShipTypeDesc() {	
		string name = this.name;
		
		string sheet = "Ships and Specials"; 
		// Uses the same mapping as translatedShipTypeName with a "_Desc" suffix, so a Corvette
		// gives "Light_Desc". The stored class name is passed to Language.Get as the third
		// argument.
		string shipDesc = string.Empty;
		switch(GetShipType())
		{
		case ShipType.Light:
			shipDesc = "Light_Desc";
			break;
			
		case ShipType.Medium:
			shipDesc = "Medium_Desc";
			break;
			
		case ShipType.Heavy:
			shipDesc = "Heavy_Desc";
			break;
			
		case ShipType.Tactical:
			shipDesc = "Tactical_Desc";
			break;
			
		case ShipType.Tank:
			shipDesc = "Tank_Desc";
			break;
		}
		
		if ( shipDesc != string.Empty ) {
			name = Language.Get(shipDesc, sheet, this.name );
		}
		
		return name;
	}
}

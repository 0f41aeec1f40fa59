/*
 * Item is the base for equipment, crew and other inventory entries loaded from JSON. init fills
 * the shared fields, defaulting description to empty and both equip flags to true; subclasses call
 * it first, then read their own keys. translatedName and translatedDescription pick a lookup key
 * and table from type and pass them to LocalizationPackage.Language.Get, and a description may
 * carry format arguments after a | separator.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using static Utils;

public class Item
{
    public enum Type {
        Weapon = 1, 
        Armor = 2, 
        Shield = 3, 
        Engine = 4, 
        Crew = 5, 
		Gacha = 6, 
		Misc = 7,
		Credit = 100, 
		Mineral = 101, 
		/// <summary>
		/// Aliases share the values above, so Type.WEAPON equals Type.Weapon, and ITEM equals Misc.
		/// </summary>
		WEAPON = Weapon, ARMOR = Armor, SHIELD = Shield, ENGINE = Engine, CREW = Crew, GACHA = Gacha, ITEM = Misc, // aliases
    }

    public int id { get; private set; }
    public string name { get; private set; }
    public string description { get; private set; }
    public string iconName { get; private set; }
    public int type { get; private set; }
    public int price { get; private set; }
    public int cost { get; private set; }
    public int evolveTo { get; private set; }
	public int setId { get; private set; }

	public bool canEquip { get; private set; }
	public bool canUseForEnhance { get; private set; }
    /// <summary>
    /// Set equal to iconName by init; subclasses may rewrite it, as Crew does.
    /// </summary>
    public string iconNameThumb;
    public TextureType textureType;
    
    public int level;
    public int rarity;

    public List<Skill> skills = new List<Skill>();

    public int Id ()
	{
        return id; 
    }

	/// <summary>
	/// Maps rarity 1 to 1.0 and adds 0.2 per step, e.g. 3 gives 1.4 and 0 gives 0.8.
	/// </summary>
	public float rarityLevel(float r) {
		return (1 + (r - 1) * 0.2f);
	}
	
    public void init(JSONNode json)
	{
        // Set before any key is read so every loaded item has a texture type; Crew replaces it
        // after this returns.
        this.textureType = TextureType.Equipment;
        if (json["Id"] != null)
		{
			id = json["Id"].AsInt;
		}
        if (json["Name"] != null)
		{
			name = (string)json["Name"];
		}
        if (json["Description"] != null)
        {
            this.description = (string)json["Description"];
        }
        else
        {
            // Kept non-null so translatedDescription can split it without a null check.
            this.description = string.Empty;
        }
        if (json["IconName"] != null)
        {
            this.iconNameThumb = this.iconName = (string)json["IconName"];
        }
        if (json["Type"] != null)
        {
            this.type = json["Type"].AsInt;
        }
        if (json["Price"] != null)
		{
			price = json["Price"].AsInt;
		}
        if (json["Level"] != null) {
			this.level = json["Level"].AsInt;
		}
		if (json["Cost"] != null) {
			this.cost = json["Cost"].AsInt;
		}
        if (json["Rarity"] != null) {
			this.rarity = json["Rarity"].AsInt;
		}
		if (json["EvolveTo"] != null) {
			this.evolveTo = json["EvolveTo"].AsInt;
		}
		if (json["SetId"] != null) {
			this.setId = json["SetId"].AsInt;
		}
		// Both flags reset to true on each call, so reloading an object from JSON without the key
		// does not keep an earlier false.
		this.canEquip = true;
		if(json["CanEquip"] != null) // default to true
		{
			this.canEquip = json["CanEquip"].AsBool;
		}    
		this.canUseForEnhance = true;
		if(json["CanUseForEnhance"] != null) // default to true
		{
			this.canUseForEnhance = json["CanUseForEnhance"].AsBool;
		}
    }

	public string translatedName() {
		string localName = this.name;
		string table = string.Empty;
		string lookupKey = string.Empty;
		// Misc, Credit and Mineral have no case, so the key stays empty and the raw name is
		// returned unchanged.
		switch(this.type) {
		case (int)Item.Type.Weapon:
			lookupKey = "WEAPON"+this.id;
			table = "Weapons";
			break;
		case (int)Item.Type.Armor:
			lookupKey = "ITEM"+this.id;
			table = "Parts";
			break;
		case (int)Item.Type.Shield:
			lookupKey = "ITEM"+this.id;
			table = "Parts";
			break;
		case (int)Item.Type.Engine:
			lookupKey = "ITEM"+this.id;
			table = "Parts";
			break;
		case (int)Item.Type.Crew:
			lookupKey = "CREW"+this.id;
			table = "Crew";
			break;
		case (int)Item.Type.Gacha:
			lookupKey = "ITEM"+this.id;
			table = "Gacha";
			break;    
		}
		if (lookupKey != string.Empty && table != string.Empty) {
			localName = LocalizationPackage.Language.Get(lookupKey, table, this.name);
		}
		return localName;
	}

	public string translatedDescription() {
		string localDescription = this.description;
		string table = string.Empty;
		string lookupKey = string.Empty;

		// Text before the first | is the base text; the text after it is split on backticks into
		// format arguments, e.g. KEY|10`20 gives base KEY and args 10 and 20 for {0} and {1}. Any
		// further | sections are dropped.
		string[] splitString = this.description.Split('|');
		string baseText = splitString[0];
		string sArgsString = string.Empty;
		string[] args = null;

		if(splitString.Length > 1) {
			sArgsString = splitString[1];
			args = sArgsString.Split('`');
		}

		switch(this.type) {
		case (int)Item.Type.Weapon:
		case (int)Item.Type.Armor:
		case (int)Item.Type.Shield:
		case (int)Item.Type.Engine:
			lookupKey = baseText;
			table = "Parts";
			break;
		case (int)Item.Type.Crew:
			lookupKey = "CREW"+this.id+"_DESC";
			table = "Crew";
			break;
		case (int)Item.Type.Gacha:
			lookupKey = "ITEM"+this.id+"_DESC";
			table = "Gacha";
			break;    
		}
		if (lookupKey != string.Empty && table != string.Empty) {
			localDescription = LocalizationPackage.Language.Get(lookupKey, table, baseText);
		}

		if(args!=null){
			try{
				// A format failure, such as a placeholder index with no matching argument, is
				// logged and the unformatted localized text is returned.
				localDescription = string.Format(localDescription, args);
			}catch(Exception ex){
				Debug.LogError(ex);
			}
		}
		return localDescription;
	}
	    
}

/*
 * Plain data holders used alongside ShipCombat. ShipEquip copies an inventory item's skill effects
 * into its own list with cooldowns cleared, and ShipCombat.UpdateCooldown counts its
 * turnsRequiredForCooldown down each turn. ShipSkin fills itself from a SimpleJSON node, and
 * ShipSpecialData carries a special's timing, scaling and targeting settings without any logic.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class ShipEquip {
	public int							damageFinal;
	public int 							rarity;
	public int							level;
	public int 							type;
	public int							itemOrder;
	public Weapon 						weapon;
	/// <summary>
	/// Filled by AddEffects in item, skill and effect order. Unlike ShipCombat, it keeps all
	/// triggers in one list.
	/// </summary>
	public List<CombatEffect>			effects;
	
	public bool							isSpecial = false;
	public bool							isSelectedForActivation = false;
	/// <summary>
	/// Lowered by one per turn in ShipCombat.UpdateCooldown, never below zero.
	/// </summary>
	public int							turnsRequiredForCooldown = 0;

	public ShipEquip() : base() {
		effects = new List<CombatEffect> ();

	}

	public void AddEffects(PlayerInventory p) {
		int i = p.skills.Count;
		
		for(int j = 0; j < i; j++) {
			PlayerInventorySkill el = p.skills[j];
			
			if(el.effects != null) {
				// Reads el.skill.name, so any skill carrying effects must have its skill set.
				Utils.DebugLog("have WEAPON skill effect " + el.skill.name + " " + el.effects.Count.ToString());
				for(int k = 0; k < el.effects.Count; k++){
					CombatEffect ce = new CombatEffect();
					ce.init(el.effects[k]);
					ce.item = p.item;
					ce.skill = el.skill;
					ce.effectCooldown = 0;	// skills should initially be usable
					ce.effectCooldownInSeconds = 0f; // skills should initially be usable
					effects.Add(ce);
				}
			}
		}
	}
}

public class ShipSkin {
	public int id;
	public int shipId;
	public string name;
	public string body;
	public string weapon;
	public string icon;
	public int credits;
	public int unobtainium;
	public int mineral;

	public ShipSkin(){

	}
	
	public int Id() {
		return id;
	}

	/// <summary>
	/// Each field is set only when its key is present in the node, so absent keys leave the current
	/// value unchanged. Numbers go through AsInt and text through the string cast.
	/// </summary>
	public void init(JSONNode json) {
		if(json["Id"] != null){ id = json["Id"].AsInt;}
		if(json["ShipId"] != null){ shipId = json["ShipId"].AsInt;}
		if(json["Name"] != null){ name =  (string) json["Name"];}
		if(json["Body"] != null){ body =  (string) json["Body"];}
		if(json["Weapon"] != null){ weapon =  (string) json["Weapon"];}
		if(json["Icon"] != null){ icon =  (string) json["Icon"];}
		if(json["Credits"] != null){ credits = json["Credits"].AsInt;}
		if(json["Unobtainium"] != null){ unobtainium = json["Unobtainium"].AsInt;}
		if(json["Mineral"] != null){ mineral = json["Mineral"].AsInt;}
	}
}

public class ShipSpecialData {
	
	public int 						skillID;
	public float 					castTime;
	public float 					cooldownTime;
	public int						dmgType;

	public float					baseValue;
	public float					multiplierValue;

	public ShipSpecialMultiplierType multiplierType;
	public enum ShipSpecialMultiplierType {NONE, PHYSICAL_DAMAGE, ENERGY_DAMAGE, EXPLOSIVE_DAMAGE, POWER, MAX_HP, CURRENT_HP, MAX_SHIELD, CURRENT_SHIELD};
	
	public bool						requiresTargetting;
	public bool 					canPickAnyTarget;
	public bool 					defaultTargetLowestHp;
	
	public ShipSpecialData() : base() {
		
	}
}

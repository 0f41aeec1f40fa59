/*
 * A player's ship, with stats derived from its Ship template and its equipped inventory. init
 * reads only the scalar JSON fields; ship, shipclass and skin are assigned elsewhere, and GetStats
 * and GetStatsVal read ship, so it must be set before they are called. CombineInventoryStats walks
 * GameState.me.inventory and rebuilds invstats from the items fitted to this ship and their
 * stat-trigger skill effects, combined with the ship stats the caller passes in.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class PlayerShip
{
	public Ship ship;
	public ShipClass shipclass;
	public ShipSkin skin;
	
	public long id;
	public long shipSkinId;
	public int skinId;
	public int shipId;
	public int xp;
	public int level;
	public int status;
	public int row;
	public int col;
	public string note;
	
	//Stats affected by Inventory
	public Dictionary<string,float> invstats = new Dictionary<string, float>();
	/// <summary>
	/// Scratch list of the stat-trigger effects gathered during CombineInventoryStats.
	/// </summary>
	List<SkillEffect> effectStats = new List<SkillEffect>();
	
	// Constructor
	public PlayerShip(){}
	
	// Access the Id field
	public long Id()
	{
		return id;
	}
	
	/// <summary>
	/// Uses the skin icon first, then the ship prefab name, and returns an empty string when both
	/// skin and ship are null.
	/// </summary>
	public string Icon
	{
		get
		{
			if(skin != null){
				return skin.icon;
			}else if (ship != null){
				return ship.shipPrefab;
			}
			return string.Empty;
		}
	}
	
	// Initialize the fields with the data from the given SimpleJSON.JSONNode
	public void init(JSONNode json)
	{
		if(json["Id"] != null){id = json["Id"].AsLong;}
		if(json["ShipId"] != null){shipId = json["ShipId"].AsInt;}
		if(json["SkinId"] != null){skinId = json["SkinId"].AsInt;}
		if(json["Xp"] != null){xp = json["Xp"].AsInt;}
		if(json["Level"] != null){level = json["Level"].AsInt;}
		if(json["Status"] != null){status = json["Status"].AsInt;}
		if(json["Note"] != null){note = json["Note"].Value;}
	}
	
	//Return ship base stats w/o inventory stat attached.
	public Dictionary<string, string> GetStats(int overrideLevel = 0)
	{	
		// An overrideLevel of zero or below means the ship's own level is used.
		int stLvl = (overrideLevel <= 0) ? this.level : overrideLevel;
		
		Dictionary<string, string> stats = new Dictionary<string, string>();
		// Only HP and Power grow with level; the other stats are the base values. For example,
		// baseHp 100, levelHp 10 and level 3 give 130.
		float hp = ship.baseHp + (stLvl * ship.levelHp);
		// The cast truncates. With baseCharge 5, levelCharge 1.5 and level 3 the result is 9.5,
		// reported as 9 here but as 9.5 by GetStatsVal.
		int charge = (int )(ship.baseCharge + (stLvl * ship.levelCharge)); // level Charge is Calculated Here/
		
		stats.Add("HP",hp.ToString());
		stats.Add("Armor",ship.baseArmor.ToString());
		stats.Add("Resist",ship.baseResist.ToString());
		stats.Add("Power",charge.ToString());
		stats.Add("Speed",ship.baseSpeed.ToString());
		stats.Add("Evasion",ship.baseEvasion.ToString());
		stats.Add("Critical",ship.baseCritical.ToString());
			
		return stats;
	}
	
	//Return ship base stats w/o inventory stat attached.
	public Dictionary<string, float> GetStatsVal(int overrideLevel = 0)
	{	
		int stLvl = (overrideLevel <= 0) ? this.level : overrideLevel;
		
		Dictionary<string, float> stats = new Dictionary<string, float>();
		float hp = ship.baseHp + (stLvl * ship.levelHp);
		float charge = ship.baseCharge + (stLvl * ship.levelCharge);  // also here/
		
		stats.Add("HP",hp);
		stats.Add("Armor",ship.baseArmor);
		stats.Add("Resist",ship.baseResist);
		stats.Add("Power",charge);
		stats.Add("Speed",ship.baseSpeed);
		stats.Add("Evasion",ship.baseEvasion);
		stats.Add("Critical",ship.baseCritical);	
		return stats;
	}
	
	public void CombineInventoryStats(Dictionary<string, float> shipStats)
	{
		// Both collections are rebuilt on each call, so repeated calls don't stack values.
		invstats.Clear();
		effectStats.Clear();
		
		int weaponCount = 0;
		float accuracyVal = 0;
		bool isWeapon = false;

		foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
		{
			PlayerInventory item = entry.Value;
			
			// Only items fitted to this ship count, and items with status 1 are skipped.
			if(item.shipId != this.id || item.status == 1) continue;
			
			if(item.itemType == (int)Item.Type.Weapon){
				weaponCount ++;
				isWeapon = true;
			}else
				isWeapon = false;
			
			
			Dictionary<string, float> stats = item.GetStatsVal(0,0);
			
			int iskillcount = item.skills.Count;
			for(int j = 0; j < iskillcount; j++)
			{
				PlayerInventorySkill skill = item.skills[j];
				
				if(skill.effects != null){
					for( int i = 0; i < skill.effects.Count; i++){
						SkillEffect effect = skill.effects[i];	
						
						// Keeps only effects triggered at stat time and aimed at Default, Self or
						// AllyAll. These are applied after all item stats have been summed.
						if(effect.triggerAt == (int)SkillEffect.Trigger.Stats){
							if(effect.target == (int)SkillEffect.Target.Default 
							|| effect.target == (int)SkillEffect.Target.Self  
							|| effect.target == ((int)SkillEffect.Target.AllyAll)){
								
								effectStats.Add(effect);
							}
						}
						
					}
				}
			}
			
			foreach (KeyValuePair<string, float> stat in stats)
			{
				string key = stat.Key;
				float val = stat.Value;
				//if it's accuracy, handle it differently
				if(key == "Accuracy" && isWeapon){
					accuracyVal += val;
				}else{
					//Add Normal
					if(invstats.ContainsKey(key)){
						invstats[key] += val;
					}else{
						invstats[key] = val;
					}
				}
			}//End of foreach skill stat
		} //End of foreach ship's equipment

		// Add Effect Stat/////////////////////////////////////////////
		int iestat = effectStats.Count;
		// Effects run in collection order, and each one reads invstats as the earlier effects left
		// it. Example: base 0, value 0.1, valueOf "HP", ship HP 1000 and inventory HP 200 add 120
		// to actionTarget.
		for(int i = 0 ; i <iestat ; i++)
		{
			SkillEffect effect = effectStats[i];
			float val;
			
			//First Standard Args
			if(effect.valueOf != null && effect.valueOf != string.Empty){
				//The value is from ship stat/inventory stat
				//get the value of the stat
				float invStatVal = invstats.ContainsKey(effect.valueOf) ? invstats[effect.valueOf] : 0;
				float shipStatVal = shipStats.ContainsKey(effect.valueOf) ? shipStats[effect.valueOf] : 0;
				
				val = effect.effectValueBase + (effect.effectValue * (shipStatVal + invStatVal));
			}
			else
			{
				//The value is static
				val  =  effect.effectValueBase + effect.effectValue;
			}
			
			//set the value to appropiate stat
			if(invstats.ContainsKey(effect.actionTarget))
			{
				invstats[effect.actionTarget] += val;
			}else{
				invstats[effect.actionTarget] = val;
			}
		}
		//End of Effect Stat////////////////////////////////////////////
		
		//Special Handle Accuracy Value-Statistically
		if(weaponCount <= 0 )
		{
			invstats["Accuracy"] = 0;
		}else{
			float temp = 0; 
			if(invstats.ContainsKey("Accuracy")) temp  = invstats["Accuracy"];
			invstats["Accuracy"] = accuracyVal / weaponCount + temp;
		}
		
		// Add special Total Power Cost and Total Capacity stat
		float proPowerCost = invstats.ContainsKey("Power Cost") ? invstats["Power Cost"] : 0;
		// Capacity is the ship's Power from shipStats plus the Power added by items and effects.
		float proPowerCapacity = shipStats.ContainsKey("Power") ? shipStats["Power"] : 0;
		float proModifPowerCapacity = invstats.ContainsKey("Power") ? invstats["Power"] : 0;
		proPowerCapacity += proModifPowerCapacity;
		
		//Adding the values
		invstats["TotalPowerCost"] = proPowerCost;
		invstats["TotalPowerCapacity"] = proPowerCapacity;
	}
	
	//Return a duplicate of this object
	public PlayerShip Duplicate()
	{	
		// Copies only id, level, status and the ship, skin and class references. Every other
		// field, such as shipId, xp and invstats, starts at its default.
		PlayerShip shipDuplicate = new PlayerShip();
		shipDuplicate.id = this.id;
		shipDuplicate.level = this.level;
		shipDuplicate.ship = this.ship;
		shipDuplicate.skin = this.skin;
		shipDuplicate.shipclass = this.shipclass;
		shipDuplicate.status = this.status;
		return shipDuplicate;
	}
}

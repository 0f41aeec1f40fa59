using UnityEngine;
using SimpleJSON;

/// <summary>
/// Shield item whose stats grow linearly with level and rarity on top of the base Item fields.
/// </summary>
public class Shield : Item 
{	
	public Shield(){
		
	}
	
	//Shield Stats
	public float shieldHp { get; private set;} 				//Shield HP
	public float shieldHpUpgrade { get; private set;} //Shield HP HP Growth per level 
	public float shieldHpPerRarity { get; private set;} //Shield HP HP Growth per rarity 
	
	public float recoveryRate { get; private set;} 			//Repair amount on start turn
	public float recoveryRateUpgrade { get; private set;} //Growth per level
	public float recoveryRatePerRarity { get; private set;} //Growth per rarity
	
	public float chargeDrain { get; private set;} 			//Charge Drained
	public float chargeDrainUpgrade { get; private set;} //Growth per level
	public float chargeDrainPerRarity { get; private set;} //Growth per rarity
	
	public string shieldPrefab { get; private set;} 		//Prefab to Attach on the bullet
	
	public float speed { get; private set;} 		//Extra Speed
	public float speedUpgrade { get; private set;} //Growth per level
	public float speedPerRarity { get; private set;} //Growth per rarity
	
	public float evasion { get; private set;} 			//Add ship evasion
	public float armor { get; private set;} 			//Add ship armor
	public float resist { get; private set;} 			//Add ship resist
	
	//Get the final shield hp according to parameter given
	public int ShieldHp(float nlevel=1, float nrarity=0)
	{
		// A rarity of 0 means "use this shield's own rarity"; no override can ask for rarity 0
		// itself.
		if(nrarity == 0)
			nrarity = rarity;
		
		// Example: base 100, 20 per level, 10 per rarity at level 3, rarity 2 gives 100 + 60 + 20
		// = 180, truncated to int.
		return (int)(this.shieldHp + (nlevel * this.shieldHpUpgrade) + (nrarity * this.shieldHpPerRarity));
	}
	
	//Get the final Recovery Rate values according to parameter given
	public int RecoveryRate(float nlevel=1, float nrarity=0)
	{
		if(nrarity == 0)
			nrarity = rarity;
		
		return (int)(this.recoveryRate + (nlevel * this.recoveryRateUpgrade) + (nrarity * this.recoveryRatePerRarity));
	}
	
	//Get the final Charge Cost values according to parameter given
	public int ChargeCost(float nlevel=1, float nrarity=0)
	{
		if(nrarity == 0)
			nrarity = rarity;
		
		int cost = (int)(this.chargeDrain + (nlevel * this.chargeDrainUpgrade) + (nrarity * this.chargeDrainPerRarity));
		// Negative growth factors can push the drain below zero; it is clamped to 0.
		if(cost < 0)
			cost = 0;
		return cost;
	}
	
	//Get the final Speed values according to parameter given
	public float Speed(float nlevel=1, float nrarity=0)
	{
		if(nrarity == 0)
			nrarity = rarity;
		
		// Truncated to a whole number despite the float return type.
		return (int)(this.speed + (nlevel * this.speedUpgrade) + (nrarity * this.speedPerRarity));
	}
	
	public void init(JSONNode json)
	{
		// Item fields are read first; the shield keys below are read in addition.
		base.init(json);
		if(json["ShieldHp"] != null){this.shieldHp = json["ShieldHp"].AsFloat;}
		if(json["ShieldHpUpgrade"] != null){this.shieldHpUpgrade = json["ShieldHpUpgrade"].AsFloat;}
		if(json["ShieldHpPerRarity"] != null){this.shieldHpPerRarity = json["ShieldHpPerRarity"].AsFloat;}
		
		if(json["RecoveryRate"] != null){this.recoveryRate = json["RecoveryRate"].AsFloat;}
		if(json["RecoveryRateUpgrade"] != null){this.recoveryRateUpgrade = json["RecoveryRateUpgrade"].AsFloat;}
		if(json["RecoveryRatePerRarity"] != null){this.recoveryRatePerRarity = json["RecoveryRatePerRarity"].AsFloat;}
		
		// The JSON keys say EnergyDrain while the fields say charge; both name the same value.
		if(json["EnergyDrain"] != null){this.chargeDrain = json["EnergyDrain"].AsFloat;}
		if(json["EnergyDrainUpgrade"] != null){this.chargeDrainUpgrade = json["EnergyDrainUpgrade"].AsFloat;}
		if(json["EnergyDrainPerRarity"] != null){this.chargeDrainPerRarity = json["EnergyDrainPerRarity"].AsFloat;}
		
		if(json["ShieldPrefab"] != null){this.shieldPrefab = (string)json["ShieldPrefab"];}
		
		if(json["Speed"] != null){this.speed = json["Speed"].AsFloat;}
		if(json["SpeedUpgrade"] != null){this.speedUpgrade = json["SpeedUpgrade"].AsFloat;}
		if(json["SpeedPerRarity"] != null){this.speedPerRarity = json["SpeedPerRarity"].AsFloat;}
		
		if(json["Evasion"] != null){this.evasion = json["Evasion"].AsFloat;}
		if(json["Armor"] != null){this.armor = json["Armor"].AsFloat;}
		if(json["Resist"] != null){this.resist = json["Resist"].AsFloat;}
	}
}

/*
 * Armor extends Item with stats that scale with level and rarity. Each scaled stat has a base, a
 * per-level and a per-rarity value read by init, and each accessor returns base + level × upgrade
 * + rarity × perRarity. A rarity argument of 0 means the item's own rarity, so rarity 0 can never
 * be requested explicitly. Evasion, shield HP and recovery rate are flat values with no accessor.
 */
using SimpleJSON;
using UnityEngine;

public class Armor : Item
{
    public float hp { get; private set; }
    public float hpUpgrade { get; private set; }
    public float hpPerRarity { get; private set; }
    
    public float armor { get; private set; }
    public float armorUpgrade { get; private set; }
    public float armorPerRarity { get; private set; }
    
    public float resist { get; private set; }
    public float resistUpgrade { get; private set; }
    public float resistPerRarity { get; private set; }
    
    public float charge { get; private set; }
    public float chargeUpgrade { get; private set; }
    public float chargePerRarity { get; private set; }
    
    public float speed { get; private set; }
    public float speedUpgrade { get; private set; }
    public float speedPerRarity { get; private set; }
    
    public float evasion { get; private set; }
    public float shieldHp { get; private set; }
    public float recoveryRate { get; private set; }

    /// <summary>
    /// Truncated to int after summing. Example: hp 100, hpUpgrade 10, hpPerRarity 5, level 3,
    /// rarity 2 gives 100 + 30 + 10 = 140.
    /// </summary>
    public int Hp(float nlevel = 1, float nrarity = 0) {
        if (nrarity == 0) nrarity = this.rarity;
        return (int)(this.hp + nlevel * this.hpUpgrade + nrarity * this.hpPerRarity);
    }

	public float Defense(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0)
			nrarity = this.rarity;
		return this.armor + nlevel * this.armorUpgrade + nrarity * this.armorPerRarity;
	}

	public float Resist(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0)
			nrarity = this.rarity;
		return this.resist + nlevel * this.resistUpgrade + nrarity * this.resistPerRarity;
	}

	/// <summary>
	/// Clamped at 0 after truncation. Example: charge 5, chargeUpgrade -2, chargePerRarity 0, level
	/// 4 gives 5 - 8 = -3, returned as 0.
	/// </summary>
	public int ChargeCost(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0)
			nrarity = this.rarity;
		int cost =  (int)(this.charge + nlevel * this.chargeUpgrade + nrarity * this.chargePerRarity);
		if(cost<0){
			cost=0;
		}
		return cost;
	}

	/// <summary>
	/// Although declared float, the sum is cast to int first, so 12.7 comes back as 12.0.
	/// </summary>
	public float Speed(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0)
			nrarity = this.rarity;
		return (int)(this.speed + nlevel * this.speedUpgrade + nrarity * this.speedPerRarity);
	}

	/// <summary>
	/// Calls Item.init first for the shared fields, then copies each stat key only when present.
	/// Declared without override, so a call through an Item reference runs only Item.init.
	/// </summary>
	public void init(JSONNode json)
    {
        base.init(json);
        if (json["Hp"] != null)
        {
            this.hp = json["Hp"].AsFloat;
        }
		if (json["HpUpgrade"] != null)
		{
			this.hpUpgrade = json["HpUpgrade"].AsFloat;
		}
		if (json["HpPerRarity"] != null)
		{
			this.hpPerRarity = json["HpPerRarity"].AsFloat;
		}
		if (json["Armor"] != null)
		{
			this.armor = json["Armor"].AsFloat;
		}
		if (json["ArmorUpgrade"] != null)
		{
			this.armorUpgrade = json["ArmorUpgrade"].AsFloat;
		}
		if (json["ArmorPerRarity"] != null)
		{
			this.armorPerRarity = json["ArmorPerRarity"].AsFloat;
		}
		if (json["Resist"] != null)
		{
			this.resist = json["Resist"].AsFloat;
		}
		if (json["ResistUpgrade"] != null)
		{
			this.resistUpgrade = json["ResistUpgrade"].AsFloat;
		}
		if (json["ResistPerRarity"] != null)
		{
			this.resistPerRarity = json["ResistPerRarity"].AsFloat;
		}
		if (json["Charge"] != null)
		{
			this.charge = json["Charge"].AsFloat;
		}
		if (json["ChargeUpgrade"] != null)
		{
			this.chargeUpgrade = json["ChargeUpgrade"].AsFloat;
		}
		if (json["ChargePerRarity"] != null)
		{
			this.chargePerRarity = json["ChargePerRarity"].AsFloat;
		}
		if (json["Speed"] != null)
		{
			this.speed = json["Speed"].AsFloat;
		}
		if (json["SpeedUpgrade"] != null)
		{
			this.speedUpgrade = json["SpeedUpgrade"].AsFloat;
		}
		if (json["SpeedPerRarity"] != null)
		{
			this.speedPerRarity = json["SpeedPerRarity"].AsFloat;
		}
		if (json["Evasion"] != null) {
			this.evasion = json["Evasion"].AsFloat;
		}
		if (json["ShieldHp"] != null) {
			this.shieldHp = json["ShieldHp"].AsFloat;
		}
		if (json["RecoveryRate"] != null) {
			this.recoveryRate = json["RecoveryRate"].AsFloat;
		}
    }
    /// <summary>
    /// Explicit values 0 to 3, with None as 0.
    /// </summary>
    public enum ArmorType
    {
        None = 0,
        Armor = 1,
        Resist = 2,
        Neutral = 3,
    }
}

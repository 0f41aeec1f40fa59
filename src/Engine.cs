/*
 * Engine extends Item with capacity, evasion and speed, which scale with rarity and, for capacity
 * and speed, with level too. Shield HP and recovery rate are flat values. A rarity argument of 0
 * means the item's own rarity.
 */
using SimpleJSON;
using UnityEngine;

public class Engine : Item
{
	public float capacity { get; private set; }
	public float capacityUpgrade { get; private set; }
	public float capacityPerRarity { get; private set; }
    public float evasion { get; private set; }
    public float evasionPerRarity { get; private set; }
    public float speed { get; private set; }
    public float speedUpgrade { get; private set; }
    public float speedPerRarity { get; private set; }
	public float shieldHp { get; private set; }
	public float recoveryRate { get; private set; }

	public float Speed(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0) nrarity = this.rarity;
		// Truncated to int before being returned as float.
		return (int)(this.speed + nlevel * this.speedUpgrade + nrarity * this.speedPerRarity);
	}

	/// <summary>
	/// Example: capacity 50, capacityUpgrade 2.5, capacityPerRarity 4, level 3, rarity 2 gives 50 +
	/// 7.5 + 8 = 65.5, truncated to 65.
	/// </summary>
	public int Capacity(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0) nrarity = this.rarity;
		return (int)(this.capacity + nlevel * this.capacityUpgrade + nrarity * this.capacityPerRarity);
	}

	/// <summary>
	/// nlevel has no effect; only the base and per-rarity terms count. Example: evasion 5,
	/// evasionPerRarity 1.5, rarity 2 gives 8.
	/// </summary>
	public float Evasion(float nlevel = 1, float nrarity = 0) {
		if (nrarity == 0)
			nrarity = this.rarity;
		return (this.evasion + (nrarity * this.evasionPerRarity));
	}

	/// <summary>
	/// Item.init runs first, and each key below is copied only when present. Declared without
	/// override, like the other subclasses' init.
	/// </summary>
	public void init(JSONNode json)
    {
        base.init(json);
		if (json["Capacity"] != null)
		{
			this.capacity = json["Capacity"].AsFloat;
		}
		if (json["CapacityUpgrade"] != null)
		{
			this.capacityUpgrade = json["CapacityUpgrade"].AsFloat;
		}
		if (json["CapacityPerRarity"] != null)
		{
			this.capacityPerRarity = json["CapacityPerRarity"].AsFloat;
		}
        if (json["Evasion"] != null)
        {
            this.evasion = json["Evasion"].AsFloat;
        }
        if (json["EvasionPerRarity"] != null)
        {
            this.evasionPerRarity = json["EvasionPerRarity"].AsFloat;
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
		if (json["ShieldHp"] != null) {
			this.shieldHp = json["ShieldHp"].AsFloat;
		}
		if (json["RecoveryRate"] != null) {
			this.recoveryRate = json["RecoveryRate"].AsFloat;
		}
    }
}

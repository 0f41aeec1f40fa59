/*
 * Holds a weapon type's stats, read from a JSON node, and scales its damage, charge cost and
 * bullet speed by level and rarity. init calls the base Item init and then fills the properties.
 * Damage, ChargeCost and Speed then each compute base + level × per-level + rarity × per-rarity. A
 * rarity of 0 falls back to the item's own rarity. The property setters are private, and init is
 * the only method here that assigns them.
 */
using UnityEngine;
using SimpleJSON;

/**
 * Class that contains information about a base weapon (type) which global state does not vary from game to game.
 */
public class Weapon : Item
{
	public enum DamageType { None = 0, Physical = 1, Energy = 2, Explosive = 3 };
    /// <summary>
    /// Stored as a raw int taken from JSON, so compare it to DamageType by casting.
    /// </summary>
    public int damageType { get; private set; }
    public int cooldown { get; private set; }
    public float chargeCost { get; private set; }
    public float chargeUpgrade { get; private set; }
    public float chargePerRarity { get; private set; }

    public float damageBase { get; private set; }
    public float damagePerLvl { get; private set; }
    public float damagePerRarity { get; private set; }

    public float speed { get; private set; }
    public float speedUpgrade { get; private set; }
    public float speedPerRarity { get; private set; }

    public float accuracy { get; private set; }

	public enum Density { Light = 1, Heavy = 2 };
	/// <summary>
	/// Each DensityType shares its integer value with a Density member, so both enums can be
	/// checked against the same density int.
	/// </summary>
	public enum DensityType { Hypervelocity = (int)Density.Light, PressureContinuous = (int)Density.Heavy };
    public int density { get; private set; }

    public int totalShot { get; private set; }
    public float travelTime { get; private set; }
    public float delayTime { get; private set; }

    public string prefabWeapon { get; private set; }
    public string prefabOnshoot { get; private set; }
    public string prefabExplosion { get; private set; }
    public string sfxWeapon { get; private set; }
    public string sfxExplosion { get; private set; }

    public Weapon() : base()
    {}

    /**
     * Compute total weapon damage
     * nlevel: level of the weapon
     * nrarity: rarity of the weapon. Default: this.rarity
     */
    public int Damage(float nlevel = 1, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = this.rarity;
        }
        return (int)(damageBase + nlevel * damagePerLvl + nrarity * damagePerRarity);
    }

    /**
     * Compute weapon charge cost
     * nlevel: level of the weapon
     * nrarity: rarity of the weapon. Default: this.rarity
     */
    public int ChargeCost(float nlevel = 1, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = this.rarity;
        }
        // A negative per-level or per-rarity term can push the total below zero. Example: base 5,
        // upgrade -2, level 3, rarity term 0 gives -1.
        int cost = (int)(chargeCost + nlevel * chargeUpgrade + nrarity * chargePerRarity);
        // Clamping keeps the returned cost at 0 or above.
        if (cost < 0)
            cost = 0;
        return cost;
    }

    /**
     * Compute weapon bullet speed
     * nlevel: level of the weapon
     * nrarity: rarity of the weapon. Default: this.rarity
     */
    public float Speed(float nlevel = 1, float nrarity = 0)
    {
        if (nrarity == 0)
        {
            nrarity = this.rarity;
        }
        // The int cast drops the fraction even though the method returns float. For example, 7.9
        // becomes 7.0.
        return (int)(speed + nlevel * speedUpgrade + nrarity * speedPerRarity);
    }

    public void init(JSONNode json)
    {
        // These two are reset before reading, so they end up 0 when their keys are absent. Every
        // other property keeps whatever value it already held.
        travelTime = 0;
        delayTime = 0;

        // Base Item fields, such as rarity used by the scaling methods, are loaded before the
        // weapon-specific keys.
        base.init(json);
        
        // Each property below is assigned only when its key is present, and key names must match
        // exactly.
        if(json["DamageBase"] != null){
            damageBase = json["DamageBase"].AsFloat;
        }
        if(json["DamagePerLvl"] != null){
            damagePerLvl = json["DamagePerLvl"].AsFloat;
        }
        if(json["DamagePerRarity"] != null){
            damagePerRarity = json["DamagePerRarity"].AsFloat;
        }
        if(json["DamageType"] != null){
            damageType = json["DamageType"].AsInt;
        }
        if(json["Cooldown"] != null){
            cooldown = json["Cooldown"].AsInt;
        }
        if(json["ChargeCost"] != null){
            chargeCost = json["ChargeCost"].AsFloat;
        }
        if(json["ChargeUpgrade"] != null){
            chargeUpgrade = json["ChargeUpgrade"].AsFloat;
        }
        if(json["ChargePerRarity"] != null){
            chargePerRarity = json["ChargePerRarity"].AsFloat;
        }
        if(json["Accuracy"] != null){
            accuracy = json["Accuracy"].AsFloat;
        }
        if(json["Density"] != null){
            density = json["Density"].AsInt;
        }
        if(json["TotalShot"] != null){
            totalShot = json["TotalShot"].AsInt;
        }
        if(json["TravelTime"] != null){
            travelTime = json["TravelTime"].AsFloat;
        }
        if(json["DelayTime"] != null){
            delayTime = json["DelayTime"].AsFloat;
        }
        if(json["PrefabWeapon"] != null){
            prefabWeapon = (string) json["PrefabWeapon"];
        }
        if(json["PrefabOnshoot"] != null){
            prefabOnshoot = (string) json["PrefabOnshoot"];
        }
        if(json["PrefabExplosion"] != null){
            prefabExplosion = (string) json["PrefabExplosion"];
        }
        if(json["SfxWeapon"] != null){
            sfxWeapon = (string) json["SfxWeapon"];
        }
        if(json["SfxExplosion"] != null){
            sfxExplosion = (string) json["SfxExplosion"];
        }

        // The speed keys are read last, but no step here depends on that order.
        if(json["Speed"] != null){
            speed = json["Speed"].AsFloat;
        }

        if(json["SpeedUpgrade"] != null){
            speedUpgrade = json["SpeedUpgrade"].AsFloat;
        }

        if(json["SpeedPerRarity"] != null){
            speedPerRarity = json["SpeedPerRarity"].AsFloat;
        }
    }
}

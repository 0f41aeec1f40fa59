/*
 * Represents one owned item, a part or a crew, read from server JSON and linked to its definition
 * in the Item config table. initInventory reads every field, including skills, and then calls
 * SetItem to resolve the definition. init reads a smaller set and leaves the definition, ship,
 * order and skills alone. GetStats and GetStatsVal ask that definition for stats at the entry's
 * level and rarity, or at override values, and return either display strings or raw floats under
 * the same labels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerInventory {
    public long id;
    public int itemId;
    public int itemType;
    public int xp;
    public int level;
    public int rarity;
    public int status;
    public long shipId;
    public int itemOrder;
    
    public Item item;
    public List<PlayerInventorySkill> skills = new List<PlayerInventorySkill>();

    static Hashtable confItem;

    /// <summary>
    /// Codes stored in status: 1 for an item kept in the inventory and 2 for one on a ship.
    /// Player.GetInventoryCount counts only 1.
    /// </summary>
    public enum EquipStatus {
        Inventory = 1,
        Ship = 2,
    }
    // The power-up lists keep EQUIPPED items as ingredients and tick the others as on a ship, so
    // EQUIPPED is the storage status despite its name. Part types name Item.Type values.
    public const int STATUS_FREE = (int)EquipStatus.Inventory, STATUS_EQUIPED = (int)EquipStatus.Ship, EQUIPPED = (int)EquipStatus.Inventory;
    public const int CREW_TYPE = (int)Item.Type.Crew, POD_TYPE = (int)Item.Type.Weapon, ARMOUR_TYPE = (int)Item.Type.Armor, MODULE_TYPE = (int)Item.Type.Shield, COCKPIT_TYPE = (int)Item.Type.Engine;
    
    public PlayerInventory()
    {
        
    }
    
    public long Id()
    {
        return this.id;
    }

    /// <summary>
    /// Apart from Id, ItemId and ItemType, a missing key resets its field to a default instead of
    /// keeping the old value: rarity 1, order 0, level 1, xp 0, ship 0 and status 1.
    /// </summary>
    public void initInventory(SimpleJSON.JSONNode json) {
        if (json["Id"] != null)
            this.id = json["Id"].AsLong;
        if (json["ItemId"] != null)
            this.itemId = json["ItemId"].AsInt;
        if (json["ItemType"] != null)
            this.itemType = json["ItemType"].AsInt;
        if (json["ItemRarity"] != null)
            this.rarity = json["ItemRarity"].AsInt;
        else
            this.rarity = 1;
        if (json["ItemOrder"] != null)
            this.itemOrder = json["ItemOrder"].AsInt;
        else
            this.itemOrder = 0;
        if (json["Level"] != null)
            this.level = json["Level"].AsInt;
        else
            this.level = 1;
        if (json["Xp"] != null)
            this.xp = json["Xp"].AsInt;
        else
            this.xp = 0;
        if (json["ShipId"] != null)
            this.shipId = json["ShipId"].AsLong;
        else
            this.shipId = 0;
        if (json["Status"] != null)
            this.status = json["Status"].AsInt;
        else
            this.status = 1;

        // Skills are appended, not replaced, so a second call duplicates them. A Skills value that
        // is not an array is ignored.
        if (json["Skills"] != null) {
            SimpleJSON.JSONArray jsonSkills = json["Skills"] as SimpleJSON.JSONArray;
            if (jsonSkills != null) {
                foreach (SimpleJSON.JSONNode jsonSkill in jsonSkills) {
                    PlayerInventorySkill skill = new PlayerInventorySkill();
                    skill.init(jsonSkill);
                    skills.Add(skill);
                }
            }
        }

        
        // Runs last, so it resolves the definition from the itemId and itemType just read.
        SetItem(itemId,itemType);
        
    }
    
    /// <summary>
    /// Lighter refresh with the same defaults. It does not call SetItem, so item keeps the
    /// definition it already had even if ItemId changes.
    /// </summary>
    public void init(SimpleJSON.JSONNode json)
    {
        if (json["Id"] != null)
            this.id = json["Id"].AsLong;
        if (json["ItemId"] != null)
            this.itemId = json["ItemId"].AsInt;
        if (json["ItemType"] != null)
            this.itemType = json["ItemType"].AsInt;
        if (json["ItemRarity"] != null)
            this.rarity = json["ItemRarity"].AsInt;
        else
            this.rarity = 1;
        if (json["Level"] != null)
            this.level = json["Level"].AsInt;
        else
            this.level = 1;
        if (json["Xp"] != null)
            this.xp = json["Xp"].AsInt;
        else
            this.xp = 0;
        if (json["Status"] != null)
            this.status = json["Status"].AsInt;
        else
            this.status = 1;
    }

    public int GetSellPrice()
    {
        // Scales with the square of rarity and ignores level: rarity 3 sells for 3 * 3 * 100 =
        // 900.
        return this.rarity * this.rarity * 100;
    }

    public void SetItem(int itemId,int itemType)
    {
        // The config table is fetched once into a static field and then reused by every entry.
        if (confItem == null) {
            confItem = GameState.configs["Item"] as Hashtable;
        }
        // Each branch casts with as, so a config entry of another class yields null. A type with
        // no case leaves item unchanged.
        switch (itemType)
        {
        case (int)Item.Type.WEAPON:
            this.item = confItem[itemId] as Weapon;
            break;
        case (int)Item.Type.ARMOR:
            this.item = confItem[itemId] as Armor;
            break;
        case (int)Item.Type.SHIELD:
            this.item = confItem[itemId] as Shield;
            break;
        case (int)Item.Type.ENGINE:
            this.item = confItem[itemId] as Engine;
            break;
        case (int)Item.Type.CREW:
            this.item = confItem[itemId] as Crew;
            break;
        case (int)Item.Type.GACHA:
            this.item = confItem[itemId] as Gacha;
            break;
        case (int)Item.Type.ITEM:
            this.item = confItem[itemId] as Item;
            break;
        }
    }
    /// <summary>
    /// Get a dictionary containing the stats formatted for UI
    /// </summary>
    /// <returns>The formatted stat dictionary.</returns>
    public Dictionary<string, string> GetStats(int overrideLevel = 0, int overrideRarity = 0, bool formatted = true)
    {
        // Overrides of zero or less fall back to the entry's own values, so GetStats(5) previews
        // the item at level 5 with its current rarity.
        int lvl = overrideLevel <= 0 ? level : overrideLevel;
        int rarity = overrideRarity <= 0 ? this.rarity : overrideRarity;
        Dictionary<string, string> list = new Dictionary<string, string>();
        float speed = 0;
        float armor = 0;
        float resist = 0;

        // With no resolved definition, the list comes back empty.
        if (item == null) return list;

        switch (itemType) {
        case (int)Item.Type.WEAPON:
            Weapon weapon = item as Weapon;
            list["Power Cost"] = weapon.ChargeCost(lvl, rarity).ToString();
            // Only one damage label is filled, chosen by damageType. Any other damage type adds
            // none.
            switch (weapon.damageType) {
                case (int)DamageType.PHYSICAL:
                    list["Physical Damage"] = weapon.Damage(lvl, rarity).ToString();
                break;
                case (int)DamageType.ENERGY:
                    list["Energy Damage"] = weapon.Damage(lvl, rarity).ToString();
                break;
                case (int)DamageType.EXPLOSIVE:
                    list["Explosive Damage"] = weapon.Damage(lvl, rarity).ToString();
                    break;
            }
            // P0 shows a fraction as a whole percent, so 0.85 reads as 85 percent in the current
            // culture's format. A null format gives the default ToString output.
            list["Accuracy"] = weapon.accuracy.ToString(formatted ? "P0" : null);
            speed = weapon.Speed(lvl, rarity);
            // Zero values are left out, while Power Cost and Accuracy are always listed for
            // weapons.
            if (speed != 0) {
                list["Speed"] = speed.ToString();
            }

            if (weapon.cooldown != 0) {
                list["Cooldown"] = weapon.cooldown.ToString();
            }
		break;
        case (int)Item.Type.ARMOR:
            Armor armorItem = item as Armor;
            // Armor always lists Power Cost and HP. Shield, Recovery and Evasion come from flat
            // fields that are not scaled by level or rarity, and they appear only when nonzero.
            list["Power Cost"] = armorItem.ChargeCost(lvl, rarity).ToString();
            list["HP"] = armorItem.Hp(lvl, rarity).ToString();
            armor = armorItem.Defense(lvl, rarity);
            if (armor != 0) {
                list["Armor"] = armor.ToString();
            }
            resist = armorItem.Resist(lvl, rarity);
            if (resist != 0) {
                list["Resist"] = resist.ToString();
            }
            if (armorItem.shieldHp != 0) {
                list["Shield"] = armorItem.shieldHp.ToString();
            }
            if (armorItem.recoveryRate != 0) {
                list["Recovery"] = armorItem.recoveryRate.ToString();
            }
            speed = armorItem.Speed(lvl, rarity);
            if (speed != 0) {
                list["Speed"] = speed.ToString();
            }
            
            if (armorItem.evasion != 0) {
                list["Evasion"] = armorItem.evasion.ToString(formatted ? "P0" : null);
            }
		break;
        case (int)Item.Type.SHIELD:
            Shield shieldItem = item as Shield;
            // Power Cost, Shield and Recovery always appear and are computed for level and rarity.
            // Armor, Resist and Evasion are flat fields that appear only when nonzero.
            list["Power Cost"] = shieldItem.ChargeCost(lvl, rarity).ToString();
            list["Shield"] = shieldItem.ShieldHp(lvl, rarity).ToString();
            list["Recovery"] = shieldItem.RecoveryRate(lvl, rarity).ToString();
            if (shieldItem.armor != 0) {
                list["Armor"] = shieldItem.armor.ToString();
            }
            if (shieldItem.resist != 0) {
                list["Resist"] = shieldItem.resist.ToString();
            }
            speed = shieldItem.Speed(lvl, rarity);
            if (speed != 0) {
                 list["Speed"] = speed.ToString();
            }
           
            if (shieldItem.evasion != 0) {
                list["Evasion"] = shieldItem.evasion.ToString(formatted ? "P0" : null);
            }
		break;
        case (int)Item.Type.ENGINE:
            Engine engineItem = item as Engine;
            int capacity = engineItem.Capacity(lvl, rarity);
            if (capacity != 0) {
                // Formatted power gets a plus sign and N0 group separators, so 1200 shows as
                // +1,200 under an English culture. Unformatted, it is the bare number.
                list["Power"] = formatted ? ("+" + capacity.ToString("N0")) : capacity.ToString();
            }
            
            float evasionAmount = engineItem.Evasion(lvl, rarity);
            if (evasionAmount != 0) {
                list["Evasion"] = evasionAmount.ToString(formatted ? "P0" : null);
            }
            
            speed = engineItem.Speed(lvl, rarity);
            if (speed != 0) {
                list["Speed"] = speed.ToString();
            }
            if (engineItem.shieldHp != 0) {
                list["Shield"] = engineItem.shieldHp.ToString();
            }
            if (engineItem.recoveryRate != 0) {
                list["Recovery"] = engineItem.recoveryRate.ToString();
            }
		break;
        case (int)Item.Type.CREW:
            // Each crew stat is gated on its upgrade field but shows the value computed for the
            // level and rarity. The P format keeps two decimals, so 0.05 reads as 5.00 percent.
            Crew crewItem = item as Crew;
            if (crewItem.hpUpgrade != 0) {
                list["HP"] = crewItem.Hp(lvl,rarity).ToString();
            }
            if (crewItem.shieldUpgrade != 0) {
                list["Shield"] = crewItem.Shield(lvl,rarity).ToString();
            }
            if (crewItem.inititativeUpgrade != 0) {
                list["Speed"] = crewItem.Initiative(lvl,rarity).ToString();
            }
            if (crewItem.evasionUpgrade != 0) {
                list["Evasion"] = crewItem.Evasion(lvl,rarity).ToString(formatted ? "P" : null);
            }
            if (crewItem.accuracyUpgrade != 0) {
                list["Accuracy"] = crewItem.Accuracy(lvl,rarity).ToString(formatted ? "P" : null);
            }
            if (crewItem.criticalUpgrade != 0) {
                list["Critical"] = crewItem.Critical(lvl,rarity).ToString(formatted ? "P" : null);
            }
		break;
        default:
            break;
        }

        return list;
    }
    /// <summary>
    /// Get a dictionary containing the raw stat values
    /// </summary>
    /// <returns>The stat dictionary.</returns>
    public Dictionary<string, float> GetStatsVal(int overrideLevel = 0, int overrideRarity = 0)
    {
        // Uses the same fallback and labels as GetStats, but values stay raw floats, so
        // percentages remain fractions such as 0.85.
        int lvl = overrideLevel <= 0 ? level : overrideLevel;
        int rarity = overrideRarity <= 0 ? this.rarity : overrideRarity;
        Dictionary<string, float> list = new Dictionary<string, float>();
        float speed = 0;
        float armor = 0;
        float resist = 0;

        if (item == null) return list;

        switch (itemType) {
        case (int)Item.Type.WEAPON:
            Weapon weapon = item as Weapon;
            switch (weapon.damageType) {
                case (int)DamageType.PHYSICAL:
                 list["Physical Damage"] = (float)weapon.Damage(lvl, rarity);
                break;
                case (int)DamageType.ENERGY:
                list["Energy Damage"] = (float)weapon.Damage(lvl, rarity);
                break;
                case (int)DamageType.EXPLOSIVE:
                list["Explosive Damage"] = (float)weapon.Damage(lvl, rarity);
                    break;
            }
            // Accuracy is the raw fraction that GetStats formats with P0.
            list["Accuracy"] = (float) weapon.accuracy;
            
            if (weapon.cooldown != 0) {
                list["Cooldown"] =  (float)weapon.cooldown;
            }
            list["Power Cost"] = (float) weapon.ChargeCost(lvl, rarity);

            speed = weapon.Speed(lvl, rarity);
            if (speed != 0) {
                list["Speed"] = (float) speed;
            }
            break;
        case (int)Item.Type.ARMOR:
            Armor armorItem = item as Armor;
            list["Power Cost"] = (float) armorItem.ChargeCost(lvl, rarity);

            list["HP"] = (float)armorItem.Hp(lvl, rarity);
            armor = (float) armorItem.Defense(lvl, rarity);
            if (armor != 0) {
                list["Armor"] = armor;
            }
            resist = (float) armorItem.Resist(lvl, rarity);
            if (resist != 0) {
                list["Resist"] = resist;
            }
            if (armorItem.shieldHp != 0) {
                list["Shield"] = armorItem.shieldHp;
            }
            if (armorItem.recoveryRate != 0) {
                list["Recovery"] = armorItem.recoveryRate;
            }
            speed = armorItem.Speed(lvl, rarity);
            if (speed != 0) {
                list["Speed"] = speed;
            }
            
            if (armorItem.evasion != 0) {
                list["Evasion"] = (float) armorItem.evasion;
            }

            break;
        case (int)Item.Type.SHIELD:
            Shield shieldItem = item as Shield;
            list["Power Cost"] =  (float)shieldItem.ChargeCost(lvl, rarity);


            list["Shield"] =  (float) shieldItem.ShieldHp(lvl, rarity);
            list["Recovery"] = (float) shieldItem.RecoveryRate(lvl, rarity);
            if (shieldItem.armor != 0) {
                list["Armor"] = (float) shieldItem.armor;
            }
            if (shieldItem.resist != 0) {
                list["Resist"] = (float) shieldItem.resist;
            }
            speed = shieldItem.Speed(lvl, rarity);
            if (speed != 0) {
                list["Speed"] = (float)speed;
            }
            
            if (shieldItem.evasion != 0) {
                list["Evasion"] = (float) shieldItem.evasion;
            }

            break;
        case (int)Item.Type.ENGINE:
            Engine engineItem = item as Engine;
            // Unlike GetStats, Power and Evasion are always included here, even when zero.
            list["Power"] = (float) engineItem.Capacity(lvl, rarity);
            
            list["Evasion"] = (float) engineItem.Evasion(lvl, rarity);
            
            speed = engineItem.Speed(lvl, rarity);
            if (speed != 0) {
                list["Speed"] = (float) speed;
            }
            if (engineItem.shieldHp != 0) {
                list["Shield"] = engineItem.shieldHp;
            }
            if (engineItem.recoveryRate != 0) {
                list["Recovery"] = engineItem.recoveryRate;
            }

            break;
        case (int)Item.Type.CREW:
            Crew crewItem = item as Crew;
            if (crewItem.hpUpgrade != 0) {
                list["HP"] = (float) crewItem.Hp(lvl,rarity);
            }
            if (crewItem.shieldUpgrade != 0) {
                list["Shield"] = (float) crewItem.Shield(lvl,rarity);
            }
            if (crewItem.inititativeUpgrade != 0) {
                list["Speed"] = (float) crewItem.Initiative(lvl,rarity);
            }
            if (crewItem.evasionUpgrade != 0) {
                list["Evasion"] = (float) crewItem.Evasion(lvl,rarity);
            }
            if (crewItem.accuracyUpgrade != 0) {
                list["Accuracy"] = (float) crewItem.Accuracy(lvl,rarity);
            }
            if (crewItem.criticalUpgrade != 0) {
                list["Critical"] = (float) crewItem.Critical(lvl,rarity);
            }

            break;
        default:
            break;
        }

        return list;
    }
}

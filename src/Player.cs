/*
 * Holds one player's account state as read from server JSON: identity, currencies and their
 * capacities, level and xp, PvP standing, and id-keyed collections of ships, items, achievements,
 * stages and areas. The constructor creates every collection and guildMember, but activeFleet
 * stays null. init overwrites scalar fields only and never fills the collections. Energy has
 * private setters, so it changes only through the Add, Remove and Set methods and init. Caps such
 * as maxEnergy, maxEnergyPvp and the inventory sizes are recomputed from level or upgrade level on
 * every read.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player
{
    /// <summary>
    /// Numeric codes stored in status. isAdmin and isBanned match only Admin and Banned, so
    /// ChatBanned and AI count as neither.
    /// </summary>
    public enum StatusType {
        Default = 1,
        ChatBanned = 2,
        AI = 3,
        Banned = 9,
        Admin = 10,
    }

    public long id;
    public string name;
    public long regenStarted;
    public long regenStartedPvp;
    public double pvpCountdown;
    public int credits;
    public int creditsCapacity;
    public int unobtanium;
    public int currencyPremiumPurchased;
    public int mineral;
    public int mineralCapacity;
    public int gas;
    public int gasCapacity;
    public int xp;
    public int level;
    public int profile;
    public int flagship;

    public int partsInventoryLevel;
    public int crewsInventoryLevel;

    public int pvpPoint;
    public int combatPoint;

    public string createdDate;
    public int dailyLoginCnt;

    /// <summary>
    /// Each inventory holds its BASE size plus one UPGRADE step per purchased upgrade level.
    /// </summary>
    public const int BASE_INVENTORY_PARTS = 20;
    public const int UPGRADE_INVENTORY_PARTS = 5;
    public const int BASE_INVENTORY_CREWS = 20;
    public const int UPGRADE_INVENTORY_CREWS = 5;


    // extra attr
    public int tutorial;
    public int status;
    public string code;
    public int memberLevel;
    public string language;

    public GuildMember guildMember;
    public PlayerFleet activeFleet;
    public Dictionary<long, PlayerShip> ships;
    public Dictionary<long, PlayerShipSkin> shipSkins;
    public Dictionary<long, PlayerAchievement> achievements;
    public Dictionary<long, PlayerGacha> gachas;
    public Dictionary<long, PlayerInventory> inventory;
    public Dictionary<long, PlayerStage> stages;
    public Dictionary<long, PlayerArea> areas;

    public List<PlayerSearchEvent> searchEvents;

    public Dictionary<int, PlayerResourceNode> playerResourceNodes;

    /// <summary>
    /// Outside code changes energy only through the methods below, which lets Add and Remove
    /// refresh notifications.
    /// </summary>
    public int energy { get; private set;}
    public int maxEnergy {
        get {
            // One point per level on top of 49: level 10 gives 59, unless Constants.FUEL_CAP is
            // lower.
            int max = 49 + level;
            if (max > Constants.FUEL_CAP) {
                max = Constants.FUEL_CAP;
            }

            return max;
        }
    }


    public int energyPvp { get; private set;}
    public int maxEnergyPvp {
        get {
            // Gains one point every ten levels, and the 10f divisor makes this a float division
            // before flooring: level 25 gives 3 + floor(2.5) = 5, before the cap.
            int max = 3 + Mathf.FloorToInt ((level / 10f));

            if (max > Constants.PVP_FUEL_CAP) {
                max = Constants.PVP_FUEL_CAP;
            }
            return max;
        }
    }

    public int partsInventoryMax {
        get {
            // Example: partsInventoryLevel 3 gives 20 + 3 * 5 = 35 slots.
            return BASE_INVENTORY_PARTS + partsInventoryLevel*UPGRADE_INVENTORY_PARTS;
        }
    }
    public int crewsInventoryMax {
        get {
            return BASE_INVENTORY_CREWS + crewsInventoryLevel*UPGRADE_INVENTORY_CREWS;
        }
    }

    public bool isAdmin
    {
        get {
            return status == (int)StatusType.Admin;
        }
    }

    public bool isBanned
    {
        get {
            return status == (int)StatusType.Banned;
        }
    }

    public Player()
    {
        // Collections start empty, so lookups and loops work before any data arrives.
        ships = new Dictionary<long, PlayerShip>();
        shipSkins = new Dictionary<long, PlayerShipSkin>();
        achievements = new Dictionary<long, PlayerAchievement>();
        gachas = new Dictionary<long, PlayerGacha>();
        inventory = new Dictionary<long, PlayerInventory>();
        stages = new Dictionary<long, PlayerStage>();
        searchEvents = new List<PlayerSearchEvent>();
        playerResourceNodes = new Dictionary<int, PlayerResourceNode>();
        areas = new Dictionary<long, PlayerArea>();

        guildMember = new GuildMember();
        
    }

    public bool AddExploreEnergy (int amount) {
        // Zero is rejected as well: it logs a warning, returns false and changes nothing.
        if (amount <= 0) {
            Debug.LogWarning("Cannot add negative energy. Use RemoveExploreEnergy method instead.");
            return false;
        }

        // maxEnergy is not applied here, so the stored value can go above it.
        energy += amount;
        NotificationController.SetEnergyNotifications();
        return true;
    }

    public bool RemoveExploreEnergy (int amount) {
        if (amount <= 0) {
            Debug.LogWarning("Cannot reduce negative energy. Use AddExploreEnergy method instead.");
            return false;
        }

        // There is no floor at zero, so the caller must check that enough energy is available
        // first.
        energy -= amount;
        NotificationController.SetEnergyNotifications();
        return true;
    }

    public bool AddPVPEnergy (int amount) {
        if (amount <= 0) {
            Debug.LogWarning("Cannot add negative energy. Use RemovePVPEnergy method instead.");
            return false;
        }

        energyPvp += amount;
        NotificationController.SetEnergyNotifications();
        return true;
    }

    public bool RemovePVPEnergy (int amount) {
        if (amount <= 0) {
            Debug.LogWarning("Cannot reduce negative energy. Use AddPVPEnergy method instead.");
            return false;
        }

        energyPvp -= amount;
        NotificationController.SetEnergyNotifications();
        return true;
    }
    /// <summary>
    /// Replaces the value outright and, unlike Add and Remove, does not refresh energy
    /// notifications.
    /// </summary>
    public void SetExploreEnergy(int amount)
    {
        energy = amount;
    }

    public void SetPVPEnergy(int amount)
    {
        energyPvp = amount;
    }

    public int GetBaseThreatLevel() {
         // The pvpPoint part grows without limit, while the level part stops growing at
         // THREAT_LEVEL_PLAYER_MAX_LEVEL.
         float infamyScore = pvpPoint * Constants.THREAT_LEVEL_INFAMY_MULTIPLIER;
         infamyScore += Mathf.Min(level, Constants.THREAT_LEVEL_PLAYER_MAX_LEVEL) * Constants.THREAT_LEVEL_PLAYER_LEVEL_MULTIPLIER;
 
         // Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
         int threatLevel = Mathf.RoundToInt(infamyScore);
 
         return threatLevel;
    }

	public int GetItemAmount(int itemId){
		// Counts matching entries whether equipped or not, treating each entry as one unit.
		int count = 0;
		foreach( KeyValuePair<long, PlayerInventory> invItr in inventory){
			if(invItr.Value.itemId == itemId) {
				count++;
			}
		}
		return count;
	}

    public bool HasAchievement (int achievementId) {
        // Ignores the dictionary key and compares each value's achievementId in a linear scan.
        foreach (KeyValuePair<long, PlayerAchievement> pa in achievements) {
            if (pa.Value.achievementId == achievementId) {
                return true;
            }
        }

        return false;
    }

    /**
     * Will return the number of items of a certain type in your inventory, not counting
     * those equipped on ships.
     */
    public int GetInventoryCount(int type) {
        int amount = 0;
        foreach( KeyValuePair<long, PlayerInventory> invItr in inventory){
            // Items on ships are skipped before the type test, so only EquipStatus.Inventory
            // entries count.
            if(invItr.Value.status != (int)PlayerInventory.EquipStatus.Inventory) {
                continue;
            }

            if(invItr.Value.itemType == type) {
                amount++;
            }
        }

        return amount;

    }

    public int GetInventoryCount(Item.Type type)
    {
        return GetInventoryCount((int)type);
    }

    /**
     * 
     * Method to remove a certain number of an item from a player's inventory. Returns
     * true if the amount of items were correctly removed or false if the player
     * doesn't have that many of the particular item.
     */
    public bool RemoveItemByItemId (int itemId, int amount) {
        bool didRemove = false;
        int removedCount = 0;
        // A negative amount fails outright. An amount of zero returns true and removes nothing,
        // even from an empty inventory.
        if (amount < 0) {
            return false;
        }

        // Ids are gathered first because removing from a dictionary while enumerating it throws
        // InvalidOperationException.
        List<long> removeList = new List<long>();

        foreach(KeyValuePair<long, PlayerInventory> invItr in inventory){
            // Matches are taken in dictionary enumeration order and with no status filter, so
            // items equipped on ships can be removed too.
            if(removedCount >= amount) {
                didRemove = true;
                break;
            }

            if (invItr.Value.itemId == itemId){
                removeList.Add(invItr.Value.id);
                removedCount++;
            }
        }

        // All or nothing: with 3 matching entries and amount 5, the list is cleared and nothing is
        // removed. With amount 2, the first two found are removed.
        if (removedCount >= amount) {
            didRemove = true;
        } else {
            removeList.Clear();
        }

        foreach (long id in removeList) {
            // Removes by each entry's own id, so this relies on every entry being keyed by that
            // id.
            inventory.Remove(id);
        }

        return didRemove;
    }

    /// <summary>
    /// Only keys present in the JSON are applied, so a partial payload updates just those fields
    /// and leaves the rest as they were.
    /// </summary>
    public void init(SimpleJSON.JSONNode json) {
        if (json["Id"] != null)
            this.id = json["Id"].AsLong;
        if (json["Name"] != null)
            this.name = (string)json["Name"];
        if (json["Status"] != null)
            this.status = json["Status"].AsInt;
        if (json["TutorialStage"] != null)
            this.tutorial = json["TutorialStage"].AsInt;

        if (json["Energy"] != null)
            this.energy = json["Energy"].AsInt;
        if (json["EnergyPvp"] != null)
            this.energyPvp = json["EnergyPvp"].AsInt;

        if (json["RegenStarted"] != null)
            this.regenStarted = json["RegenStarted"].AsLong;
        if (json["RegenStartedPvp"] != null)
            this.regenStartedPvp = json["RegenStartedPvp"].AsLong;
        if (json["PvpCountdown"] != null)
            this.pvpCountdown = json["PvpCountdown"].AsDouble;

        if (json["PvpPoint"] != null)
            this.pvpPoint = json["PvpPoint"].AsInt;
        if (json["CombatPoint"] != null)
            this.combatPoint = json["CombatPoint"].AsInt;

        if (json["Xp"] != null)
            this.xp = json["Xp"].AsInt;
        if (json["Level"] != null)
            this.level = json["Level"].AsInt;
        if (json["Profile"] != null)
            this.profile = json["Profile"].AsInt;
        if (json["Flagship"] != null)
            this.flagship = json["Flagship"].AsInt;

        if (json["PartsInventoryLevel"] != null)
            this.partsInventoryLevel = json["PartsInventoryLevel"].AsInt;
        if (json["CrewsInventoryLevel"] != null)
            this.crewsInventoryLevel = json["CrewsInventoryLevel"].AsInt;

        if (json["CurrencyIngame"] != null)
			this.credits = json["CurrencyIngame"].AsInt;
		if (json["CurrencyIngameCapacity"] != null)
			this.creditsCapacity = json["CurrencyIngameCapacity"].AsInt;
		
		if (json["CurrencyPremium"] != null)
            this.unobtanium = json["CurrencyPremium"].AsInt;
        if (json["CurrencyPremiumPurchased"] != null)
            this.currencyPremiumPurchased = json["CurrencyPremiumPurchased"].AsInt;


		if (json["Mineral"] != null)
            this.mineral = json["Mineral"].AsInt;
		if (json["MineralCapacity"] != null)
            this.mineralCapacity = json["MineralCapacity"].AsInt;

		if (json["Gas"] != null)
            this.gas = json["Gas"].AsInt;
		if (json["GasCapacity"] != null)
            this.gasCapacity = json["GasCapacity"].AsInt;

        if (json["Code"] != null)
            this.code = (string)json["Code"];
        if (json["MemberLevel"] != null)
            memberLevel = json["MemberLevel"].AsInt;

        if (json["Language"] != null)
            language = json["Language"].Value;

        if (json["CreatedDate"] != null)
            createdDate = json["CreatedDate"].Value;

        if (json["DailyLogin"] != null)
            dailyLoginCnt = json["DailyLogin"].AsInt;
    }
}

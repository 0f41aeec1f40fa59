/*
 * Holds the state of one combat session in static fields that other combat code reads and writes.
 * Init must run first, because it caches the config tables that InitPvpList and InitFormation use
 * to look up ship definitions. InitPvpList and InitPvpList2 turn server PvP match lists into
 * opponent entries. InitCombat rebuilds the ship arrays and 3×3 formation grids, then calls
 * InitFormation for the team and then the enemy. SetParts distributes each ship's equipped parts
 * into weapon, armor, shield, engine and crew slots.
 */
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;
using UnityEngine;

public class CombatState
{
    /// <summary>
    /// Set by InitCombat from the fleet's "Key"; in PvP, GetPvpMatchUp drops its first four
    /// characters to match a matchup key.
    /// </summary>
    public static string key;
    /// <summary>
    /// InitCombat compares this with "pvp" to decide whether to resolve selectedMatchup from
    /// matchups.
    /// </summary>
    public static string state;
    public static string returnSceneOverride;
    /// <summary>
    /// Filled by InitPvpList; matchups below is filled by InitPvpList2 and searched by
    /// GetPvpMatchUp.
    /// </summary>
    public static List<PvpMatchup> pvpList = new List<PvpMatchup>();
    public static List<PlayerCombatFleet> matchups = new List<PlayerCombatFleet>();
    /// <summary>
    /// Recomputed only when a Matches array is present; it is true unless some match has status 0.
    /// </summary>
    public static bool isPvpAllDone = true;

    /// <summary>
    /// Combined list of both sides: player ships take indices 0 to playerCount-1, then enemies
    /// follow, and each ship's charId equals its index here.
    /// </summary>
    public static ShipCombat[] chars;
    public static ShipCombat[] leftChars;
    public static ShipCombat[] rightChars;
    /// <summary>
    /// Indexed [row, col] with MAX_ROW by MAX_COL cells; a cell is null when no ship stands there.
    /// </summary>
    public static ShipCombat[,] leftFormationGrid;
    public static ShipCombat[,] rightFormationGrid;
    public static int totalCount = 0;
    public static int playerCount = 0;
    public static int enemyCount = 0;

    /// <summary>
    /// Running write position into chars, shared by both InitFormation calls and reset to 0 by
    /// InitCombat.
    /// </summary>
    private static int charIndex = 0;

    public static float combatSpeed = 1f;

    public static bool isEndSpecial = false;

    public static List<CombatEffectSource> additionalStatEffectList = new List<CombatEffectSource>();

    public const int MAX_ROW = 3;
    public const int MAX_COL = 3;
    public static PlayerCombatFleet selectedMatchup = null;
    public static PlayerStage selectedStage = null;
    public static PlayerArea selectedArea = null;

    public static bool isCombatTutorial = false;
    public static bool isCombatTutorial2 = false;
    public static int resourceNodeId = 0;
    public static int currentThreatLevel = 0;

    /// <summary>
    /// Average hp fraction per side, written by CombatUIUtil.CalculateHpLeft.
    /// </summary>
    public static float avgPlayerHpLeft = 0;
    public static float avgEnemyHpLeft = 0;

    /// <summary>
    /// Config tables are cached on the first Init call and stay null until then.
    /// </summary>
    private static Hashtable configShip; 
    private static Hashtable confWeapon; 
    private static Hashtable confArmor; 
    private static Hashtable confShield; 
    private static Hashtable confEngine; 
    private static Hashtable confCrew;
    private static Hashtable confItemSkill;
        
    public static void  InitPvpList(JSONNode jsonPvp)
    {
        CombatState.pvpList.Clear();
        // The countdown is stored first and is set to 0 at the end if no match has status 0.
        GameState.me.pvpCountdown = jsonPvp["NewCountdown"].AsDouble;

        JSONArray jsonMatches = jsonPvp["Matches"].AsArray;
        if (jsonMatches != null)
        {
            // Reset before the loop so that a single status-0 match can clear it.
            CombatState.isPvpAllDone = true;

            foreach(JSONNode jsonMatch in jsonMatches)
            {
                PvpMatchup pvpMatchup = new PvpMatchup();
                pvpMatchup.key = (string)jsonMatch["Key"];
                pvpMatchup.userId = jsonMatch["UserId"].AsLong;
                pvpMatchup.fleetId = jsonMatch["FleetId"].AsLong;
                pvpMatchup.name = (string)jsonMatch["Name"];

                pvpMatchup.profile = jsonMatch["Profile"].AsInt;
                pvpMatchup.level = jsonMatch["Level"].AsInt;
                pvpMatchup.status = jsonMatch["Status"].AsInt;

                CombatState.pvpList.Add(pvpMatchup);

                if (pvpMatchup.status == 0)
                {
                    CombatState.isPvpAllDone = false;
                }

                JSONArray jsonFleet = jsonMatch["Fleet"].AsArray;
                foreach (JSONNode jsonFshipData in jsonFleet)
                {
                    ShipCombat sc = new ShipCombat();

                    sc.id = jsonFshipData["PlayerShipId"].AsLong;
                    sc.xp = jsonFshipData["Xp"].AsInt;
                    sc.level = jsonFshipData["Level"].AsInt;
                    sc.row = jsonFshipData["Row"].AsInt;
                    sc.col = jsonFshipData["Col"].AsInt;

                    int shipId = jsonFshipData["ShipId"].AsInt;
                    // A ShipId absent from the config still adds the ship to the fleet, but ship,
                    // class and skin stay unset.
                    if (configShip.ContainsKey(shipId))
                    {
                        sc.ship = configShip[shipId] as Ship;
                        sc.shipclass = sc.ship.shipClass;

                        // The comparison with null tests whether SkinId is present; the skin is
                        // applied only when it is positive and listed in the ship's skinList.
                        if (jsonFshipData["SkinId"] != null)
                        {
                            sc.skinId = jsonFshipData["SkinId"].AsInt;
                            if (sc.ship != null && sc.skinId > 0 )
                            {
                                if ( sc.ship.skinList.ContainsKey(sc.skinId) ) sc.skin = sc.ship.skinList[sc.skinId];
                            }
                        }
                    }
                    // Parts are optional; without them the ship keeps empty equipment lists.
                    JSONArray jsonParts = jsonFshipData["Parts"].AsArray;
                    if (jsonParts != null)
                    {  
                        SetParts(jsonParts, sc);
                    }

                    pvpMatchup.fleet.Add(sc);
                }
            }
            if (CombatState.isPvpAllDone)
            {
                GameState.me.pvpCountdown = 0;
            }

        }
        else
        {
            Debug.Log("No PVP matches");
        }
    }
    public static void  InitPvpList2(JSONArray jsonMatches)
    {
        CombatState.matchups.Clear();

        if (jsonMatches != null)
        {
            foreach(JSONNode jsonMatch in jsonMatches)
            {
                PlayerCombatFleet playerCombatFleet = new PlayerCombatFleet();
                playerCombatFleet.init(jsonMatch);

                CombatState.matchups.Add(playerCombatFleet);
            }
        }
        else
        {
            Debug.Log("No PVP matches");
        }
    }
    /// <summary>
    /// Never returns null: if the list is null or no key matches, the caller gets a fresh empty
    /// PlayerCombatFleet. The key must have at least four characters.
    /// </summary>
    private static PlayerCombatFleet GetPvpMatchUp(string key)
    {
        if (CombatState.matchups == null)
        {
            return new PlayerCombatFleet();
        }
        string keyStripped = key.Substring(4);
        foreach (PlayerCombatFleet playerCombatFleet in CombatState.matchups)
        {
            if (playerCombatFleet.key == keyStripped)
            {
                return playerCombatFleet;
            }
        }
        return new PlayerCombatFleet();
    }

    /// <summary>
    /// Order matters: bonus effects are cleared and charIndex is reset before any ship is built.
    /// selectedMatchup is looked up only in "pvp" state and only when it has not already been
    /// chosen.
    /// </summary>
    public static void InitCombat (JSONNode fleetData)
    {
        CombatState.additionalStatEffectList.Clear();

        charIndex = 0;
        key = (string)fleetData["Key"];
        JSONNode teamData = fleetData["Team"];
        JSONNode enemyData = fleetData["Enemy"];

        if (CombatState.state == "pvp" && CombatState.selectedMatchup == null)
        {
            CombatState.selectedMatchup = GetPvpMatchUp(key);
        }

        // Example: a Team of 4 and an Enemy of 3 give chars length 7, leftChars 4 and rightChars
        // 3; player ships land at indices 0–3 and enemies at 4–6.
        playerCount = teamData.Count;
        enemyCount = enemyData.Count;

        totalCount = playerCount + enemyCount;

        chars = new ShipCombat[totalCount];
        leftChars = new ShipCombat[playerCount];
        rightChars = new ShipCombat[enemyCount];

        leftFormationGrid = new ShipCombat[MAX_ROW, MAX_COL];
        rightFormationGrid = new ShipCombat[MAX_ROW, MAX_COL];
        for (int r = 0; r < MAX_ROW; r++)
        {
            for (int c = 0; c < MAX_COL; c++)
            {
                leftFormationGrid[r, c] = null;
                rightFormationGrid[r, c] = null;
            }
        }

        // The team must be built before the enemy, so that charIndex gives player ships the lower
        // chars indices.
        CombatState.InitFormation(teamData, true);
        CombatState.InitFormation(enemyData, false);
    }	
	
    /// <summary>
    /// Each table is loaded only while its field is null, so later calls keep the first loaded
    /// tables.
    /// </summary>
    public static void Init ()
    {
        if (configShip == null)
        {
            configShip  = GameState.configs["Ship"] as Hashtable;
        }       
        if (confWeapon == null)
        {
            confWeapon  = GameState.configs["Weapon"] as Hashtable;
        }
        if (confArmor == null)
        {
            confArmor  = GameState.configs["Armor"] as Hashtable;
        }
        if (confShield == null)
        {
            confShield = GameState.configs["Shield"] as Hashtable;
        }
        if (confEngine == null)
        {
            confEngine  = GameState.configs["Engine"] as Hashtable;
        }
        if (confCrew == null)
        {
            confCrew = GameState.configs["Crew"] as Hashtable;
        }     
        if (confItemSkill == null)
        {
            confItemSkill  = GameState.configs["ItemSkill"] as Hashtable;
        }
    }
    
    /// <summary>
    /// The local chars array shadows the static field: index s fills this side's array, while
    /// CombatState.chars is filled at the shared charIndex.
    /// </summary>
    private static void InitFormation (JSONNode data, bool isPlayer)
	{
        JSONNode shipData;
        JSONArray partsData = null;
        ShipCombat sc;
        int row;
        int col;
        ShipCombat[,] formationGrid;
        string charType;
		
        ShipCombat[] chars;
		
        if (isPlayer)
        {
            chars = leftChars;
            formationGrid = leftFormationGrid;
            charType = "player";
        }
        else
        {
            chars = rightChars;
            formationGrid = rightFormationGrid;
            charType = "ai";
        }

        for ( int s = 0; s < data.Count; s++)
        {
			shipData = data[s];
	        // A ship without Row or Col is placed at 0 on that axis.
	        row = (shipData["Row"] == null? 0 : shipData["Row"].AsInt);
	        col = (shipData["Col"] == null? 0 : shipData["Col"].AsInt);

            sc = new ShipCombat();
			chars[s] = sc;

            sc.id = shipData["PlayerShipId"].AsLong;
            // Unlike InitPvpList, this lookup has no ContainsKey check; sc.ship is used on the
            // next line.
            sc.ship = configShip[shipData["ShipId"].AsInt] as Ship;
            sc.shipclass = sc.ship.shipClass;
            sc.charType = charType;
            sc.level = shipData["Level"].AsInt;
            sc.xp = shipData["Xp"].AsInt;

            if (shipData["SkinId"] != null)
            {
                sc.skinId = shipData["SkinId"].AsInt;
            
                if (sc.ship != null && sc.skinId > 0 )
                {
                    // This indexes skinList directly, so the skinId must exist in the ship's
                    // skinList.
                    sc.skin = sc.ship.skinList[sc.skinId];
                }
            }            

            sc.row = row;
            sc.col = col;
            sc.charId = charIndex;

            if (sc.ship.skillUlti > 0 && sc.ship.special != null && sc.ship.special.effects.ContainsKey(1))
            {
                CombatEffect effect = new CombatEffect();
                
                effect.init(sc.ship.special.effects[1][0]);
                effect.skill = sc.ship.special;
                Item temp = new Item();
                temp.iconNameThumb = sc.ship.shipPrefab;
                temp.textureType = Utils.TextureType.Ship;

                effect.item = temp;
                sc.ulti = effect;
            }

            if (shipData["Parts"] != null)
            {
		        // The as cast yields null when Parts is not an array, and SetParts is then
		        // skipped.
		        partsData = shipData["Parts"] as JSONArray;
		        if (partsData != null)
		        {	
			        SetParts(partsData, sc);
		        }
	        }

			// Two ships with the same row and col leave only the later one in the grid, although
			// both stay in the arrays.
			formationGrid[sc.row, sc.col] = sc;

            CombatState.chars[charIndex] = sc;

            charIndex++;
        }
    }

    /// <summary>
    /// For each part, a PlayerInventory is built from the JSON, and ItemType picks the slot. A
    /// weapon also gets a ShipEquip that holds its final damage and starts with no cooldown. Armor,
    /// shield and engine are single slots, so a later part of the same type replaces an earlier
    /// one. A crew member with ItemOrder 1 becomes mainCrew. Unknown types are ignored.
    /// </summary>
    public static void SetParts (JSONArray partsData, ShipCombat sc)
    {
		foreach(JSONNode part in partsData)
		{
            int itemType  = part["ItemType"].AsInt;
            int itemRarity  = part["ItemRarity"].AsInt;
            int order = part["ItemOrder"].AsInt;

            PlayerInventory playerInventory = new PlayerInventory();
            playerInventory.initInventory(part);

			switch (itemType)
			{
				case (int)Item.Type.Weapon:
                    sc.shipWeapons.Add(playerInventory);

                    Weapon weapon = playerInventory.item as Weapon;
                    ShipEquip shipEquip = new ShipEquip();
                    shipEquip.itemOrder = order;
                    shipEquip.turnsRequiredForCooldown = 0;
                    // The ShipEquip rarity comes from the part's ItemRarity, while the damage
                    // below uses the inventory's level and rarity.
                    shipEquip.rarity = itemRarity;
                    shipEquip.level = playerInventory.level;
                    shipEquip.damageFinal = weapon.Damage(playerInventory.level, playerInventory.rarity);
                    shipEquip.weapon = weapon;
                    shipEquip.AddEffects(playerInventory);
                    sc.shipEquips.Add(shipEquip);

					break;

				case (int)Item.Type.Armor:
					sc.shipArmor = playerInventory;	

                    sc.AddEffects(playerInventory);

					break;

				case (int)Item.Type.Shield:
                    sc.shipShield = playerInventory;

                    sc.AddEffects(playerInventory);

					break;

				case (int)Item.Type.Engine:
                    sc.shipEngine = playerInventory;

                    sc.AddEffects(playerInventory);

					break;

				case (int)Item.Type.Crew:
                    playerInventory.itemOrder = order;
					
                    sc.shipCrews.Add(playerInventory);
		
                    sc.AddEffects(playerInventory);

                    if (order == 1)
                    {
                        sc.mainCrew = playerInventory.item as Crew;
                    }
					break;

				default:
					break;
			}									
		}
    }

}

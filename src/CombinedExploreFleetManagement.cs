/*
 * Runs a fleet-formation screen with a 3x3 grid of player slots, a 3x3 grid of enemy slots and a
 * list of the player's ships that can be placed into the player grid. Init builds both grids from
 * prefabs, fills the list from GameState.me.ships and caches the list icons in psl; the equip,
 * unequip, JSON and validation methods all read the slot components in playerFleet and the icons
 * in psl, so Init has to run before them. A formation is saved and restored as a JSON array of
 * ShipId/Row/Col entries, and a slot index is always row*3+col. Every equip and unequip refreshes
 * the count label, the attack button and the threat level. A tutorial path fills a fixed formation
 * and repeats a drag hint until a ship is equipped, and FleetManageShipDrag gives each icon its
 * drag ghost and click-to-show-crew.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using LocalizationPackage;

public class CombinedExploreFleetManagement : MonoBehaviour
{
    /// <summary>
    /// Upper bound on equipped ships, checked by UpdateEquippedShips and IsValidFleet; it is a
    /// public field, so a value set on the component replaces the 5.
    /// </summary>
    public int MAX_SHIPS = 5;
    /// <summary>
    /// Set in Awake, so the most recent instance to wake is the one other code reaches through this
    /// field.
    /// </summary>
    public static CombinedExploreFleetManagement current;
    /// <summary>
    /// PlayerPrefs key for the saved formation JSON; JSONStringToPlayerFleetData reads it when
    /// given no string and clears it when an entry names an unknown ship or id 0.
    /// </summary>
    public static string playerPrefFleetName = "CombinedExploreFleet";
    /// <summary>
    /// Colour of the fleet count label while the count is within 1..MAX_SHIPS.
    /// </summary>
    private Color _colorBlue = new Color(0.77f, 0.99f, 1f);

    /// <summary>
    /// Nine player slot images indexed row*3+col; Init replaces whatever was assigned here.
    /// </summary>
    public Image[] playerFleet;
    public Image[] enemyFleet;

    public Image panelPlayerFleet;
    public Image panelEnemyFleet;

    public GameObject crewIconsHolder;
    /// <summary>
    /// Indexed by a crew item's itemOrder minus one in ShowCrew.
    /// </summary>
    public EquipmentNewGUIIcon[] crewIcons;

    public Text lblFleetCount;
    public Button btnAttack;
    public Button btnCancel;
    public Image PlayerShipList;
    /// <summary>
    /// Captured at the end of Init while every ship icon is still under PlayerShipList; equipped
    /// icons are reparented into slots but stay in this array, so loops over psl reach both
    /// equipped and unequipped ships.
    /// </summary>
    private FleetManageShipIcon[] psl;
    public Text lblPlayerThreatLevel;
    public Text lblEnemyThreatLevel;

    public List<PlayerShip> enemyShips = null;
    /// <summary>
    /// Read by LoadEnemyFleet; null means there is no enemy formation to show.
    /// </summary>
    public List<PlayerFleetShip> enemyFleetShips = null;
    private List<PlayerShip> playerShipsOrdered;

    public GameObject tutorialTapIcon;
    /// <summary>
    /// List icon whose ship matches TutorialController.UNLOCK_SHIP1_ID; the tutorial drag hint
    /// starts from its sprite.
    /// </summary>
    FleetManageShipIcon tutorialShipIcon;
    /// <summary>
    /// Keeps the hint coroutine looping; HideTutorialDragAnimation clears it.
    /// </summary>
    bool repeatDragAnimation;

    private void Awake()
    {
        current = this;
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// True only when all three CanvasGroup settings match what Show sets; any partial state counts
    /// as inactive.
    /// </summary>
    public bool IsActive()
    {
        if (this.GetComponent<CanvasGroup>().alpha == 1 && this.GetComponent<CanvasGroup>().interactable
            && this.GetComponent<CanvasGroup>().blocksRaycasts)
            return true;

        return false;
    }

    public void Show()
    {
        this.GetComponent<CanvasGroup>().alpha = 1;
        this.GetComponent<CanvasGroup>().interactable = true;
        this.GetComponent<CanvasGroup>().blocksRaycasts = true;

        // Syncs the toggles with PlayerPrefs: autoplay defaults to 0 (off), threatLevelWarning to
        // 1 (on).
        CombinedExploreController.current.autoCombatToggle.isOn = PlayerPrefs.GetInt("autoplay", 0) == 0 ? false : true;
        CombinedExploreController.current.threatLevelWarningToggle.isOn = PlayerPrefs.GetInt("threatLevelWarning", 1) == 0 ? false : true;
    }

    public void Hide()
    {
        this.GetComponent<CanvasGroup>().alpha = 0;
        this.GetComponent<CanvasGroup>().interactable = false;
        this.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void CancelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_menu_back");
        Hide();
    }

    /// <summary>
    /// Shows "count / MAX_SHIPS" and gates the attack button: with MAX_SHIPS 5, 0 ships gives "0 /
    /// 5" in red with attack disabled, 6 ships is red as well, and 1 to 5 is blue with attack
    /// enabled.
    /// </summary>
    public void UpdateEquippedShips()
    {
        int activeShipsCount = GetActiveShips();
        lblFleetCount.text = activeShipsCount.ToString() + " / " + MAX_SHIPS;

        if (activeShipsCount > MAX_SHIPS || activeShipsCount <= 0)
        {
            lblFleetCount.color = Color.red;
            btnAttack.interactable = false;
        }
        else
        {
            lblFleetCount.color = _colorBlue;
            btnAttack.interactable = true;
        }
    }

    /// <summary>
    /// Each UnequipShip call also refreshes the labels, so they are updated once per ship.
    /// </summary>
    public void ResetPlayerFleet()
    {
        foreach (FleetManageShipIcon playerShip in psl)
            UnequipShip(playerShip);
    }

    /// <summary>
    /// Hides enemy slots only through alpha; their ship and isEquipped values stay until
    /// LoadEnemyFleet or LoadEnemyFleetTutorial overwrites them.
    /// </summary>
    public void ResetEnemyFleet()
    {
        foreach (Image formationSlot in enemyFleet)
        {
            formationSlot.GetComponent<FleetManageShipIcon>()._canvasGroup.alpha = 0;
        }
    }

    public void HideCrew()
    {
        crewIconsHolder.SetActive(false);
        for (var i = 0; i < crewIcons.Length; i++)
        {
            crewIcons[i].gameObject.SetActive(false);
        }
    }

    public void DeselectAllShips()
    {
        HideCrew();
        foreach (FleetManageShipIcon playerShip in psl)
        {
            if (playerShip.highlightedFrame == null)
            {
                continue;
            }
            playerShip.highlightedFrame.SetActive(false);
        }
    }

    /// <summary>
    /// DeselectAllShips also runs HideCrew, so every crew icon starts hidden and only the crew
    /// items on this ship are shown again.
    /// </summary>
    public void ShowCrew(PlayerShip ps)
    {
        DeselectAllShips();
        crewIconsHolder.SetActive(true);

        foreach (KeyValuePair<long, PlayerInventory> playerinventory in GameState.me.inventory)
        {
            if (playerinventory.Value.shipId == ps.id && playerinventory.Value.itemType == PlayerInventory.CREW_TYPE)
            {
                // itemOrder 1 maps to crewIcons[0]; an itemOrder outside 1..crewIcons.Length
                // throws IndexOutOfRangeException.
                int index = playerinventory.Value.itemOrder - 1;
                EquipmentNewGUIIcon crewIcon = crewIcons[index];

                crewIcon.inventoryId = playerinventory.Value.id;
                crewIcon.SetRarityStars(playerinventory.Value.rarity);
                crewIcon.levelLabel.text = playerinventory.Value.level.ToString();
                crewIcon.gameObject.SetActive(true);

                // The thumbnail loads in a coroutine, so the icon can show before its texture
                // arrives.
                StartCoroutine(Utils.SetTextureAssetBundle(playerinventory.Value.item.iconNameThumb,
                    crewIcon.sprt, Utils.TextureType.Crew, true));
            }
        }
    }

    /// <summary>
    /// Hides the panel and crew, rebuilds both 3x3 grids, refills the ship list and refreshes the
    /// count and threat labels.
    /// </summary>
    public void Init()
    {
        Hide();
        HideCrew();

        // setting up fleet
        playerFleet = new Image[9];
        enemyFleet = new Image[9];
        panelPlayerFleet.gameObject.SetActive(true);
        panelEnemyFleet.gameObject.SetActive(true);

        for (var i = 0; i < 9; i++)
        {
            // Splits the flat index into grid coordinates; for example i = 5 gives row 1 and col
            // 2, the inverse of row*3+col used elsewhere.
            int rowInd = (int)Mathf.Floor(i / 3f);
            int colInd = i % 3;

            // create player formation slots
            GameObject playerSlot = Instantiate(Resources.Load("GUI/ExploreCombined/Formation Ship Icon Holder")) as GameObject;
            playerFleet[i] = playerSlot.GetComponent<Image>();
            playerSlot.transform.SetParent(panelPlayerFleet.transform, false);
            FleetManageShipIcon playerSlotFleet = playerSlot.GetComponent<FleetManageShipIcon>();
            playerSlotFleet.row = rowInd;
            playerSlotFleet.col = colInd;
            // Starting unequipped keeps GetActiveShips at zero until a ship is placed.
            playerSlotFleet.isEquipped = false;

            // create enemy formation slots
            GameObject enemySlot = Instantiate(Resources.Load("GUI/ExploreCombined/Formation Ship Icon")) as GameObject;
            // Enemy slots are built from the ship icon prefab itself rather than the holder prefab
            // the player slots use.
            enemyFleet[i] = enemySlot.GetComponent<Image>();
            enemySlot.transform.SetParent(panelEnemyFleet.transform, false);
            FleetManageShipIcon enemySlotFleet = enemySlot.GetComponent<FleetManageShipIcon>();
            enemySlotFleet.row = rowInd;
            enemySlotFleet.col = colInd;

            // disable drag
            enemySlot.GetComponent<FleetManageShipDrag>().enabled = false;
        }

        // empty ship list
        foreach (Transform child in PlayerShipList.transform)
            GameObject.Destroy(child.gameObject);

        Dictionary<long, PlayerShip> inventory = GameState.me.ships;
        playerShipsOrdered = new List<PlayerShip>();
        foreach (KeyValuePair<long, PlayerShip> o in inventory)
        {
            playerShipsOrdered.Add(o.Value);
        }

        // The second sort replaces the first as primary key; because LINQ ordering is stable,
        // ships end up by level descending with equal levels kept in name order, e.g.
        // (B,3),(A,3),(C,1) becomes A, B, C.
        playerShipsOrdered = playerShipsOrdered.OrderBy(o => o.ship.shipName).OrderByDescending(o => o.level).ToList();

        // assign player's ships 
        foreach (PlayerShip ship in playerShipsOrdered)
        {
            GameObject o = Instantiate(Resources.Load("GUI/ExploreCombined/Formation Ship Icon")) as GameObject;
            o.transform.SetParent(PlayerShipList.transform, false);

            FleetManageShipIcon playerShip = o.GetComponent<FleetManageShipIcon>();
            // List icons start unhighlighted; DeselectAllShips keeps it so.
            playerShip.highlightedFrame.SetActive(false);

            // check ship weapon inventory
            foreach (KeyValuePair<long, PlayerInventory> playerinventory in GameState.me.inventory)
            {
                // Stops at the first matching item; hasWeapons is only ever set true here.
                if (playerinventory.Value.shipId == ship.id && playerinventory.Value.itemType == 1)
                {
                    playerShip.hasWeapons = true;
                    break;
                }
            }

            playerShip.ship = ship;
            playerShip.Refresh();

            // If several ships match, the last one in sorted order becomes the hint source.
            if (ship.ship.id == TutorialController.UNLOCK_SHIP1_ID)
            {
                tutorialShipIcon = playerShip;
            }
        }

        psl = PlayerShipList.GetComponentsInChildren<FleetManageShipIcon>();

        UpdateEquippedShips();
        UpdatePlayerCurrentThreatLevel();
    }

    /// <summary>
    /// Places each enemy ship at row*3+col, so row 2, col 1 lands in slot 7; a position outside
    /// 0..8 throws, and two ships on one position leave the later one shown.
    /// </summary>
    public void LoadEnemyFleet()
    {
        if (enemyFleetShips == null)
        {
            return;
        }

        ResetEnemyFleet();
        int fleetSlotIndex = 0;
        foreach (PlayerFleetShip fleetShip in enemyFleetShips)
        {
            PlayerShip ship = fleetShip.ship;
            fleetSlotIndex = fleetShip.row * 3 + fleetShip.col;

            Image formationSlot = enemyFleet[fleetSlotIndex];
            FleetManageShipIcon formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();
            formationSlotShip.isEquipped = true;
            formationSlotShip.ship = ship;
            formationSlotShip.highlightedFrame.SetActive(false);
            formationSlotShip.RefreshEnemy();
        }
    }

    /// <summary>
    /// Shows the panel for the tutorial, locks cancel, puts the player's ship of definition id 6 in
    /// row 0, col 1 and hides every list ship except that ship and the tutorial unlock ship.
    /// </summary>
    public void ShowTutorialFormation()
    {
        current.Show();
        if (btnCancel != null)
            btnCancel.interactable = false;

        // FLEET
        long playerShipId = 0;
        foreach (KeyValuePair<long, PlayerShip> o in GameState.me.ships)
        {
            PlayerShip ship2 = o.Value;
            if (ship2.ship.id == 6)
            {
                playerShipId = ship2.id;
                break;
            }
        }

        // Without a ship of id 6 no formation is prefilled, but the rest of the tutorial setup
        // still runs.
        if (playerShipId != 0)
        {
            // Passing the string directly means PlayerPrefs is not read; ShipId is written as a
            // string, which JSONStringToPlayerFleetData accepts.
            string jsonString = "[{\"ShipId\":\"" + playerShipId + "\",\"Row\":0,\"Col\":1}]";
            JSONStringToPlayerFleetData(jsonString);
        }

        // unavailable ships preview
        foreach (FleetManageShipIcon shipPlayer in psl)
        {
            if (shipPlayer.ship.ship.id == TutorialController.UNLOCK_SHIP1_ID)
                continue;

            if (shipPlayer.ship.ship.id == 6)
            {
                // Turning off blocksRaycasts on the first CanvasGroup found lets pointer events
                // pass through this icon.
                CanvasGroup selectCanvas = shipPlayer.GetComponentInChildren<CanvasGroup>();
                if (selectCanvas != null)
                {
                    selectCanvas.blocksRaycasts = false;
                }
            }
            else
            {
                shipPlayer.gameObject.SetActive(false);
            }
        }

        LoadEnemyFleetTutorial();
        TutorialController.StartConversation("FormationTutorial");

        // ui
        if (btnAttack != null)
        {
            btnAttack.interactable = false;
        }

        if (CombinedExploreController.current.threatLevelWarningToggle != null)
        {
            CombinedExploreController.current.threatLevelWarningToggle.interactable = false;
        }

        if (CombinedExploreController.current.autoCombatToggle != null)
        {
            CombinedExploreController.current.autoCombatToggle.interactable = false;
        }
    }

    /// <summary>
    /// Fills enemy slots 0, 2 and 4 (row 0 col 0, row 0 col 2, row 1 col 1) with ships built in
    /// place; slots 0 and 2 share one PlayerShip instance.
    /// </summary>
    public void LoadEnemyFleetTutorial()
    {
        ResetEnemyFleet();
        int fleetSlotIndex = 0;

        PlayerShip ps = null;
        Ship ship = null;
        Image formationSlot = null;
        FleetManageShipIcon formationSlotShip = null;
        // One ShipClass object serves the first two slots; a new one is made for the third.
        ShipClass sc = new ShipClass();

        // ENEMY FLEET SLOT 1
        sc.id = 5;
        fleetSlotIndex = 0;
        formationSlot = enemyFleet[fleetSlotIndex];
        formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();
        ship = new Ship();
        ship.shipPrefab = "SciFiFighterA5";
        ps = new PlayerShip();
        ps.level = 1;
        ps.shipclass = sc;
        ps.ship = ship;
        formationSlotShip.isEquipped = true;
        formationSlotShip.ship = ps;
        formationSlotShip.highlightedFrame.SetActive(false);
        formationSlotShip.RefreshEnemy();

        // ENEMY FLEET SLOT 2
        fleetSlotIndex = 2;
        formationSlot = enemyFleet[fleetSlotIndex];
        formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();
        formationSlotShip.isEquipped = true;
        formationSlotShip.ship = ps;
        formationSlotShip.highlightedFrame.SetActive(false);
        formationSlotShip.RefreshEnemy();

        // ENEMY FLEET SLOT 3
        fleetSlotIndex = 4;
        formationSlot = enemyFleet[fleetSlotIndex];
        formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();
        ship = new Ship();
        ship.shipPrefab = "ScharnhorstClassHeavyCruiser";
        sc = new ShipClass();
        sc.id = 3;
        ps = new PlayerShip();
        ps.level = 1;
        ps.shipclass = sc;
        ps.ship = ship;
        formationSlotShip.isEquipped = true;
        formationSlotShip.ship = ps;
        formationSlotShip.highlightedFrame.SetActive(false);
        formationSlotShip.RefreshEnemy();

        // The enemy threat text is fixed here rather than computed from the ships shown.
        lblEnemyThreatLevel.text = Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": 310";
    }

    /// <summary>
    /// Walks slots in index order and returns the first equipped ship whose TotalPowerCost in
    /// invstats exceeds its TotalPowerCapacity after CombineInventoryStats; otherwise returns null.
    /// </summary>
    public PlayerShip GetOverCapacityShip()
    {
        PlayerShip overCapacityShip = null;

        foreach (Image formationSlot in playerFleet)
        {
            FleetManageShipIcon formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();

            // Slots without a ship, or with a ship whose id is 0, are skipped.
            if (formationSlotShip.ship == null || formationSlotShip.ship.id == 0)
            {
                continue;
            }

            PlayerShip ship = formationSlotShip.ship;
            Dictionary<string, float> sStats = ship.GetStatsVal();
            ship.CombineInventoryStats(sStats);

            if (ship.invstats["TotalPowerCost"] > ship.invstats["TotalPowerCapacity"])
            {
                return ship;
            }
        }

        return overCapacityShip;
    }

    /// <summary>
    /// Serialises occupied slots in index order; ship 42 at row 1, col 2 becomes
    /// [{"ShipId":"42","Row":1,"Col":2}], with ShipId as a string and Row and Col as numbers.
    /// </summary>
    public string FleetDataToJSONString()
    {
        string jsonString = string.Empty;
        JSONObject jsonObj;
        JSONObject jsonLi = new JSONObject(JSONObject.Type.ARRAY);

        foreach (Image formationSlot in playerFleet)
        {
            FleetManageShipIcon formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();

            if (formationSlotShip.ship == null || formationSlotShip.ship.id == 0)
            {
                continue;
            }

            jsonObj = new JSONObject(JSONObject.Type.OBJECT);
            jsonObj.AddField("ShipId", formationSlotShip.ship.id.ToString());
            jsonObj.AddField("Row", formationSlotShip.row);
            jsonObj.AddField("Col", formationSlotShip.col);
            jsonLi.Add(jsonObj);
        }
        jsonString = jsonLi.ToString();

        return jsonString;
    }

    /// <summary>
    /// Rebuilds the player formation from a JSON array, from the given string or, when that is
    /// empty, from the saved PlayerPrefs value.
    /// </summary>
    public void JSONStringToPlayerFleetData(string fleetData = "")
    {
        // The default empty argument means an explicit empty string also falls back to the saved
        // formation.
        string fleetConfig = (fleetData != string.Empty ? fleetData : PlayerPrefs.GetString(playerPrefFleetName, string.Empty));

        if (fleetConfig == string.Empty)
        {
            return;
        }

        JSONObject jsonArr = new JSONObject(fleetConfig);

        if (jsonArr == JSONObject.nullJO)
        {
            return;
        }

        List<long> addlist = new List<long>();
        // Reset happens only after the string parsed, so an empty or unparseable value leaves the
        // current formation untouched.
        ResetPlayerFleet();
        for (int i = 0; i < jsonArr.Count; i++)
        {
            JSONObject fleetJson = jsonArr[i];
            // Row and Col go through their text form, e.g. 1 becomes "1"; a value that is not an
            // integer makes int.Parse throw.
            int row = int.Parse(fleetJson["Row"].ToString());
            int col = int.Parse(fleetJson["Col"].ToString());
            long shipId = 0;

            // Handles ShipId written as a string, as FleetDataToJSONString writes it, or as a
            // number, which is read as an int and widened to long.
            if (fleetJson["ShipId"].IsString)
            {
                string shipIdStr = "0";
                fleetJson.GetField(ref shipIdStr, "ShipId", "0");
                shipId = long.Parse(shipIdStr);
            }
            else
            {
                int shipIdInt = 0;
                fleetJson.GetField(ref shipIdInt, "ShipId", 0);
                shipId = shipIdInt;
            }

            int formationSlotindex = row * 3 + col;

            // An id of 0 or one the player no longer owns clears the saved formation and returns
            // at once, leaving ships already equipped in place and skipping the threat refresh at
            // the end.
            if (shipId == 0)
            {
                PlayerPrefs.SetString(playerPrefFleetName, string.Empty);
                return;
            }

            if (!GameState.me.ships.ContainsKey(shipId))
            {
                PlayerPrefs.SetString(playerPrefFleetName, string.Empty);
                return;
            }

            PlayerShip ship = GameState.me.ships[shipId];

            // When an id appears twice, the first entry wins and later ones are ignored.
            if (addlist.Contains(ship.id))
            {
                continue;
            }

            FleetManageShipIcon formationSlotShip = playerFleet[formationSlotindex].GetComponent<FleetManageShipIcon>();
            addlist.Add(ship.id);

            // If no list icon holds this ship, the slot stays empty, although the id is already in
            // addlist.
            foreach (FleetManageShipIcon shipPlayer in psl)
            {
                if (shipPlayer.ship == null)
                {
                    continue;
                }

                if (shipPlayer.ship.id == ship.id)
                {
                    EquipShip(shipPlayer, formationSlotShip, true);
                    break;
                }
            }
        }

        UpdateEquippedShips();
        UpdatePlayerCurrentThreatLevel();
    }

    /// <summary>
    /// Counts isEquipped on the grid slots rather than on the list icons.
    /// </summary>
    public int GetActiveShips()
    {
        int amt = 0;
        foreach (Image playerFormationSlot in playerFleet)
        {

            FleetManageShipIcon shipFormationSlot = playerFormationSlot.GetComponent<FleetManageShipIcon>();

            if (!shipFormationSlot.isEquipped)
            {
                continue;
            }

            amt++;
        }
        return amt;
    }

    /// <summary>
    /// Checks run in order and only the first failure shows a message: no ships, too many ships,
    /// then power capacity.
    /// </summary>
    public bool IsValidFleet()
    {
        int amt = GetActiveShips();

        if (amt <= 0)
        {
            MessageControllerNew.ShowMessage("No ships selected.", MessageControllerNew.Type.Close);
            return false;
        }

        if (amt > MAX_SHIPS)
        {
            MessageControllerNew.ShowMessage("Too many ships selected. Max " + MAX_SHIPS + " allowed.", MessageControllerNew.Type.Close);
            return false;
        }

        // The power-capacity check only runs when the player owns more than 6 ships.
        if (GameState.me.ships.Count > 6)
        {
            PlayerShip overCapacityShip = GetOverCapacityShip();
            if (overCapacityShip != null)
            {
                MessageControllerNew.ShowMessage("Your " + overCapacityShip.ship.translatedName() + " ship is over capacity. Please remove or change your equipment first.", MessageControllerNew.Type.Close);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Frees the slot the icon was in and moves the icon back under the list; SetParent appends it,
    /// so it ends up last rather than at its sorted place.
    /// </summary>
    public void UnequipShip(FleetManageShipIcon ship)
    {
        if (ship.formationSlotHolderlink != null)
        {
            ship.formationSlotHolderlink.isEquipped = false;
            ship.formationSlotHolderlink.ship = null;
            ship.formationSlotHolderlink = null;
        }

        ship.isEquipped = false;
        ship.row = 0;
        ship.col = 0;
        ship.transform.SetParent(PlayerShipList.transform, false);

        UpdateEquippedShips();
        UpdatePlayerCurrentThreatLevel();
    }

    /// <summary>
    /// Moves a list icon into a grid slot, links the two both ways and copies the ship onto the
    /// slot so count, threat and JSON see it.
    /// </summary>
    public void EquipShip(FleetManageShipIcon ship, FleetManageShipIcon shipFormationSlot, bool unEquipPreviousSlot = true)
    {
        if (ship.formationSlotHolderlink != null)
        {
            // With false, the previous slot keeps its isEquipped flag and ship reference.
            if (unEquipPreviousSlot)
            {
                ship.formationSlotHolderlink.isEquipped = false;
                ship.formationSlotHolderlink.ship = null;
            }
        }

        ship.isEquipped = true;
        shipFormationSlot.isEquipped = true;

        ship.transform.SetParent(shipFormationSlot.transform, false);
        // Stretch anchors make the icon fill its slot.
        ship.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
        ship.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
        ship.GetComponent<RectTransform>().offsetMax = new Vector2(1f, 1f);
        ship.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
        ship.row = shipFormationSlot.row;
        ship.col = shipFormationSlot.col;

        ship.formationSlotHolderlink = shipFormationSlot;
        shipFormationSlot.shiplink = ship;
        shipFormationSlot.ship = ship.ship;

        UpdateEquippedShips();
        UpdatePlayerCurrentThreatLevel();
        // Every equip ends the tutorial hint; when the hint was looping this also spawns the arrow
        // at the attack button.
        HideTutorialDragAnimation();
    }

    /// <summary>
    /// Started by name so HideTutorialDragAnimation can stop it with the matching string overload.
    /// </summary>
    public void StartTutorialDragAnimation()
    {
        StartCoroutine("StartTutorialDragAnimationCoroutine");
    }

    /// <summary>
    /// Restarts the 1.2 s tween every 2 s, so the tap icon rests about 0.8 s at the centre slot
    /// before jumping back.
    /// </summary>
    private IEnumerator StartTutorialDragAnimationCoroutine()
    {
        repeatDragAnimation = true;

        while (repeatDragAnimation)
        {
            ShowTutorialDragAnimation();
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// Moves the tap icon from the tutorial ship's sprite to playerFleet[4], the centre slot at row
    /// 1, col 1.
    /// </summary>
    private void ShowTutorialDragAnimation()
    {
        if (tutorialTapIcon == null || playerFleet == null
            || playerFleet[4] == null || tutorialShipIcon == null)
        {
            return;
        }

        // Stopping the running tween first keeps it from fighting the jump back to the start
        // point.
        iTween.Stop(tutorialTapIcon);
        tutorialTapIcon.SetActive(true);
        tutorialTapIcon.transform.position = tutorialShipIcon.shipSpriteImage.rectTransform.position;

        var itweenHashtable = new Hashtable();
        itweenHashtable.Add("easeType", iTween.EaseType.easeInOutSine);
        itweenHashtable.Add("position", playerFleet[4].rectTransform.position);
        itweenHashtable.Add("time", 1.2f);

        iTween.MoveTo(tutorialTapIcon, itweenHashtable);
    }

    private void HideTutorialDragAnimation()
    {
        if (tutorialTapIcon == null)
        {
            return;
        }

        // The reason why we're not just looping this animation is because it would flash a bunch of times
        // before showing the last "To begin the battle..." state
        // We're just replicating the loop by creating and instantiating the arrow and swirl animation
        if (repeatDragAnimation && CombinedExploreController.current != null && CombinedExploreController.current.tutorialArrow != null)
        {
            // Only spawned while repeatDragAnimation is still true, so the first equip creates one
            // arrow and later equips find the flag cleared.
            var attackArrow = GameObject.Instantiate(CombinedExploreController.current.tutorialArrow);
            if (btnAttack.transform.parent != null && btnAttack.transform.parent.parent != null)
            {
                attackArrow.transform.SetParent(btnAttack.transform.parent.parent, false);
                attackArrow.transform.position = btnAttack.transform.position;
                attackArrow.gameObject.SetActive(true);
            }
        }

        iTween.Stop(tutorialTapIcon);
        tutorialTapIcon.SetActive(false);

        repeatDragAnimation = false;
        StopCoroutine("StartTutorialDragAnimationCoroutine");
    }

    /// <summary>
    /// Starts from the player-level threat, adds each equipped slot's ship threat, truncates the
    /// total to int for the label and stores it in CombatState.currentThreatLevel.
    /// </summary>
    void UpdatePlayerCurrentThreatLevel()
    {
        float threatLevel = Utils.CalculatePlayerLevelThreatLevel();

        foreach (Image formationSlot in playerFleet)
        {
            FleetManageShipIcon formationSlotShip = formationSlot.GetComponent<FleetManageShipIcon>();

            if (!formationSlotShip.isEquipped)
            {
                continue;
            }

            // Slots flagged equipped but missing ship data add nothing.
            if (formationSlotShip.ship == null || formationSlotShip.ship.ship == null)
            {
                continue;
            }

            threatLevel += Utils.CalculateShipThreatLevel(formationSlotShip.ship);
        }

        lblPlayerThreatLevel.text = Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": " + (int)threatLevel;

        CombatState.currentThreatLevel = (int)threatLevel;
    }

}
/// <summary>
/// Gives a ship icon a floating drag ghost that follows the pointer under the root canvas while
/// dimming the original, and shows the ship's crew on click; where the ship lands is not decided
/// here.
/// </summary>
[RequireComponent(typeof(Image))]
public class FleetManageShipDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    /// <summary>
    /// When true, the ghost takes position and rotation from the rect under the pointer instead of
    /// the canvas.
    /// </summary>
    public bool dragOnSurfaces = false;

    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;

    private FleetManageShipIcon thisIcon;
    /// <summary>
    /// Caches the sibling FleetManageShipIcon on first use.
    /// </summary>
    private void SetIcon()
    {
        if (thisIcon == null)
            thisIcon = GetComponent<FleetManageShipIcon>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        SetIcon();
        thisIcon.ShowCrew();
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        // Without a parent Canvas no ghost is made, and OnDrag and OnEndDrag then do nothing
        // because m_DraggingIcon stays null.
        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
            return;

        m_DraggingIcon = new GameObject("icon");
        GameObject dragGO = new GameObject("icon_child");
        dragGO.transform.SetParent(m_DraggingIcon.transform, false);

        SetIcon();
        thisIcon.shipSpriteImage.color = new Color(1, 1, 1, 0.3f);
        m_DraggingIcon.transform.SetParent(canvas.transform, false);
        // Last sibling so the ghost draws over the rest of the canvas.
        m_DraggingIcon.transform.SetAsLastSibling();

        var image = m_DraggingIcon.AddComponent<Image>();
        var group = m_DraggingIcon.AddComponent<CanvasGroup>();
        // The ghost ignores raycasts so the objects under the pointer, not the ghost, receive
        // pointer events while dragging.
        group.blocksRaycasts = false;

        // The ghost shows the class icon with the ship texture on a child, both at native size.
        image.sprite = thisIcon.shipClassIcon.sprite;
        image.SetNativeSize();

        var image2 = dragGO.AddComponent<RawImage>();
        image2.texture = thisIcon.shipSpriteImage.texture;
        image2.SetNativeSize();

        if (dragOnSurfaces)
            m_DraggingPlane = transform as RectTransform;
        else
            m_DraggingPlane = canvas.transform as RectTransform;

        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        // Follows whatever rect the pointer is over so the ghost matches that surface's plane.
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // If the screen point does not hit the plane, the ghost stays where it was for this event.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // thisIcon was set in OnBeginDrag, which also created the ghost checked here.
        if (m_DraggingIcon != null)
        {
            thisIcon.shipSpriteImage.color = Color.white;
            Destroy(m_DraggingIcon);
        }
    }

    /// <summary>
    /// Returns T from go itself or its nearest ancestor that has one; null when go is null or none
    /// is found.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}

/*
 * Drives the hangar screen. It loads the owned, for-sale ships into an icon strip and shows the
 * selected ship's 3D model, stat hexagon and combined stats. It lets the player equip inventory
 * items into typed slots, and it previews, unlocks and applies ship skins. Equipment edits stay
 * local in equipmentItems, which is keyed by inventory id, until SaveEquipment posts them; only on
 * success does it run the follow-up action queued in saveEquipmentCallBack. The stat texts and the
 * save-time power check both read invstats, which CombineInventoryStats rebuilds for the selected
 * player ship; startup runs Awake, then the PreloadIcons coroutine, which ends by calling
 * PostPreloadInit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Advertisements;
using PixelCrushers.DialogueSystem;
using UniRx;

public class EquipmentController : MonoBehaviour
{
    /// <summary>
    /// Singleton handle assigned in Awake. SaveProfileResult checks it for null before touching any
    /// UI.
    /// </summary>
    public static EquipmentController current;

    public GameObject spaceSceneHolder;

    public GameObject shipModelHolder;

    public GameObject[] mainCanvases;

    public Color redColor;
    public Color greenColor;

    /// <summary>
    /// Key of the player's own ship instance in GameState.me.ships. selectedShipId below is instead
    /// the ship config id that keys shipyardShips. Zero means nothing is chosen yet; PopulateShips
    /// and SelectShip only fill this while it is still zero.
    /// </summary>
    public long selectedPlayerShipId = 0;
    public long selectedShipId = 0;

    /*
        LOAD SPACE SCENE
    */
    
    public GameObject currentLoadedShipModel = null; 

    private Ship selectedShip = null;

    /// <summary>
    /// Position of the selected ship in shipyardShipsOrdered. It is a list index, not an id, and is
    /// used to read selectedShipId back from the ordered list.
    /// </summary>
    public int selectedShipCounter = 0;

    /// <summary>
    /// Ordered-list index stored by SelectNextShip. ProcessChangeShip hands it to SelectShip once
    /// the pending save has finished or has been skipped.
    /// </summary>
    public int selectedNextShipIndex = 0;

    /// <summary>
    /// Set by EquipItem and cleared only by a successful SaveResult. While it is false,
    /// SaveEquipment makes no server call and goes straight to ProcessChangeShip.
    /// </summary>
    public bool equimentsChanged = false;

    /// <summary>
    /// Follow-up action that ProcessChangeShip runs after saving. Every case except Exit sets it
    /// back to Null, so one queued action runs at most once.
    /// </summary>
    public SaveEquipmentCallBack saveEquipmentCallBack = SaveEquipmentCallBack.Null;

    public enum SaveEquipmentCallBack
    {
        Null,
        SelectDifferentShip,
        OpenShipUpgrade,
        OpenItemUpgrade,
        OpenCrewUpgrade,
        OpenInventoryUpgrade,
        OpenCrewEvolve,
        OpenItemEvolve,
        /// <summary>
        /// Exit has the explicit value 10; the other members keep their implicit values 0 through
        /// 7.
        /// </summary>
        Exit = 10
    }

    public int selectedItemOrder = 0;
    /// <summary>
    /// Flat slot index computed in ShowInventoryPanel from the item type and order. It is compared
    /// with EquipmentItem.holderId to highlight the edited slot, and with equipContainers indices
    /// in SetSlot.
    /// </summary>
    public int selectedItemHolderId = 0;
    public int selectedItemType = 0;
    /// <summary>
    /// Inventory or ship id passed to OpenEnhancePanel by ProcessChangeShip. SetSlot also compares
    /// it with each icon's inventory id to redraw that icon's rarity stars.
    /// </summary>
    public long selectedPowerupId = 0;

    /*
     * Equipment Panel.
    */

    public GameObject equipmentPanel;

    public Sprite[] shipsClassIconsLibrary;

    //Buttons
    public Button backButton;
    public Button shipyardButton;
    public Button upgradeShipButton;
    public Button customizeShipButton;
    public Button setFlagshipButton;
    public GameObject currentFlagshipButton;

    //Panel Ship Polygon Stats
    public GameObject statsPolygonPanel;
    public UIPolygon statsPolygon;

    //Panel Ship Skin
    public Button useShipSkinButton;
    public Button unlockShipSkinButton;
    public GameObject shipSkinPanel;
    /// <summary>
    /// Zero stands for the default style. Any other value is a key of GameState.me.shipSkins, and
    /// UseShipSkin posts this value as the skin to equip.
    /// </summary>
    private long displayedPlayerShipSkinId = 0;
    /// <summary>
    /// Carousel position: 0 is the default look and 1..skinList.Count map to skinList entries in
    /// enumeration order. The previous and next handlers wrap this value around at both ends.
    /// </summary>
    private int selectedPlayerShipSkinIndex = 0;
    /// <summary>
    /// Skin whose textures are currently on the displayed model; an empty body means the ship's own
    /// textures. SelectShipSkin, ResetShipSkin and ShowInUseShipSkin read it to know which texture
    /// names to look for before swapping.
    /// </summary>
    public ShipSkin displayedShipSkin;

    public GameObject shipSkinCostCreditsPanel;
    public GameObject shipSkinCostMineralPanel;
    public GameObject shipSkinCostUnobtainiumPanel;
    public Text shipSkinCostText;
    public Text shipSkinCostCreditsText;
    public Text shipSkinCostMineralText;
    public Text shipSkinCostUnobtainiumText;
    public Text shipSkinNumberText;

    //Keep the original textures of selected ship
    private Texture selectedShipBaseTextureBody;
    /// <summary>
    /// Together with the body texture above, these are captured from the freshly loaded model in
    /// UpdateShip3DModel. ResetShipSkin puts them back to undo a skin preview.
    /// </summary>
    private Texture selectedShipBaseTextureWeapon;

    //Panel Ship Stats
    public Text hpLabel;
    public Text hpText;
    public Text physicalDamageLabel;
    public Text physicalDamageText;
    public Text energyDamageLabel;
    public Text energyDamageText;
    public Text explosiveDamageLabel;
    public Text explosiveDamageText;
    public Text accuracyAndCritLabel;
    public Text accuracyAndCritText;
    public Text armorLabel;
    public Text armorText;
    public Text armorDamageReductionText;
    public Text resistLabel;
    public Text resistText;
    public Text resistDamageReductionText;
    public Text shieldLabel;
    public Text shieldText;
    public Text speedLabel;
    public Text speedText;
    public Text speedDelayText;
    public Text evadeLabel;
    public Text evadeText;
    public Text powerLabel;
    public Text powerText;
    public Slider powerSliderBar;
    public Image powerSliderFillImage;
    public Text specialNameLabel;
    public Text specialNameText;
    public Text specialDescriptionText;
    public RawImage specialRawImage;

    /*
     * Inventory Panel.
    */

    public GameObject inventoryPanel;
    public CanvasGroup inventoryPanelCanvasGroup;
    public Text inventoryHeaderText;
    public GameObject iconsScrollPanel;
    public GameObject equipmentNewGUIIconPrefab;

    // Bottom panel texts
    public Text shipTypeText;
    public Text shipNameText;

    //Equipment Equip Containers
    public GameObject[] equipContainers;

    public Text shipThreatText;

    public  Button inventoryPanelSetAsLeaderButton;
    public  Button inventoryPanelPowerUpButton;

    public Sprite rarityStarBronze;
    public Sprite rarityStarSilver;
    public Sprite rarityStarGold;

    /*
     * Crew panel.
    */

    public GameObject crewDetailsPanel;
    public Text crewDetailsHeaderText;
    public Text crewDetailsLevelText;
    public Text crewDetailsExpLabel;
    public Text crewDetailsEXPText;
    public Slider crewDetailsEXPSlider;
    public Text crewDetailsStatsText;
    public Text crewDetailsDescriptionText;
    public Text crewDetailsSpecialLabel;
    public RawImage crewDetailsAvatarImage;
    public Animator crewDetailsDialogueAnimator;
    public GameObject crewDetailsRarityPanel;
    public GameObject crewDetailsDialoguePanel;
    public Text crewDetailsDialogueLabel;
    public CrewSkillIcon[] crewDetailsSkillIcons;

    /*
     * Item panel.
    */

    public GameObject itemDetailsPanel;
    public Text itemDetailsHeaderText;
    public Text itemDetailsLevelText;
    public Text itemDetailsExpLabel;
    public Text itemDetailsEXPText;
    public Slider itemDetailsEXPSlider;
    public Text itemDetailsStatsText;
    public Text itemDetailsDescriptionText;
    public Text itemDetailsSpecialLabel;
    public RawImage itemDetailsIconImage;
    public GameObject itemDetailsRarityPanel;

    //Shipyard Panel
    public GameObject shipsIconContainerPanel;
    public GameObject shipIconPrefab;
    
    /**
     * Panel Equip Icon, this panel holder its height changes depending on which inventory button is clicked.
     **/
    public GameObject pnlEquipIcons;

    // Top Toggle Buttons
    public Text WeaponsLabel;
    public Text PartsLabel;
    public Text CaptainLabel;

    // Sort
    public Button sortLevelButton;
    public Button sortRarityButton;
    private ItemSort.Type sortType = ItemSort.Type.Level;

    /// Tutorial
    public HangarTutorialController tutorialController;
    public DialogueDatabase tutorialEn;
    public DialogueDatabase tutorialZhtw;

    /// <summary>
    /// Hangar ships keyed by ship config id. PopulateShips only adds ships that are for sale and
    /// owned; UnlockShip adds newly bought ones.
    /// </summary>
    private Dictionary<long, HangarShip> shipyardShips;
    /// <summary>
    /// Display order of the ship strip. HangarShip.shipListIndex, HangarShipIcon.shipIndex and the
    /// "icon"+index object names all refer to positions in this list.
    /// </summary>
    private List<HangarShip> shipyardShipsOrdered;
    private HangarShip currentSelectedShipyardShip;
    /// <summary>
    /// Inventory icons keyed by inventory id. SetSlot reuses an existing icon object instead of
    /// instantiating a new one each time the list is rebuilt.
    /// </summary>
    private Dictionary<long, EquipmentNewGUIIcon> inventoryIconsList;

    public const int TEXTURE_POOL_SIZE = 20;
    private Dictionary<string, Texture2D> iconTexturePool;

    /// <summary>
    /// Local, editable equip state for every crew, weapon, armor, shield and engine in the
    /// inventory. InitInventory rebuilds it from GameState.me.inventory; saving writes it back to
    /// the PlayerInventory records.
    /// </summary>
    private Dictionary<long, EquipmentItem> equipmentItems;
    /// <summary>
    /// Filtered and sorted view shown by the inventory panel. PopulateInventory rebuilds it and
    /// SortInventory reorders it; ShowInventoryPanel scans it to find the scroll target.
    /// </summary>
    private List<EquipmentItem> equipmentItemsOrdered;
    private int currentInventoryPage;

    // Translated texts
    public Text txtUnlockShipSkinButton;
    public Text txtUnlockShipSkinBackButton;
    public Text txtInventorySort;
    public Text txtUseShipSkinButton;
    public Text txtSortLevelButton;
    public Text txtSortRarityButton;
    public Text txtShipyardButton;
    public Text txtStatATK;
    public Text txtStatHP;
    public Text txtStatDEF;
    public Text txtStatEVA;
    public Text txtStatPWR;
    public Text txtStatSPD;

    /// <summary>
    /// Item types this screen manages. InitInventory and PreloadIcons skip inventory entries of any
    /// other type.
    /// </summary>
    private int[] ITEM_TYPES = new int[] { (int)Item.Type.Armor, (int)Item.Type.Engine, (int)Item.Type.Shield, (int)Item.Type.Weapon, (int)Item.Type.Crew };

    /// <summary>
    /// Stats summed over the items equipped on the selected player ship, plus skill effects. Only
    /// CombineInventoryStats rebuilds it; GetSelectedShipUsedPower and SaveEquipment read whatever
    /// it held after the last SetShipDetails.
    /// </summary>
    private Dictionary<string, float> invstats = new Dictionary<string, float>();
    private List<SkillEffect> effectStats = new List<SkillEffect>();

    /// <summary>
    /// Runs before Start, so the ship and icon maps exist by the time PostPreloadInit fills them.
    /// It also shows the loading bar at zero.
    /// </summary>
    void Awake()
    {
        EquipmentController.current = this;
        shipyardShips = new Dictionary<long,HangarShip>();
        shipyardShipsOrdered = new List<HangarShip> ();
        inventoryIconsList = new Dictionary<long, EquipmentNewGUIIcon> ();

        SceneLoaderController.Init(false);
        SceneLoaderController.ShowLoaderProgress(0f);
        if (shipSkinPanel != null)
        {
            shipSkinPanel.SetActive(false);
        }
    }
    /// <summary>
    /// StartCoroutine runs PreloadIcons synchronously up to its first yield before
    /// UpdateUITranslations is reached.
    /// </summary>
    void Start()
    {
        StartCoroutine(PreloadIcons());
        UpdateUITranslations();
    }

    /// <summary>
    /// The order matters here. The inventory canvas is deactivated first, so PopulateInventory only
    /// fills the list and builds no icons. PopulateShips picks the selected ship before
    /// SetCurrentShipDetails reads shipyardShips[selectedShipId], and InitInventory must fill
    /// equipmentItems before stats are combined. The last PopulateInventory(true) leaves every
    /// equippable type in equipmentItemsOrdered.
    /// </summary>
    void PostPreloadInit()
    {
        equipmentPanel.SetActive (true);
        StartCoroutine( Utils.GetSpaceSceneAssetBundle("SpaceScene_MainMenu", spaceSceneHolder, new Vector3(0,66,0)) );
		DeactivateInventoryPanel();
        saveEquipmentCallBack = SaveEquipmentCallBack.Null;
        equimentsChanged = false;
        AudioManager.current.play_bgm ("zero_gravity3", true);
        PopulateShips ();
        InitInventory ();
        SetCurrentShipDetails ();
        PopulateInventory (true);

        // At the later hangar-tutorial steps the guided tutorial starts right away. At the first
        // unlock step, CheckIfShip1IsAlreadyUnlocked decides whether to advance the tutorial or
        // point at the shipyard button.
        int tut = GameState.me.tutorial;
        if( tut == TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_2 ||  tut == TutorialController.TUTORIAL_COMPLETED)
        {
            if(tutorialController != null)
            {
                tutorialController.StartHangarTutorial ();
            }
        } 
        else if (tut == TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_1)
        {
            CheckIfShip1IsAlreadyUnlocked ();
        }
    }

    /// <summary>
    /// Warms the texture cache for for-sale ship icons and equipped item icons. Loads start in
    /// batches: most are fired without waiting, and every batch ends with one awaited load that
    /// paces the frame. After each entry the loading bar shows currProgress / maxProgress.
    /// </summary>
    IEnumerator PreloadIcons()
    {
        // The bar's denominator is every inventory entry plus every ship config. For example, 40
        // inventory entries and 12 ships make 52 steps.
        int maxProgress = GameState.me.inventory.Count;
        Hashtable tbl = GameState.configs["Ship"] as Hashtable;
        maxProgress += tbl.Count;

        // Loads the icons step by step.
        int stepSize = 5;
        // Trace with stepSize 5: the first five loads are fired (stepProgress 0→5), and the sixth
        // finds stepProgress at 5, so it resets to 0, is awaited, and leaves the counter at 1.
        // After that, each cycle is four fired loads and one awaited load.
        int stepProgress = 0;
        int currProgress = 0;
        // Ship icons.
        foreach (DictionaryEntry entry in tbl)
        {
            Ship s = entry.Value as Ship;

            // Ships that are hidden or lack a prefab still advance both counters, so the bar and
            // the batching stay in step with the loop.
            if (!s.forSale || s.shipPrefab == null || s.shipPrefab == string.Empty)
            {
                stepProgress++;
                currProgress++;
                SceneLoaderController.ShowLoaderProgress((float)currProgress / maxProgress);
                continue;
            }

            if (stepProgress < stepSize)
            {
                StartCoroutine(Utils.SetTextureAssetBundle(s.shipPrefab, null, Utils.TextureType.Ship, true));
            }
            else
            {
                stepProgress = 0;
                yield return StartCoroutine(Utils.SetTextureAssetBundle(s.shipPrefab, null, Utils.TextureType.Ship, true));
            }

            stepProgress++;
            currProgress++;
            SceneLoaderController.ShowLoaderProgress((float)currProgress / maxProgress);
        }
        // Inventory icons. (crew, parts).
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory i = entry.Value;
            // Entries of other item types are skipped without advancing currProgress.
            if (!ITEM_TYPES.Contains(i.itemType))
            {
                continue;
            }
            // Only icons of equipped items are preloaded here. Free items only tick the progress
            // bar; their icons load later, when SetSlot displays them.
            if (entry.Value.status != PlayerInventory.STATUS_EQUIPED)
            {
                currProgress++;
                SceneLoaderController.ShowLoaderProgress((float)currProgress / maxProgress);
                continue;
            }

            switch(entry.Value.itemType)
            {
                case (int)(Item.Type.Crew):
                    if (stepProgress < stepSize)
                    {
                        StartCoroutine(Utils.SetTextureAssetBundle(entry.Value.item.iconNameThumb, null, Utils.TextureType.Crew, true));
                    }
                    else
                    {
                        stepProgress = 0;
                        yield return StartCoroutine(Utils.SetTextureAssetBundle(entry.Value.item.iconNameThumb, null, Utils.TextureType.Crew, true));
                    }
                    break;
                case (int)(Item.Type.Weapon):
                case (int)(Item.Type.Armor):
                case (int)(Item.Type.Shield):   
                case (int)(Item.Type.Engine):
                    if (stepProgress < stepSize)
                    {
                        if (entry.Value.item != null)
                        {
                            StartCoroutine(Utils.SetTextureAssetBundle(entry.Value.item.iconNameThumb, null, Utils.TextureType.Equipment, true));
                        }
                    }
                    else
                    {
                        stepProgress = 0;
                        yield return StartCoroutine(Utils.SetTextureAssetBundle(entry.Value.item.iconName, null, Utils.TextureType.Equipment, true));
                    }
                    break;
            }

            stepProgress++;
            currProgress++;
            SceneLoaderController.ShowLoaderProgress((float)currProgress / maxProgress);
        }

        // The resources panel is refreshed and then hidden before PostPreloadInit builds the
        // hangar UI.
        SceneLoaderController.HideLoaderProgress();
        ResourcesPanel.current.UpdateAllDisplay();
        ResourcesPanel.current.Hide();
        PostPreloadInit();

        yield return null;
    }

    /// <summary>
    /// The fade trigger fires only while the dialogue panel is visible in the hierarchy.
    /// ShowSelectedItemDetails hides that panel for crew without dialogue text.
    /// </summary>
    public void ShowCrewDialogue()
    {
        if(crewDetailsDialoguePanel.activeInHierarchy)
        {
            crewDetailsDialogueAnimator.SetTrigger("FadeIn");
        }
    }
    
    /// <summary>
    /// Maps a slot to a flat holder index: weapons take 0..2 (order 1..3), armor takes 3, shield 4,
    /// engine 5, and crew starts at 6. For example, Crew with itemOrder 2 gives 6+2-1 = 7. Equip
    /// type 0 leaves the index at 0.
    /// </summary>
    public void ShowInventoryPanel(int equipType = 0,int itemOrder = 0)
    {
		selectedItemHolderId = 0;
		switch(equipType)
		{
			case (int)(Item.Type.Weapon):
        		selectedItemHolderId = itemOrder-1;
				break;
			case (int)(Item.Type.Armor):
        		selectedItemHolderId = 3+itemOrder-1;				
				break;
			case (int)(Item.Type.Shield):
        		selectedItemHolderId = 4+itemOrder-1;				
				break;
			case (int)(Item.Type.Engine):
        		selectedItemHolderId = 5+itemOrder-1;				
				break;
			case (int)(Item.Type.Crew):
        		selectedItemHolderId = 6+itemOrder-1;				
				break;
		}
        selectedItemOrder = itemOrder;
        selectedItemType = equipType;
        crewDetailsPanel.SetActive(false);
        itemDetailsPanel.SetActive(false);

        equipmentPanel.SetActive(false);
        inventoryPanel.SetActive(true);        
		ActivateInventoryPanel();
        PopulateInventory ();

        // count rises only for icons of the requested type, while equippedItemPos records count at
        // the item sitting in the selected holder of this ship. Their ratio gives the scroll
        // target.
        int count = 0;
        float equippedItemPos = 0f;
		EquipmentItem selectedItem = null;
        for (int i = 0; i < equipmentItemsOrdered.Count; i++) 
        {
            EquipmentItem item = equipmentItemsOrdered[i];
            if(item.iconNew == null)
                continue;
            if(item.iconNew.inventory.itemType == equipType)
                count++;
            if (item.holderId == selectedItemHolderId && item.shipId == selectedPlayerShipId)
            {
                equippedItemPos = count;
				selectedItem = item;
            }
        }
		if(selectedItem == null)
		{
			ClearSelectedItemDetails();
		}
		else
		{
			// Scroll Down to show selected item.
			ScrollRect scrollRect = iconsScrollPanel.transform.parent.GetComponent<ScrollRect>();
			// ScrollRect's vertical position is 1 at the top, hence the 1 - pos flip. For example,
			// the 3rd of 10 matching items gives 0.3, so the view scrolls to 0.7.
			float pos = equippedItemPos / count;
			pos = 1 - pos;

			// Forces a layout pass so the freshly generated icons have sizes before the normalized
			// scroll position is applied.
			Canvas.ForceUpdateCanvases ();
			scrollRect.verticalNormalizedPosition = pos;
		}
    }

	/// <summary>
	/// The inventory is shown through its CanvasGroup, not SetActive. The interactable flag set
	/// here also decides whether PopulateInventory rebuilds the icons.
	/// </summary>
	public void ActivateInventoryPanel()
	{
		inventoryPanelCanvasGroup.alpha = 1f;
		inventoryPanelCanvasGroup.blocksRaycasts = true;
		inventoryPanelCanvasGroup.interactable = true;
	}

    public void CloseInventoryPanelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel",false);
        HideInventoryPanel();
    }
	/// <summary>
	/// Hides the inventory and shows the equipment panel again. No save happens here; equip changes
	/// stay pending until SaveEquipment.
	/// </summary>
	public void HideInventoryPanel()
	{
		DeactivateInventoryPanel();
        equipmentPanel.SetActive(true);
	}

    private void DeactivateInventoryPanel()
    {
		inventoryPanelCanvasGroup.alpha = 0f;
		inventoryPanelCanvasGroup.blocksRaycasts = false;
		inventoryPanelCanvasGroup.interactable = false;
    }

    /// <summary>
    /// Keyboard handling only applies in the "fleet_manage" scene.
    /// </summary>
    void Update()
    {
        if(Application.loadedLevelName != "fleet_manage")
            return;
        // Escape closes the innermost open layer first: power-up results, then the power-up panel,
        // then the inventory. Only when none are open does it save and leave as Back does, and it
        // does nothing while a popup is active.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            if (PowerupController.current != null && PowerupController.current.powerupPanel.activeInHierarchy)
            {
                if (PowerupController.current.resultsPanel.activeInHierarchy)
                {
                    PowerupController.current.ClosePowerupResultButtonClick();
                }
                else if (PowerupController.current.powerupMainPanel.activeInHierarchy)
                {
                    PowerupController.current.ClosePowerupPanelButtonClick();
                }
            }
			else
			{
            	if(inventoryPanel.activeInHierarchy && inventoryPanelCanvasGroup.alpha != 0f)
            	{
					CloseInventoryPanelButtonClick();
            	}
				else
				{
					if(ShipyardController.current.isActive || MessageControllerNew.isActive || DetailsController.isActive || ShopPopupController.isActive || IAPManager.isActive)
						return;
					BackToMainMenuButtonClick();
				}
			}
        }
    }

    /// <summary>
    /// Refreshes everything shown for the selected ship: strip highlight, stat hexagon, buttons,
    /// level, threat, the stat texts built from base stats plus invstats, the special, the 3D model
    /// and the equipped slots. EquipItem calls it after every equip, so invstats stays current for
    /// saving.
    /// </summary>
    public void SetShipDetails()
    {
        shipSkinPanel.SetActive(false);

        // highlight ship icon
        foreach (KeyValuePair<long,HangarShip> entry in shipyardShips)
        {
            HangarShip hs = entry.Value;
            if(!hs.shipIcon) continue;
            if (hs.ship.id == selectedShipId)
            {
                hs.shipIcon.highlightImage.gameObject.SetActive(true);
            } else
            {
                hs.shipIcon.highlightImage.gameObject.SetActive(false);
            }
        }

        //Get current ship
        HangarShip ship = shipyardShips[selectedShipId];

        // The vertices are written while the polygon is disabled and then drawn once with
        // DrawPolygon. Index order is SPD, PWR, EVA, DEF, HP, ATK, which must match the hex label
        // layout.
        statsPolygon.enabled = false;
        statsPolygon.VerticesDistances[0] = ShipStatsHexUtil.GetSPD(ship.ship.baseSpeed);
        statsPolygon.VerticesDistances[1] = ShipStatsHexUtil.GetPWR(ship.ship.baseCharge);
        statsPolygon.VerticesDistances[2] = ShipStatsHexUtil.GetEVA(ship.ship.baseEvasion);
        statsPolygon.VerticesDistances[3] = ShipStatsHexUtil.GetDEF(ship.ship.baseArmor, ship.ship.baseResist);
        statsPolygon.VerticesDistances[4] = ShipStatsHexUtil.GetHP(ship.ship.baseHp);
        statsPolygon.VerticesDistances[5] = ShipStatsHexUtil.GetATK(ship.ship.baseCritical);

        statsPolygon.enabled = true;
        statsPolygon.DrawPolygon(6, statsPolygon.VerticesDistances, statsPolygon.rotation);

        // For a ship not marked owned, only the highlight and the hexagon are updated.
        if (!ship.owned)
            return;

        upgradeShipButton.gameObject.SetActive (true);
        if (selectedShipId == GameState.me.flagship)
        {
            currentFlagshipButton.SetActive (true);
            setFlagshipButton.gameObject.SetActive (false);

        } else
        {
            currentFlagshipButton.SetActive (false);
            setFlagshipButton.gameObject.SetActive (true);
        }

        if (ship.ship.skinList.Count > 0)
        {
            customizeShipButton.gameObject.SetActive(true);
        } else
        {
            customizeShipButton.gameObject.SetActive(false);
        }

        // Points the upgrade button at the player ship instance, so the power-up panel opens on
        // that ship.
        OpenPowerupPanelClick openPowerupPanelClick = upgradeShipButton.GetComponent<OpenPowerupPanelClick>();
        openPowerupPanelClick.inventoryId = selectedPlayerShipId;

        pnlEquipIcons.SetActive(true);

        PlayerShip pShip = GameState.me.ships [selectedPlayerShipId];

        ShipClass shipClass = pShip.ship.shipClass;
        if(shipClass == null || shipClass.name == null || shipClass.name == string.Empty) {
            shipTypeText.text = "Unknown";
        } else {
            shipTypeText.text = shipClass.translatedName();
        }
        // Produces text such as "<class> Lv. 12 / <max level>". At the max level, the strip icon
        // shows the MAX text and the upgrade button is disabled.
        shipTypeText.text += " Lv. " + pShip.level + " / " + Level.MAX_SHIP_LEVEL;

        if(pShip.level >= Level.MAX_SHIP_LEVEL) {
            ship.shipIcon.levelText.text = LocalizationPackage.Language.Get("MAX", "General", "max");
            upgradeShipButton.interactable = false;
        } else {
            ship.shipIcon.levelText.text = pShip.level.ToString ();
            upgradeShipButton.interactable = true;
        }

        // calculate ship stats
        Dictionary<string,float> pShipStats = pShip.GetStatsVal(0);
        CombineInventoryStats (pShipStats);

        float val = 0;

        // Update ship threat
        UpdateShipThreatLevel (pShip);

        // Update ship name
        shipNameText.text = pShip.ship.translatedName();

        // Shows the total with the equipment share in brackets. For example, base 1000 plus 250
        // from items renders as "1,250 (+250)" with the culture's group separator.
        val = invstats.ContainsKey("HP") ? invstats["HP"] : 0;
        val = pShipStats["HP"] + val;
        hpText.text = string.Format("{0:n0}", val) + " (+" + string.Format("{0:n0}", (invstats.ContainsKey("HP") ? invstats["HP"] : 0)) + ")";

        // The three damage rows come from equipment only; the ship's own stats are not added to
        // them.
        val = invstats.ContainsKey("Physical Damage") ? invstats["Physical Damage"] : 0;
        physicalDamageText.text = string.Format("{0:n0}", val);

        val = invstats.ContainsKey("Energy Damage") ? invstats["Energy Damage"] : 0;
        energyDamageText.text = string.Format("{0:n0}", val);
        
        val = invstats.ContainsKey("Explosive Damage") ? invstats["Explosive Damage"] : 0;
        explosiveDamageText.text = string.Format("{0:n0}", val);

        // Base critical and a positive equipment bonus are both fractions scaled to percent. For
        // example, 0.05 base and 0.10 from items give "15% (+10%)"; with no bonus only "5%" is
        // shown.
        val = pShipStats.ContainsKey("Critical") ? pShipStats["Critical"] : 0;
        val *= 100f;
        float val2 = invstats.ContainsKey("Critical") ? invstats["Critical"] : 0;
        if (val2 > 0)
        {
            val2 *= 100f;
        }
        val += val2;
        string crit = string.Format("{0:#0.#}", val) + "%";
        if (val2 != 0)
            crit += " (+" + string.Format("{0:#0.#}", val2) + "%)";

        // Accuracy uses the same scaling but shows "-" when the total is zero. It is followed by "
        // / " and the crit text, so the row reads "accuracy / crit".
        val = pShipStats.ContainsKey("Accuracy") ? pShipStats["Accuracy"] : 0;
        val *= 100f;
        val2 = invstats.ContainsKey("Accuracy") ? invstats["Accuracy"] : 0;
        if (val2 > 0)
        {
            val2 *= 100f;
        }
        val += val2;
        if (val == 0)
        {
            accuracyAndCritText.text = "-";
        } else 
        {
            accuracyAndCritText.text = string.Format("{0:#0.##}", val) + "%";
        }
        accuracyAndCritText.text += " / " + crit;

        val = pShipStats.ContainsKey("Armor") ? pShipStats["Armor"] : 0;
        val2 = invstats.ContainsKey("Armor") ? invstats["Armor"] : 0;
        val += val2;
        armorText.text = string.Format("{0:#0.##}", val);

        string DMG = LocalizationPackage.Language.Get("DMG", "Game Terms", "dmg");

        string TURN = LocalizationPackage.Language.Get("TURN", "Game Terms", "turn");

        // Converts the armor multiplier into a signed reduction. For example, a multiplier of 0.8
        // gives -0.2, shown as "(-20% DMG)"; a multiplier of exactly 1 leaves the text empty. The
        // format's three sections cover positive, negative and zero values.
        float dmgReductionDecimal = -1f * (1f - CombatUtil.CalculateDmgAfterArmorMultiplier(val));
        if(dmgReductionDecimal == 0)
        {
            armorDamageReductionText.text = string.Empty;
        } else
        {
            armorDamageReductionText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", dmgReductionDecimal) + " " + DMG + ")";
        }

        val = pShipStats.ContainsKey("Resist") ? pShipStats["Resist"] : 0;
        val2 = invstats.ContainsKey("Resist") ? invstats["Resist"] : 0;
        val += val2;
        resistText.text = string.Format("{0:#0.##}", val);

        float dmgReductionDecimalAlt = -1f * (1f - CombatUtil.CalculateDmgAfterResistMultiplier(val));
        if(dmgReductionDecimalAlt == 0)
        {
            resistDamageReductionText.text = string.Empty;
        } else
        {
            resistDamageReductionText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", dmgReductionDecimalAlt) + " " + DMG + ")";
        }

        // Shield is shown as a whole number, and per-turn Recovery is appended only when it is
        // non-zero, e.g. "500 (+25 / TURN)".
        val = pShipStats.ContainsKey("Shield") ? pShipStats["Shield"] : 0;
        val2 = invstats.ContainsKey("Shield") ? invstats["Shield"] : 0;
        val += val2;
        shieldText.text = string.Format("{0:n0}", val);

        val = pShipStats.ContainsKey("Recovery") ? pShipStats["Recovery"] : 0;
        val2 = invstats.ContainsKey("Recovery") ? invstats["Recovery"] : 0;
        val += val2;
        if(val != 0)
        {
            shieldText.text += " (+" + string.Format("{0:n0}", val) + " / " + TURN + ")";
        }
        
        // A positive delay percent means slower attacks and is shown in redColor; a negative one
        // is shown in greenColor. The seconds value comes from CombatUtil.GetAttackSpeedDelay.
        val = pShipStats.ContainsKey("Speed") ? pShipStats["Speed"] : 0;
        val2 = invstats.ContainsKey("Speed") ? invstats["Speed"] : 0;
        val += val2;
        speedText.text = string.Format("{0:n0}", val);
        float delayPercent = CombatUtil.GetAttackSpeedDelayPercent(val);
        speedDelayText.text = "(" + string.Format("{0:+#0.##%;-#0.##%;0%}", delayPercent) + ", " + string.Format("{0:#0.##}", CombatUtil.GetAttackSpeedDelay(val)) + "s)";

        if (delayPercent > 0)
        {
            speedDelayText.color = redColor;
        }
        else if (delayPercent < 0)
        {
            speedDelayText.color = greenColor;
        }
        else
        {
            speedDelayText.color = Color.white;
        }

        val = pShipStats.ContainsKey("Evasion") ? pShipStats["Evasion"] : 0;
        val *= 100f;
        val2 = invstats.ContainsKey("Evasion") ? invstats["Evasion"] : 0;
        if (val2 > 0)
        {
            val2 *= 100f;
        }
        val += val2;
        evadeText.text = string.Format("{0:#0.##}", val) + "%";
        if (val2 != 0)
            evadeText.text += " (+" + string.Format("{0:#0.##}", val2) + "%)";

        // Power Cost is the sum of equipped items' costs, and the capacity is ship Power plus any
        // Power from items. For example, 30 used of 40 gives the text "30 / 40 (+0)" and a slider
        // at 0.75; using more than the capacity turns the fill red.
        float used_power = invstats.ContainsKey("Power Cost") ? invstats["Power Cost"] : 0;

        val = pShipStats.ContainsKey("Power") ? pShipStats["Power"] : 0;
        val2 = invstats.ContainsKey("Power") ? invstats["Power"] : 0;
        val += val2;
        powerText.text = string.Format("{0:n0}", used_power) + " / " + string.Format("{0:n0}", val) + " (+" + string.Format("{0:n0}", val2) + ")";
        powerSliderBar.value = used_power / val;
        if (used_power > val)
        {
            powerSliderFillImage.color = Color.red;
        } else
        {
            powerSliderFillImage.color = new Color(0.992f, 0.992f, 0.435f);
        }

        // Without a special, the row shows "-" and hides the icon. Otherwise the translated
        // description is a format string whose {0} receives the value computed from base and
        // equipment stats.
        if(pShip.ship.special == null)
        {
            specialNameText.text = "-";
            specialDescriptionText.text = string.Empty;
            specialRawImage.enabled = false;
        }
        else
        {
            specialNameText.text = pShip.ship.special.translatedName();
            
            float val_calc = ShipSpecialUtil.CalculateSpecialValueForHangar(pShip.ship.special.id, pShipStats, invstats);

            specialDescriptionText.text = string.Format(pShip.ship.special.translatedDescription(), val_calc.ToString("N0"));

            StartCoroutine(Utils.SetTextureAssetBundle(pShip.ship.special.iconName, specialRawImage, Utils.TextureType.Skill, true));
        }

        // The skin preview code reads selectedShip for the texture names and the skin count.
        selectedShip = pShip.ship;

        UpdateShip3DModel(pShip.ship, pShip.skin);
        UpdateEquippedSlots();
    }

    /// <summary>
    /// Loads a new model only when the wanted prefab differs from the model currently shown, so
    /// re-selecting the same ship keeps its rotation and any previewed skin. After a reload it
    /// records the base textures and applies the in-use skin, if one is given.
    /// </summary>
    public void UpdateShip3DModel(Ship ship, ShipSkin playerShipSkin = null)
    {
        if (currentLoadedShipModel == null || currentLoadedShipModel.name != ship.shipPrefabSimple)
        {
            bool destroyPrevShip = true;
            //Remove current 3d model if any
            Transform[] allModels = shipModelHolder.GetComponentsInChildren<Transform>();
            foreach(Transform m in allModels)
            {
                if(m.gameObject != shipModelHolder)
                {
                    destroyPrevShip = false;
                    Destroy(m.gameObject);
                }
            }

            shipModelHolder.transform.localScale = new Vector3(1.0f,1.0f,1.0f);

            currentLoadedShipModel = Utils.GetGameObject(ship.shipPrefabSimple, Utils.GameObjectType.Ship);
            currentLoadedShipModel.name = ship.shipPrefabSimple;
            if (currentLoadedShipModel != null)
            {
                currentLoadedShipModel.transform.position = new Vector3(-0.9f, 0, 0);
                if(destroyPrevShip)
                {
                    currentLoadedShipModel.transform.Rotate(new Vector3(0, 220, 0));
                } else
                {
                    currentLoadedShipModel.transform.rotation = shipModelHolder.transform.rotation;
                }
                currentLoadedShipModel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                Transform parentTransform = shipModelHolder.transform;
                currentLoadedShipModel.transform.position = parentTransform.position;
                currentLoadedShipModel.transform.parent = parentTransform;
            }

            // The original body and weapon textures are found by matching each material's _MainTex
            // name with the ship's texture names. They are kept so ResetShipSkin can restore them.
            foreach (Renderer rend in currentLoadedShipModel.GetComponentsInChildren<Renderer>())
            {
                foreach (Material mtl in rend.materials)
                {
                    Texture mTexture = mtl.GetTexture("_MainTex");

                    if (mTexture.name == ship.textureBody)
                    {
                        selectedShipBaseTextureBody = mTexture;
                        continue;
                    }

                    if (mTexture.name == ship.textureWeapon)
                    {
                        selectedShipBaseTextureWeapon = mTexture;
                        continue;
                    }
                }
            }
            
            // Clears the remembered skin, because the model was just reloaded with base textures.
            // ShowInUseShipSkin then looks for the base names.
            displayedShipSkin = new ShipSkin();

            // Check for ship skin
            if (playerShipSkin != null)
            {
                ShowInUseShipSkin(ship, playerShipSkin, currentLoadedShipModel);
            }
        }
    }

    /// <summary>
    /// GetComponentsInChildren without includeInactive returns only active icons, so this hides
    /// what is currently visible. SetSlot reactivates the icons it needs.
    /// </summary>
    public void ResetSlots()
    {
        foreach (EquipmentNewGUIIcon icon in iconsScrollPanel.GetComponentsInChildren<EquipmentNewGUIIcon>())
		{
            icon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces equipmentItems with fresh wrappers built from GameState.me.inventory, keyed by
    /// inventory id, for the managed item types only.
    /// </summary>
    private void InitInventory()
    {
        equipmentItems = new Dictionary<long, EquipmentItem>();
        foreach (KeyValuePair<long, PlayerInventory> item in GameState.me.inventory)
        {
            PlayerInventory inventory = item.Value;
            if (!ITEM_TYPES.Contains(inventory.itemType))
            {
                continue;
            }
            equipmentItems[inventory.id] = new EquipmentItem().Init(inventory);
        }
    }

    /// <summary>
    /// Returns only the ship's own Power stat. Power granted by equipment lives in invstats and is
    /// added separately by callers.
    /// </summary>
    public float GetSelectedShipPowerCapacity()
    {
        PlayerShip pShip = GameState.me.ships [selectedPlayerShipId];
        Dictionary<string,float> pShipStats = pShip.GetStatsVal(0);

        return pShipStats.ContainsKey("Power") ? pShipStats["Power"] : 0;
    }

    public float GetSelectedShipUsedPower()
    {
        return invstats.ContainsKey("Power Cost") ? invstats["Power Cost"] : 0;
    }


    /// <summary>
    /// Validates and uploads the equip layout of the selected ship, then hands over to
    /// ProcessChangeShip. With nothing changed it skips straight to the callback. A duplicate crew
    /// or a power overflow shows a message and returns, which leaves the queued callback unrun; for
    /// example, an Exit request stays on this screen.
    /// </summary>
    public void SaveEquipment()
    {
        if(!equimentsChanged)
        {
            ProcessChangeShip ();
            return;
        }

        float used_power = GetSelectedShipUsedPower ();
        float ship_power = GetSelectedShipPowerCapacity ();
        List<long> unique_crew = new List<long> ();
        // Uniqueness is checked by crew template id, not inventory id. Two inventory copies of the
        // same crew on one ship therefore fail, naming that crew in the message.
        foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
        {
            EquipmentItem equipment = item.Value;

            if (!equipment.isEquipped || (equipment.isEquipped && selectedPlayerShipId != equipment.shipId))
            {
                continue;
            }

            // Check if you are trying to equip the same crew twice
            if (equipment.inventory.itemType == (int)Item.Type.Crew)
            {
                if(unique_crew.Contains((long)equipment.inventory.item.id))
                {
                    MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CANNOT_HAVE_MORE_UNIQUE_CREW", "General") + ".\n" + LocalizationPackage.Language.Get("CREW", "Game Terms")+": " + equipment.inventory.item.translatedName(), MessageControllerNew.Type.Close);
                    return;
                } else
                {
                    unique_crew.Add((long)equipment.inventory.item.id);
                }
            }
        }

        // Check power
        float val = invstats.ContainsKey("Power") ? invstats["Power"] : 0;
        ship_power += val;
        if (used_power > ship_power)
        {
            equipmentPanel.SetActive (true);
            string msg = LocalizationPackage.Language.Get("INSUFFICIENT_POWER", "General") + ". ";
            msg += string.Format(LocalizationPackage.Language.Get("REQUIRES_X_POWER", "General"), used_power, ship_power) + ". ";
            msg += LocalizationPackage.Language.Get("REMOVE_SOME_ITEMS", "General") + ".";
            MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
            return;
        }

        // upload to server
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SAVING", "General") + "...", MessageControllerNew.Type.NoClose);
        
        // The form carries the session token, the player ship id and the JSON array built by
        // EquipDataToJSONString.
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", GameState.token);
        wwwForm.AddField("shipId",selectedPlayerShipId.ToString());
        wwwForm.AddField("shipInfo",EquipDataToJSONString());

        Action<string> success = (x) => SaveResult(x);
        Action<Exception> error = (Exception ex) => 
        {
            BgServer.ErrorResponse(ex, "Error save equip");
        };
        
        // On success SaveResult runs. On error BgServer.ErrorResponse handles it, and the queued
        // callback and equimentsChanged are left as they were.
        BgServer.CreatePost("player/ship/equip_str", wwwForm).Subscribe(success, error);
    }
    /// <summary>
    /// Applies the server-confirmed layout to the local inventory. ProcessChangeShip only runs on
    /// success; an error status leaves the callback pending and the layout marked as changed.
    /// </summary>
    void SaveResult(string result)
    {
        MessageControllerNew.Hide ();

        JSONNode itemsInfo = JSONNode.Parse (result);
        // Any reply without Status "1" is shown raw and leaves local state unchanged.
        if (itemsInfo ["Status"] == null || itemsInfo ["Status"].Value != "1") {
            MessageControllerNew.ShowMessage ("Error: " + result, MessageControllerNew.Type.Close);
            return;
        }
        equimentsChanged = false;
        

        // Writes the local layout into the shared PlayerInventory records. Unequipped items become
        // free with shipId 0. Items equipped on another ship are left alone, and the rest are
        // marked equipped on the selected ship with their slot order.
        foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
        {
            EquipmentItem equipment = item.Value;
            if (!equipment.isEquipped)
            {
                equipment.inventory.status = PlayerInventory.STATUS_FREE;
                equipment.inventory.shipId = 0;
                continue;
            }
            else
            {
                if (equipment.isEquipped && equipment.shipId != 0 && selectedPlayerShipId != equipment.shipId)
                {
                    continue;
                }

                equipment.inventory.status = PlayerInventory.STATUS_EQUIPED;
                equipment.inventory.shipId = selectedPlayerShipId;
                equipment.inventory.itemOrder = equipment.itemOrder;

            }
        }

        ProcessChangeShip();
    }

    /// <summary>
    /// Produces one object per item equipped on the selected ship, for example
    /// [{"InventoryId":"123","ItemOrder":2,"shipId":45}]. The inventory id is sent as a string,
    /// while the other two fields are sent as numbers.
    /// </summary>
    string EquipDataToJSONString()
    {

        JSONObject eObj;
        JSONObject arr = new JSONObject(JSONObject.Type.ARRAY);

        foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
        {
            EquipmentItem equipment = item.Value;

            if (!equipment.isEquipped || (equipment.isEquipped && selectedPlayerShipId != equipment.shipId))
            {
                continue;
            }

            eObj = new JSONObject(JSONObject.Type.OBJECT);
            eObj.AddField("InventoryId", equipment.inventory.id.ToString());
            eObj.AddField("ItemOrder", equipment.itemOrder);
            eObj.AddField("shipId", selectedPlayerShipId);
            arr.Add(eObj);
        }

        return arr.ToString();
    }

    /// <summary>
    /// Redraws the already filtered list with the last chosen sort, forcing each icon to reload its
    /// level text and texture, and then refreshes the slot strip.
    /// </summary>
    public void UpdateInventoryPanel()
    {
        ResetSlots();

        SortInventory(ItemSort.Type.None);

        GenerateInventoryIcons (true);

		UpdateEquippedSlots ();
    }

    /// <summary>
    /// Builds equipmentItemsOrdered. Without showAll it keeps only the selected type. Equipped
    /// items appear only if they sit in the selected order on the selected ship, so items worn in
    /// other slots or on other ships are hidden. Entries with no item or that cannot be equipped
    /// are dropped.
    /// </summary>
    public void PopulateInventory(bool showAll = false)
    {
        if (showAll)
        {
            inventoryHeaderText.text = string.Empty;
        } 
        else
        {
            switch((Item.Type)selectedItemType)
            {
                case Item.Type.Weapon:
                    inventoryHeaderText.text = LocalizationPackage.Language.Get("WEAPON", "Game Terms", "Weapon");
                    break;
                case Item.Type.Armor:
                    inventoryHeaderText.text = LocalizationPackage.Language.Get("ARMOR", "Game Terms", "Armor");
                    break;
                case Item.Type.Shield:
                    inventoryHeaderText.text = LocalizationPackage.Language.Get("SHIELD", "Game Terms", "Shield");
                    break;
                case Item.Type.Engine:
                    inventoryHeaderText.text = LocalizationPackage.Language.Get("ENGINE", "Game Terms", "Engine");
                    break;
                case Item.Type.Crew:
                    inventoryHeaderText.text = LocalizationPackage.Language.Get("CREW", "Game Terms", "Crew");
                    break;
                default:
                    inventoryHeaderText.text = string.Empty;
                    break;
            }
        }

        equipmentItemsOrdered = new List<EquipmentItem>();
        foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
        {
            EquipmentItem equipment = item.Value;
            if (!showAll && equipment.inventory.itemType != selectedItemType)
            {
                continue;
            }
            if (equipment.isEquipped && equipment.itemOrder != selectedItemOrder)
            {
                continue;
            }
            if (equipment.isEquipped && selectedPlayerShipId != equipment.shipId)
            {
                continue;
            }
            if(equipment.inventory.item == null)
            {
                Debug.LogWarning("ERROR null ITEM: inventory ID - " + equipment.inventory.id);
                continue;
            }

            if(!equipment.inventory.item.canEquip)
            {
                continue;
            }

            equipmentItemsOrdered.Add(equipment);
        }

        // Icons are rebuilt only while the inventory canvas is interactable. When the panel is
        // hidden, only the list and the header are updated.
        if(inventoryPanelCanvasGroup.interactable)
        {
            ResetSlots ();
            SortInventory (ItemSort.Type.None);
            GenerateInventoryIcons ();
        }
    }

    /// <summary>
    /// Icons are placed in list order. SetSlot moves each to the last sibling, so the on-screen
    /// order follows equipmentItemsOrdered.
    /// </summary>
    public void GenerateInventoryIcons(bool refresh = false)
    {
        for (int order = 0; order < equipmentItemsOrdered.Count; order++)
        {
            SetSlot(equipmentItemsOrdered[order], order, refresh);
        }
    }

    /// <summary>
    /// ItemSort.Type.None keeps the previously chosen sort, so refreshes do not reset the player's
    /// choice. The active sort button's label is tinted green.
    /// </summary>
    public void SortInventory(ItemSort.Type sortType = ItemSort.Type.None)
    {
        if(sortType != ItemSort.Type.None)
        {
            this.sortType = sortType;
        }

        sortLevelButton.enabled = true;
        sortRarityButton.enabled = true;

        if(sortLevelButton.GetComponentInChildren<Text>())
        {
            sortLevelButton.GetComponentInChildren<Text>().color = Color.white;
            sortRarityButton.GetComponentInChildren<Text>().color = Color.white;
        }

        switch(this.sortType)
        {
            case ItemSort.Type.Level:
            // Each OrderBy re-sorts the whole list, and LINQ's OrderBy is stable, so the last key
            // wins and earlier keys break ties. The result is level descending, then rarity
            // descending, then xp descending, then name, then inventory id.
            equipmentItemsOrdered = equipmentItemsOrdered.OrderBy(o => o.inventory.id).OrderBy(o => o.inventory.item.name).OrderByDescending(o => o.inventory.xp).OrderByDescending(o => o.inventory.rarity).OrderByDescending(o => o.inventory.level).ToList();
            if(sortLevelButton.GetComponentInChildren<Text>()) sortLevelButton.GetComponentInChildren<Text>().color = new Color(0.7f, 1f, 0.7f);
            break;
            case ItemSort.Type.Rarity:
                // Same stable chain with rarity and level swapped: rarity descending first, then
                // level, then xp, name and id.
                equipmentItemsOrdered = equipmentItemsOrdered.OrderBy(o => o.inventory.id).OrderBy(o => o.inventory.item.name).OrderByDescending(o => o.inventory.xp).OrderByDescending(o => o.inventory.level).OrderByDescending(o => o.inventory.rarity).ToList();
            if(sortRarityButton.GetComponentInChildren<Text>()) sortRarityButton.GetComponentInChildren<Text>().color = new Color(0.7f, 1f, 0.7f);
            break;
            default:
            equipmentItemsOrdered = equipmentItemsOrdered.OrderByDescending(o => o.inventory.level).ToList();
            break;
        }
    }

    public const int MAX_INVENTORY_ITEMS_PER_PAGE = 16;
    /// <summary>
    /// Shows one inventory entry at a given list position, reusing the cached icon for that
    /// inventory id when there is one. It also sets the tick, the highlight and the crew lock
    /// state, and it opens the details panel for the item in the selected slot.
    /// </summary>
    private void SetSlot(EquipmentItem ei, int order, bool refresh = false)
    {
        GameObject icon;
        EquipmentNewGUIIcon theIcon;
        // A reused icon only gets its level text and texture redrawn when the caller passes
        // refresh.
        if (inventoryIconsList.ContainsKey (ei.inventory.id))
        {
            
            theIcon = inventoryIconsList[ei.inventory.id];
            icon = theIcon.thisObject;
            icon.SetActive (true);
        } else
        {
            icon = (GameObject)Instantiate (equipmentNewGUIIconPrefab);
            theIcon = icon.GetComponent<EquipmentNewGUIIcon>();
            theIcon.equipmentItem = ei;
            theIcon.SetRarityStars();

            // Ensure refresh when we first display a new locked icon
            refresh = true;
        }

        if (refresh)
        {
            if(this.selectedPowerupId == ei.inventory.id)
            {
                theIcon.SetRarityStars();
            }

            icon.SetActive (true);

            // Level text shows MAX once the level reaches the cap for the item's rarity.
            if(ei.inventory.level >= Rarity.GetMaxLevel(ei.inventory.rarity))
            {
                theIcon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
            } else
            {
                theIcon.levelLabel.text = ei.inventory.level.ToString ();
            }

            StartCoroutine (Utils.SetTextureAssetBundle (ei.inventory.item.iconNameThumb, theIcon.sprt, ei.inventory.item.textureType, true));
        }
        
        // A tick marks any equipped entry. The one whose holderId equals the edited slot is also
        // highlighted and drives the details panel.
        if (ei.isEquipped)
        {
            theIcon.tickImage.SetActive(true);
            if (ei.holderId == selectedItemHolderId)
            {
                theIcon.hightlightImage.SetActive(true);
                ShowSelectedItemDetails(ei);
            } else
            {
                theIcon.hightlightImage.SetActive (false);
            }

        } else
        {
            theIcon.tickImage.SetActive(false);
            theIcon.hightlightImage.SetActive(false);
        }

        EquipmentNewGUIIcon eni = icon.GetComponent<EquipmentNewGUIIcon> ();
        ei.iconNew = eni;
        eni.equipmentItem = ei;
        eni.inventory = ei.inventory;
        eni.inventoryId = ei.inventory.id;
        eni.isEquipped = ei.isEquipped;
        
        // New icons are parented and cached only once. Later calls find them through
        // inventoryIconsList.
        if(!inventoryIconsList.ContainsKey (ei.inventory.id))
        {
            icon.transform.SetParent(iconsScrollPanel.transform, false);
            inventoryIconsList.Add(ei.inventory.id, eni);
        }

        // Make sure that the limited flag is reset properly on refresh
        eni.crewLimited = false;

        // Check if crew is limited to unique in the entire team
        if (ei.inventory.itemType == (int)Item.Type.Crew)
        {
            // A crew icon is locked when another equip container, other than the slot being
            // edited, already holds the same crew template under a different inventory id. This
            // mirrors the unique-crew rule that SaveEquipment enforces.
            for(int i = 0; i < equipContainers.Count(); i ++)
            {
                EquipmentIconEquippedHolder eieh = equipContainers[i].GetComponent<EquipmentIconEquippedHolder>();
                if (eieh.itemHolderIcon.equipmentItem == null)
                    continue;
                if (eieh.itemHolderIcon.equipmentItem.inventory == null)
                    continue;
                if (eieh.itemHolderIcon.equipmentItem.inventory.itemType != (int)Item.Type.Crew)
                    continue;
                if(i == this.selectedItemHolderId)
                    continue;
                
                // If equipped, and the crew Id is the same, and it's not this current icon and the icon isn't already limited
                if (eieh.itemHolderIcon.equipmentItem.inventory.itemId == ei.inventory.itemId && eieh.itemHolderIcon.equipmentItem.inventory.id != ei.inventory.id && !eni.crewLimited)
                {
                    eni.crewLimited = true;
                    break;
                }
            }
            // Only if these don't match, activates/deactivate the lock image
            if(eni.crewLimited != eni.lockImage.activeSelf)
            {
                eni.lockImage.SetActive(eni.crewLimited);
            }
        }

		// Moving each icon to the end as it is visited makes the sibling order match the sorted
		// list.
		icon.transform.SetAsLastSibling ();
    }

    /// <summary>
    /// Used when the opened slot is empty. It hides both detail panels and disables power-up,
    /// because there is no item to act on.
    /// </summary>
    private void ClearSelectedItemDetails() {
        itemDetailsPanel.SetActive(false);
        crewDetailsPanel.SetActive(false);
        inventoryPanelSetAsLeaderButton.gameObject.SetActive(false);
        inventoryPanelPowerUpButton.interactable = false;
    }

    /// <summary>
    /// Fills the crew or item detail panel for one entry and configures the power-up button's mode
    /// and target. At max level, the button offers Evolve only for rarities in the allowed evolve
    /// range; otherwise it shows MAX and is disabled.
    /// </summary>
    private void ShowSelectedItemDetails(EquipmentItem ei)
    {
		OpenPowerupPanelClick openPowerupPanelClick = inventoryPanelPowerUpButton.GetComponent<OpenPowerupPanelClick>();
        Text powerUpButtonText = inventoryPanelPowerUpButton.GetComponentInChildren<Text>();
        if(ei.inventory.itemType == (int)Item.Type.Crew) {
            itemDetailsPanel.SetActive(false);
            crewDetailsPanel.SetActive(true);

            PlayerInventory inventory = ei.inventory;
            Crew crew = inventory.item as Crew;
            
            #region Crew Details Panel
            crewDetailsDialogueLabel.text = crew.dialog;
            this.inventoryPanelSetAsLeaderButton.gameObject.SetActive(true);
            SetAsLeaderButton setAsLeaderButtonScript = this.inventoryPanelSetAsLeaderButton.GetComponent<SetAsLeaderButton>();
            setAsLeaderButtonScript.crewId = crew.id;
            // A profile of 0 never matches any crew. When this crew is already the profile, the
            // button shows the current label and is disabled.
            if(GameState.me.profile != 0 && GameState.me.profile == crew.id)
            {
                this.inventoryPanelSetAsLeaderButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("Profile Image", "General", "Profile Image").ToUpper();
                this.inventoryPanelSetAsLeaderButton.enabled = false;
            }
            else
            {
                this.inventoryPanelSetAsLeaderButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("Set Profile Image", "General", "Set Profile Image").ToUpper();
                this.inventoryPanelSetAsLeaderButton.enabled = true;
                
            }
            if(crewDetailsDialogueLabel.text != string.Empty)
            {
                crewDetailsDialoguePanel.SetActive(true);
            } else
            {
                crewDetailsDialoguePanel.SetActive(false);
            }

            StartCoroutine(Utils.SetTextureAssetBundle(crew.iconNameFull, crewDetailsAvatarImage, Utils.TextureType.Crew, true));

            crewDetailsHeaderText.text = crew.translatedName();

            crewDetailsDescriptionText.text = crew.translatedDescription();

            crewDetailsLevelText.text = inventory.level + "/" + Rarity.GetMaxLevel(inventory.rarity);
            
            // The slider shows progress within the current level. For example, thresholds of 100
            // at the current level and 250 at the next, with 175 xp, give 75 of 150, displayed as
            // 50% by the "P" format.
            crewDetailsEXPSlider.maxValue = Level.GetXpByLevel2 (inventory.level + 1) - Level.GetXpByLevel2 (inventory.level);

            crewDetailsEXPSlider.value = ei.inventory.xp - Level.GetXpByLevel2 (inventory.level);

            crewDetailsEXPText.text = (crewDetailsEXPSlider.value / crewDetailsEXPSlider.maxValue).ToString("P");



            Dictionary<string,string> stats = inventory.GetStats (0, 0, true);
            
            string stats_str = string.Empty;

            foreach(KeyValuePair<string, string> pair in stats)
            {
                string statLabel = Utils.translatedItemStatName(pair.Key);

                stats_str += statLabel + ": " + pair.Value + "\n";
            }
            crewDetailsStatsText.text = stats_str;

            // Disable all skillIcons
            for(int i = 0; i < crewDetailsSkillIcons.Length; i ++)
            {
                crewDetailsSkillIcons[i].Hide();
            }

            // Show skills that are equipped.
            for (int i = 0; i < inventory.skills.Count; i++)
            {
                if (crewDetailsSkillIcons[i] == null)
                    continue;
                PlayerInventorySkill playerInventorySkill = inventory.skills[i];
                
                CrewSkillIcon crewSkillIcon = crewDetailsSkillIcons[i];
                crewSkillIcon.skill = playerInventorySkill.skill;
                crewSkillIcon.lvText.gameObject.SetActive(false);
                crewSkillIcon.nameText.text = playerInventorySkill.skill.translatedName();

                // Skill levels 2 to 5 use their own description fields, and any other level falls
                // back to the translated base description.
                if (playerInventorySkill.level == 2)
                {
                    crewSkillIcon.descText.text = playerInventorySkill.skill.description2;
                }
                else if (playerInventorySkill.level == 3)
                {
                    crewSkillIcon.descText.text = playerInventorySkill.skill.description3;
                }
                else if (playerInventorySkill.level == 4)
                {
                    crewSkillIcon.descText.text = playerInventorySkill.skill.description4;
                }
                else if (playerInventorySkill.level == 5)
                {
                    crewSkillIcon.descText.text = playerInventorySkill.skill.description5;
                }
                else
                {
                    crewSkillIcon.descText.text = playerInventorySkill.skill.translatedDescription();
                }
                crewSkillIcon.Show();
            }
            
            // One star image is enabled per rarity point, and all enabled stars use the sprite for
            // the whole rarity. For example, rarity 3 with five images shows the first three with
            // the same sprite.
            Image[] rarityPanelImages = crewDetailsRarityPanel.GetComponentsInChildren<Image>();
            for (int i = 0; i < rarityPanelImages.Length; i++)
            {
                if (inventory.rarity >= i + 1)
                {
                    rarityPanelImages[i].enabled = true;
                    string starSprite = Rarity.GetRaritySprite(inventory.rarity);
                    if(starSprite != null)
                    {
                        switch(starSprite)
                        {
                            case "bronze_star":
                                rarityPanelImages[i].sprite = rarityStarBronze;
                                break;
                            case "silver_star":
                                rarityPanelImages[i].sprite = rarityStarSilver;
                                break;
                            case "gold_star":
                                rarityPanelImages[i].sprite = rarityStarGold;
                                break;
                        }
                    }
                }
				else
				{
					rarityPanelImages[i].enabled = false;
				}
            }
            
            openPowerupPanelClick.enhanceType = PowerupController.EnhanceType.Crew;
            
            if (inventory.level >= Rarity.GetMaxLevel(inventory.rarity))
            {
                if(inventory.rarity < Rarity.MIN_CREW_EVOLVE_RARITY || inventory.rarity >= Rarity.MAX_CREW_EVOLVE_RARITY)
                {
                    if(powerUpButtonText != null)
                    {
                        powerUpButtonText.text = LocalizationPackage.Language.Get("MAX", "General", "MAX").ToUpper();
                    }
                    inventoryPanelPowerUpButton.interactable = false;
                }
                else
                {
                    inventoryPanelPowerUpButton.interactable = true;
                    if(powerUpButtonText != null)
                    {
                        powerUpButtonText.text = LocalizationPackage.Language.Get(PowerupController.CREW_EVOLVE_TEXT, "General", PowerupController.CREW_EVOLVE_TEXT).ToUpper();
                    }
                    openPowerupPanelClick.enhanceMode = PowerupController.EnhanceMode.Evolve;
                }
            }
            else
            {
                inventoryPanelPowerUpButton.interactable = true;
                if(powerUpButtonText != null)
                {
                    powerUpButtonText.text = LocalizationPackage.Language.Get(PowerupController.CREW_UPGRADE_TEXT, "General", PowerupController.CREW_UPGRADE_TEXT).ToUpper();
                }
                openPowerupPanelClick.enhanceMode = PowerupController.EnhanceMode.Upgrade;
            }
            //--- Crew Details Panel ---
            #endregion

        } 
        else 
        {
            itemDetailsPanel.SetActive(true);
            
            #region Item Details Panel
            crewDetailsPanel.SetActive(false);
            this.inventoryPanelSetAsLeaderButton.gameObject.SetActive(false);

            StartCoroutine(Utils.SetTextureAssetBundle(ei.inventory.item.iconName, itemDetailsIconImage, Utils.TextureType.Equipment, true));
            
            itemDetailsHeaderText.text = ei.inventory.item.translatedName();
            
            // The literal placeholder "Description" is treated as no description.
            if(ei.inventory.item.description == null || ei.inventory.item.description == "Description")
            {
                itemDetailsDescriptionText.text = string.Empty;
            } 
            else 
            {
                itemDetailsDescriptionText.text = ei.inventory.item.translatedDescription();
            }
            
            itemDetailsLevelText.text = ei.inventory.level + "/" + Rarity.GetMaxLevel(ei.inventory.rarity);
            
            itemDetailsEXPSlider.maxValue = Level.GetXpByLevel2 (ei.inventory.level + 1) - Level.GetXpByLevel2 (ei.inventory.level);
            
            itemDetailsEXPSlider.value = ei.inventory.xp - Level.GetXpByLevel2 (ei.inventory.level);
            
            itemDetailsEXPText.text = (itemDetailsEXPSlider.value / itemDetailsEXPSlider.maxValue).ToString("P");
            
            Dictionary<string,string> stats = ei.inventory.GetStats (0,0,true);
            
            string stats_str = string.Empty;
            
            foreach(KeyValuePair<string, string> pair in stats)
            {
                // Stats that do not belong to the part type are hidden: armor and engines hide
                // Shield and Recovery, and shields hide Armor and Resist.
                if(ei.inventory.itemType == (int)Item.Type.Armor && (pair.Key == "Shield" || pair.Key == "Recovery"))
                    continue;
                else if(ei.inventory.itemType == (int)Item.Type.Shield && (pair.Key == "Armor" || pair.Key == "Resist"))
                    continue;
                else if(ei.inventory.itemType == (int)Item.Type.Engine && (pair.Key == "Shield" || pair.Key == "Recovery"))
                    continue;
                
                string statLabel = Utils.translatedItemStatName(pair.Key);
                
                stats_str += statLabel + ": " + pair.Value + "\n";
            }
            
            itemDetailsStatsText.text = stats_str;
            
            Image[] rarityPanelImages = itemDetailsRarityPanel.GetComponentsInChildren<Image>();
            for (int i = 0; i < rarityPanelImages.Length; i++)
            {
                if (ei.inventory.rarity >= i + 1)
                {
                    rarityPanelImages[i].enabled = true;
                    string starSprite = Rarity.GetRaritySprite(ei.inventory.rarity);
                    if(starSprite != null)
                    {
                        switch(starSprite)
                        {
                            case "bronze_star":
                                rarityPanelImages[i].sprite = rarityStarBronze;
                                break;
                            case "silver_star":
                                rarityPanelImages[i].sprite = rarityStarSilver;
                                break;
                            case "gold_star":
                                rarityPanelImages[i].sprite = rarityStarGold;
                                break;
                        }
                    }
                }
				else
				{
					rarityPanelImages[i].enabled = false;
				}
            }
            
            openPowerupPanelClick.enhanceType = PowerupController.EnhanceType.Item;
            if (ei.inventory.level >= Rarity.GetMaxLevel(ei.inventory.rarity))
            {
                if(ei.inventory.rarity < Rarity.MIN_PARTS_EVOLVE_RARITY || ei.inventory.rarity >= Rarity.MAX_PARTS_EVOLVE_RARITY)
                {
                    if(powerUpButtonText != null)
                    {
                        powerUpButtonText.text = LocalizationPackage.Language.Get("MAX", "General", "MAX").ToUpper();
                    }
                    inventoryPanelPowerUpButton.interactable = false;
                }
                else
                {
                    inventoryPanelPowerUpButton.interactable = true;
                    if(powerUpButtonText != null)
                    {
                        powerUpButtonText.text = LocalizationPackage.Language.Get(PowerupController.ITEM_EVOLVE_TEXT, "General", PowerupController.ITEM_EVOLVE_TEXT).ToUpper();
                    }
                    openPowerupPanelClick.enhanceMode = PowerupController.EnhanceMode.Evolve;
                }
            }
            else
            {
                inventoryPanelPowerUpButton.interactable = true;
                if(powerUpButtonText != null)
                {
                    powerUpButtonText.text = LocalizationPackage.Language.Get(PowerupController.ITEM_UPGRADE_TEXT, "General", PowerupController.ITEM_UPGRADE_TEXT).ToUpper();
                }
                openPowerupPanelClick.enhanceMode = PowerupController.EnhanceMode.Upgrade ;
            }
            //--- Item Details Panel ---
            #endregion
        }
		// The power-up button always targets the inventory entry just displayed.
		openPowerupPanelClick.inventoryId = ei.inventory.id;
    }
    // -----------------------------------------------------
    
    public void UnequipItem(EquipmentItem equipmentItem)
    {
        // Unequips through the wrapper, then rebuilds the filtered list so the item reappears as
        // free.
        equipmentItem.UnequipItem ();
        PopulateInventory ();
    }

    /// <summary>
    /// Puts the item into the slot chosen in ShowInventoryPanel. Any item of the same type and
    /// order on this ship is unequipped first, so each slot holds at most one item. The list and
    /// the ship stats are then refreshed and the layout is marked as changed for the next save.
    /// </summary>
    public void EquipItem(EquipmentItem equipmentItem)
    {
		for (int i = 0; i < equipmentItems.Count; i ++)
		 {
			EquipmentItem item = equipmentItems.ElementAt(i).Value;
            if(item.shipId == selectedPlayerShipId && item.inventory.itemType == equipmentItem.inventory.itemType && item.itemOrder == selectedItemOrder)
            {
                item.UnequipItem ();
            }
        }
        
        equipmentItem.isEquipped = true;
        equipmentItem.holderId = this.selectedItemHolderId;
        equipmentItem.shipId = selectedPlayerShipId;
        equipmentItem.itemOrder = this.selectedItemOrder;
        equipmentItem.UpdateEquippedSlotIcon ();

        AudioManager.current.play_sfx("UI/sfx_ui_toggle",false);
        PopulateInventory ();
        SetShipDetails ();

        // The flag is set last; this is what makes SaveEquipment upload instead of skipping.
        equimentsChanged = true;
    }

    /// <summary>
    /// Rounds the threat value computed from the ship and the current local equipment to a whole
    /// number.
    /// </summary>
    private void UpdateShipThreatLevel(PlayerShip ship)
    {
        int threat_level = Mathf.RoundToInt (Utils.CalculateHangarShipThreatLevel (ship, equipmentItems));
        shipThreatText.text = LocalizationPackage.Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": " + threat_level;
    }

    /// <summary>
    /// Also re-checks the first unlock tutorial step, since switching ships may follow an unlock.
    /// </summary>
    public void SetCurrentShipDetails()
    {
        SetShipDetails ();
        PopulateInventory (false);

        if(GameState.me.tutorial == TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_1)
        {
            CheckIfShip1IsAlreadyUnlocked();
        }
    }

    /// <summary>
    /// Runs the action queued before saving. Exit leaves for the main menu; the other cases clear
    /// the queue after dispatching.
    /// </summary>
    private void ProcessChangeShip()
    {
        switch(saveEquipmentCallBack)
        {
            case SaveEquipmentCallBack.SelectDifferentShip: 
                SelectShip(selectedNextShipIndex);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenShipUpgrade:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Ship, PowerupController.EnhanceMode.Upgrade, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenItemUpgrade:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Item, PowerupController.EnhanceMode.Upgrade, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenItemEvolve:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Item, PowerupController.EnhanceMode.Evolve, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenCrewUpgrade:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Crew, PowerupController.EnhanceMode.Upgrade, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.OpenCrewEvolve:
                PowerupController.current.OpenEnhancePanel(PowerupController.EnhanceType.Crew, PowerupController.EnhanceMode.Evolve, selectedPowerupId);
                saveEquipmentCallBack = SaveEquipmentCallBack.Null;
                break;
            case SaveEquipmentCallBack.Exit:
                SceneLoaderController.CallSceneLoader("main_menu", "Back Button", false);
                break;
        }
    }

    /// <summary>
    /// Builds the ship strip: for-sale ships the player owns, with their level and skin, sorted by
    /// OrderShips and turned into icons. If no ship was selected yet, the first owned ship in
    /// display order becomes the selection.
    /// </summary>
    private void PopulateShips()
    {
        selectedShipCounter = 0;

        // Only show okay-to-purchase ships
        Hashtable tbl = GameState.configs["Ship"] as Hashtable;
        foreach (DictionaryEntry entry in tbl)
        {
            Ship s = entry.Value as Ship;
            if (!s.forSale)
                continue;
            HangarShip ship = new HangarShip();
            ship.shipId = s.id;
            ship.ship = s;
            ship.owned = false;
            ship.playerShipSortLevel = 1;
            // Links a config ship to the first matching player ship; the sort level and skin come
            // from that instance.
            foreach (KeyValuePair<long, PlayerShip> shipEntry in GameState.me.ships)
            {
                PlayerShip playerShip = shipEntry.Value;
                if (playerShip.ship.id == s.id)
                {
                    ship.owned = true;
                    ship.playerShipSortLevel = playerShip.level;
                    if(playerShip.skin != null)
                    {
                        ship.skin = playerShip.skin;
                    }
                    break;
                }
            }
            if (!ship.owned)
                continue;
            this.shipyardShips.Add(s.id, ship);
            shipyardShipsOrdered.Add(ship);
        }
        OrderShips();
        for (int i = 0; i < this.shipyardShipsOrdered.Count; i++)
        {
            GameObject ui = (GameObject)Instantiate(shipIconPrefab);
            ui.gameObject.name = "icon" + i;
            ui.SetActive(true);
            ui.transform.SetAsLastSibling ();
            HangarShipIcon shipIcon = ui.GetComponent<HangarShipIcon>();
            HangarShip currentShip = shipyardShipsOrdered[i];
            currentShip.shipIconObject = ui;
            currentShip.shipIcon = shipIcon;
            currentShip.shipListIndex = i;

            this.SetShipClassIcon(currentShip);

            if (currentShip.Icon != string.Empty)
            {
                StartCoroutine(
                    Utils.SetTextureAssetBundle(currentShip.Icon, shipIcon.shipRawImage, Utils.TextureType.Ship, true));
            }
            
            if (!currentShip.owned)
            {
                shipIcon.levelText.gameObject.SetActive(false);
                shipIcon.shipRawImage.color = new Color(0.2f, 0.2f, 0.2f, 1f);
            } else
            {
                shipIcon.levelText.gameObject.SetActive(true);
            }
            shipIcon.shipIndex = currentShip.shipListIndex;
            currentShip.shipIconObject.transform.SetParent(
                    this.shipsIconContainerPanel.transform, false);

            foreach (KeyValuePair<long, PlayerShip> shipEntry in GameState.me.ships)
            {
                PlayerShip playerShip = shipEntry.Value;
                if(playerShip.ship.id == currentShip.ship.id)
                {
                    if(playerShip.level >= Level.MAX_SHIP_LEVEL) {
                        shipIcon.levelText.text = LocalizationPackage.Language.Get("MAX", "General", "max");
                    }
                    else
                    {
                        shipIcon.levelText.text = playerShip.level.ToString();
                    }
                    // Only the first owned ship in display order is picked, because
                    // selectedPlayerShipId stops being zero after that.
                    if(selectedPlayerShipId == 0)
                    {
                        selectedShipCounter = i;
                        selectedPlayerShipId = playerShip.id;
                    }
                    break;
                }
            }
        }
        
        // selectedShipCounter stays 0 when nothing was picked, so the first ordered ship is used.
        selectedShipId = this.shipyardShipsOrdered[selectedShipCounter].ship.id;
        // The template object is hidden after cloning so it does not show in the strip itself.
        shipIconPrefab.SetActive(false);
    }

    /// <summary>
    /// The stable chain sorts owned ships first, then by higher level, then by cheaper credit
    /// price. For example, two owned level-10 ships are ordered by credits ascending.
    /// </summary>
    private void OrderShips()
    {
        shipyardShipsOrdered = shipyardShipsOrdered.OrderBy(o => o.ship.credits).OrderByDescending(o => o.playerShipSortLevel).OrderByDescending(o => o.owned).ToList();
    }

    /// <summary>
    /// Class id n uses library sprite n-1. For example, class 3 takes shipsClassIconsLibrary[2]; an
    /// id outside the library leaves the icon as the prefab had it.
    /// </summary>
    private void SetShipClassIcon(HangarShip hangarShip)
    {
        ShipClass shipClass = hangarShip.ship.shipClass; 

        if(shipClass == null)
        {
            hangarShip.shipIcon.shipClassIcon.enabled = false;
            return;
        }

        // Search for the class icon sprite in the library
        for(int i = 0; i < shipsClassIconsLibrary.Length; i ++)
        {
            if(shipClass.id == (i + 1))
            {
                hangarShip.shipIcon.shipClassIcon.enabled = true;
                hangarShip.shipIcon.shipClassIcon.sprite = shipsClassIconsLibrary[i];
                break;
            }
        }
    }

    /// <summary>
    /// The argument is an index into shipyardShipsOrdered. It resets the player ship and skin ids,
    /// then takes the first player ship of that config and redraws the details with the inventory
    /// panel hidden.
    /// </summary>
    public void SelectShip(int id)
    {
        selectedShipCounter = id;
        selectedShipId = this.shipyardShipsOrdered[selectedShipCounter].ship.id;
        selectedPlayerShipId = 0;
        displayedPlayerShipSkinId = 0;
        foreach (KeyValuePair<long, PlayerShip> shipEntry in GameState.me.ships)
        {
            PlayerShip playerShip = shipEntry.Value;
           
            if(playerShip.ship.id == selectedShipId)
            {
                if(selectedPlayerShipId == 0)
                {
                    selectedPlayerShipId = playerShip.id;
                }
                break;
            }
        }

        HangarShip hShip = this.shipyardShips[selectedShipId];
                
        ResourcesPanel.current.Hide();
        DeactivateInventoryPanel();
        SetCurrentShipDetails ();
    }

    /// <summary>
    /// Switching ships goes through SaveEquipment, so pending edits are uploaded (or validated)
    /// before SelectShip runs from the callback.
    /// </summary>
    public void SelectNextShip(int id)
    {                
        this.selectedNextShipIndex = id;

        saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.SelectDifferentShip;

        SaveEquipment();
    }

    /// <summary>
    /// For each equip container, it looks for an item equipped on the selected ship whose type and
    /// order match the container, and shows it. Containers with no match stay hidden with a cleared
    /// equipmentItem.
    /// </summary>
    public void UpdateEquippedSlots()
    {
        //Reset all equipped items to off, and then find which shotcuts to activate, hide the others
        for (int i = 0; i < equipContainers.Count(); i ++)
        {
            EquipmentIconEquippedHolder equippedHolder = equipContainers[i].GetComponent<EquipmentIconEquippedHolder>();
            EquipmentNewGUIIcon currSlot = equippedHolder.itemHolderIcon;

            //Deactive currSlot, then re-enable it if it has an item
            currSlot.equipmentItem = null;
            currSlot.gameObject.SetActive(false);
            currSlot.tickImage.SetActive(false);

            foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
            {
                EquipmentItem equipment = item.Value;

                // Only show equipped
                if (!equipment.isEquipped)
                {
                    continue;                    
                }

                // And if the equipped item belongs to the ship being selected
                if (equipment.shipId != selectedPlayerShipId)
                {
                    continue;
                }

                // We have found a match!
                if(equipment.inventory.itemType == (int)(equippedHolder.itemType) && equipment.itemOrder == equippedHolder.itemOrder)
                {
                    // Update display information
                    if(equipment.inventory.level >= Rarity.GetMaxLevel(equipment.inventory.rarity))
                    {
                        currSlot.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
                    } else
                    {
                        currSlot.levelLabel.text = equipment.inventory.level.ToString ();
                    }
                    
                    StartCoroutine(Utils.SetTextureAssetBundle(equipment.inventory.item.iconNameThumb, currSlot.sprt, equipment.inventory.item.textureType, true));
                    currSlot.equipmentItem = equipment;
                    currSlot.SetRarityStars();

                    // Activate currSlot
                    currSlot.gameObject.SetActive(true);
                    
                    // Stop searching, continue with the next slot
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds invstats for the selected ship. Raw item stats are summed, weapon accuracy is
    /// averaged rather than added, and passive skill effects are applied after all items are
    /// summed. shipStats is only read, for effects that scale with a ship stat.
    /// </summary>
    public void CombineInventoryStats(Dictionary<string, float> shipStats)
    {
        invstats.Clear ();
        effectStats.Clear ();
        int itemCount = 0;
        float accuracy = 0f;
        bool weaponAccuracy = false; // we want to compute average instead of add

        foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
        {
            EquipmentItem equipment = item.Value;

            if (equipment.shipId != selectedPlayerShipId || !equipment.isEquipped)
            {
                continue;
            }

            // itemCount counts weapons only and is the divisor for the averaged accuracy. The flag
            // tells the stat loop whether this item's Accuracy goes into the average.
            if(equipment.inventory.itemType == (int)Item.Type.Weapon) {
                itemCount ++;
                weaponAccuracy = true;
            } else {
                weaponAccuracy = false;
            }

            Dictionary<string, float> itemStats = equipment.inventory.GetStatsVal (0);
            #region Skill effects that adds current ship stats
            // Check for skills that might add current ship stats
            int skillCount = equipment.inventory.skills.Count;
            for(int i = 0; i < skillCount; i ++)
            {
                PlayerInventorySkill playerInventorySkill = equipment.inventory.skills[i];

                if(playerInventorySkill.effects == null)
                    continue;
                for(int j = 0; j < playerInventorySkill.effects.Count; j ++)
                {
                    SkillEffect effect = playerInventorySkill.effects[j];
                    
                    // Only effects with triggerAt 0 and one of the listed target codes are kept
                    // for the hangar totals.
                    if(effect.triggerAt != 0)
                        continue;
                    
                    if(effect.target != 0 && effect.target != 1
                        && effect.target != 7) 
                        continue;

                    effectStats.Add(effect);
                }
            }
            #endregion
            
            foreach (KeyValuePair<string,float> stat in itemStats)
            {
                string statName = stat.Key;
                float statValue = stat.Value;

                // Weapon accuracy is collected separately; accuracy from any other item falls
                // through and is summed like any other stat.
                if (statName == "Accuracy")
                {
                    if (weaponAccuracy)
                    {
                        accuracy += statValue;
                        continue;
                    }
                }

                if (invstats.ContainsKey(statName))
                {
                    invstats [statName] += statValue;
                }
                else
                {
                    invstats [statName] = statValue;
                }
            }
        }

        // An effect adds base + value × (ship stat + item stat) of its valueOf key, or base +
        // value without one. For example, base 5, value 0.1 on HP with ship 1000 and items 200
        // adds 125 to its target. Effects run in list order, so a later effect sees earlier ones'
        // additions.
        int c = effectStats.Count;
        for(int i = 0; i < c; i ++)
        {
            SkillEffect effect = effectStats[i];
            
            float val;
            
            if(effect.valueOf != null && effect.valueOf != string.Empty)
            {
                float val1 = invstats.ContainsKey(effect.valueOf) ? invstats[effect.valueOf] : 0;
                float val2 = shipStats.ContainsKey(effect.valueOf) ? shipStats[effect.valueOf] : 0;
                val = effect.effectValueBase + (effect.effectValue * (val2 + val1));
            }
            else
            {
                val = effect.effectValueBase + effect.effectValue;
            }
            
            if (invstats.ContainsKey(effect.actionTarget))
            {
                invstats [effect.actionTarget] += val;
            }
            else
            {
                invstats [effect.actionTarget] = val;
            }
        }

        // Average out the accuracy
        if (itemCount <= 0)
        {
            // Without weapons the accuracy total is zero, and non-weapon accuracy is dropped.
            invstats["Accuracy"] = 0f;
        } else
        {
            // The weapon average is added to the summed non-weapon accuracy. For example, weapons
            // at 0.8 and 0.9 plus an engine at 0.05 give 0.85 + 0.05 = 0.9.
            float shipAccuracy = 0f;
            if (invstats.ContainsKey("Accuracy"))
            {
                shipAccuracy = invstats["Accuracy"];
            }
            invstats["Accuracy"] = accuracy / itemCount + shipAccuracy;
        }

        return;
    }

    /// <summary>
    /// Sums one stat's formatted text values across the items equipped on the selected ship and
    /// returns the total as a string.
    /// </summary>
    public string GetItemStats(string field)
    {
        float val = 0f;
        foreach (KeyValuePair<long, EquipmentItem> item in equipmentItems)
        {
            if (item.Value.shipId != selectedPlayerShipId || !item.Value.isEquipped)
            {
                continue;
            }

            Dictionary<string,string> istats = item.Value.inventory.GetStats (0, 0, false);
            if (istats.ContainsKey(field))
            {
                val += float.Parse(istats[field]);
            }
        }

        return val.ToString();
    }

    /// <summary>
    /// The item is unequipped before being dropped from the local map, so no slot keeps pointing at
    /// it.
    /// </summary>
    public void RemoveItem(long inventoryId)
    {
        if (equipmentItems.ContainsKey(inventoryId))
        {
            equipmentItems[inventoryId].UnequipItem ();
            equipmentItems.Remove (inventoryId);
            PopulateInventory ();
        }
    }

    /// <summary>
    /// Case-insensitive regex match against SystemInfo.deviceModel.
    /// </summary>
    bool IsDeviceType(string pattern)
    {
        if (Regex.IsMatch(SystemInfo.deviceModel, pattern, RegexOptions.IgnoreCase) == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decides whether the selected hangar ship can be bought, optionally showing why not. Locked
    /// ships pass only through the id-and-device match or enough purchased premium currency.
    /// Unlocked ships with a premium unlock price are refused. Otherwise, credits, mineral, gas and
    /// unobtanium are checked in that order, and the first shortfall is reported.
    /// </summary>
    private bool CanUnlockShip(bool showErrorMessage = false)
    {
        currentSelectedShipyardShip = this.shipyardShips[selectedShipId];

        if(currentSelectedShipyardShip.ship.isLocked)
        {
            if (currentSelectedShipyardShip.ship.id == 8 && IsDeviceType("samsung"))
            {
                return true;
            }
            else if(currentSelectedShipyardShip.ship.unlockUnobtainium > 0 && GameState.me.currencyPremiumPurchased >= currentSelectedShipyardShip.ship.unlockUnobtainium)
            {
                return true;
            }

            if(showErrorMessage)
            {
                MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(10). Please contact support.", MessageControllerNew.Type.Close);
            }
            return false;                
        } else
        {
            // Insufficient resources popups are regular system messages
            if(currentSelectedShipyardShip.ship.unlockUnobtainium > 0)
            {
                // The credits shortfall message offers the shop and flags the attempt for
                // ShopPopupController; the other shortfalls only show a closable message.
                if(showErrorMessage)
                {
                    MessageControllerNew.ShowMessage("Error with ship unlock: ErrorCode(11). Please contact support.", MessageControllerNew.Type.Close);
                }
                return false;
            }
            else if (GameState.me.credits < currentSelectedShipyardShip.ship.credits)
            {
                if(showErrorMessage)
                {
                    string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Credits", "General")) + ".";
                    msg += "\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".\n";
					msg += LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";

                    MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Normal, ShopPopupController.ShowBuyMoreCredits);
                    ShopPopupController.didPlayerAttemptPurchaseWithInsufficientCredits = true;
                }
                return false;
            } 
            else if (GameState.me.mineral < currentSelectedShipyardShip.ship.mineral)
            {
                if(showErrorMessage)
                {
                    string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Mineral", "General")) + ".";
                    msg += "\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".";
                    MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
                }

                return false;
            }
            else if (GameState.me.gas < currentSelectedShipyardShip.ship.gas)
            {
                if(showErrorMessage)
                {
                    string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Gas", "General")) + ".";

                    MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
                }

                return false;
            }
            else if (GameState.me.unobtanium < currentSelectedShipyardShip.ship.unobtainium)
            {
                if(showErrorMessage)
                {
                    string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ".";
                    MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
                }

                return false;
            }
            return true;
        }
    }
    
    /// <summary>
    /// Adds a newly acquired player ship to the strip at the end of the ordered list, without
    /// re-sorting. The local inventory map is rebuilt from GameState.
    /// </summary>
    public void UnlockShip(PlayerShip playerShip)
    {
        // Reinit inventory
        this.InitInventory();
        
        HangarShip hangarShip = new HangarShip();
        hangarShip.shipId = playerShip.id;
        hangarShip.ship = playerShip.ship;
        hangarShip.owned = true;
        hangarShip.playerShipSortLevel = playerShip.level;
        // Dictionary.Add throws if this config id is already in the hangar map.
        this.shipyardShips.Add(playerShip.ship.id, hangarShip);
        shipyardShipsOrdered.Add(hangarShip);
        hangarShip.shipListIndex = shipyardShipsOrdered.Count - 1;
        
        GameObject ui = (GameObject)Instantiate(shipIconPrefab);
        ui.gameObject.name = "icon" + hangarShip.shipListIndex;
        ui.SetActive(true);
        ui.transform.SetAsLastSibling ();
        
        HangarShipIcon shipIcon = ui.GetComponent<HangarShipIcon>();
        shipIcon.shipIndex = hangarShip.shipListIndex;
        hangarShip.shipIcon = shipIcon;
        hangarShip.shipIconObject = ui;
        
        this.SetShipClassIcon(hangarShip);
        
        if (hangarShip.Icon != string.Empty)
        {
            StartCoroutine(
                Utils.SetTextureAssetBundle(hangarShip.Icon, shipIcon.shipRawImage, Utils.TextureType.Ship, true));
        }
        
        shipIcon.levelText.gameObject.SetActive(true);
        shipIcon.levelText.text = playerShip.level.ToString();

        hangarShip.shipIconObject.transform.SetParent(
            this.shipsIconContainerPanel.transform, false);
    }
    
    /// <summary>
    /// The profile is set in GameState before the server replies, and the button is hidden until
    /// SaveProfileResult shows it again.
    /// </summary>
    public void SetLeader(int crewId)
    {
        this.inventoryPanelSetAsLeaderButton.gameObject.SetActive(false);
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", GameState.token);
        wwwForm.AddField("profile", crewId.ToString());
        GameState.me.profile = crewId;
        
        Action<string> success = (x) => SaveProfileResult(x);
        Action<Exception> error = (Exception ex) => 
        {
            BgServer.ErrorResponse(ex, "Error save profile");
        };
        
        BgServer.CreatePost("player/profile", wwwForm, null, false).Subscribe(success, error);
    }
    
    /// <summary>
    /// The null check covers a reply arriving after the controller's scene has gone. A failed
    /// status leaves the button hidden.
    /// </summary>
    private void SaveProfileResult(string result)
    {
        if (current == null)
        {
            return;
        }
        
        JSONNode nodes = JSONNode.Parse (result);
        if (nodes["Status"] == null || nodes["Status"].Value != "1") {
            MessageControllerNew.ShowMessage ("Error: " + result, MessageControllerNew.Type.Close);
            return;
        }
        
        this.inventoryPanelSetAsLeaderButton.gameObject.SetActive(true);
        this.inventoryPanelSetAsLeaderButton.enabled = false;
        this.inventoryPanelSetAsLeaderButton.GetComponentInChildren<Text>().text = LocalizationPackage.Language.Get("Profile Image", "General", "Profile Image").ToUpper();
    }
    
    /// <summary>
    /// Queues Exit and saves. The main menu loads from ProcessChangeShip only after a successful
    /// save, or at once when nothing changed.
    /// </summary>
    public void BackToMainMenuButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel",false);
        saveEquipmentCallBack = SaveEquipmentCallBack.Exit;
        SaveEquipment();
    }

    /// <summary>
    /// Waits for the end of the frame so ReadPixels copies the fully rendered screen. It then
    /// encodes the screen as PNG and posts it to the Facebook Graph "me/photos" endpoint through
    /// the SDK, with ScreenshotResult as callback.
    /// </summary>
    public IEnumerator TakeScreenshot()
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0,0,width,height), 0, 0);
        tex.Apply();
        
        byte[] screenshot = tex.EncodeToPNG();
        
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, "InteractiveConsole.png");
        Facebook.Unity.FB.API("me/photos", Facebook.Unity.HttpMethod.POST, ScreenshotResult, wwwForm);
    }

    public void ScreenshotResult(Facebook.Unity.IResult result)
    {
        Debug.Log("Screenshot done"+ result.RawResult);
    }

    /// <summary>
    /// Swaps the equip strip for the skin panel with currencies visible, and starts the carousel on
    /// the default style.
    /// </summary>
    private void ShowShipSkinPanel()
    {
        upgradeShipButton.gameObject.SetActive(false);
        shipSkinPanel.gameObject.SetActive(true);
        pnlEquipIcons.SetActive(false);
        ResourcesPanel.current.Show();
        displayedPlayerShipSkinId = 0;
        SelectShipSkin(0);
    }

    public void ShowShipSkinPanelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click",false);
        ShowShipSkinPanel();
    }

    /// <summary>
    /// Restores the model to the skin actually in use, undoing any preview, and brings back the
    /// equip strip.
    /// </summary>
    private void CloseShipSkinPanel()
    {
        upgradeShipButton.gameObject.SetActive(true);
        shipSkinPanel.gameObject.SetActive(false);
        pnlEquipIcons.SetActive(true);
        ResourcesPanel.current.Hide();
        ShowInUseShipSkin(selectedShip, GameState.me.ships[selectedPlayerShipId].skin, currentLoadedShipModel);
    }

    public void CloseShowShipSkinPanelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel",false);
        CloseShipSkinPanel();
    }

    /// <summary>
    /// Puts the base textures back, matching on the names of whatever is currently displayed. It
    /// marks the default style as in use or selectable, hides all costs, and clears
    /// displayedShipSkin and displayedPlayerShipSkinId.
    /// </summary>
    private void ResetShipSkin()
    {
        string selectedShipCurrentTextureBody = string.Empty;
        string selectedShipCurrentTextureWeapon = string.Empty;
        if(this.displayedShipSkin == null || this.displayedShipSkin.body == string.Empty)
        {
            selectedShipCurrentTextureBody = this.selectedShip.textureBody;
            selectedShipCurrentTextureWeapon = this.selectedShip.textureWeapon;
        } else
        {
            selectedShipCurrentTextureBody = this.displayedShipSkin.body;
            selectedShipCurrentTextureWeapon = this.displayedShipSkin.weapon;
        }

        foreach (Renderer rend in this.currentLoadedShipModel.GetComponentsInChildren<Renderer>())
        {
            foreach (Material mtl in rend.materials)
            {
                Texture mTexture = mtl.GetTexture("_MainTex");
                if (mTexture.name == selectedShipCurrentTextureBody)
                {
                    mtl.SetTexture("_MainTex", this.selectedShipBaseTextureBody);
                }
                if (mTexture.name == selectedShipCurrentTextureWeapon)
                {
                    mtl.SetTexture("_MainTex", this.selectedShipBaseTextureWeapon);
                }
            }
        }

        // The default style is always position 1. For example, a ship with three skins shows
        // "Style: 1/4 : Default".
        shipSkinNumberText.text = LocalizationPackage.Language.Get("STYLE", "General", "Style") + ": 1/" + (this.selectedShip.skinList.Count + 1) + " : " + LocalizationPackage.Language.Get("DEFAULT", "General", "Default");

        this.useShipSkinButton.gameObject.SetActive(true);
        if(GameState.me.ships[selectedPlayerShipId].skinId == 0)
        {
            this.useShipSkinButton.interactable = false;
            shipSkinCostText.text = LocalizationPackage.Language.Get("IN_USE", "General", "In Use");
        } else
        {
            this.useShipSkinButton.interactable = true;
            shipSkinCostText.text = LocalizationPackage.Language.Get("DEFAULT", "General");
        }

        shipSkinCostCreditsPanel.SetActive(false);
        shipSkinCostMineralPanel.SetActive(false);
        shipSkinCostUnobtainiumPanel.SetActive(false);

        this.displayedShipSkin = new ShipSkin();

        this.unlockShipSkinButton.gameObject.SetActive(false);
        displayedPlayerShipSkinId = 0;
    }

    /// <summary>
    /// Previews carousel entry newIndex on the model. Index 0 resets to the base textures.
    /// Otherwise it finds the skin by position, decides between Use, Unlock and not available,
    /// shows the costs the player lacks in red, and swaps the textures by name.
    /// </summary>
    private void SelectShipSkin(int newIndex)
    {
        /*
         * If we are re-selecting a skin fetch the current textures since we are displaying it in 3d so the current textures are dynamic. 
        */
        string shipCurrentTextureBody = string.Empty;
        string shipCurrentTextureWeapon = string.Empty;
        if(this.displayedShipSkin == null || this.displayedShipSkin.body == null || this.displayedShipSkin.body == string.Empty)
        {
            shipCurrentTextureBody = GameState.me.ships [selectedPlayerShipId].ship.textureBody;
            shipCurrentTextureWeapon = GameState.me.ships [selectedPlayerShipId].ship.textureWeapon;
        } else
        {
            shipCurrentTextureBody = this.displayedShipSkin.body;
            shipCurrentTextureWeapon = this.displayedShipSkin.weapon;
        }
        
        if(newIndex == 0)
        {
            this.selectedPlayerShipSkinIndex = newIndex;
            ResetShipSkin();
            return;
        }

        int count = 1;
        this.displayedShipSkin = new ShipSkin();
        
        // Positions are counted from 1 in skinList enumeration order. An index beyond the list
        // leaves an empty skin, and the method returns at the body check below.
        foreach (KeyValuePair<int, ShipSkin> pair in GameState.me.ships[selectedPlayerShipId].ship.skinList)
        {
            
            if(count == newIndex)
            {
                ShipSkin shipSkin = pair.Value;
                this.displayedShipSkin = shipSkin;
                this.selectedPlayerShipSkinIndex = count;
                break;
            }
            count ++;
        }

        if(this.displayedShipSkin.body == string.Empty)
            return;

        // Check with user player ships
        bool foundInPlayerShipSkin = false;

        bool shipSkinIsNotAvailable = false;

        // Ownership is found by skin id among the player's unlocked skins; the match's key becomes
        // the id UseShipSkin sends.
        foreach(KeyValuePair<long, PlayerShipSkin> pair in GameState.me.shipSkins)
        {
            if(pair.Value.skin.id == this.displayedShipSkin.id)
            {
                this.displayedPlayerShipSkinId = pair.Key;
                foundInPlayerShipSkin = true;
                break;
            }
        }

        if(foundInPlayerShipSkin)
        {
            unlockShipSkinButton.gameObject.SetActive(false);
            useShipSkinButton.gameObject.SetActive(true);
            if(GameState.me.ships[selectedPlayerShipId].skinId == this.displayedShipSkin.id)
            {
                this.useShipSkinButton.interactable = false;
                shipSkinCostText.text = LocalizationPackage.Language.Get("IN_USE", "General", "In Use");
            } else
            {
                this.useShipSkinButton.interactable = true;
                shipSkinCostText.text = LocalizationPackage.Language.Get("UNLOCKED", "General", "Unlocked");
            }
        } else
        {
            unlockShipSkinButton.gameObject.SetActive(true);
            useShipSkinButton.gameObject.SetActive(false);
            shipSkinCostText.text = LocalizationPackage.Language.Get("COST", "General", "Cost") + ":";

            // Since && binds tighter than ||, a skin is unavailable when it costs nothing in all
            // three currencies, or when it costs at least 100000 unobtainium.
            if(this.displayedShipSkin.credits <= 0 && this.displayedShipSkin.mineral <= 0 && this.displayedShipSkin.unobtainium <= 0 || this.displayedShipSkin.unobtainium >= 100000)
            {
                this.unlockShipSkinButton.interactable = false;
                shipSkinCostText.text = LocalizationPackage.Language.Get("NOT_AVAILABLE", "General", "NOT AVAILABLE");
                shipSkinIsNotAvailable = true;
            } else
            {
                this.unlockShipSkinButton.interactable = true;
            }
        }

        // count equals newIndex here, so index 2 of three skins shows "Style: 3/4 : <name>".
        shipSkinNumberText.text = LocalizationPackage.Language.Get("STYLE", "General", "Style") + ": " + (count + 1) + "/" + (this.selectedShip.skinList.Count + 1) + " : " + this.displayedShipSkin.name;

        HideShipSkinCostPanels();
        if(this.displayedShipSkin.credits > 0 && !foundInPlayerShipSkin && !shipSkinIsNotAvailable)
        {
            shipSkinCostCreditsPanel.SetActive(true);
            shipSkinCostCreditsText.text = string.Format("{0:n0}", this.displayedShipSkin.credits);
            if(GameState.me.credits >= this.displayedShipSkin.credits)
            {
                shipSkinCostCreditsText.color = Color.white;
            } else
            {
                shipSkinCostCreditsText.color = redColor;
            }
        }
        
        if(this.displayedShipSkin.mineral > 0 && !foundInPlayerShipSkin && !shipSkinIsNotAvailable)
        {
            shipSkinCostMineralPanel.SetActive(true);
            shipSkinCostMineralText.text = string.Format("{0:n0}", this.displayedShipSkin.mineral);
            if(GameState.me.mineral >= this.displayedShipSkin.mineral)
            {
                shipSkinCostMineralText.color = Color.white;
            } else
            {
                shipSkinCostMineralText.color = redColor;
            }
        }
        
        if(this.displayedShipSkin.unobtainium > 0 && !foundInPlayerShipSkin && !shipSkinIsNotAvailable)
        {
            shipSkinCostUnobtainiumPanel.SetActive(true);
            shipSkinCostUnobtainiumText.text = string.Format("{0:n0}", this.displayedShipSkin.unobtainium);
            if(GameState.me.unobtanium >= this.displayedShipSkin.unobtainium)
            {
                shipSkinCostUnobtainiumText.color = Color.white;
            } else
            {
                shipSkinCostUnobtainiumText.color = redColor;
            }
        }
        
        // Textures are swapped by name: the currently shown body and weapon textures are replaced
        // with the skin's.
        StartCoroutine(Utils.SetSimpleShipTexture(this.displayedShipSkin.body, shipCurrentTextureBody, this.currentLoadedShipModel));
        StartCoroutine(Utils.SetSimpleShipTexture(this.displayedShipSkin.weapon, shipCurrentTextureWeapon, this.currentLoadedShipModel));
    }

    private void HideShipSkinCostPanels()
    {
        shipSkinCostCreditsPanel.SetActive(false);
        shipSkinCostMineralPanel.SetActive(false);
        shipSkinCostUnobtainiumPanel.SetActive(false);
    }

    private void SelectPreviousShipSkin()
    {
        // Stepping back from 0 wraps to the last skin, e.g. index 3 for three skins.
        this.selectedPlayerShipSkinIndex--;
        if(this.selectedPlayerShipSkinIndex < 0)
        {
            this.selectedPlayerShipSkinIndex = GameState.me.ships[selectedPlayerShipId].ship.skinList.Count;
        }
        SelectShipSkin(this.selectedPlayerShipSkinIndex);
    }

    private void SelectNextShipSkin()
    {
        // Stepping past the last skin wraps back to 0, the default style.
        this.selectedPlayerShipSkinIndex ++;
        if(this.selectedPlayerShipSkinIndex > GameState.me.ships[selectedPlayerShipId].ship.skinList.Count)
        {
            this.selectedPlayerShipSkinIndex = 0;
        }
        SelectShipSkin(this.selectedPlayerShipSkinIndex);
    }

    public void SelectPreviousShipSkinButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click",false);
        SelectPreviousShipSkin();
    }

    public void SelectNextShipSkinButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click",false);
        SelectNextShipSkin();
    }

    public void UseShipSkinButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click",false);
        UseShipSkin();
    }

    /// <summary>
    /// Sends displayedPlayerShipSkinId; 0 asks the server to clear the skin.
    /// </summary>
    private void UseShipSkin()
    {
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SAVING", "General") + "...", MessageControllerNew.Type.NoClose);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", GameState.token);
        wwwForm.AddField("userShipId", selectedPlayerShipId.ToString());
        wwwForm.AddField("userShipSkinId", displayedPlayerShipSkinId.ToString());

        Action<string> success = (x) => UseShipSkinResult(x);
        Action<Exception> error = (Exception ex) => 
        {
            BgServer.ErrorResponse(ex, "Error using ship style");
        };
        
        BgServer.CreatePost("player/ship/equipskin", wwwForm).Subscribe(success, error);
    }

    /// <summary>
    /// On success, the local player ship takes the new skin or none, and the strip icon reloads
    /// either the ship's icon or the skin's icon.
    /// </summary>
    private void UseShipSkinResult(string result)
    {
        MessageControllerNew.Hide ();

        JSONNode userShipEquip = JSONNode.Parse (result);

        if (userShipEquip ["Status"] == null || userShipEquip ["Status"].Value != "1") {
            MessageControllerNew.ShowMessage ("Error: " + result, MessageControllerNew.Type.Close);
            return;
        }

        this.useShipSkinButton.interactable = false;
        this.shipSkinCostText.text = LocalizationPackage.Language.Get("IN_USE", "General", "In Use");

        if(this.displayedPlayerShipSkinId == 0)
        {
            GameState.me.ships[selectedPlayerShipId].skinId = 0;
            GameState.me.ships[selectedPlayerShipId].skin = null;
            StartCoroutine(
                Utils.SetTextureAssetBundle(GameState.me.ships[selectedPlayerShipId].Icon, shipyardShips[selectedShipId].shipIcon.shipRawImage, Utils.TextureType.Ship, true));
        }
        else
        {
            GameState.me.ships[selectedPlayerShipId].skinId = displayedShipSkin.id;
            GameState.me.ships[selectedPlayerShipId].skin = displayedShipSkin;
            StartCoroutine(
                Utils.SetTextureAssetBundle(displayedShipSkin.icon, shipyardShips[selectedShipId].shipIcon.shipRawImage, Utils.TextureType.Ship, true));
        }
    }

    public void UnlockShipSkinButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click",false);
        if(!CanUnlockShipSkin(true))
            return;
            
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CONFIRM_PURCHASE", "General"), 
        MessageControllerNew.Type.Confirm, UnlockShipSkin); 
    }

    private bool CanUnlockShipSkin(bool showErrorMessage = false)
    {
        // Insufficient resources popups are regular system messages
        if (GameState.me.credits < this.displayedShipSkin.credits)
        {
            if(showErrorMessage)
            {
                string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Credits", "General")) + ".";
                msg += "\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".\n";
                msg += LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";

                MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Normal, ShopPopupController.ShowBuyMoreCredits);
                ShopPopupController.didPlayerAttemptPurchaseWithInsufficientCredits = true;
            }
            return false;
        } 
        else if (GameState.me.mineral < this.displayedShipSkin.mineral)
        {
            if(showErrorMessage)
            {
                string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Mineral", "General")) + ".";
                msg += "\n" + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".";
                MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
            }
            
            return false;
        }
        else if (GameState.me.unobtanium < this.displayedShipSkin.unobtainium)
        {
            if(showErrorMessage)
            {
                string msg = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ".";
                MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Close);
            }
            
            return false;
        }
        return true;
    }

    private void UnlockShipSkin()
    {
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", GameState.token);
        wwwForm.AddField("userShipId", selectedPlayerShipId.ToString());
        wwwForm.AddField("shipSkinId", displayedShipSkin.id.ToString());
        
        Action<string> success = (x) => UnlockShipSkinResult(x);
        Action<Exception> error = (Exception ex) => 
        {
            BgServer.ErrorResponse(ex, "Error unlock ship style");
        };
        
        BgServer.CreatePost("player/ship/unlockskin", wwwForm).Subscribe(success, error);
    }

    /// <summary>
    /// This reply is judged by lowercase "status" and "error" keys; "msg" is shown when present.
    /// </summary>
    private void UnlockShipSkinResult(string result)
    {
        JSONNode unlockShipSkinResult = JSONNode.Parse(result);
        
        if (unlockShipSkinResult ["status"] == null || unlockShipSkinResult ["error"] != null) {
            if(unlockShipSkinResult["msg"] != null)
            {
                MessageControllerNew.ShowMessage ("Error unlocking style. Error Code: " + (string)unlockShipSkinResult["msg"], MessageControllerNew.Type.Close);
            } else {
                MessageControllerNew.ShowMessage ("Error unlocking style. Error Code: " + result, MessageControllerNew.Type.Close);
            }
            return;
        }


        MessageControllerNew.ShowMessage (LocalizationPackage.Language.Get("UNLOCKED", "General") + "!", MessageControllerNew.Type.Close);

        this.unlockShipSkinButton.gameObject.SetActive(false);
        this.useShipSkinButton.gameObject.SetActive(true);
        this.useShipSkinButton.interactable = true;
        this.shipSkinCostText.text = LocalizationPackage.Language.Get("UNLOCKED", "General");
        HideShipSkinCostPanels();

        // The new unlock is registered locally under the id returned by the server, so a later Use
        // can send it.
        if(unlockShipSkinResult["id"] != null)
        {    
            PlayerShipSkin tempPlayerShipSkin = new PlayerShipSkin();
            tempPlayerShipSkin.id = unlockShipSkinResult["id"].AsLong;
            tempPlayerShipSkin.shipId = selectedPlayerShipId;
            tempPlayerShipSkin.skinId = displayedShipSkin.id;
            tempPlayerShipSkin.userId = GameState.me.id;
            tempPlayerShipSkin.skin = displayedShipSkin;
            GameState.me.shipSkins.Add(tempPlayerShipSkin.id, tempPlayerShipSkin);
            displayedPlayerShipSkinId = tempPlayerShipSkin.id;
        }

        // Currencies are deducted locally by the skin's listed price, and the resource panel is
        // refreshed.
        GameState.me.credits -= displayedShipSkin.credits;
        GameState.me.mineral -= displayedShipSkin.mineral;
        GameState.me.unobtanium -= displayedShipSkin.unobtainium;

        ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
        ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
        ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);

    }

    /// <summary>
    /// Applies a player's chosen skin to a model, or resets to base textures when there is none.
    /// The names to replace come from the skin currently remembered, or from the player ship's own
    /// textures when none is remembered.
    /// </summary>
    public void ShowInUseShipSkin(Ship ship, ShipSkin playerShipSkin, GameObject shipModel)
    {
        string shipBaseBodyTexture = string.Empty;
        string shipBaseWeaponTexture = string.Empty;
        if(this.displayedShipSkin == null || this.displayedShipSkin.body == null || this.displayedShipSkin.body == string.Empty)
        {
            shipBaseBodyTexture = GameState.me.ships[selectedPlayerShipId].ship.textureBody;
            shipBaseWeaponTexture = GameState.me.ships[selectedPlayerShipId].ship.textureWeapon;
        } else
        {
            shipBaseBodyTexture = this.displayedShipSkin.body;
            shipBaseWeaponTexture = this.displayedShipSkin.weapon;
        }

        if(playerShipSkin == null)
        {
            ResetShipSkin();
        } else
        {
            // Keep it for reference
            this.displayedShipSkin = playerShipSkin;
            StartCoroutine(Utils.SetSimpleShipTexture(playerShipSkin.body, shipBaseBodyTexture, shipModel));
            StartCoroutine(Utils.SetSimpleShipTexture(playerShipSkin.weapon, shipBaseWeaponTexture, shipModel));
        }
    }

    /// <summary>
    /// Finds the strip icon by its "icon"+index name with GameObject.Find, which only sees active
    /// objects. Returns null when no ordered ship has the id.
    /// </summary>
    public GameObject GetShipIcon(int shipId)
    {
        int shipIndex = -1;
        GameObject shipIcon = null;
        for (int i = 0; i < this.shipyardShipsOrdered.Count; i++)
        {
            if(this.shipyardShipsOrdered[i].ship.id == shipId)
            {
                shipIndex = i;
                break;
            }
        }

        if(shipIndex != -1)
        {
            shipIcon = GameObject.Find("icon" + shipIndex);
        }
        return shipIcon;
    }
    /// <summary>
    /// Returns 0 both for the first ship and when no ship matches the id.
    /// </summary>
    public int GetShipIndex(int shipId)
    {
        int shipIndex = 0;
        for (int i = 0; i < this.shipyardShipsOrdered.Count; i++)
        {
            if(this.shipyardShipsOrdered[i].ship.id == shipId)
            {
                shipIndex = i;
                break;
            }
        }

        return shipIndex;
    }
    
    /// <summary>
    /// All assignments share one try block, so a missing reference logs a warning and skips every
    /// label after it.
    /// </summary>
    private void UpdateUITranslations()
    {
        try {
            // Shipyard Panel
            this.txtShipyardButton.text = LocalizationPackage.Language.Get("Shipyard", "General", "Shipyard");

            // Ship Details Panel
            hpLabel.text = LocalizationPackage.Language.Get("HULL_POINTS", "Game Terms", "HULL POINTS");
            physicalDamageLabel.text = LocalizationPackage.Language.Get("PHYSICAL_DAMAGE_TOUPPER", "Game Terms", "PHYSICAL DAMAGE");
            energyDamageLabel.text = LocalizationPackage.Language.Get("ENERGY_DAMAGE_TOUPPER", "Game Terms", "ENERGY DAMAGE");
            explosiveDamageLabel.text = LocalizationPackage.Language.Get("EXPLOSIVE_DAMAGE_TOUPPER", "Game Terms", "EXPLOSIVE DAMAGE");
            accuracyAndCritLabel.text = LocalizationPackage.Language.Get("ACCURACY_TOUPPER", "Game Terms", "ACCURACY") + " / " + LocalizationPackage.Language.Get("CRITICAL_TOUPPER", "Game Terms", "CRITICAL");
            armorLabel.text = LocalizationPackage.Language.Get("ARMOR_TOUPPER", "Game Terms", "ARMOR");
            resistLabel.text = LocalizationPackage.Language.Get("RESIST_TOUPPER", "Game Terms", "RESIST");
            shieldLabel.text = LocalizationPackage.Language.Get("SHIELD_TOUPPER", "Game Terms", "SHIELD");
            speedLabel.text = LocalizationPackage.Language.Get("ATTACK_SPEED_TOUPPER", "Game Terms", "ATTACK SPEED");
            evadeLabel.text = LocalizationPackage.Language.Get("EVADE_TO_UPPER", "Game Terms", "EVADE") + " %";
            powerLabel.text = LocalizationPackage.Language.Get("POWER_TOUPPER", "Game Terms", "POWER");
            specialNameLabel.text = LocalizationPackage.Language.Get("SHIP_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
            WeaponsLabel.text = LocalizationPackage.Language.Get("WEAPONS_TO_UPPER", "Game Terms", "WEAPONS");
            PartsLabel.text = LocalizationPackage.Language.Get("PARTS_TO_UPPER", "Game Terms", "PARTS");
            CaptainLabel.text = LocalizationPackage.Language.Get("CAPTAIN_TO_UPPER", "Game Terms", "CAPTAIN");

            // Character Details Panel
            crewDetailsExpLabel.text = LocalizationPackage.Language.Get("EXP", "General", "EXP");
            itemDetailsExpLabel.text = LocalizationPackage.Language.Get("EXP", "General", "EXP");
            crewDetailsSpecialLabel.text = LocalizationPackage.Language.Get("CREW_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
            itemDetailsSpecialLabel.text = LocalizationPackage.Language.Get("SPECIAL", "General", "SPECIAL");

            // Ship Skin Panel
            this.txtUnlockShipSkinButton.text = LocalizationPackage.Language.Get("UNLOCK", "General");
            this.txtUnlockShipSkinBackButton.text = LocalizationPackage.Language.Get("BACK", "General");

            // Inventory Panel
            this.txtInventorySort.text = LocalizationPackage.Language.Get("SORT", "General");
            this.txtSortLevelButton.text = LocalizationPackage.Language.Get("LEVEL", "General");
            this.txtSortRarityButton.text = LocalizationPackage.Language.Get("RARITY", "General");

            this.txtUseShipSkinButton.text = LocalizationPackage.Language.Get("USE", "General");
            
            // Miscellaneous
            Utils.UpdateButtonTranslationText(this.backButton, "BACK", "General", "BACK", false);
            Utils.UpdateButtonTranslationText(this.upgradeShipButton, "Upgrade", "General", "Upgrade", true);
            Utils.UpdateButtonTranslationText(this.inventoryPanelPowerUpButton, "Power Up", "General", "Power Up", true);
            Utils.UpdateButtonTranslationText(this.customizeShipButton, "CUSTOMIZE", "General", "CUSTOMIZE", false);
            Utils.UpdateButtonTranslationText(this.inventoryPanelSetAsLeaderButton, "Set Profile Image", "General", "Set Profile Image", true);
            
            // Update the stats hex labels
            txtStatATK.text     =  LocalizationPackage.Language.Get("ATK", "Ships and Specials", "ATK");
            txtStatHP.text      =  LocalizationPackage.Language.Get("HP", "Ships and Specials", "HP");
            txtStatDEF.text     =  LocalizationPackage.Language.Get("DEF", "Ships and Specials", "DEF");
            txtStatEVA.text     =  LocalizationPackage.Language.Get("EVA", "Ships and Specials", "EVA");
            txtStatPWR.text     =  LocalizationPackage.Language.Get("PWR", "Ships and Specials", "PWR");
            txtStatSPD.text     =  LocalizationPackage.Language.Get("SPD", "Ships and Specials", "SPD");
            
        } catch (Exception e) {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// Posts the config id of the selected ship as the flagship; local state and buttons change
    /// only in UpdateFlagshipResult.
    /// </summary>
    public void UpdateFlagship()
    {
        if(shipyardShips [selectedShipId] == null)
            return;
        if(shipyardShips [selectedShipId].ship == null)
            return;

        int shipId = shipyardShips [selectedShipId].ship.id;

        #region Update Flagship ship into server
        MessageControllerNew.ShowMessage (LocalizationPackage.Language.Get("SAVING", "General") + "...", MessageControllerNew.Type.NoClose);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", GameState.token);
        wwwForm.AddField("flagship", shipId.ToString());

        Action<string> success = (x) => UpdateFlagshipResult(x);
        Action<Exception> error = (Exception ex) => 
        {
            BgServer.ErrorResponse(ex, "Error Updating Flagship");
        };

        BgServer.CreatePost("player/profile_flagship", wwwForm, null, false).Subscribe(success, error);
        #endregion
    }
    

    /// <summary>
    /// After a good status, GameState.me.flagship is updated, and the set button is swapped for the
    /// current-flagship marker.
    /// </summary>
    private void UpdateFlagshipResult(string result)
    {
        MessageControllerNew.Hide ();
        
        JSONNode nodes = JSONNode.Parse (result);
        
        if (nodes["Status"] == null || nodes["Status"].Value != "1") {
            MessageControllerNew.ShowMessage ("Error: " + result, MessageControllerNew.Type.Close);
            return;
        }

        if(shipyardShips [selectedShipId] == null)
            return;

        if(shipyardShips [selectedShipId].ship == null)
            return;

        GameState.me.flagship = shipyardShips [selectedShipId].ship.id;
        setFlagshipButton.gameObject.SetActive (false);
        currentFlagshipButton.SetActive (true);
    }

    /// <summary>
    /// If the player already owns the tutorial's first unlock ship, progress jumps to the next
    /// hangar step. Otherwise, the shipyard button is highlighted and the conversation asking the
    /// player to unlock it starts.
    /// </summary>
    public void CheckIfShip1IsAlreadyUnlocked()
    {
        int unlockShip = TutorialController.UNLOCK_SHIP1_ID;
        bool alreadyUnlocked = false;
        foreach (KeyValuePair<long, PlayerShip> shipEntry in GameState.me.ships)
        {
            PlayerShip ship = shipEntry.Value;
            if(ship.ship.id == unlockShip)
            {
                alreadyUnlocked = true;
                break;
            }
        }

        if(alreadyUnlocked)
        {
            TutorialController.UpdateTutorialProgress(TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_2);
            if (this.tutorialController != null)
            {
                this.tutorialController.StartHangarTutorial();
            }
        } else
        {
            this.tutorialController.TrackGameObject(this.shipyardButton.gameObject);
            TutorialController.StartConversation("AwaitingPlayerToUnlockShip1");
        }
    }

    public void CheckIfShip2IsAlreadyUnlocked()
    {

    }
}

/*
 * Runs the power-up screen, where the player picks a crew member, equipment item or ship, chooses
 * ingredients from the inventory to sacrifice, previews the result and sends an upgrade or evolve
 * request. OpenEnhancePanel sets the type and mode, resets the panel, and then either fixes the
 * target or asks the player to pick one. LoadInventory builds PowerupObject lists from
 * GameState.me through one of eight builders, sorts them and lays them out as icon slots. Each
 * ingredient click updates selectedIngredients, then the preview stats, the fee and the enhance
 * button. SubmitEnhance posts the choice to the server, and SaveResult writes the reply into
 * GameState, plays a result screen and reloads the lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System.Globalization;
using UniRx;
using SimpleJSON;

/// <summary>
/// Scene singleton reached through current. Most of its state lives in selectedEnhanceObject,
/// selectedIngredients, enhanceType, enhanceMode and selectionMode, and nearly every public action
/// re-reads these fields rather than taking arguments.
/// </summary>
public class PowerupController : MonoBehaviour {

    /// <summary>
    /// Upgrade adds ingredient XP to the target. Evolve raises the target's rarity by one and
    /// resets it to level 1, as SaveResult applies.
    /// </summary>
    public enum EnhanceMode
    {
        Upgrade = 1,
        Evolve = 2
    }

    /// <summary>
    /// Kind of target being enhanced; Ship is handled only in Upgrade mode, and the Evolve branches
    /// for it return early or show an error.
    /// </summary>
    public enum EnhanceType
    {
        Item = 1,
        Crew = 2,
        Ship = 3
    }

    public EnhanceMode enhanceMode;
    public EnhanceType enhanceType;

    /// <summary>
    /// Set in both Awake and Start so other components can reach this panel.
    /// </summary>
    public static PowerupController current;

    public GameObject powerupPanel;
    public GameObject powerupMainPanel;

    public Text itemNameLabel;
    public Text itemStatsLabel;
    public Text itemBuffedStatsLabel;
    public Text itemCostLabel;
    public Text itemCreditsFeeLabel;
    public Text itemMineralFeeLabel;

    public GameObject upgradeItemPanel;
    public GameObject upgradeItemIconPanel;
    public PowerupIcon upgradeItemIcon;
    public GameObject evolveItemPanel;
    public GameObject evolveItemInputIconPanel;
    public GameObject evolveItemOutputIconPanel;
    public PowerupIcon evolveItemInputIcon;
    public PowerupIcon evolveItemOutputIcon;

    public GameObject selectedComponentsHolder;

    public Button enhanceButton;
    public Text enhanceButtonText;

    public GameObject enhanceItemPrefab;

    public GameObject sceneObjects;

    public GameObject resultsPanel;
    public GameObject resultsBGPanelCanvas;
    public Text resultsLevelText;
    public Slider resultsXPSlider;
    public GameObject resultsRarityPanel;
    public RawImage resultsCrewRawImage;
    public RawImage resultsItemRawImage;
    public GameObject resultsItemIconHolderPanel;
    public ParticleSystem enhanceAnimBurst;
    public GameObject animBGFX;
    public GameObject shipEnhanceResultHolder;
    public Sprite rarityStarBronze;
    public Sprite rarityStarSilver;
    public Sprite rarityStarGold;

    public GameObject inventoryPanelItemsHolder;
    public Text inventoryPanelTitleLabel;

    /// <summary>
    /// Each string is passed both as the localization key and as the third argument to
    /// LocalizationPackage.Language.Get for the button and selection title.
    /// </summary>
    public static string CREW_UPGRADE_TEXT = "Power Up";
    public static string CREW_EVOLVE_TEXT = "Evolve";
    public static string ITEM_UPGRADE_TEXT = "Power Up";
    public static string ITEM_EVOLVE_TEXT = "Augment";
    public static string SHIP_UPGRADE_TEXT = "Upgrade";

    public Button sortLevelButton;
    public Button sortRarityButton;
    public Button backButton;

    /// <summary>
    /// Last sort chosen with a sort button; SortInventory called with no argument keeps it, so a
    /// reload through LoadInventory preserves the player's order.
    /// </summary>
    private ItemSort.Type sortType;

    /// <summary>
    /// Decides whether the list shows targets (EnhanceItem) or ingredients; GetIngredients reads it
    /// to choose which builder runs.
    /// </summary>
    public enum SelectMode
    {
        Ingredient = 1,
        EnhanceItem = 2        
    }

    private SelectMode selectionMode;

    /// <summary>
    /// Target being enhanced; null until one is chosen, and most preview, fee and button code
    /// returns early while it is null.
    /// </summary>
    public PowerupObject selectedEnhanceObject;
    /// <summary>
    /// Chosen ingredients keyed by inventory id, holding the live GameState entries; replaced by a
    /// new dictionary on each panel reset and cleared after a successful reply.
    /// </summary>
    public Dictionary<long, PlayerInventory> selectedIngredients = new Dictionary<long, PlayerInventory>();

    /// <summary>
    /// Set by UpdateEnhanceStats when the previewed level reaches the cap; while true,
    /// SelectIngredient refuses further ingredients.
    /// </summary>
    private bool isMaxLevelWithIngredients;

    private const int MAX_INVENTORY_ITEMS_PER_PAGE = 15;
    /// <summary>
    /// Upgrade slot cap; ResetEnhancePanel hides up to the larger of the two caps before showing
    /// GetMaxIngredients slots.
    /// </summary>
    private const int MAX_UPGRADE_INGREDIENTS = 6;
    private const int MAX_EVOLVE_INGREDIENTS = 6;
    /// <summary>
    /// Per-ingredient credit factor for ship upgrades in GetUpgradeFee.
    /// </summary>
    private const int BASE_ENHANCE_MULTIPLIER_FEE = 100;
    /// <summary>
    /// Evolve fees are these factors times (rarity + 1) cubed; see GetEvolveFee.
    /// </summary>
    private const int EVOLVE_CREDITS_MULTIPLIER_FEE = 200;
    private const int EVOLVE_MINERAL_MULTIPLIER_FEE = 5;
    /// <summary>
    /// Type code given to ship PowerupObjects so switches on type can tell ships apart from
    /// inventory item types.
    /// </summary>
    private const int ENHANCE_TYPE_SHIP = 10;
    /// <summary>
    /// Set id an inventory item must carry to be offered as an item evolve material.
    /// </summary>
    private const int ITEM_EVOLVE_MATERIAL_SET_ID = 701;
    /// <summary>
    /// Scales each ingredient's XP in GetEnhanceXP, which applies this one factor to every enhance
    /// type.
    /// </summary>
    private const float CREW_ENHANCE_GAIN_MULTIPLIER = 0.25f;
    private const float ITEM_ENHANCE_GAIN_MULTIPLIER = 0.25f;

    private const string CREW_TEXT = "CREW";
    private const string ITEM_TEXT = "ITEM";
    private const string SHIP_TEXT = "SHIP";

    /// <summary>
    /// Item type codes the item and ship lists accept as equipment; entries of other types are left
    /// out of those lists.
    /// </summary>
    private int[] ITEM_TYPES = {2, 4, 3, 1};
    /// <summary>
    /// Icons from the last LoadInventory, keyed by id. Ingredient selection and slot filling index
    /// into it, so their ids must come from the most recent load.
    /// </summary>
    private Dictionary<long, PowerupObject> inventoryIcons;
    private List<PowerupObject> inventoryIconsOrdered;
    /// <summary>
    /// Power cost and capacity the previewed upgrade would add; computed in UpdateEnhanceStats and
    /// read by isOverPowerCapacity.
    /// </summary>
    private float gainedPowerCost;
    private float gainedPowerCapacity;
    public Text txtSort;
    public Text txtSortLevelButton;
    public Text txtSortRarityButton;
    public Text txtBackButton;

    /// <summary>
    /// Fee labels turn this colour when the player cannot afford the fee.
    /// </summary>
    private Color WARNING_TEXT_COLOR = Color.red;
    private Color NORMAL_TEXT_COLOR = new Color(13, 201, 163);

    /// <summary>
    /// Hides the panel and result views at scene start and fills the static localized labels before
    /// any Open call.
    /// </summary>
    void Awake()
    {
        current = this;
        powerupPanel.SetActive(false);
        enhanceItemPrefab.SetActive(false);
        resultsBGPanelCanvas.SetActive(false);
        resultsPanel.SetActive(false);
        UpdateUITranslations();
    }

    void Start()
    {
        // inventoryIcons starts empty so that SetEnhanceItem can scan it even before the first
        // LoadInventory.
        inventoryIcons = new Dictionary<long, PowerupObject>();
        enhanceAnimBurst.gameObject.SetActive(false);
        animBGFX.SetActive(false);
        current = this;
    }

    /// <summary>
    /// Chooses the button label from type and mode. For a ship in Evolve it shows an error and
    /// leaves the label unchanged; an unknown type also leaves it as is.
    /// </summary>
    private void SetEnhanceButtonText()
    {
        string buttonText = string.Empty;
        switch (enhanceType)
        {
            case EnhanceType.Crew:
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    buttonText = LocalizationPackage.Language.Get(CREW_EVOLVE_TEXT, "General", CREW_EVOLVE_TEXT).ToUpper();
                }
                else
                {
                    buttonText = LocalizationPackage.Language.Get(CREW_UPGRADE_TEXT, "General", CREW_UPGRADE_TEXT).ToUpper();
                }
                break;
            case EnhanceType.Item:
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    buttonText = LocalizationPackage.Language.Get(ITEM_EVOLVE_TEXT, "General", ITEM_EVOLVE_TEXT).ToUpper();
                }
                else
                {
                    buttonText = LocalizationPackage.Language.Get(ITEM_UPGRADE_TEXT, "General", ITEM_UPGRADE_TEXT).ToUpper();
                }
                break;
            case EnhanceType.Ship:
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    MessageControllerNew.ShowMessage("Error: Cannot evolve ships.", MessageControllerNew.Type.Close, null, null);
                    return;
                }
                buttonText = LocalizationPackage.Language.Get(SHIP_UPGRADE_TEXT, "General", SHIP_UPGRADE_TEXT).ToUpper();
                break;
            default:
                return;
        }

        enhanceButtonText.text = buttonText;
    }

    /// <summary>
    /// Order matters here: ResetEnhancePanel clears the target before SetEnhanceItem sets it, and
    /// LoadInventory runs last so the list matches the new target and selection mode. Passing an id
    /// (a ship id for ships) skips the target-picking step; the default -1 starts in target
    /// selection.
    /// </summary>
    public void OpenEnhancePanel(EnhanceType enhanceType, EnhanceMode enhanceMode, long inventoryId = -1)
    {
        sceneObjects.SetActive(false);
        powerupPanel.SetActive(true);
        this.enhanceMode = enhanceMode;
        this.enhanceType = enhanceType;
        SetEnhanceButtonText();
        isMaxLevelWithIngredients = false;
        // The unobtainium part of the resource bar stays hidden while this panel is open and is
        // re-enabled on close.
        ResourcesPanel.current.Show();
        ResourcesPanel.current.unobtainiumPanel.SetActive(false);
        ResetEnhancePanel();
        if (inventoryId != -1)
        {
            SetEnhanceItem(inventoryId);
        }
        else
        {
            SelectEnhanceItemMode();
        }

        LoadInventory();

    }

	/// <summary>
	/// Clears the target, the ingredients and the result views, then sets which ingredient slots
	/// are visible.
	/// </summary>
	private void ResetEnhancePanel()
	{
        ResetSelectedItem();
        selectedIngredients = new Dictionary<long, PlayerInventory>();
        ResetSelectedIngredientsIcon();
        enhanceButton.gameObject.SetActive(false);
        resultsPanel.SetActive(false);
        resultsBGPanelCanvas.SetActive(false);

        // Hides every slot Item1 to Item6 first; a slot name not found under the holder is
        // skipped.
        for (int i=1;i <= Mathf.Max(MAX_UPGRADE_INGREDIENTS, MAX_EVOLVE_INGREDIENTS); i++)
        {    
            Transform ingredientComp = this.selectedComponentsHolder.transform.Find("Item" + i);
            if (ingredientComp == null)
                continue;

            GameObject ingredientObj = ingredientComp.gameObject;
            ingredientObj.SetActive(false);
        }

        // Then shows only as many slots as GetMaxIngredients allows. Because the target was just
        // cleared, this shows no slots for crew Evolve, one for item Evolve and six for Upgrade.
        for (int i=1; i <= this.GetMaxIngredients(); i++)
        {    
            Transform ingredientComp = this.selectedComponentsHolder.transform.Find("Item" + i);
            if (ingredientComp == null)
                continue;

            GameObject ingredientObj = ingredientComp.gameObject;
            ingredientObj.SetActive(true);
        }
    }

    /// <summary>
    /// Blanks the target labels and shows a dash for both fees until UpdateEnhanceStats fills them;
    /// also forgets the target and hides both target panels.
    /// </summary>
    private void ResetSelectedItem()
    {
        itemNameLabel.text = string.Empty;        
        itemStatsLabel.text = string.Empty;
        itemBuffedStatsLabel.text = string.Empty;
        itemCreditsFeeLabel.text = "-";
        itemMineralFeeLabel.text = "-";
        selectedEnhanceObject = null;
        upgradeItemPanel.SetActive(false);
        evolveItemPanel.SetActive(false);
    }

    /// <summary>
    /// Empties the visible ingredient slots by hiding their image, stars and level, while keeping
    /// the slot frames shown.
    /// </summary>
    private void ResetSelectedIngredientsIcon()
    {
        for (int i = 1; i <= this.GetMaxIngredients(); i++)
        {
            Transform ingredientComp = this.selectedComponentsHolder.transform.Find("Item" + i);
            if (ingredientComp == null)
                continue;

            GameObject ingredientObj = ingredientComp.gameObject;
            ingredientObj.SetActive(true);
            PowerupIcon icon = ingredientObj.GetComponent<PowerupIcon>();
            icon.sprt.gameObject.SetActive(false);
            icon.rarityPanel.SetActive(false);
            icon.levelLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches the list to picking a target and titles it: for crew in Upgrade, the title is
    /// SELECT CREW TO followed by the upper-cased localized Power Up text. A ship in Evolve returns
    /// without touching the title, the mode or the list.
    /// </summary>
    public void SelectEnhanceItemMode()
    {
        string selectText = string.Empty;
        string buttonText = string.Empty;
        switch (enhanceType)
        {
            case EnhanceType.Crew:
                selectText = CREW_TEXT;
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    buttonText = LocalizationPackage.Language.Get(CREW_EVOLVE_TEXT, "General", CREW_EVOLVE_TEXT).ToUpper();
                }
                else
                {
                    buttonText = LocalizationPackage.Language.Get(CREW_UPGRADE_TEXT, "General", CREW_UPGRADE_TEXT).ToUpper();
                }
                break;
            case EnhanceType.Item:
                selectText = ITEM_TEXT;
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    buttonText = LocalizationPackage.Language.Get(ITEM_EVOLVE_TEXT, "General", ITEM_EVOLVE_TEXT).ToUpper();
                }
                else
                {
                    buttonText = LocalizationPackage.Language.Get(ITEM_UPGRADE_TEXT, "General", ITEM_UPGRADE_TEXT).ToUpper();
                }
                break;
            case EnhanceType.Ship:
                selectText = SHIP_TEXT;
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    // Don't support evolve mode for ship.
                    return;
                }
                buttonText = LocalizationPackage.Language.Get(SHIP_UPGRADE_TEXT, "General", SHIP_UPGRADE_TEXT).ToUpper();
                break;
        }

        inventoryPanelTitleLabel.text = "SELECT " + selectText + " TO " + buttonText;
        selectionMode = SelectMode.EnhanceItem;
        LoadInventory();   
    }

    /// <summary>
    /// Switches the list to ingredients. Evolve needs a target first, because its ingredient
    /// filters compare rarity with the target's.
    /// </summary>
    public void SelectEnhanceIngredientsMode()
    {
        if (selectedEnhanceObject == null && enhanceMode == EnhanceMode.Evolve)
        {            
            MessageControllerNew.ShowMessage("Please select an evolve item first.", MessageControllerNew.Type.Close, null, null);
            return;
        }

        inventoryPanelTitleLabel.text = LocalizationPackage.Language.Get("SELECT_COMPONENTS", "General", "SELECT COMPONENTS");        
        selectionMode = SelectMode.Ingredient;
        AudioManager.current.play_sfx("UI/sfx_ui_select_item");
        LoadInventory();
    }

    /// <summary>
    /// Destroys every generated slot under the list holder except the child named ItemBase.
    /// </summary>
    private void DestroyInventory()
    {
        var children = new List<GameObject>();
        foreach (Transform child in inventoryPanelItemsHolder.transform)
        {
            if (child.name != "ItemBase")
            {
                children.Add(child.gameObject);
            }
        }
        children.ForEach(child => Destroy(child));
    }

    /// <summary>
    /// Deactivates every slot except ItemBase instead of destroying it, so SetSlot can find and
    /// reuse slots by name; slots beyond the new list length stay hidden.
    /// </summary>
    public void ResetInventory()
    {
        var children = new List<GameObject>();
        foreach (Transform child in inventoryPanelItemsHolder.transform)
        {
            if (child.name != "ItemBase")
            {
                children.Add(child.gameObject);
            }
        }
        children.ForEach(child => child.SetActive(false));
    }

    /// <summary>
    /// Picks one of eight builders from type, mode and selectionMode; ship Evolve yields an empty
    /// dictionary. Each builder returns PowerupObjects keyed by id, where enabled means clickable
    /// at full opacity.
    /// </summary>
    private Dictionary<long, PowerupObject> GetIngredients()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        switch (enhanceType)
        {
            case EnhanceType.Crew:
            {
                if (enhanceMode == EnhanceMode.Evolve)
                {
					if (selectionMode == SelectMode.EnhanceItem)
					{
						result = GetEvolveCrew();
					}
					else
					{
						result = GetEvolveCrewIngredients();
					}
                }
                else
                {
                    if (selectionMode == SelectMode.EnhanceItem)
                    {                  
						result = GetUpgradeCrew();
                    }
                    else
                    {
						result = GetUpgradeCrewIngredients();
                    }
                }            
            }
            break;

            case EnhanceType.Item:
            {
                Debug.Log("Enhance Item");
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    Debug.Log("Evolve Item");

					if (selectionMode == SelectMode.EnhanceItem)
					{
						result = GetEvolveItem();
					}
					else
					{
						result = GetEvolveItemIngredients();
					}
                }
                else
                {
                    Debug.Log("Upgrade Item");
                    if (selectionMode == SelectMode.EnhanceItem)
                    { 
						result = GetUpgradeItem();
                    }
                    else
                    {
						result = GetUpgradeItemIngredients();
                    }
                }  
            }
            break;

            case EnhanceType.Ship:
            {
                // Don't support evolve mode for ship.
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    return result;
                }

                if (selectionMode == SelectMode.EnhanceItem)
                {
					result = GetUpgradeShip();
                }
                else
                {
					result = GetUpgradeShipIngredients();
                }
            }
            break;
        }

        return result;
    }

    /// <summary>
    /// Lists every owned ship as a possible target, greyed out once it reaches
    /// Level.MAX_SHIP_LEVEL; ships carry rarity 0 and the ship type code.
    /// </summary>
    private Dictionary<long, PowerupObject> GetUpgradeShip()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerShip> entry in GameState.me.ships)
        {
            PlayerShip ship = entry.Value;
            bool enabled = true;
            if (ship.level >= Level.MAX_SHIP_LEVEL)
            {
                enabled = false;
            }

            PowerupObject icon = PowerupObject.CreateInstance(ship.id, ENHANCE_TYPE_SHIP, ship.level, ship.xp, ship.ship.translatedName(), ship.ship.shipPrefab, 0, enabled);
            result.Add(ship.id, icon);
        }

        return result;
    }

    /// <summary>
    /// Ship ingredients are inventory entries of an equipment type whose status equals
    /// PlayerInventory.EQUIPPED; entries that fail either test are left out of the list, not
    /// greyed.
    /// </summary>
    private Dictionary<long, PowerupObject> GetUpgradeShipIngredients()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
           
            if(!this.ITEM_TYPES.Contains(pInventory.itemType))
            {
                continue;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                enabled = false;
                
                // skip unequipped items
                continue;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled);
            result.Add(pInventory.id,icon);
        }

        return result;
    }

    /// <summary>
    /// Item upgrade ingredients use the same filter as ship ingredients, and the item must also
    /// allow use for enhancing; the current target stays listed but greyed.
    /// </summary>
    private Dictionary<long, PowerupObject> GetUpgradeItemIngredients()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
           
            if(!this.ITEM_TYPES.Contains(pInventory.itemType))
            {
                continue;
            }

            if (!pInventory.item.canUseForEnhance)
            {
              continue;
            }

            if (selectedEnhanceObject != null && pInventory.id == selectedEnhanceObject.id)
            {
                enabled = false;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                enabled = false;

                // skip unequipped items
                continue;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled);
            result.Add(pInventory.id,icon);
        }

        return result;
    }

    /// <summary>
    /// Item evolve materials are entries from the evolve material set whose base item rarity is
    /// exactly one above the target's; a rarity 2 target accepts rarity 3 materials. With no target
    /// the list is empty.
    /// </summary>
    private Dictionary<long, PowerupObject> GetEvolveItemIngredients()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        if (selectedEnhanceObject == null)
        {
            return result;
        }

        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
            bool enabled = true;
            bool disabled = false;

            var item = pInventory.item;
            if (item == null)
            {
                continue;
            }
            
            // Check if ingredients set match the set required for evolve
            if (item.setId != ITEM_EVOLVE_MATERIAL_SET_ID)
            {
                continue;
            }
            
            // Compares against the item definition's rarity, not the owned entry's rarity field.
            if (selectedEnhanceObject.rarity != item.rarity - 1)
            {
                continue;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, item.name, item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id,icon);
        }

        return result;
    }

    /// <summary>
    /// Item evolve targets are equipment entries with an item definition. They are clickable only
    /// at the max level for their rarity with a nonzero evolveTo, and not while chosen as an
    /// ingredient. An entry whose status is not EQUIPPED gets the disabled flag instead of being
    /// hidden.
    /// </summary>
    private Dictionary<long, PowerupObject> GetEvolveItem()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
            bool disabled = false;
           
            if (!this.ITEM_TYPES.Contains(pInventory.itemType))
            {
                continue;
            }
            if (pInventory.item == null)
            {
                continue;
            }
            if (pInventory.level < Rarity.GetMaxLevel(pInventory.rarity))
            {
                enabled = false;
            }
            if (pInventory.item == null || pInventory.item.evolveTo == 0)
            {
                enabled = false;
            }

            if (selectedIngredients.ContainsKey(pInventory.id))
            {
                enabled = false;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                disabled = true;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id, icon);
        }

        return result;
    }

    /// <summary>
    /// Item upgrade targets are greyed when already at the max level for their rarity or when
    /// picked as an ingredient.
    /// </summary>
    private Dictionary<long, PowerupObject> GetUpgradeItem()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
            bool disabled = false;
           
            if (!this.ITEM_TYPES.Contains(pInventory.itemType))
            {
                continue;
            }
			if (pInventory.level >= Rarity.GetMaxLevel(pInventory.rarity))
            {
                enabled = false;
            }
            if (selectedIngredients.ContainsKey(pInventory.id))
            {
                enabled = false;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                disabled = true;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id,icon);
        }

        return result;
    }

    /// <summary>
    /// Crew upgrade ingredients are crew entries with status EQUIPPED; the target itself stays
    /// visible but greyed.
    /// </summary>
    private Dictionary<long, PowerupObject> GetUpgradeCrewIngredients()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
            bool enabled = true;
			bool disabled = false;

            if (pInventory.itemType != PlayerInventory.CREW_TYPE)
            {
              continue;
            }

            if (selectedEnhanceObject != null && pInventory.id == selectedEnhanceObject.id)
            {
                enabled = false;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                enabled = false;

                // skip unequipped items
                continue;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id,icon);
        }

        return result;
    }

    /// <summary>
    /// Crew evolve ingredients follow the upgrade rules, but once a target exists only crew of the
    /// same rarity are listed.
    /// </summary>
    private Dictionary<long, PowerupObject> GetEvolveCrewIngredients()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
            bool disabled = false;

            if (pInventory.itemType != PlayerInventory.CREW_TYPE)
            {
              continue;
            }

            if (selectedEnhanceObject != null)
            {
                if (pInventory.id == selectedEnhanceObject.id)
                {
                    enabled = false;
                }

                if (pInventory.rarity != selectedEnhanceObject.rarity)
                {
                    continue;
                }
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                enabled = false;

                // skip unequipped items
                continue;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id,icon);            
        }

        return result;
    }

    /// <summary>
    /// Crew evolve targets follow the item evolve rules: they need the max level for their rarity
    /// and a nonzero evolveTo to be clickable.
    /// </summary>
    private Dictionary<long, PowerupObject> GetEvolveCrew()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
            bool disabled = false;

            if (pInventory.itemType != PlayerInventory.CREW_TYPE)
            {
              continue;
            }

            if (pInventory.item == null)
            {
                continue;
            }

			if (pInventory.level < Rarity.GetMaxLevel(pInventory.rarity))
            {
                enabled = false;
            }

            if (pInventory.item == null || pInventory.item.evolveTo == 0)
            {
                enabled = false;
            }

            if (selectedIngredients.ContainsKey(pInventory.id))
            {
                enabled = false;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                disabled = true;
            }

            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id,icon);            
        }

        return result;
    }

    /// <summary>
    /// Crew upgrade targets are greyed at max level or when already picked as an ingredient.
    /// </summary>
    private Dictionary<long, PowerupObject> GetUpgradeCrew()
    {
        Dictionary<long, PowerupObject> result = new Dictionary<long, PowerupObject>();
        foreach (KeyValuePair<long, PlayerInventory> entry in GameState.me.inventory)
        {
            PlayerInventory pInventory = entry.Value;
			bool enabled = true;
            bool disabled = false;

            if (pInventory.itemType != PlayerInventory.CREW_TYPE)
            {
              continue;
            }

            // Disable max lvl items.
			if (pInventory.level >= Rarity.GetMaxLevel(pInventory.rarity))
            {
                enabled = false;
            }

            if (selectedIngredients.ContainsKey(pInventory.id))
            {
                enabled = false;
            }

            if (pInventory.status != PlayerInventory.EQUIPPED)
            {
                disabled = true;
            }
            
            PowerupObject icon = PowerupObject.CreateInstance(pInventory.id, pInventory.itemType, pInventory.level, pInventory.xp, pInventory.item.translatedName(), pInventory.item.iconName, pInventory.rarity, enabled, disabled);
            result.Add(pInventory.id,icon);            
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the list for the current mode in this order: fetch, copy into a list, hide the old
    /// slots, sort with the remembered order, then lay out the slots.
    /// </summary>
    private void LoadInventory()
    {
        this.inventoryIcons = GetIngredients();
        this.inventoryIconsOrdered = new List<PowerupObject>();

        foreach (KeyValuePair<long, PowerupObject> entry in this.inventoryIcons)
        {
            PowerupObject powerupObject = entry.Value;
            this.inventoryIconsOrdered.Add(powerupObject);
        }
        
        this.ResetInventory();
        SortInventory();
		GenerateInventoryIcons(); 
    }

	/// <summary>
	/// Walks the sorted list from the end, so the last element fills slot 0; after an ascending
	/// sort, the highest level or rarity shows first.
	/// </summary>
	public void GenerateInventoryIcons(bool refresh = false)
	{
		int slotId = 0;
		
		for (int i = this.inventoryIconsOrdered.Count - 1; i >= 0; i--)
		{
			this.SetSlot(this.inventoryIconsOrdered[i], slotId, refresh);                
			slotId++;
		}
	}

    /// <summary>
    /// Sets level as the remembered sort and redraws the existing list without building it again.
    /// </summary>
    public void SortInventoryByLevelButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        this.ResetInventory();
        SortInventory(ItemSort.Type.Level);
        GenerateInventoryIcons();
    }

    /// <summary>
    /// Sets rarity as the remembered sort and redraws the existing list without building it again.
    /// </summary>
    public void SortInventoryByRarityButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        this.ResetInventory();
        SortInventory(ItemSort.Type.Rarity);
        GenerateInventoryIcons();
    }

	/// <summary>
	/// Each OrderBy is stable, so the last key in the chain is the primary one and the earlier keys
	/// break ties in reverse order; the Level sort orders by level, then rarity, then xp, then id.
	/// Passing None reuses the stored sortType, and before any button press the list is ordered by
	/// level alone. Both buttons get the grey block, then the active one turns white.
	/// </summary>
	public void SortInventory(ItemSort.Type sortType = ItemSort.Type.None)
	{
		if (sortType != ItemSort.Type.None)
		{
			this.sortType = sortType;
		}

		ColorBlock normal = new ColorBlock();
		normal.normalColor = Color.grey;
		normal.highlightedColor = new Color(0.9f, 1f, 0.9f);
		normal.colorMultiplier = 1f;

		ColorBlock highlighted = new ColorBlock();
		highlighted.normalColor = Color.white;
		highlighted.highlightedColor = Color.white;
		highlighted.colorMultiplier = 1f;

		sortLevelButton.colors = normal;
        sortRarityButton.colors = normal;        

		switch (this.sortType)
		{
			case ItemSort.Type.Level:				
				this.inventoryIconsOrdered = this.inventoryIconsOrdered.OrderBy(o => o.id).OrderBy(o => o.xp).OrderBy(o => o.rarity).OrderBy(o => o.level).ToList();
				sortLevelButton.colors = highlighted;
				break;

			case ItemSort.Type.Rarity:				
				this.inventoryIconsOrdered = this.inventoryIconsOrdered.OrderBy(o => o.id).OrderBy(o => o.xp).OrderBy(o => o.level).OrderBy(o => o.rarity).ToList();
                sortRarityButton.colors = highlighted;
				break;

			default:
				this.inventoryIconsOrdered = this.inventoryIconsOrdered.OrderBy(o => o.level).ToList();
				break;
		}
	}
	

	/// <summary>
	/// Fills ingredient slots Item1, Item2 and onward in dictionary order, skipping the target.
	/// Each slot's click script gets the matching list icon so the slot can deselect it. The slots
	/// are reset first so removed ingredients disappear.
	/// </summary>
	private void UpdateSelectedIngredientsIcon()
    {
        this.ResetSelectedIngredientsIcon();
            
        int i = 1;
        foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
        {
            PlayerInventory pInventory = entry.Value;
                
            if (selectedEnhanceObject != null && pInventory.id == selectedEnhanceObject.id)
            {
                continue;
            }

            // The cap check in SelectIngredient keeps the ingredient count within the slots that
            // GetMaxIngredients shows.
            GameObject ingredientObj = this.selectedComponentsHolder.transform.Find("Item" + i).gameObject;
            SelectPowerupIngredientsClick detailDisplayScript = ingredientObj.GetComponent<SelectPowerupIngredientsClick>();
            detailDisplayScript.item = this.inventoryIcons[entry.Key].enhanceInventoryItemIcon;

            PowerupIcon icon = ingredientObj.GetComponent<PowerupIcon>();
            icon.gameObject.SetActive(true);                    
            icon.sprt.gameObject.SetActive(true);
            if (pInventory.item != null && pInventory.item.iconName != null)
            {
                if (pInventory.itemType == PlayerInventory.CREW_TYPE)
                {                      
                    // Crew thumbnails here use iconNameThumb, whereas SetSlot adds a Thumb/ prefix
                    // to iconName.
                    StartCoroutine(Utils.SetTextureAssetBundle(pInventory.item.iconNameThumb, icon.sprt, Utils.TextureType.Crew));
                }
                else
                {                     
                    StartCoroutine(Utils.SetTextureAssetBundle(pInventory.item.iconName, icon.sprt, Utils.TextureType.Equipment));
                }
            }

            icon.SetRarityStars(pInventory.rarity);
            icon.rarityPanel.SetActive(true);
            icon.levelLabel.gameObject.SetActive(true);

            if (pInventory.level >= Rarity.GetMaxLevel(pInventory.rarity))
            {
                icon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
            }
            else
            {
                icon.levelLabel.text = pInventory.level.ToString();
            }

            i++;
        }         
    }

    /// <summary>
    /// Adds the previewed gains to the selected ship's total power cost and capacity, read from
    /// invstats after CombineInventoryStats. For example, cost 80 plus a gained 5 against capacity
    /// 80 plus 0 gives 85 &gt; 80, so the result is true; equal totals give false.
    /// </summary>
    private bool isOverPowerCapacity()
    {
        PlayerShip playerShip = GameState.me.ships[EquipmentController.current.selectedPlayerShipId];
        Dictionary<string, float> stats = playerShip.GetStatsVal();
        playerShip.CombineInventoryStats(stats);
        float totalCost = playerShip.invstats["TotalPowerCost"] + this.gainedPowerCost;
        float totalCapacity = playerShip.invstats["TotalPowerCapacity"] + this.gainedPowerCapacity;

        if (totalCost > totalCapacity)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts hidden. The button appears only with a target and at least one ingredient, a target
    /// below its cap, matching evolve counts (crew: count equals rarity; item: exactly one) and
    /// fees the player can pay. Over power capacity, it appears disabled with a warning;
    /// unaffordable fees keep it hidden.
    /// </summary>
    private void ShowEnhanceButton()
    {
        enhanceButton.gameObject.SetActive(false);
        if (selectedEnhanceObject == null)
        {
            return;
        }
        
        if (selectedIngredients.Count <= 0)
        {
            return;
        }

        switch (this.enhanceType)
        {
            case EnhanceType.Ship:
            {
                if (selectedEnhanceObject.level >= Level.MAX_SHIP_LEVEL)
                {
                    return;
                }
            }
            break;

            case EnhanceType.Crew:
            {
                // Non-ship targets are read again from GameState.me.inventory so the level and
                // rarity checks use current values.
                PlayerInventory inventory = GameState.me.inventory[selectedEnhanceObject.id];
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    if (inventory.level < Rarity.GetMaxLevel(inventory.rarity))
                    {
                        return;
                    }

                    if (selectedIngredients.Count != inventory.rarity)
                    {
                        return;
                    }
                }
                else if (enhanceMode == EnhanceMode.Upgrade)
                {
                    if (selectedEnhanceObject.level >= Rarity.GetMaxLevel(inventory.rarity))
                    {
                        return;
                    }
                }
            }
            break;

            case EnhanceType.Item:
            {
                PlayerInventory inventory = GameState.me.inventory[selectedEnhanceObject.id];
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    if (inventory.level < Rarity.GetMaxLevel(inventory.rarity))
                    {
                        return;
                    }

                    if (selectedIngredients.Count != 1)
                    {
                        return;
                    }
                }
                else if (enhanceMode == EnhanceMode.Upgrade)
                {
                    if (selectedEnhanceObject.level >= Rarity.GetMaxLevel(inventory.rarity))
                    {
                        return;
                    }
                }
            }
            break;
            default:
                return;
        }

        // This check runs before the fee check, so a power shortfall is reported even when credits
        // are also short.
        if (this.isOverPowerCapacity())
        {
            this.enhanceButton.gameObject.SetActive(true);
            this.enhanceButton.enabled = false;
            this.enhanceButtonText.color = new Color(1f, 0.5f, 0.5f);
            this.enhanceButtonText.text = "INSUFFICIENT POWER";
            return;
        }

        Dictionary<string, int> fee = GetEnhanceFee();
        if (fee.ContainsKey("credits") && GameState.me.credits < fee["credits"])
        {
            return;
        }
        if (fee.ContainsKey("mineral") && GameState.me.mineral < fee["mineral"])
        {
            return;
        }
        

        // Restores the localized label and white colour in case an earlier call left the power
        // warning on the button.
        this.SetEnhanceButtonText();
        this.enhanceButton.enabled = true;
        enhanceButtonText.color = Color.white;
        enhanceButton.gameObject.SetActive(true);
    }

	/// <summary>
	/// Reuses the child named Item plus the slot number, or clones the Powerup Item Icon template
	/// under the same holder and gives it that name so later loads find it. Entries that are not
	/// enabled fade to half alpha and cannot be clicked. The PowerupObject keeps its slot's click
	/// script for later lookups.
	/// </summary>
	private void SetSlot(PowerupObject pi, int slotId, bool refresh = false)
	{        
        Transform slotChild = inventoryPanelItemsHolder.transform.Find("Item" + slotId);        
        GameObject child;

        if (slotChild == null)
        {            
            GameObject prefab = inventoryPanelItemsHolder.transform.Find("Powerup Item Icon").gameObject;            
            child = (GameObject) Instantiate(prefab.gameObject, prefab.transform.position, prefab.transform.rotation);
            child.name = "Item" + slotId;            
            child.transform.SetParent(inventoryPanelItemsHolder.transform, false);
        }
        else
        {            
            child = slotChild.gameObject;
        }

        child.SetActive(true);

        PowerupIcon icon = child.GetComponent<PowerupIcon>();
        if (pi.enabled)
        {
            icon.sprt.CrossFadeAlpha(1f, 0.2f, true);
        }
        else
        {
            icon.sprt.CrossFadeAlpha(0.5f, 0.2f, true);
        }        

        icon.enabled = true;       
        PowerupInventoryItemIcon inventoryIcon = child.GetComponent<PowerupInventoryItemIcon>();
        inventoryIcon.canClick = pi.enabled;
        inventoryIcon.inventoryId = pi.id;
        pi.enhanceInventoryItemIcon = inventoryIcon;

        if (pi != null && pi.iconName != null)
        {
            switch (pi.type)
            {
                case PlayerInventory.CREW_TYPE:
                    // Crew list thumbnails load from the Thumb/ path; ships and equipment use the
                    // icon name unchanged.
                    StartCoroutine(Utils.SetTextureAssetBundle("Thumb/" + pi.iconName, icon.sprt, Utils.TextureType.Crew));
                    break;
                case ENHANCE_TYPE_SHIP:
                    StartCoroutine(Utils.SetTextureAssetBundle(pi.iconName, icon.sprt, Utils.TextureType.Ship));
                    break;
                default:
                    StartCoroutine(Utils.SetTextureAssetBundle(pi.iconName, icon.sprt, Utils.TextureType.Equipment));
                    break;
            }
        }
        
        // The tick marks entries flagged equipped, and SelectIngredient ignores clicks on those.
        if (pi.equipped)
        {
            icon.tickImage.SetActive(true);
        }
        else
        {
            icon.tickImage.SetActive(false);
        }

        if (pi.level >= Rarity.GetMaxLevel(pi.rarity))
        {
            icon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
        }
        else
        {
            icon.levelLabel.text = pi.level.ToString();
        }

        icon.SetRarityStars(pi.rarity);

        // Both chosen ingredients and the target are highlighted.
        if (this.selectedIngredients.ContainsKey(pi.id) || (selectedEnhanceObject != null && selectedEnhanceObject.id == pi.id))
        {
            icon.hightlightImage.SetActive(true);
        }
        else
        {
            icon.hightlightImage.SetActive(false);
        }
    }

    /// <summary>
    /// List clicks act only once a target is set; before that the click does nothing here.
    /// </summary>
    public void InventoryItemClick(PowerupInventoryItemIcon icon)
    {        
        if (this.selectedEnhanceObject != null)
        {
            this.SelectIngredient(icon);
        }        
    }

    /// <summary>
    /// Crew evolve needs as many ingredients as the target's rarity, so a rarity 3 crew needs 3,
    /// and the count is 0 without a target. Item evolve takes one material; upgrades take up to
    /// six.
    /// </summary>
    private int GetMaxIngredients()
    {
        if (enhanceMode == EnhanceMode.Evolve)
        {
            if (enhanceType == EnhanceType.Crew)
            {
                if (selectedEnhanceObject == null)
                {
                    return 0;
                }
                return selectedEnhanceObject.rarity;
            }
            else
            {
                return 1;
            }
        }
        else
        {
            return MAX_UPGRADE_INGREDIENTS;
        }
    }

    /// <summary>
    /// Stats are recomputed before the button check, because UpdateEnhanceStats resets
    /// isMaxLevelWithIngredients and the power gains that ShowEnhanceButton reads.
    /// </summary>
    public void RemoveIngredient(PowerupInventoryItemIcon item)
    {
        if (selectedIngredients.ContainsKey(item.inventoryId))
        {
            PowerupIcon icon = item.transform.GetComponent<PowerupIcon>();
            selectedIngredients.Remove(item.inventoryId);
            icon.hightlightImage.SetActive(false);
            item = null;
            this.UpdateSelectedIngredientsIcon();
            this.UpdateEnhanceStats();
            this.ShowEnhanceButton();
            AudioManager.current.play_sfx("UI/sfx_ui_click3");            
        }
    }

    /// <summary>
    /// Checks run in a fixed order: entries flagged equipped are ignored, a second click on a
    /// chosen entry removes it, and then the slot cap and the max-level flag block new picks.
    /// Deselection comes before the caps so a full or maxed selection can still be undone.
    /// </summary>
    public void SelectIngredient(PowerupInventoryItemIcon icon)
    {
        if (this.inventoryIcons[icon.inventoryId].equipped)
        {
            return;
        }
        PowerupIcon powerupIcon = icon.transform.GetComponent<PowerupIcon>();

        if (selectedIngredients.ContainsKey(icon.inventoryId))
        {
            this.RemoveIngredient(icon);
            return;
        }

        if (selectedIngredients.Count >= GetMaxIngredients())
        {
            return;
        }

        if (isMaxLevelWithIngredients)
        {
            MessageControllerNew.ShowMessage("No additional powerup needed.", MessageControllerNew.Type.Close, null, null);
            return;
        }

        // Stores the live GameState entry, so fee and XP use its current level and rarity.
        selectedIngredients[icon.inventoryId] = GameState.me.inventory[icon.inventoryId];
        powerupIcon.hightlightImage.SetActive(true);
        AudioManager.current.play_sfx("UI/sfx_ui_select_item");
        this.UpdateSelectedIngredientsIcon();
        this.UpdateEnhanceStats();
        this.ShowEnhanceButton();
    }

    /// <summary>
    /// Builds the target from the ship or inventory entry and hides its list icon if the icon is
    /// loaded. Shows the upgrade or evolve panel with rarity stars and loads the image. For a ship
    /// it goes straight to ingredient selection, and it ends by refreshing the preview and the
    /// button.
    /// </summary>
    private void SetEnhanceItem(long inventoryId)
    {
        PowerupObject enhanceObject = ScriptableObject.CreateInstance("PowerupObject") as PowerupObject;

        if (enhanceType == EnhanceType.Ship)
        {
            enhanceObject = PowerupObject.CreateInstance(inventoryId, ENHANCE_TYPE_SHIP, GameState.me.ships[inventoryId].level, GameState.me.ships[inventoryId].xp, GameState.me.ships[inventoryId].ship.translatedName(), GameState.me.ships[inventoryId].Icon, 0, true);
        }
        else
        {
            PlayerInventory invData = GameState.me.inventory[inventoryId];
            enhanceObject = PowerupObject.CreateInstance(invData.id, invData.itemType, invData.level, invData.xp, invData.item.translatedName(), invData.item.iconName, invData.rarity, true);
        }

        this.selectedEnhanceObject = enhanceObject;

        // Matches by id against the icons from the most recent load; if none match, the target
        // keeps no icon reference.
        foreach (KeyValuePair<long, PowerupObject> entry in inventoryIcons)
        {
            if (entry.Value.id == inventoryId)
            {
                enhanceObject.enhanceInventoryItemIcon = entry.Value.enhanceInventoryItemIcon;
                enhanceObject.enhanceInventoryItemIcon.gameObject.SetActive(false);
                break;
            }
        }

        RawImage iconRawImage;
        if (enhanceMode == EnhanceMode.Evolve)
        {
            evolveItemPanel.SetActive(true);
            iconRawImage = evolveItemInputIcon.sprt;
            evolveItemInputIcon.SetRarityStars(enhanceObject.rarity);
        }
        else
        {
            upgradeItemPanel.SetActive(true);
            iconRawImage = upgradeItemIcon.sprt;
            upgradeItemIcon.SetRarityStars(enhanceObject.rarity);
        }

        itemNameLabel.text = enhanceObject.itemName;

        switch (enhanceObject.type)
        {
            case PlayerInventory.CREW_TYPE:
                {
                    StartCoroutine(Utils.SetTextureAssetBundle("Thumb/" + enhanceObject.iconName, iconRawImage, Utils.TextureType.Crew));
                    break;
                }       
            case ENHANCE_TYPE_SHIP:
                {
                    StartCoroutine(Utils.SetTextureAssetBundle(enhanceObject.iconName, iconRawImage, Utils.TextureType.Ship));
                    // Ship targets skip the target list: SelectEnhanceIngredientsMode retitles the
                    // list and reloads it with ingredients.
                    this.selectionMode = SelectMode.Ingredient;
                    SelectEnhanceIngredientsMode();
                    break;
                }            
            default:
                {
                    StartCoroutine(Utils.SetTextureAssetBundle(enhanceObject.iconName, iconRawImage, Utils.TextureType.Equipment));
                    break;
                }
        }
         
        // Evolve item output
        if (enhanceMode == EnhanceMode.Evolve)
        {
            // Copies whatever texture the input icon holds at this moment, and the output shows
            // one more rarity star.
            evolveItemOutputIcon.sprt.texture = iconRawImage.texture;
            evolveItemOutputIcon.SetRarityStars(enhanceObject.rarity + 1);
        }

        if (enhanceObject.type == PlayerInventory.CREW_TYPE && enhanceMode == EnhanceMode.Evolve)
        {
            this.ResetSelectedIngredientsIcon();
        }
        else
        {
            this.ResetSelectedIngredientsIcon();
        }
        this.UpdateEnhanceStats();
        this.ShowEnhanceButton();
    }

    /// <summary>
    /// Recomputes the preview: current stats on one label, gains on the other, the power deltas,
    /// the fees and their colours, and isMaxLevelWithIngredients. With no target it clears the
    /// panel instead.
    /// </summary>
    private void UpdateEnhanceStats()
    {
        if (selectedEnhanceObject == null)
        {
            ResetSelectedItem();
            return;
        }

        PowerupObject enhanceObject = this.selectedEnhanceObject;
        int maxLevel = 0;
        int enhanceXP = this.GetEnhanceXP();
        // Previewed level comes from the current XP plus all ingredient XP; it is clamped to the
        // cap below, and displayLevel is the gain, never negative.
        int gainedLevel = Level.GetLevelByXp2(enhanceObject.xp + enhanceXP);

        if (enhanceObject.type == PowerupController.ENHANCE_TYPE_SHIP)
        {
            PlayerShip playerShip = GameState.me.ships[enhanceObject.id];
            maxLevel = Level.MAX_SHIP_LEVEL;
            enhanceObject.stats = playerShip.GetStats();
        }
        else
        {
            PlayerInventory pInventory = GameState.me.inventory[enhanceObject.id];
            maxLevel = Rarity.GetMaxLevel(pInventory.rarity);
            enhanceObject.stats = pInventory.GetStats(0, 0, false);
        }

        // For example, a cap of 20 and a computed level of 23 gives 20; a target at level 18 then
        // shows a gain of 2.
        if (gainedLevel > maxLevel)
        {
            gainedLevel = maxLevel;
        }

        int displayLevel = gainedLevel - enhanceObject.level;

        if (displayLevel < 0)
        {
            displayLevel = 0;
        }
        
        if (enhanceMode == EnhanceMode.Upgrade)
        {
            
            if (enhanceType == EnhanceType.Ship)
            {
                if (enhanceObject.level >= Level.MAX_SHIP_LEVEL)
                {
                    this.upgradeItemIcon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
                }
                else
                {
                    this.upgradeItemIcon.levelLabel.text = enhanceObject.level.ToString();
                }
            }
            else
            {
                if (enhanceObject.level >= Rarity.GetMaxLevel(enhanceObject.rarity))
                {
                    this.upgradeItemIcon.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
                }
                else
                {
                    this.upgradeItemIcon.levelLabel.text = enhanceObject.level.ToString();
                }
            }
        }

        string stats = string.Empty;
        int maxLv = Rarity.GetMaxLevel(enhanceObject.rarity);

        // Item Stats
        if (enhanceMode == EnhanceMode.Upgrade)
        {
            if (enhanceType == EnhanceType.Ship)
            {
                maxLv = Level.MAX_SHIP_LEVEL;
            }
            // In Upgrade mode the stats text opens with level over cap and XP, using thousands
            // separators from {0:n0}.
            stats = LocalizationPackage.Language.Get("LV", "General", "Lv") + " " + enhanceObject.level + " / " + maxLv + "\n";
            stats += LocalizationPackage.Language.Get("EXP", "General", "EXP") + ": " + string.Format("{0:n0}" ,enhanceObject.xp) + "\n";
        }

        Dictionary <string, string> tempStats;
        // Evolve shows only the max level for the current rarity, compared on the other label with
        // the next rarity's max level.
        if (enhanceMode == EnhanceMode.Evolve)
        {
            tempStats = new Dictionary<string , string>();
            tempStats.Add("Max Level",Rarity.GetMaxLevel(selectedEnhanceObject.rarity).ToString());
        }
        else
        {
            tempStats = enhanceObject.stats;
        }
        
        foreach (KeyValuePair<string, string> item in tempStats)
        {
            stats += Utils.translatedItemStatName(item.Key) + ": " + Utils.FormatStats(item.Key, float.Parse(item.Value)) + "\n";
        }
        this.itemStatsLabel.text = stats;

        stats = string.Empty;
        if (enhanceMode == EnhanceMode.Upgrade)
        {
            // Reset on every call, so removing ingredients lets selection resume.
            isMaxLevelWithIngredients = false;
            if (displayLevel > 0)
            {
                stats += "+ " + string.Format("{0:n0}",displayLevel);
                // Once the previewed level reaches the cap, more ingredients would add nothing, so
                // the flag makes SelectIngredient reject them.
                if (displayLevel + enhanceObject.level >= maxLv)
                {                
                    isMaxLevelWithIngredients = true;
                }
            }
            stats += "\n";

            stats += "+ " + string.Format("{0:n0}", enhanceXP) + "\n";
        }
        Dictionary<string, string> tempBuffedStats = new Dictionary<string, string>();
        if (enhanceMode == EnhanceMode.Evolve)
        {
            tempBuffedStats = new Dictionary<string , string>();
            tempBuffedStats.Add("Max Level",Rarity.GetMaxLevel(selectedEnhanceObject.rarity+1).ToString());
        }
        // With a level gain, buffed stats come from the ship or item at the clamped gainedLevel;
        // an evolving item at level 1 gets an empty dictionary to compare.
        if (displayLevel > 0)
        {
            if (enhanceObject.type == PowerupController.ENHANCE_TYPE_SHIP)
            {
                PlayerShip playerShip = GameState.me.ships[enhanceObject.id];
                tempBuffedStats = playerShip.GetStats(gainedLevel);
            }
            else
            {
                PlayerInventory pInventory = GameState.me.inventory[enhanceObject.id];
                if (enhanceMode == EnhanceMode.Evolve)
                {
                    if (pInventory.level == 1)
                    {
                        tempBuffedStats = new Dictionary<string , string>();
                    }
                    else
                    {
                        tempBuffedStats = new Dictionary<string , string>();
                        tempBuffedStats.Add("Max Level",Rarity.GetMaxLevel(selectedEnhanceObject.rarity+1).ToString());
                    }
                }
                else
                {
                    tempBuffedStats = pInventory.GetStats(gainedLevel, 0, false);
                }
            }
        }

        // Stat has additional power?
        this.gainedPowerCost = 0;
        this.gainedPowerCapacity = 0;
        // Each buffed stat is compared with the current value under the same key. A zero
        // difference adds a blank line so rows stay aligned with the left label; other differences
        // get a sign and their absolute value. Power and Power Cost differences feed the capacity
        // check, so Power rising from 40 to 45 adds 5 to gainedPowerCapacity.
        foreach (KeyValuePair<string, string> item in tempBuffedStats)
        {
            float parseVal;
            // Values that do not parse as numbers are skipped before the invariant-culture parse.
            bool isNumber = float.TryParse(item.Value, out parseVal);
            if (!isNumber)
            {
                continue;
            }

            float buffedStatVal = float.Parse(item.Value, CultureInfo.InvariantCulture);
            float statVal = float.Parse(tempStats[item.Key], CultureInfo.InvariantCulture);

            float statDiff = buffedStatVal - statVal;
            if (statDiff == 0)
            {
                stats += "\n";
                continue;
            }

            if (statDiff > 0)
            {
                stats += "+ ";
            }
            else if (statDiff < 0)
            {
                stats += "- ";
            }

            if (item.Key == "Power")
            {
                this.gainedPowerCapacity += statDiff;
            }

            if (item.Key == "Power Cost")
            {
                this.gainedPowerCost += statDiff;
            }

            statDiff = Mathf.Abs(statDiff);

            stats += Utils.FormatStats(item.Key, statDiff) + "\n";
        }

        this.itemBuffedStatsLabel.text = stats;

        // A fee key that is missing shows as 0.
        var fee = GetEnhanceFee();
        int creditsFee = fee.ContainsKey("credits") ? fee["credits"] : 0;
        itemCreditsFeeLabel.text = string.Format("{0:n0}", creditsFee);
        UpdateEnhanceFeeCreditsTextColor(creditsFee);
        int mineralFee = fee.ContainsKey("mineral") ? fee["mineral"] : 0;
        itemMineralFeeLabel.text = string.Format("{0:n0}", mineralFee);
        UpdateEnhanceFeeMineralTextColor(mineralFee);    
    }

    /// <summary>
    /// Uses the warning colour when credits are below the fee; an exactly equal balance counts as
    /// affordable.
    /// </summary>
    private void UpdateEnhanceFeeCreditsTextColor(int fee_cost)
    {
        if (GameState.me.credits < fee_cost)
        {
            itemCreditsFeeLabel.color = WARNING_TEXT_COLOR;
        }
        else
        {
            itemCreditsFeeLabel.color = NORMAL_TEXT_COLOR;
        }
    }

    /// <summary>
    /// Same rule for mineral: warning colour only when the balance is strictly below the fee.
    /// </summary>
    private void UpdateEnhanceFeeMineralTextColor(int fee_cost)
    {
        if (GameState.me.mineral < fee_cost)
        {
            itemMineralFeeLabel.color = WARNING_TEXT_COLOR;
        }
        else
        {
            itemMineralFeeLabel.color = NORMAL_TEXT_COLOR;
        }
    }

    /// <summary>
    /// Empty when no target is set; otherwise returns the upgrade or evolve fee. ShowEnhanceButton,
    /// UpdateEnhanceStats and the evolve branch of SaveResult read it.
    /// </summary>
    private Dictionary<string, int> GetEnhanceFee()
    {
        Dictionary<string, int> fee = new Dictionary<string, int>();
        if (selectedEnhanceObject == null)
        {
            return fee;
        }

        if (enhanceMode == EnhanceMode.Upgrade)
        {
            fee = GetUpgradeFee();
        }
        else if (enhanceMode == EnhanceMode.Evolve)
        {
            fee = GetEvolveFee();
        }

        return fee;
    }

    /// <summary>
    /// Ship fee is level × max(1, rarity) × ingredient count × 100, so level 5, rarity 0 and two
    /// ingredients cost 5 × 1 × 200 = 1000. Other fees are round(level^1.5 × 10 + 20 × rarity²) ×
    /// count, so level 4, rarity 2 and three ingredients cost (80 + 80) × 3 = 480. With no
    /// ingredients both fees are 0.
    /// </summary>
    private Dictionary<string, int> GetUpgradeFee()
    {
        Dictionary<string, int> fee = new Dictionary<string, int>();
        PowerupObject enhanceObject = selectedEnhanceObject;

        if (enhanceType == EnhanceType.Ship)
        {
            int value = enhanceObject.level * Mathf.Max(1, enhanceObject.rarity);
            value *= this.selectedIngredients.Count * BASE_ENHANCE_MULTIPLIER_FEE;
            fee.Add("credits", value);
        }
        else
        {
            int value = Mathf.RoundToInt((Mathf.Pow(enhanceObject.level, 1.5f) * 10 + 20 * Mathf.Pow(enhanceObject.rarity , 2)));
            value *= selectedIngredients.Count;
            fee.Add("credits", value);
        }

        return fee;
    }

    /// <summary>
    /// Depends only on rarity: (rarity + 1) cubed, times 200 for credits and times 5 for mineral.
    /// Rarity 2 gives 27, so 5400 credits and 135 mineral.
    /// </summary>
    private Dictionary<string, int> GetEvolveFee()
    {
        Dictionary<string, int> fee = new Dictionary<string, int>();
        PowerupObject enhanceObject = selectedEnhanceObject;

        // CC
        int multiplyValue = (enhanceObject.rarity + 1);
        multiplyValue = multiplyValue * multiplyValue * multiplyValue;
        fee.Add("credits", multiplyValue * EVOLVE_CREDITS_MULTIPLIER_FEE);

        // RM
        fee.Add("mineral", multiplyValue * EVOLVE_MINERAL_MULTIPLIER_FEE);

        return fee;
    }

    /// <summary>
    /// Each ingredient gives 500 × rarity² plus the XP that Level.GetXpByLevel2 returns for its
    /// level. That sum rises by 10% per rarity step above 1 and is then quartered, and the total is
    /// floored. A rarity 3 ingredient with level XP L gives (4500 + L) × 1.2 × 0.25 = 1350 + 0.3L.
    /// </summary>
    private int GetEnhanceXP()
    {
        float inventoryAmountGained = 0;
        foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
        {
            PlayerInventory pInventory = entry.Value;
            int rarity = pInventory.rarity;
            float multiplyPower = 500 * rarity * rarity;
            
            multiplyPower += Level.GetXpByLevel2(pInventory.level);

            if (rarity > 1)
            {
                multiplyPower *= (1 + (rarity-1) * 0.1f);
            }

            multiplyPower *= CREW_ENHANCE_GAIN_MULTIPLIER;

            inventoryAmountGained += multiplyPower;
        }

		return Mathf.FloorToInt (inventoryAmountGained);
    }

    /// <summary>
    /// True when any ingredient has rarity 3 or more; TriggerEnhanceSubmit then asks for
    /// confirmation.
    /// </summary>
    private bool HasRareIngredients()
    {
        bool hasRareIngredients = false;
        foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
        {
            PlayerInventory pInventory = entry.Value;
            if (pInventory.rarity >= 3)
            {
                hasRareIngredients = true;
                break;
            }
        }

        return hasRareIngredients;
    }

    /// <summary>
    /// True when any ingredient is level 30 or higher.
    /// </summary>
    private bool HasHighLevelIngredients()
    {
        bool hasHighLevelIngredients = false;
        foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
        {
            PlayerInventory pInventory = entry.Value;
            if (pInventory.level >= 30)
            {
                hasHighLevelIngredients = true;
            }
        }

        return hasHighLevelIngredients;
    }

    /// <summary>
    /// Asks for confirmation before sacrificing rare or high-level ingredients, checking rarity
    /// first; confirming runs SubmitEnhance, and otherwise it submits at once.
    /// </summary>
    public void TriggerEnhanceSubmit()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");

        if (HasRareIngredients())
        {
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SELECTED_RARE_ITEM", "General"), MessageControllerNew.Type.Confirm, SubmitEnhance, null);
        }
        else if (HasHighLevelIngredients())
        {
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("SELECTED_HIGH_LVL_ITEM", "General"), MessageControllerNew.Type.Confirm, SubmitEnhance, null);
        }
        else
        {
            this.SubmitEnhance();
        }
    }

    /// <summary>
    /// Hides the button and shows a loading message that cannot be closed, then posts the token,
    /// targetId and the JSON ingredient list. Ships always go to the ship endpoint, and other types
    /// pick the evolve or enhance endpoint by mode. The reply goes to SaveResult and failures go to
    /// BgServer.ErrorResponse.
    /// </summary>
    public void SubmitEnhance()
    {
        enhanceButton.gameObject.SetActive(false);
        string message = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.NoClose, null, null);

        WWWForm wForm = new WWWForm();
        wForm.AddField("token", GameState.token);
        wForm.AddField("targetId", selectedEnhanceObject.id.ToString());

        if (enhanceType == EnhanceType.Ship)
        {
            wForm.AddField("sacrificeList", this.IngredientsDataToJSONString());
            BgServer.CreatePost("player/ship/enhance_str", wForm).Subscribe(x => SaveResult(x), (ex) => BgServer.ErrorResponse(ex, "Error Enhancing Ship", true));
        }
        else if (enhanceMode == EnhanceMode.Evolve)
        {
            wForm.AddField("sacrificeList", this.IngredientsDataToJSONString());
            BgServer.CreatePost("player/equip/evolve_str", wForm).Subscribe(x => SaveResult(x), (ex) => BgServer.ErrorResponse(ex, "Error Evolving Parts", true));
        }
        else
        {
            wForm.AddField("sacrificeList", this.IngredientsDataToJSONString());
            BgServer.CreatePost("player/equip/enhance_str", wForm).Subscribe(x => SaveResult(x), (ex) => BgServer.ErrorResponse(ex, "Error Enhancing Parts", true));
        }
    }

    /// <summary>
    /// Result view after an evolve, run once rarity has already been raised. Crew show their full
    /// image, items reuse the evolve input texture, and every shown star uses the sprite for the
    /// new rarity. The XP bar is hidden since the level was reset.
    /// </summary>
    private void DisplayEvolveResult()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_enhance_done");
        ResourcesPanel.current.Hide();
        powerupMainPanel.SetActive(false);

        resultsPanel.SetActive(true);
        resultsBGPanelCanvas.SetActive(true);

        enhanceAnimBurst.gameObject.SetActive(true);
        enhanceAnimBurst.Play();
        this.animBGFX.SetActive(true);
        
        resultsLevelText.text = selectedEnhanceObject.itemName;
        if (selectedEnhanceObject.type == PlayerInventory.CREW_TYPE)
        {
            resultsItemIconHolderPanel.SetActive(false);
            resultsCrewRawImage.gameObject.SetActive(true);
            StartCoroutine(Utils.SetTextureAssetBundle("full_" + selectedEnhanceObject.iconName, resultsCrewRawImage, Utils.TextureType.Crew));
        }
        else
        {
            resultsItemIconHolderPanel.SetActive(true);
            resultsCrewRawImage.gameObject.SetActive(false);
            resultsItemRawImage.texture = evolveItemInputIcon.sprt.texture;
        }
        resultsRarityPanel.SetActive(true);                   
        Image image;
        // There are seven star slots; the first rarity-many are shown.
        for (int i = 1; i <= 7; ++i)
        {
            image = resultsRarityPanel.transform.Find("Star" + i).GetComponent<Image>();

            if (i <= selectedEnhanceObject.rarity)
            {
                image.gameObject.SetActive(true);
                switch (Rarity.GetRaritySprite(selectedEnhanceObject.rarity))
                {
                    case "bronze_star":
                        image.sprite = this.rarityStarBronze;
                        break;

                    case "silver_star":
                        image.sprite = this.rarityStarSilver;
                        break;

                    case "gold_star":
                        image.sprite = this.rarityStarGold;
                        break;
                }
            }
            else
            {
                image.gameObject.SetActive(false);
            }
        }

        resultsXPSlider.gameObject.SetActive(false);
    }

    /// <summary>
    /// Result view after an upgrade, run before SaveResult updates level and XP, so the title and
    /// the XP animation start from the old values.
    /// </summary>
    private void DisplayUpgradeResult()
    {
        powerupMainPanel.SetActive(false);
        ResourcesPanel.current.Hide();

        resultsPanel.SetActive(true);
        resultsBGPanelCanvas.SetActive(true);
              
        enhanceAnimBurst.gameObject.SetActive(true);
        enhanceAnimBurst.Play();
        this.animBGFX.SetActive(true);

        resultsLevelText.text = "Level " + selectedEnhanceObject.level;


        resultsRarityPanel.SetActive(false);

        switch (selectedEnhanceObject.type)
        {
            case PlayerInventory.CREW_TYPE:
            {
                resultsItemIconHolderPanel.SetActive(false);
                resultsCrewRawImage.gameObject.SetActive(true);
                StartCoroutine(Utils.SetTextureAssetBundle("full_" + selectedEnhanceObject.iconName, resultsCrewRawImage, Utils.TextureType.Crew));
            }
            break;

            case PlayerInventory.COCKPIT_TYPE:
            case PlayerInventory.POD_TYPE:
            case PlayerInventory.MODULE_TYPE:
            case PlayerInventory.ARMOUR_TYPE:
            {
                resultsItemIconHolderPanel.SetActive(true);
                resultsCrewRawImage.gameObject.SetActive(false);
                resultsItemRawImage.texture = upgradeItemIcon.sprt.texture;
            }
            break;

            case ENHANCE_TYPE_SHIP:
            {
                resultsItemIconHolderPanel.SetActive(false);
                resultsCrewRawImage.gameObject.SetActive(false);
                shipEnhanceResultHolder.SetActive(true);

                // GetComponentsInChildren includes the holder itself, hence the skip; any earlier
                // ship model is removed before the new one is added.
                foreach (Transform child in shipEnhanceResultHolder.GetComponentsInChildren<Transform>())
                {
                    if (child.gameObject != shipEnhanceResultHolder)
                    {
                        Destroy(child.gameObject);
                    }
                }  

                // The model is the ship selected in EquipmentController, shown with its skin.
                GameObject ship = Utils.GetGameObject(GameState.me.ships[EquipmentController.current.selectedPlayerShipId].ship.shipPrefabSimple, Utils.GameObjectType.Ship);
                ship.transform.position = new Vector3(0,0,0);
                ship.transform.localScale = new Vector3(1.1f,1.1f,1.1f);
                ship.transform.SetParent(shipEnhanceResultHolder.transform, false);
                ShowInUseShipSkin(GameState.me.ships[EquipmentController.current.selectedPlayerShipId].ship, GameState.me.ships[EquipmentController.current.selectedPlayerShipId].skin, ship);

            }
            break;

            default:
            {
                resultsItemIconHolderPanel.SetActive(false);
                resultsCrewRawImage.gameObject.SetActive(false);
            }
            break;
        }

        AudioManager.current.play_sfx("sfx_charge");
        // StartCoroutine runs the coroutine up to its first yield at once, so GetEnhanceXP inside
        // it still sees the ingredients that SaveResult clears right after.
        StartCoroutine(UpdateXPBar(selectedEnhanceObject.level, selectedEnhanceObject.xp, selectedEnhanceObject.rarity));
    }

    /// <summary>
    /// Applies body and weapon textures only when a skin is given; otherwise the model keeps its
    /// default look.
    /// </summary>
    public void ShowInUseShipSkin(Ship ship, ShipSkin shipSkin, GameObject shipModel)
    {
        if (shipSkin != null)
        {
            StartCoroutine(Utils.SetSimpleShipTexture(shipSkin.body, ship.textureBody,shipModel));
            StartCoroutine(Utils.SetSimpleShipTexture(shipSkin.weapon, ship.textureWeapon,shipModel));
        }
    }

    /// <summary>
    /// Animates the XP bar over three seconds from the old values, adding a time share of the
    /// ingredient XP each frame; enhanceXP 900 after 1.5 s adds 450. When the bar fills, the level
    /// is recomputed from total XP and the bar is rescaled to the next level's span. Reaching
    /// maxLevel pins the bar full and stops.
    /// </summary>
    private IEnumerator UpdateXPBar(int oldLevel, int oldXP, int itemRarity)
    {
        this.resultsXPSlider.gameObject.SetActive(true);

        float animTime = 3.0f;
        float elapsedTime = 0.0f;

        int addedXP = 0;

        int enhanceXP = GetEnhanceXP();
        int displayXP = oldXP;
        int displayLevel = oldLevel;
        int maxLevel = enhanceType != EnhanceType.Ship ? Rarity.GetMaxLevel(itemRarity) : Level.MAX_SHIP_LEVEL;

        //XP bar 
        int xpNextLevel = Level.GetXpByLevel2(displayLevel+1);
        int xpCurrentLevel = Level.GetXpByLevel2(displayLevel);

        // The slider range is the XP span of the current level, and its value is the XP past that
        // level's start, floored at 0.
        resultsXPSlider.maxValue = xpNextLevel - xpCurrentLevel;
		float xpBarValue = oldXP - xpCurrentLevel;
		resultsXPSlider.value = (xpBarValue < 0) ? 0 : xpBarValue;
        resultsLevelText.text = "Level " + displayLevel;

        while(addedXP < enhanceXP && displayLevel <= maxLevel)
        {
            elapsedTime += Time.deltaTime;
            addedXP = Mathf.RoundToInt(enhanceXP * (elapsedTime / animTime));
            displayXP = oldXP + addedXP;
            xpBarValue = displayXP - xpCurrentLevel;
            resultsXPSlider.value = (xpBarValue < 0) ? 0 : xpBarValue;
            
            if(resultsXPSlider.value >= resultsXPSlider.maxValue)
            {
                displayLevel = Level.GetLevelByXp2(oldXP + addedXP);
                xpNextLevel = Level.GetXpByLevel2(displayLevel+1);
                xpCurrentLevel = Level.GetXpByLevel2(displayLevel);
                resultsXPSlider.maxValue = xpNextLevel - xpCurrentLevel;
                if (displayLevel >= maxLevel)
                {                    
                    resultsXPSlider.value = resultsXPSlider.maxValue;
                    displayLevel = maxLevel;
                    break;
                }
                resultsXPSlider.value = 0;
                resultsLevelText.text = "Level " + displayLevel;
            }
            
            yield return null;
        }

        resultsLevelText.text = "Level " + displayLevel;
        yield return null;
    }

    /// <summary>
    /// Applies the server reply. Evolve needs EvolveId and upgrade needs TotalXp; without it, the
    /// raw reply is shown as an error and GameState is left unchanged.
    /// </summary>
    private void SaveResult(string result)
    {
        MessageControllerNew.Hide();
        JSONNode parsed = JSONNode.Parse(result);

        if (enhanceMode == EnhanceMode.Evolve)
        {
            if (parsed["EvolveId"] == null)
            {
                MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close, null, null);
                return;
            }
            // Sacrificed entries are removed from both GameState and the equipment screen.
            foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
            {
                if (GameState.me.inventory.ContainsKey(entry.Key))
                {
                    GameState.me.inventory.Remove(entry.Key);
                    EquipmentController.current.RemoveItem(entry.Key);
                }
            }
            this.selectedIngredients.Clear();
            this.UpdateSelectedIngredientsIcon();
            // The fee is computed before rarity is raised, so it matches the fee previewed for the
            // old rarity.
            var fee = GetEnhanceFee();
            if (fee.ContainsKey("credits"))
            {
                GameState.me.credits -= fee["credits"];
                ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
            }
            if (fee.ContainsKey("mineral"))
            {
                GameState.me.mineral -= fee["mineral"];
                ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
            }

            // Evolve resets the target to level 1 and 0 XP at one higher rarity, in both GameState
            // and the PowerupObject.
            PlayerInventory inventory = GameState.me.inventory[selectedEnhanceObject.id];
            inventory.xp = 0;
            inventory.level = 1;
            inventory.rarity = inventory.rarity + 1;
            selectedEnhanceObject.xp = 0;
            selectedEnhanceObject.level = 1;
            selectedEnhanceObject.rarity = selectedEnhanceObject.rarity + 1;
            this.DisplayEvolveResult();
            EquipmentController.current.UpdateInventoryPanel();


            // After an evolve the panel carries on in Upgrade mode on the same target, rebuilding
            // stats and lists.
            enhanceMode = EnhanceMode.Upgrade;
            this.evolveItemPanel.SetActive(false);
            this.SetEnhanceItem(selectedEnhanceObject.id);            
            this.UpdateEnhanceStats();
            this.LoadInventory();
        }
        else if (enhanceMode == EnhanceMode.Upgrade)
        {
            if (parsed["TotalXp"] == null)
            {
				MessageControllerNew.ShowMessage("Action failed. Please try again later.\n Error Code: " + result, MessageControllerNew.Type.Close, null, null);
                ShowEnhanceButton();
                return;
            }

            // The result display runs before ingredients are cleared and XP is updated; see
            // DisplayUpgradeResult.
            this.DisplayUpgradeResult();

			foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
			{
				if (GameState.me.inventory.ContainsKey(entry.Key))
				{
					GameState.me.inventory.Remove(entry.Key);
					EquipmentController.current.RemoveItem(entry.Key);
				}
			}

			this.selectedIngredients.Clear();
            // Credits drop by the server-reported TotalCost, not the local estimate; if TotalCost
            // is absent, credits stay as they are.
            if (parsed["TotalCost"] != null)
            {
                int enhanceCost = parsed["TotalCost"].AsInt;
                GameState.me.credits = GameState.me.credits - enhanceCost;
                ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
            }

            int xpGain = parsed["TotalXp"].AsInt;

            selectedEnhanceObject.xp = selectedEnhanceObject.xp + xpGain;

            // Level comes from NewLevel when the reply sends it; otherwise only XP rises.
            if (parsed["NewLevel"] != null)
            {
                selectedEnhanceObject.level = parsed["NewLevel"].AsInt;
            }

            // Copies the new XP and level back to the ship or inventory entry so other screens see
            // them.
            if (enhanceType == EnhanceType.Ship)
            {
                PlayerShip playerShip = GameState.me.ships[selectedEnhanceObject.id];
                playerShip.xp = selectedEnhanceObject.xp;
                playerShip.level = selectedEnhanceObject.level;
            }
            else
            {
                PlayerInventory pInventory = GameState.me.inventory[selectedEnhanceObject.id];
                pInventory.xp = selectedEnhanceObject.xp;
                pInventory.level = selectedEnhanceObject.level;
            }

            EquipmentController.current.SetShipDetails();
            this.UpdateSelectedIngredientsIcon();

            EquipmentController.current.UpdateInventoryPanel();
            this.UpdateEnhanceStats();

            this.LoadInventory();
        }
    }

    /// <summary>
    /// Serializes the ingredients as a JSON array holding one object per ingredient, with its id as
    /// a string under Id.
    /// </summary>
    private string IngredientsDataToJSONString()
    {
        string result = string.Empty;
        JSONObject listObj;
        JSONObject ingredientsArray = new JSONObject(JSONObject.Type.ARRAY);

        foreach (KeyValuePair<long, PlayerInventory> entry in this.selectedIngredients)
        {
            PlayerInventory pInventory = entry.Value;
            listObj = new JSONObject(JSONObject.Type.OBJECT);
            listObj.AddField("Id", pInventory.id.ToString());
            ingredientsArray.Add(listObj);
        }

        result = ingredientsArray.ToString();

        return result;
    }

    /// <summary>
    /// Restores the equipment scene: ship enhancing returns to the equipment panel, others to the
    /// inventory panel, and the unobtainium display is re-enabled.
    /// </summary>
    public void ClosePowerupPanelButtonClick()
    {
        if (AudioManager.current)
        {
            AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        }
        EquipmentController.current.shipModelHolder.SetActive(true);
        if(PowerupController.current.enhanceType == PowerupController.EnhanceType.Ship)
        {
            EquipmentController.current.equipmentPanel.SetActive(true);
        }
        else if (EquipmentController.current)
        {
            EquipmentController.current.ActivateInventoryPanel();
        }
        ResourcesPanel.current.unobtainiumPanel.SetActive(true);
        ResourcesPanel.current.Hide();
        sceneObjects.SetActive(true);
        powerupPanel.SetActive(false);        
    }

    /// <summary>
    /// Returns from the result view to the power-up panel with effects hidden; SaveResult has
    /// already refreshed the panel state.
    /// </summary>
    public void ClosePowerupResultButtonClick()
    {
        ResourcesPanel.current.Show();
        resultsPanel.SetActive(false);
        resultsBGPanelCanvas.SetActive(false);
        powerupMainPanel.SetActive(true);
        shipEnhanceResultHolder.SetActive(false);
        this.animBGFX.SetActive(false);
        enhanceAnimBurst.gameObject.SetActive(false);
    }

    /// <summary>
    /// Failures are logged as warnings so that Awake can continue.
    /// </summary>
    private void UpdateUITranslations()
    {
        try {
            this.itemCostLabel.text = LocalizationPackage.Language.Get("COST", "General", "Cost") + ":";
            this.inventoryPanelTitleLabel.text = LocalizationPackage.Language.Get("SELECT_COMPONENTS", "General", "SELECT COMPONENTS");

            this.txtSort.text = LocalizationPackage.Language.Get("SORT", "General");
            this.txtSortLevelButton.text = LocalizationPackage.Language.Get("LEVEL", "General");
            this.txtSortRarityButton.text = LocalizationPackage.Language.Get("RARITY", "General");
            this.txtBackButton.text = LocalizationPackage.Language.Get("BACK", "General");
        }
        catch (Exception ex) {
            Debug.LogWarning(ex);
        }
    }
}

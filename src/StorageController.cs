/*
 * A single scene-wide controller drives one panel with two views: base research upgrades for the
 * credit, mineral and gas capacities, and a storage grid of crew or parts items with multi-select
 * selling. Research opens with loading placeholders, fetches limits and current levels from the
 * server, and redraws from the cached fields; an upgrade is checked against the player's
 * resources, confirmed, posted, and then applied locally on success. Storage opening copies
 * matching entries from GameState.me.inventory into a cache, hides every slot, then rebuilds a
 * sorted grid padded with empty slots. Selling gathers up to ten selected items, posts their ids,
 * credits the server's price and removes each sold item, rebuilding the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using SimpleJSON;
using UniRx;

using UnityEngine.UI;

public class StorageController : MonoBehaviour {

    /// <summary>
    /// Set in Awake to this instance, so other components reach the controller without a reference;
    /// the last instance to run Awake wins.
    /// </summary>
    public static StorageController current;
	public Button sellButton;
	/// <summary>
	/// Kept between openings: OpenStoragePanel only overwrites it when given a non-Null type, and
	/// every filter, container choice and header reads it.
	/// </summary>
	public StorageType storageType = StorageType.Null;
	/// <summary>
	/// Cache of storage entries keyed by inventory id, built in Start and grown by InitInventory;
	/// entries keep their icon objects across openings so slots are reused rather than recreated.
	/// Entries of the other storage type stay here and are filtered out at display time.
	/// </summary>
	private Dictionary<long, EquipmentItem> inventoryItems;
    /// <summary>
    /// Items picked for sale, keyed by inventory id; replaced by a new empty dictionary on every
    /// OpenStoragePanel and after each completed sale.
    /// </summary>
    private Dictionary<long, EquipmentItem> selectedSellItems;
    /// <summary>
    /// Raw item-type values that count as parts; InitInventory and PopulateInventoryPanel keep a
    /// parts entry only if its itemType is in this array.
    /// </summary>
    private int[] ITEM_TYPES = new int[] { 2, 4, 3, 1 };

    /// <summary>
    /// The displayed, sorted list; each item's position is also its sibling index in the scroll
    /// container, and empty slots continue from its Count.
    /// </summary>
    private List<EquipmentItem> inventoryItemsOrdered;

	public GameObject mainCanvas;
	public GameObject storageMainPanel;
	public GameObject crewInventoryPanel;
	public GameObject partsInventoryPanel;
    public GameObject researchPanel;

	public GameObject crewInventoryScrollContainer;
	public GameObject partsInventoryScrollContainer;
	public GameObject inventoryIconPrefab;
	public GameObject storageSlotsTextPanel;
	public Text storageSlotsText;
	public Text headerText;
    public CanvasGroup sellCanvasGroup;
    public Text sellQuantityText;

    /// <summary>
    /// Cap on selected sale items, enforced in SelectItemForSelling and shown as the "n / 10"
    /// counter.
    /// </summary>
    private const int MAX_SELL_ITEMS = 10;

    /// <summary>
    /// Written by DoResearch and read by ResearchResult to decide which resource's level, cost and
    /// capacity to apply when the reply arrives.
    /// </summary>
    private ResearchType currentResearchType ;    
    
    public Text upgradeCreditsTitleLevelText;
    public Text upgradeCreditsCostText;
    public Text upgradeCreditsCostValueText;
    public Text upgradeCreditsCapacityText;
    public Button upgradeCreditsButton;

    public Text upgradeMineralTitleLevelText;
    public Text upgradeMineralCostText;
    public Text upgradeMineralCostValueText;
    public Text upgradeMineralCapacityText;
    public Button upgradeMineralButton;

    public Text upgradeGasTitleLevelText;
    public Text upgradeGasCostText;
    public Text upgradeGasCostValueText;
    public Text upgradeGasCapacityText;
    public Button upgradeGasButton;

    /// <summary>
    /// Research state for the three resources: current levels start at 0, and base, max, per-level
    /// increase and per-level cost stay 0 until GetPlayerResearchInfoResult fills them from the
    /// server.
    /// </summary>
    private int CurrentCreditResearchLevel = 0;
    private int BaseCredit;
    private int MaxCreditResearchLevel;
    private int CreditIncreasePerLevel ;
    private int CreditCostPerLevel ;

    private int CurrentMineralResearchLevel =0;
    private int BaseMineral;
    private int MaxMineralResearchLevel;
    private int MineralIncreasePerLevel ;
    private int MineralCostPerLevel ;

    private int CurrentGasResearchLevel = 0;
    private int BaseGas;
    private int MaxGasResearchLevel;
    private int GasIncreasePerLevel ;
    private int GasCostPerLevel ;

    public Text txtStorageSelectTitle;
    public Text txtStorageSelectDesc;
    public Text txtReservesSelectTitle;
    public Text txtReservesSelectDesc;
    public Text txtSlotCapacity;
    public Text txtSelected;
    public Text txtSellButton;

    public Text txtBaseSelectTitle;
    public Text txtBaseSelectDesc;
    public Text txtResearchSelectTitle;
    public Text txtResearchSelectDesc;
    public Text txtCreditsStorageTitle;
    public Text txtMineralStorageTitle;
    public Text txtGasStorageTitle;

    void Awake()
    {
        // Assigned in Awake so the static reference exists before any other component's Start uses
        // it.
        current = this;
        storageType = StorageType.Null;
    }

    // Use this for initialization
    void Start () {
		// The cache must exist before OpenStoragePanel runs InitInventory and ResetSlots against
		// it.
		inventoryItems = new Dictionary<long, EquipmentItem>();
		// The prefab is only a template; clones made from it start inactive, so SetSlot and
		// SetEmptySlot activate them explicitly.
		inventoryIconPrefab.SetActive(false);
		storageMainPanel.SetActive(false);
	}
    public void OpenResearchPanelButtonClick()
    {
        // Click wrapper: plays the UI sound, then opens the panel; OpenResearchPanel itself is
        // public for callers that should stay silent.
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        OpenResearchPanel();
    }
	/// <summary>
	/// Switches the shared main panel to the research view and starts the server fetch; the three
	/// upgrade rows show loading text with disabled buttons until the reply is handled.
	/// </summary>
	public void OpenResearchPanel()
	{
        UpdateUITranslations();

        // The resources bar is hidden while this panel is open.
        ResourcesPanel.current.Hide();

        headerText.text = LocalizationPackage.Language.Get("BASE_RESEARCH", "General");

        // Same main panel as storage, so the inventory panels, slot counter and sell group are
        // hidden explicitly here.
        storageMainPanel.SetActive(true);
        researchPanel.SetActive(true);
        crewInventoryPanel.SetActive(false);
        partsInventoryPanel.SetActive(false);
        storageSlotsTextPanel.SetActive(false);
        Utils.HideCanvasGroup(sellCanvasGroup);

        // Placeholders for all three rows; the buttons stay non-interactable until
        // GetPlayerResearchInfoResult calls UpdateBaseResearchDisplay, so no upgrade can start
        // from costs that have not yet been fetched.
        upgradeCreditsTitleLevelText.text = LocalizationPackage.Language.Get("LOADING", "General")+"...";        
        upgradeCreditsCostText.text = "-";
        upgradeCreditsCostValueText.text = "-";        
        upgradeCreditsCapacityText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeCreditsButton.interactable = false;

        upgradeMineralTitleLevelText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeMineralCostText.text = "-";
        upgradeMineralCostValueText.text = "-";
        upgradeMineralCapacityText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeMineralButton.interactable = false;

        upgradeGasTitleLevelText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeGasCostText.text = "-";
        upgradeGasCostValueText.text = "-";        
        upgradeGasCapacityText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
        upgradeGasButton.interactable = false;

        GetPlayerResearchInfo();
	}

    /// <summary>
    /// Posts the session token to the research info endpoint; a reply goes to
    /// GetPlayerResearchInfoResult, while an error is passed to BgServer.ErrorResponse and leaves
    /// the loading placeholders in place.
    /// </summary>
    private void GetPlayerResearchInfo()
    {
        WWWForm postData = new WWWForm();
        postData.AddField("token", GameState.token);

        BgServer.CreatePost("player/research/get_base_info", postData)
        .Subscribe(
            // onResult
            x =>
            {
                GetPlayerResearchInfoResult(x);
            },
            // onError
            ex =>
            {
                BgServer.ErrorResponse(ex, "Error Checking User Research");
            }
        );
    }

    /// <summary>
    /// Redraws all three rows from the cached fields, repeating the same rule per resource: below
    /// max the button is enabled, the cost is next level times cost per level, and capacity reads
    /// "current + increase = base + next × increase". Example: BaseCredit 1000, increase 500, cost
    /// per level 200, level 2 of 10 gives cost 600 and target capacity 2,500.
    /// </summary>
    private void UpdateBaseResearchDisplay()
    {
        // Credit Research
        upgradeCreditsTitleLevelText.text = LocalizationPackage.Language.Get("LEVEL_TITLE_CASE", "General") + " " + CurrentCreditResearchLevel;

        // Next level; both the cost and the target capacity are computed for it.
        int creditTobeResearchLevel = CurrentCreditResearchLevel + 1;
        // At or above max the button is disabled and capacity shows the ceiling, base + max ×
        // increase; a max of 0 puts even level 0 here.
        if (CurrentCreditResearchLevel >= MaxCreditResearchLevel)
        {
            upgradeCreditsCostText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeCreditsButton.interactable = false;
            upgradeCreditsCostValueText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeCreditsCapacityText.text = string.Format("{0:n0}", BaseCredit + MaxCreditResearchLevel * CreditIncreasePerLevel);
        }
        else
        {
            upgradeCreditsCostText.text = LocalizationPackage.Language.Get("UPGRADE_TO_LEVEL", "General") + " " + creditTobeResearchLevel + "?";
            upgradeCreditsButton.interactable = true;
            upgradeCreditsCostValueText.text = string.Format("{0:n0}", GetCreditResearchCost(creditTobeResearchLevel));
            // The left term is the player's capacity as held in GameState.me; the right is
            // computed from the research fields, so the two come from different sources.
            upgradeCreditsCapacityText.text = string.Format("{0:n0}", GameState.me.creditsCapacity) + " + " + string.Format("{0:n0}", CreditIncreasePerLevel) + " = " + string.Format("{0:n0}", BaseCredit + creditTobeResearchLevel * CreditIncreasePerLevel);
        }

        // Mineral Research
        upgradeMineralTitleLevelText.text = LocalizationPackage.Language.Get("LEVEL_TITLE_CASE", "General") + " " + CurrentMineralResearchLevel;

        // The mineral row follows the same rule as credits, computing the cost inline as next
        // level times MineralCostPerLevel, the same value as GetMineralResearchCost.
        int mineralTobeResearchLevel = CurrentMineralResearchLevel + 1;
        if (CurrentMineralResearchLevel >= MaxMineralResearchLevel)
        {
            upgradeMineralCostText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeMineralButton.interactable = false;
            upgradeMineralCostValueText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeMineralCapacityText.text = string.Format("{0:n0}", (BaseMineral + MaxMineralResearchLevel * MineralIncreasePerLevel));
        }
        else
        {
            upgradeMineralCostText.text = LocalizationPackage.Language.Get("UPGRADE_TO_LEVEL", "General") + " " + mineralTobeResearchLevel + "?";
            upgradeMineralButton.interactable = true;
            upgradeMineralCostValueText.text = string.Format("{0:n0}", mineralTobeResearchLevel * MineralCostPerLevel);

            //"100 + 100 = 200"
            upgradeMineralCapacityText.text = string.Format("{0:n0}", GameState.me.mineralCapacity) + " + " + string.Format("{0:n0}", MineralIncreasePerLevel) + " = " + string.Format("{0:n0}", (BaseMineral + mineralTobeResearchLevel * MineralIncreasePerLevel));
        }


        // Gas Research
        upgradeGasTitleLevelText.text = LocalizationPackage.Language.Get("LEVEL_TITLE_CASE", "General")+" " + CurrentGasResearchLevel;

        // The gas row repeats the same rule, with the cost computed inline as gasTobeResearchLevel
        // times GasCostPerLevel.
        int gasTobeResearchLevel = CurrentGasResearchLevel + 1;
        if (CurrentGasResearchLevel >= MaxGasResearchLevel)
        {
            upgradeGasCostText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeGasButton.interactable = false;
            upgradeGasCostValueText.text = LocalizationPackage.Language.Get("MAX_LEVEL_TITLE_CASE", "General");
            upgradeGasCapacityText.text = string.Format("{0:n0}", BaseGas + MaxGasResearchLevel * GasIncreasePerLevel);
        }
        else
        {
            upgradeGasCostText.text = LocalizationPackage.Language.Get("UPGRADE_TO_LEVEL", "General") + " " + gasTobeResearchLevel + "?";
            upgradeGasButton.interactable = true;
            upgradeGasCostValueText.text = string.Format("{0:n0}", gasTobeResearchLevel * GasCostPerLevel);
            upgradeGasCapacityText.text = string.Format("{0:n0}", GameState.me.gasCapacity) + " + " + string.Format("{0:n0}", GasIncreasePerLevel) + " = " + string.Format("{0:n0}", BaseGas + gasTobeResearchLevel * GasIncreasePerLevel);
        }
    }

    /// <summary>
    /// Parses the research info reply; a reply that fails to parse or has no Status key returns
    /// early, leaving the loading placeholders and disabled buttons. Only the presence of Status is
    /// checked, not its value.
    /// </summary>
    private void GetPlayerResearchInfoResult(string result)
    {
        var jsonNode = JSON.Parse(result);
        if (jsonNode == null || jsonNode["Status"] == null)
            return;

        // Limits are read per resource with AsInt; the display and cost formulas all depend on
        // these twelve fields.
        BaseCredit = jsonNode["BaseCredit"].AsInt;
        MaxCreditResearchLevel = jsonNode["MaxCreditResearchLevel"].AsInt;
        CreditIncreasePerLevel = jsonNode["CreditIncreasePerLevel"].AsInt;
        CreditCostPerLevel = jsonNode["CreditCostPerLevel"].AsInt;

		BaseMineral = jsonNode["BaseMineral"].AsInt;
        MaxMineralResearchLevel = jsonNode["MaxMineralResearchLevel"].AsInt;
        MineralIncreasePerLevel = jsonNode["MineralIncreasePerLevel"].AsInt;
        MineralCostPerLevel = jsonNode["MineralCostPerLevel"].AsInt;

		BaseGas = jsonNode["BaseGas"].AsInt;
        MaxGasResearchLevel = jsonNode["MaxGasResearchLevel"].AsInt;
        GasIncreasePerLevel = jsonNode["GasIncreasePerLevel"].AsInt;
        GasCostPerLevel = jsonNode["GasCostPerLevel"].AsInt;

        // Each array entry carries a Type and a Level; types other than the three ResearchType
        // values are ignored, a resource missing from the array keeps its previous level, and a
        // repeated type keeps the last one read.
        var resBase = jsonNode["PlayerResearchBase"];
        for(int i = 0; i < resBase.Count;i++)
        {
            int rtype = resBase[i]["Type"].AsInt;
            int rlevel= resBase[i]["Level"].AsInt;
            //{Type:1, Level: 30}
            if(rtype == (int)ResearchType.Credit)
            {
                CurrentCreditResearchLevel = rlevel;
            }
            else if (rtype == (int)ResearchType.Mineral)
            {
                CurrentMineralResearchLevel = rlevel;
            }
            else if(rtype == (int)ResearchType.Gas)
            {
                CurrentGasResearchLevel = rlevel;
            }
        }

        // Redrawn only after every field and level is updated, so the rows are never computed from
        // a mix of old and new data.
        UpdateBaseResearchDisplay();
    }

    /// <summary>
    /// Cost is linear in the target level, not cumulative: reaching level 3 at 200 per level costs
    /// 600, whatever was paid before.
    /// </summary>
    private int GetCreditResearchCost(int level)
    {
        return level * CreditCostPerLevel;
    }
    /// <summary>
    /// Checks the next level's cost against GameState.me.credits; if it is short, it shows a
    /// close-only message with the required amount, otherwise it shows a confirm dialog that calls
    /// DoCreditsResearch. A cost equal to the balance is allowed, because the test is strictly
    /// greater.
    /// </summary>
    public void UpgradeCreditsCapacityButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        int creditTobeResearchLevel = CurrentCreditResearchLevel + 1;
        int cost = GetCreditResearchCost(creditTobeResearchLevel);
        if (cost > GameState.me.credits)
        {
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("INSUFFICIENT", "General") + " " + LocalizationPackage.Language.Get("Credits", "General")+". " + LocalizationPackage.Language.Get("YOU_NEED", "General")+": " + string.Format("{0:n0}", cost) + " " + LocalizationPackage.Language.Get("Credits", "General") + ". ",
                                                                            MessageControllerNew.Type.Close);
        }
        else
        {
            // The localized template receives the resource name, the target level and the
            // formatted cost; "?" is appended to make it a question.
            string msg = string.Format(LocalizationPackage.Language.Get("UPGRADE_STORAGE_TO_LEVEL_USING_X","General"),LocalizationPackage.Language.Get("Credits", "General"),creditTobeResearchLevel,string.Format("{0:n0}", cost) + " " + LocalizationPackage.Language.Get("Credits", "General")
                                                                          ) + "?";
            MessageControllerNew.ShowMessage(msg,
                                             MessageControllerNew.Type.Confirm,
                                             DoCreditsResearch);
        }
    }

    private int GetMineralResearchCost(int level)
    {
        return level * MineralCostPerLevel;
    }
    /// <summary>
    /// Same flow as the credit upgrade, but it checks and names minerals and confirms into
    /// DoMineralResearch.
    /// </summary>
    public void UpgradeMineralCapacityButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        int tobeResearchLevel = CurrentMineralResearchLevel + 1;
        int cost = GetMineralResearchCost(tobeResearchLevel);
        if (cost > GameState.me.mineral)
        {
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("INSUFFICIENT", "General") + " " + LocalizationPackage.Language.Get("Mineral", "General") + ". " + LocalizationPackage.Language.Get("YOU_NEED", "General") + ": " + string.Format("{0:n0}", cost) + " " + LocalizationPackage.Language.Get("Mineral", "General") + ". ",
                                                                            MessageControllerNew.Type.Close);
        }
        else
        {
            string msg = string.Format(LocalizationPackage.Language.Get("UPGRADE_STORAGE_TO_LEVEL_USING_X", "General"), LocalizationPackage.Language.Get("Mineral", "General"), tobeResearchLevel, string.Format("{0:n0}", cost) + " " + LocalizationPackage.Language.Get("Mineral", "General")
                                                                          ) + "?";
            MessageControllerNew.ShowMessage(msg,
                                             MessageControllerNew.Type.Confirm,
                                             DoMineralResearch);
        }
    }

    private int GetGasResearchCost(int level)
    {
        return level * GasCostPerLevel;
    }
    /// <summary>
    /// Same flow as the credit upgrade, but it checks and names gas and confirms into
    /// DoGasResearch.
    /// </summary>
    public void UpgradeGasCapacityButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        int tobeResearchLevel = CurrentGasResearchLevel + 1;
        int cost = GetGasResearchCost(tobeResearchLevel);
        if (cost > GameState.me.gas)
        {
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("INSUFFICIENT", "General") + " " + LocalizationPackage.Language.Get("Gas", "General") + ". " + LocalizationPackage.Language.Get("YOU_NEED", "General") + ": " + string.Format("{0:n0}", cost) + " " + LocalizationPackage.Language.Get("Gas", "General") + ". ",
                                                                            MessageControllerNew.Type.Close);
        }
        else
        {
            string msg = string.Format(LocalizationPackage.Language.Get("UPGRADE_STORAGE_TO_LEVEL_USING_X", "General"), LocalizationPackage.Language.Get("Gas", "General"), tobeResearchLevel, string.Format("{0:n0}", cost) + " " + LocalizationPackage.Language.Get("Gas", "General")
                                                                          ) + "?";
            MessageControllerNew.ShowMessage(msg,
                                             MessageControllerNew.Type.Confirm,
                                             DoGasResearch);
        }
    }

    /// <summary>
    /// Each confirm callback first disables its own button so the upgrade cannot be confirmed again
    /// while the request is pending; UpdateBaseResearchDisplay re-enables it after a reply, but the
    /// onError path in DoResearch does not.
    /// </summary>
    private void DoCreditsResearch()
    {
        upgradeCreditsButton.interactable = false;
        DoResearch(ResearchType.Credit);
    }

    private void DoMineralResearch()
    {
        upgradeMineralButton.interactable = false;
        DoResearch(ResearchType.Mineral);
    }

    private void DoGasResearch()
    {
        upgradeGasButton.interactable = false;
        DoResearch(ResearchType.Gas);
    }

    /// <summary>
    /// Records the type for ResearchResult, posts the token and the enum's integer value, and shows
    /// a loading message with no close button that stays until ResearchResult replaces or hides it.
    /// </summary>
    private void DoResearch(ResearchType type)
    {
        currentResearchType = type;
        WWWForm postData = new WWWForm();
        postData.AddField("token", GameState.token);
        postData.AddField("type", ((int)type).ToString());
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);

        BgServer.CreatePost("player/research/upgrade_base", postData)
        .Subscribe(
            // onResult
            x =>
            {
                ResearchResult(x);
            },
            // onError
            ex =>
            {
                BgServer.ErrorResponse(ex, "Error DoResearch", true);
            }
        );
    }

    /// <summary>
    /// On a failed reply it shows the server's msg when both error and msg exist, otherwise it only
    /// hides the loading message; it then redraws so the disabled button returns, and no state
    /// changes. On success the stored type's level is raised locally instead of refetching.
    /// </summary>
    private void ResearchResult(string result)
    {
        var jsonNode = JSON.Parse(result);
        if (jsonNode == null || jsonNode["Status"] == null)
        {
            if (jsonNode != null && jsonNode["error"] != null && jsonNode["msg"] != null)
                MessageControllerNew.ShowMessage("Error: " + jsonNode["msg"].Value, MessageControllerNew.Type.Close);
            else
                MessageControllerNew.Hide();
            UpdateBaseResearchDisplay();
            return;
        }

        // Stays empty if currentResearchType matches none of the branches, leaving just the
        // completion text.
        string successString = string.Empty;

        if (currentResearchType == ResearchType.Credit)
        {
            // Increment first, so the cost deducted is that of the new level, the same value the
            // confirm dialog quoted. Example: level 4 to 5 at 100 per level deducts 500.
            CurrentCreditResearchLevel++;
            int cost = GetCreditResearchCost(CurrentCreditResearchLevel);
            GameState.me.credits -= cost;
            // Capacity is recomputed with the same formula the display uses, so the redraw at the
            // end shows it as the new current value.
            GameState.me.creditsCapacity = (BaseCredit + (CurrentCreditResearchLevel * CreditIncreasePerLevel));
            ResourcesPanel.current.UpdateIngameCurrencyCapacityDisplay();
            ResourcesPanel.current.UpdateIngameCurrencyDisplay(0);
            successString = "\nCredit Capacity increased to " + string.Format("{0:n0}", GameState.me.creditsCapacity);
        }

        if (currentResearchType == ResearchType.Mineral)
        {
            // Mineral case: with base 2000 and increase 300, level 5 sets capacity to 2000 + 5 ×
            // 300 = 3500 after deducting 5 × MineralCostPerLevel.
            CurrentMineralResearchLevel++;
            int cost = GetMineralResearchCost(CurrentMineralResearchLevel);
            GameState.me.mineral -= cost;
            GameState.me.mineralCapacity = (BaseMineral + (CurrentMineralResearchLevel * MineralIncreasePerLevel));
            ResourcesPanel.current.UpdateMineralCapacityDisplay();
            ResourcesPanel.current.UpdateMineralDisplay();
            successString = "\nMineral Capacity increased to " + string.Format("{0:n0}", GameState.me.mineralCapacity);
        }

        if (currentResearchType == ResearchType.Gas)
        {
            CurrentGasResearchLevel++;
            int cost = GetGasResearchCost(CurrentGasResearchLevel);
            GameState.me.gas -= cost;
            GameState.me.gasCapacity = (BaseGas + (CurrentGasResearchLevel * GasIncreasePerLevel));
            ResourcesPanel.current.UpdateGasCapacityDisplay();
            ResourcesPanel.current.UpdateGasDisplay();
            successString = "\nGas Capacity increased to " + string.Format("{0:n0}", GameState.me.gasCapacity);
        }
        MessageControllerNew.ShowMessage("Research completed!" + successString , MessageControllerNew.Type.Close);
        UpdateBaseResearchDisplay();
    }

	/// <summary>
	/// Opens the storage view: it sets the type, shows the grid panel for that type, clears the
	/// selection, then runs InitInventory, ResetSlots, PopulateInventoryPanel and
	/// SetExpandStorageButton in that order. Hiding comes before repopulating so that icons of
	/// items now filtered out stay hidden, and the expand button is placed last so it ends up after
	/// every slot created.
	/// </summary>
	public void OpenStoragePanel(StorageType storageType = StorageType.Null)
	{
        UpdateUITranslations();

		if (storageType == StorageType.Null)
        {

        }
        else 
        {
            this.storageType = storageType;
        }

		storageMainPanel.SetActive(true);
        researchPanel.SetActive(false);
        storageSlotsTextPanel.SetActive(true);
        // The sell controls are visible only in this view; OpenResearchPanel hides them.
        Utils.ShowCanvasGroup(sellCanvasGroup);
        // The kept this.storageType is tested here, so a Null argument shows the panel of the
        // last type used.
        if (this.storageType == StorageType.Crew) 
		{
			crewInventoryPanel.SetActive(true);
			partsInventoryPanel.SetActive(false);
		} 
		else 
		{
			crewInventoryPanel.SetActive(false);
			partsInventoryPanel.SetActive(true);
		}
        // The selection does not carry over between openings, and the counter restarts at "0 /
        // 10".
        selectedSellItems = new Dictionary<long, EquipmentItem>();
        sellQuantityText.text = "0 / " + MAX_SELL_ITEMS;
		InitInventory();
		ResetSlots ();
		PopulateInventoryPanel ();
        SetExpandStorageButton();
	}

	/// <summary>
	/// Counts from GameState.me, so equipped items are included; Parts sums four item types, and
	/// any other type, including Null, yields 0.
	/// </summary>
	public static int GetStorageCount(StorageType checkType)
	{
		int count = 0;

		switch (checkType) {
		case StorageType.Crew:
			count = GameState.me.GetInventoryCount(Item.Type.Crew);
			break;
		case StorageType.Parts:
			count = GameState.me.GetInventoryCount(Item.Type.Armor);
			count += GameState.me.GetInventoryCount(Item.Type.Engine);
			count += GameState.me.GetInventoryCount(Item.Type.Shield);
			count += GameState.me.GetInventoryCount(Item.Type.Weapon);
			break;
		}
		return count;
	}

	/// <summary>
	/// Capacity comes straight from GameState.me for Crew or Parts; Null yields 0.
	/// </summary>
	public static int GetMaxStorageCount(StorageType checkType)
	{
		int count = 0;

		switch (checkType) {
		case StorageType.Crew:
			count = GameState.me.crewsInventoryMax;
			break;
		case StorageType.Parts:
            count = GameState.me.partsInventoryMax;
			break;
		}
		return count;
	}

	/// <summary>
	/// Adds to the cache each inventory entry of the current storage type that it does not already
	/// hold; existing entries are skipped so they keep their icon objects, and entries are never
	/// removed here.
	/// </summary>
	private void InitInventory()
	{
		foreach (KeyValuePair<long, PlayerInventory> pinv in GameState.me.inventory) 
		{
			PlayerInventory ei = pinv.Value;
			if (storageType == StorageType.Parts && ITEM_TYPES.Contains(ei.itemType) == false) {
				continue;
			}
			if (storageType == StorageType.Crew && ei.itemType != (int)Item.Type.Crew) {
				continue;
			}
			if (inventoryItems.ContainsKey(ei.id)) {
				continue;
			}
			inventoryItems.Add (ei.id, new EquipmentItem().Init (ei));
		}
	}

	/// <summary>
	/// Rebuilds the visible grid from the cache: it sets the "used / max" counter and header,
	/// filters to the current type and drops equipped items, sorts, places item icons at indices
	/// 0..n-1, fills the remainder with empty slots, then starts icon texture loading.
	/// </summary>
	private void PopulateInventoryPanel()
	{
		// This counter includes equipped items, which the grid below leaves out, so it can exceed
		// the number of item icons shown.
		storageSlotsText.text = GetStorageCount(storageType) + " / " + GetMaxStorageCount(storageType);
		switch (storageType) {
			case StorageType.Crew:
				headerText.text = LocalizationPackage.Language.Get("CREW_RESERVES", "General");
				break;
			case StorageType.Parts:
				headerText.text = LocalizationPackage.Language.Get("Storage", "General");
				break;
			default:
				headerText.text = "";
				break;
		}
         
        inventoryItemsOrdered = new List<EquipmentItem>();
		foreach (KeyValuePair<long, EquipmentItem> pinv in inventoryItems) 
		{
			EquipmentItem ei = pinv.Value;
			if (storageType == StorageType.Parts && ITEM_TYPES.Contains(ei.inventory.itemType) == false) {
				continue;
			}
			if (storageType == StorageType.Crew && ei.inventory.itemType != (int)Item.Type.Crew) {
				continue;
			}
			if (ei.isEquipped) {
				continue;
			}
            inventoryItemsOrdered.Add(ei);
		}

        // OrderBy is stable, so each later sort becomes the primary key and the earlier ones act
        // as tie-breakers: level descending, then rarity descending, then xp descending, then name
        // ascending, then id ascending. Two level-5, rarity-3 items sort by higher xp first, and
        // by name if xp is equal too.
        inventoryItemsOrdered = inventoryItemsOrdered.OrderBy(o => o.inventory.id).OrderBy(o => o.inventory.item.name).OrderByDescending(o => o.inventory.xp).OrderByDescending(o => o.inventory.rarity).OrderByDescending(o => o.inventory.level).ToList();

        GenerateInventoryIcons();

        // get total slot count
        int maxSlotInStorage = GetMaxStorageCount(storageType);
        int currentItemsTotal = inventoryItemsOrdered.Count;

        // create empty slots to total slot count
        for (int i = currentItemsTotal; i < maxSlotInStorage; i++)
        {
            SetEmptySlot(i, i);
        }
        
        // Textures load after every slot is placed, since LoadSlotIcon needs each item's iconNew
        // set by SetSlot.
        StartCoroutine (LoadInventoryIcons ());
    }

    /// <summary>
    /// Places each ordered item at the sibling index equal to its list position, creating its icon
    /// on first use.
    /// </summary>
    public void GenerateInventoryIcons()
    {
        for (int i = 0; i < inventoryItemsOrdered.Count; i++)
        {
            SetSlot(inventoryItemsOrdered[i], i);
        }
    }
    /// <summary>
    /// Waits for each LoadSlotIcon in turn; because each one starts its texture load without
    /// waiting and then yields a frame, roughly one load begins per frame.
    /// </summary>
    public IEnumerator LoadInventoryIcons()
    {

        for (int i = 0; i < inventoryItemsOrdered.Count; i++)
        {
            yield return StartCoroutine(LoadSlotIcon(inventoryItemsOrdered[i]));
            
        }
        
        
    }

    /// <summary>
    /// Hides every cached item icon of either type, then hides EmptySlot1 through EmptySlotN (N
    /// being the current type's capacity) in the current container; PopulateInventoryPanel
    /// re-activates what should show.
    /// </summary>
    private void ResetSlots()
	{
		// Hide current inventory
		foreach (KeyValuePair<long, EquipmentItem> pinv in inventoryItems) 
		{
			if (pinv.Value.iconNew == null) {
				continue;
			}
			pinv.Value.iconNew.thisObject.SetActive (false);
		}

		// Hide empty slots
		int maxSlotCount = 0;
		if (storageType == StorageType.Crew)
		{
            maxSlotCount = GetMaxStorageCount(StorageType.Crew);
        }
		else
		{
            maxSlotCount = GetMaxStorageCount(StorageType.Parts);
        }
        for (int i = 1; i <= maxSlotCount; i++)
        {
            Transform slot;

            if (storageType == StorageType.Crew)
            {
                slot = crewInventoryScrollContainer.transform.Find("EmptySlot" + i);
            }
            else
            {
                slot = partsInventoryScrollContainer.transform.Find("EmptySlot" + i);
            }

            if (slot != null)
            {
                slot.gameObject.SetActive(false);
            }
            
        }
    }
	/// <summary>
	/// Looks up the empty slot by name in the current container and creates a blank clone from the
	/// prefab if it is missing. Only a newly created slot gets its sibling index set; an existing
	/// one is just re-activated where it already sits.
	/// </summary>
	private void SetEmptySlot(int slot, int zorder)
	{
		Transform slotTransform;
		if (storageType == StorageType.Crew)
		{
			slotTransform = crewInventoryScrollContainer.transform.Find("EmptySlot" + slot);
		}
		else
		{
			slotTransform = partsInventoryScrollContainer.transform.Find("EmptySlot" + slot);
		}

		if(slotTransform == null)
		{
			GameObject clone = (GameObject)Instantiate(inventoryIconPrefab);
			clone.name = "EmptySlot" + slot;
			EquipmentNewGUIIcon slotScript = clone.GetComponent<EquipmentNewGUIIcon>();
			slotTransform = slotScript.transform;
			slotScript.MakeBlank();
			slotTransform.gameObject.SetActive (false);
			if (storageType == StorageType.Crew) {
				clone.transform.SetParent (crewInventoryScrollContainer.transform, false);
			} else {
				clone.transform.SetParent (partsInventoryScrollContainer.transform, false);
			}
			slotTransform.SetSiblingIndex (zorder);
		}
		slotTransform.gameObject.SetActive (true);
	}
     
    // Expand button always from bottom
    private void SetExpandStorageButton()
    {
        Transform slotTransform;
        if (storageType == StorageType.Crew)
        {
            slotTransform = crewInventoryScrollContainer.transform.Find("Expand Storage Button");
        }
        else
        {
            slotTransform = partsInventoryScrollContainer.transform.Find("Expand Storage Button");
        }
                
        slotTransform.SetAsLastSibling(); // should move the expand button separate
        ExpandSlotButton expandButton = slotTransform.GetComponent<ExpandSlotButton>();
        expandButton.storageType = storageType;
        Debug.Log(expandButton + ";" + storageType);
        

    }

	/// <summary>
	/// Needs ei.iconNew already set by SetSlot. Crew thumbnails are requested with a "Thumb/"
	/// prefix and others by bare icon name; the texture coroutine is started, not awaited, and this
	/// yields a single frame.
	/// </summary>
	private IEnumerator LoadSlotIcon(EquipmentItem ei)
	{
		EquipmentNewGUIIcon eicon = ei.iconNew;
        string iconName = ei.inventory.item.iconName;

        if (ei.inventory.itemType == (int)Item.Type.Crew) {
            StartCoroutine(Utils.SetTextureAssetBundle("Thumb/" + iconName, eicon.sprt, Utils.TextureType.Crew));
        } else {
            StartCoroutine(Utils.SetTextureAssetBundle(iconName, eicon.sprt, Utils.TextureType.Equipment));
        }
        yield return null;
	}

	/// <summary>
	/// Reuses the item's existing icon or creates one from the prefab; only a new icon gets its
	/// level label, rarity stars and container parent. Every call then sets the sibling index,
	/// clears highlight and tick, and refreshes the data links.
	/// </summary>
	private void SetSlot(EquipmentItem ei, int zorder)
	{
	    GameObject slot;
	    EquipmentNewGUIIcon slotScript;
        if (ei.iconNew != null)
        {
            slotScript = ei.iconNew;
            slot = slotScript.thisObject;
            slot.SetActive (true);
        }
        else 
		{
            GameObject clone = (GameObject)Instantiate(inventoryIconPrefab);
            slotScript = clone.GetComponent<EquipmentNewGUIIcon>();

            ei.iconNew = slotScript;
            slot = slotScript.thisObject;
			slot.SetActive (true);
            slotScript.isEquippable = false;

            // An item at or above its rarity's maximum level shows the localized "MAX" label
            // instead of a number.
            if (ei.inventory.level >= Rarity.GetMaxLevel(ei.inventory.rarity))
            {
                slotScript.levelLabel.text = LocalizationPackage.Language.Get("MAX", "General", "max");
            }
            else
            {
                slotScript.levelLabel.text = ei.inventory.level.ToString();
            }
			slotScript.equipmentItem = ei;
			slotScript.SetRarityStars (ei.inventory.rarity);
			if (storageType == StorageType.Crew) {
				clone.transform.SetParent (crewInventoryScrollContainer.transform, false);
			} else {
				clone.transform.SetParent (partsInventoryScrollContainer.transform, false);
			}
		}

		slotScript.thisObject.transform.SetSiblingIndex (zorder);
		// The highlight is cleared on each placement, which matches the fresh selection that
		// OpenStoragePanel creates.
		slotScript.hightlightImage.SetActive(false);
		slotScript.tickImage.SetActive (false);
		slotScript.equipmentItem = ei;
		slotScript.inventory = ei.inventory;
		slotScript.inventoryId = ei.inventory.id;
		slotScript.isEquipped = ei.isEquipped;
	}

    /// <summary>
    /// Sums GetSellPrice for each selected id looked up in GameState.me.inventory; this is only the
    /// preview shown in the confirm dialog, since the amount credited comes from the server reply.
    /// </summary>
    private int GetSelectedItemSalePrice()
    {
        int salePrice = 0;
        foreach (KeyValuePair<long, EquipmentItem> ei in selectedSellItems)
        {
            salePrice += GameState.me.inventory[ei.Key].GetSellPrice();
        }
        return salePrice;
    }

    /// <summary>
    /// With nothing selected it does nothing beyond the click sound; otherwise it asks for
    /// confirmation, worded as dismissing for crew and selling for parts, with the count and the
    /// preview price, and a confirm calls SellSelectedItems.
    /// </summary>
    public void SellButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        if (selectedSellItems.Count <= 0)
        {
            return;
        }
        int count = selectedSellItems.Count;
        int price = GetSelectedItemSalePrice();
        string actionString = string.Empty;
        string itemType = string.Empty;
        
        if (storageType == StorageType.Crew)
        {
            actionString = LocalizationPackage.Language.Get("DISMISS", "General");
            itemType = LocalizationPackage.Language.Get("CREW", "Game Terms");
        }
        else
        {
            actionString = LocalizationPackage.Language.Get("SELL", "General");
            itemType = LocalizationPackage.Language.Get("PARTS", "Game Terms");
        }
        string msg = string.Format(LocalizationPackage.Language.Get("SELL_A_B_FOR_C_CREDITS", "General"),
                                        actionString,count,itemType, string.Format("{0:n0}", price)
                                       ) + "?";
        MessageControllerNew.ShowMessage(msg, MessageControllerNew.Type.Confirm,
                                          SellSelectedItems);

    }

    private void SellSelectedItems()
    {
        // The loading message has no close button; SellSelectedItemsResult hides it.
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose);

        WWWForm postData = new WWWForm();
        postData.AddField("token", GameState.token);
        // The sell list is the JSON array built from the current selection.
        postData.AddField("sellList", SelectedItemDataToJSONString());
        BgServer.CreatePost("player/inventory/sell_list_str", postData, null ,true ).Subscribe(
            // onResult
            x =>
            {
                SellSelectedItemsResult(x);
            },
            // onError
            ex =>
            {
                BgServer.ErrorResponse(ex, "Error Sell Items", true);
            }
        );
	}

    /// <summary>
    /// Accepts only a reply whose Status is "1" and which carries a Price; anything else shows the
    /// raw reply as an error and changes nothing. On success it adds the server's Price to credits,
    /// then removes each sold id from GameState and from the view.
    /// </summary>
    private void SellSelectedItemsResult(string result)
    {
        MessageControllerNew.Hide();
        var jsonNode = JSON.Parse(result);
        if(jsonNode == null || jsonNode["Status"] == null || jsonNode["Status"].Value != "1" || jsonNode["Price"] == null) {
            MessageControllerNew.ShowMessage("Error selling item. Error Code: "+ result, MessageControllerNew.Type.Close);
            return;
        }
        int credits = jsonNode["Price"].AsInt;
        GameState.me.credits += credits;
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("TRANSACTION_COMPLETED", "General"), MessageControllerNew.Type.AutoClose);
        foreach (KeyValuePair<long, EquipmentItem> ei in selectedSellItems)
        {
            GameState.me.inventory.Remove(ei.Key);
            // RemoveItem rebuilds the grid on each call, so selling n items rebuilds it n times.
            RemoveItem(ei.Key);
        }
        // The selection is reset after the loop, because the loop reads from it.
        selectedSellItems = new Dictionary<long, EquipmentItem>();
        sellQuantityText.text = "0 / " + MAX_SELL_ITEMS;
    }

    /// <summary>
    /// Builds one object per selected item holding its inventory id as a string under "Id"; for
    /// example, ids 5 and 9 give two objects with Id "5" and "9" in one array.
    /// </summary>
    private string SelectedItemDataToJSONString()
    {
        string equipmentString = string.Empty;

        JSONObject obj;
        JSONObject arr = new JSONObject(JSONObject.Type.ARRAY);

        foreach (KeyValuePair<long, EquipmentItem> ei in selectedSellItems)
        {
            obj = new JSONObject(JSONObject.Type.OBJECT);
            obj.AddField("Id", ei.Value.inventory.id.ToString());
            arr.Add(obj);
        }
        equipmentString = arr.ToString();
        return equipmentString;
    }

    /// <summary>
    /// Toggles an item's selection and mirrors the flag in its highlight, keeping the sell button
    /// and counter in step. The cap blocks only additions: with 10 selected, clicking an unselected
    /// item plays the cancel sound, while clicking a selected one deselects it, leaving 9.
    /// </summary>
    public void SelectItemForSelling(EquipmentItem equipmentItem)
    {
        if (selectedSellItems.Count >= MAX_SELL_ITEMS && equipmentItem.isSelected == false)
        {
            // Beyond MAXIMUM Selling Items
            AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        }
        else 
        {
            equipmentItem.isSelected = !equipmentItem.isSelected;
            equipmentItem.iconNew.hightlightImage.SetActive(equipmentItem.isSelected);
            if (equipmentItem.isSelected)
            {
                selectedSellItems.Add(equipmentItem.inventory.id, equipmentItem);
            }
            else if (selectedSellItems.ContainsKey(equipmentItem.inventory.id))
            {
                selectedSellItems.Remove(equipmentItem.inventory.id);
            }
            if (selectedSellItems.Count > 0)
            {
                sellButton.interactable = true;
            }
            else
            {
                sellButton.interactable = false;
            }
            sellQuantityText.text = selectedSellItems.Count + " / " + MAX_SELL_ITEMS;
        }
    }

    /// <summary>
    /// Acts only for ids in the cache, and an unknown id does nothing. It hides all slots, drops
    /// the id from the cache and from GameState.me.inventory, rebuilds the grid and refreshes the
    /// credit display.
    /// </summary>
    public void RemoveItem(long inventoryId)
    {
		if (inventoryItems.ContainsKey(inventoryId)) {
			ResetSlots ();
			inventoryItems.Remove (inventoryId);
			if(GameState.me.inventory.ContainsKey(inventoryId)) {
				GameState.me.inventory.Remove(inventoryId);
			}
			PopulateInventoryPanel ();

            ResourcesPanel.current.UpdateIngameCurrencyDisplay (GameState.me.credits);
		}
	}

	public void CloseStoragePanelButtonClick()
	{
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        CloseStoragePanel();
	}

	/// <summary>
	/// Hides only the shared main panel; the cache, the icons and the stored type remain for the
	/// next opening.
	/// </summary>
	private void CloseStoragePanel()
	{
		storageMainPanel.SetActive (false);
	}

    /// <summary>
    /// Sets every localized label in both views. An exception, such as one from an unassigned Text
    /// field, skips the rest of the assignments and is only logged, so opening either view still
    /// goes ahead.
    /// </summary>
    public void UpdateUITranslations()
    {
        try
        {
            txtStorageSelectTitle.text = LocalizationPackage.Language.Get("Storage", "General").ToUpper();
            txtStorageSelectDesc.text = LocalizationPackage.Language.Get("MANAGE_YOUR_EXCESS_ITEMS", "General");
            txtReservesSelectTitle.text = LocalizationPackage.Language.Get("CREW_RESERVES", "General").ToUpper();
            txtReservesSelectDesc.text = LocalizationPackage.Language.Get("MANAGE_YOUR_RESERVE_CREW", "General");
            txtSlotCapacity.text = LocalizationPackage.Language.Get("CAPACITY", "General")+":";
            txtSelected.text = LocalizationPackage.Language.Get("SELECTED", "General") + ":";
            txtSellButton.text = LocalizationPackage.Language.Get("SELL", "General");
            // RESEARCH PANEL
            txtBaseSelectTitle.text = LocalizationPackage.Language.Get("BASE", "General");
            txtBaseSelectDesc.text = LocalizationPackage.Language.Get("BASE_DESCRIPTION", "General");
            txtResearchSelectTitle.text = LocalizationPackage.Language.Get("EQUIPMENT", "General");
            txtResearchSelectDesc.text = LocalizationPackage.Language.Get("EQUIPMENT_DESCRIPTION", "General") + " (" + LocalizationPackage.Language.Get("COMING_SOON", "General")+ ")";
            txtCreditsStorageTitle.text = LocalizationPackage.Language.Get("Credits", "General") + " " + LocalizationPackage.Language.Get("Storage", "General");
            txtMineralStorageTitle.text = LocalizationPackage.Language.Get("Mineral", "General") + " " + LocalizationPackage.Language.Get("Storage", "General");
            txtGasStorageTitle.text = LocalizationPackage.Language.Get("Gas", "General") + " " + LocalizationPackage.Language.Get("Storage", "General");
        }
        catch(System.Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// The integer values are posted as "type" by DoResearch and compared with each Type in the
    /// PlayerResearchBase array.
    /// </summary>
    public enum ResearchType
    {
        Credit = 1,
        Mineral = 2,
        Gas = 3
    }
    /// <summary>
    /// Null on OpenStoragePanel keeps the previously stored type, while Parts and Crew replace it.
    /// </summary>
    public enum StorageType
    {
        Null = 0, // using default
        Parts = 1,
        Crew = 2
    }
}

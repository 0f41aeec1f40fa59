/*
 * Drives the gacha shop screen: it shows prices, owned token counts and storage use for two crew
 * and two item draw types, runs a draw through the server, and plays the reveal of the result. A
 * draw starts at OpenGacha, which checks storage space and asks the player to confirm any credit
 * cost. OpenGachaConfirmed then checks balances, prepares the reveal scene and posts the request,
 * and OpenGachaResult applies the reply to the local player state and starts a reveal coroutine.
 * The fields gachaID, quantity, gachaType, creditsCost, unobtainiumCost, isPurchase and
 * deductItemFlag carry one draw's settings from the request to the reply, so they must stay
 * unchanged until the reply is handled. GachaResultsContinue and HideGachaPanel end a reveal and
 * bring the buy panel back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

/// <summary>
/// Handles Gacha logic and UI
/// </summary>

public class GachaController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the live instance so other scripts can reach it; only the most recently
    /// awakened instance is kept.
    /// </summary>
    public static GachaController current = null;

    /// <summary>
    /// Selects which storage is checked for free space and which reveal, crew avatar or item chest,
    /// is prepared before the server replies.
    /// </summary>
    public enum GachaType
    {
        Item = 1, 
        Crew = 2,
    }

    /// <summary>
    /// Values are ids in the "Gacha" config table and in the player's owned-item counts. The
    /// negative _Buy values mark a direct purchase with premium currency; OpenGachaConfirmed
    /// replaces them with Crew_Elite or Item_Rare_Crate before anything is charged, so a purchase
    /// request carries the base id plus an isPurchase flag.
    /// </summary>
    public enum GachaID
    {
        Item_Standard_Crate = 296,
        Item_Rare_Crate = 553,
        Item_Rare_Crate_Buy = -554,

        Crew_Regular = 555,
        Crew_Elite = 556,
        Crew_Elite_Buy = -556,
    }

    public GameObject gachaResultPanel = null;
    public GameObject itemGachaBaseFXModelHolder = null;
    public GameObject crewGachaBaseFXModelHolder = null;
    public GameObject crewGachaSpecialFXModelHolder = null;
    public RawImage crewGachaAvatarSpriteHolder = null;
    public GameObject itemGachaChestModelHolder = null;
    /// <summary>
    /// Chest model chosen by SetupItemResultFX, rare or standard, and later replayed by
    /// ShowItemFXModel; it stays null until SetupItemResultFX has run.
    /// </summary>
    private GameObject itemGachaFXModelSelected = null;
    public GameObject itemGachaFXModelRare = null;
    public GameObject itemGachaFXModelStandard = null;
    public GameObject gachaResultBGImageCanvas = null;
    public GameObject buyPanel = null;

    public Text crewReservesText;
    public Text itemStorageText;

    public Text buyCrewPanel1CostText = null;
    public Text buyCrewPanel3CostText = null;
    public Text buyCrewPremiumPurchasedText = null;
    public GameObject buyCrewPanel3CostImage = null;
    public Text buyCrewPanel2AmountText = null;
    public Text buyCrewPanel3AmountText = null;
    public Text buyItemPanel1CostText = null;
    public Text buyItemPanel3CostText = null;
    public Text buyItemPremiumPurchasedText = null;
    public GameObject buyItemPanel3CostImage = null;
    public Text buyItemPanel2AmountText = null;
    public Text buyItemPanel3AmountText = null;

    public Text gachaResultNameLabel = null;

    public Sprite rarityBronzeStar;
    public Sprite raritySilverStar;
    public Sprite rarityGoldStar;

    /// <summary>
    /// Indexed 0 to 8 by the star loops in both reveals, which need at least nine entries.
    /// </summary>
    public Image[] gachaRaritySprites;

    /// <summary>
    /// Draw settings written by OpenGacha and read until the server reply is handled;
    /// OpenGachaConfirmed may rewrite gachaID from a _Buy value to its base id.
    /// </summary>
    [HideInInspector]
    public GachaType gachaType;
    [HideInInspector]
    public GachaID gachaID;
    [HideInInspector]
    public int quantity;
    /// <summary>
    /// True only on the premium-currency purchase path, where it adds the isPurchase field to the
    /// request.
    /// </summary>
    bool isPurchase = false;
    /// <summary>
    /// Both amounts are computed in OpenGachaConfirmed and subtracted locally in OpenGachaResult
    /// only after a successful reply, so a failed request leaves balances untouched.
    /// </summary>
    int unobtainiumCost = 0;
    int creditsCost = 0;

    public GameObject gachaItemResultTextureSpriteHolder = null;
    public RawImage gachaItemResultTextureSprite = null;

    public Image gachaItemResultImage = null;
    public Text gachaResultDescriptionLabel = null;

    public GameObject stat1Panel = null;
    public GameObject stat2Panel = null;
    public GameObject stat3Panel = null;

    public Text stat1NameText = null;
    public Text stat1ValueText = null;

    public Text stat2NameText = null;
    public Text stat2ValueText = null;
    
    public Text stat3NameText = null;
    public Text stat3ValueText = null;

    public Image panelSkill;
    public Text labelSkillName;
    public Text labelSkillDesc;
    
    public GameObject gachaResultItemDetailsPanel = null;
    public Animator gachaResultItemDetailsAnimator;
    public Animator gachaResultBottomPanelAnimator;
    public Animator gachaResultCrewAnimator;
    public Animator gachaResultItemAnimator;
    /// <summary>
    /// Set when the draw consumes owned tokens; OpenGachaResult then removes quantity of them from
    /// the player.
    /// </summary>
    bool deductItemFlag = false;
    /// <summary>
    /// Config table of gacha Items keyed by int id; filled in Start, or in OpenGachaConfirmed if
    /// that runs first.
    /// </summary>
    private Hashtable gachaItems;

    /// <summary>
    /// Hides every reveal element at load so the screen opens on the buy panel; each of these
    /// references must be assigned, or SetActive throws.
    /// </summary>
    void Awake()
    {
        current = this;
        itemGachaChestModelHolder.SetActive(false);
        crewGachaAvatarSpriteHolder.gameObject.SetActive(false);
        gachaResultPanel.SetActive(false);
        gachaResultBGImageCanvas.SetActive(false);
        itemGachaBaseFXModelHolder.SetActive(false);
        crewGachaBaseFXModelHolder.SetActive(false);
    }

    // Use this for initialization
    void Start() {
        // Each lookup below uses as, so a missing id yields null and the following property read
        // throws.
        gachaItems = GameState.configs["Gacha"] as Hashtable;

        // price is the premium-currency cost shown on the hire or buy panel, while cost is the
        // credit cost of using a token. The n0 format adds the current culture's group separators,
        // e.g. 1500 shows as 1,500.
        Item item = gachaItems[(int)GachaID.Crew_Elite] as Item;
        buyCrewPanel1CostText.text = string.Format("{0:n0}", item.price);

        item = gachaItems[(int)GachaID.Crew_Regular] as Item;
        buyCrewPanel3CostText.text = string.Format("{0:n0}", item.cost);
        // A credit cost of zero or less hides the price icon and text, matching OpenGacha, which
        // skips confirmation in that case.
        if (item.cost <= 0)
        {
            buyCrewPanel3CostImage.SetActive(false);
            buyCrewPanel3CostText.text = string.Empty;
        }

        item = gachaItems[(int)GachaID.Item_Rare_Crate] as Item;
        buyItemPanel1CostText.text = string.Format("{0:n0}", item.price);

        item = gachaItems[(int)GachaID.Item_Standard_Crate] as Item;
        buyItemPanel3CostText.text = string.Format("{0:n0}", item.cost);
        if (item.cost <= 0)
        {
            buyItemPanel3CostImage.SetActive(false);
            buyItemPanel3CostText.text = string.Empty;
        }

        // Texts are filled only after the cost labels, once GameState data is available.
        UpdateAchievementProgressText();
        UpdateGachaQtyDisplay();
        UpdateUITranslations();
    }
    /// <summary>
    /// Shows progress toward the guaranteed premium draw as current / max for items and crew, e.g.
    /// "3 / max" after three premium item draws.
    /// </summary>
    void UpdateAchievementProgressText()
    {
        string s = string.Format(LocalizationPackage.Language.Get("X_PURCHASED", "Gacha"), GetAchievementProgress(Constants.PURCHASED_GACHA_ITEM_ACHIEVEMENT_ID) + " / " + Constants.PURCHASED_GACHA_GUARANTEE_MAX_QTY);
        buyItemPremiumPurchasedText.text = s;
        s = string.Format(LocalizationPackage.Language.Get("X_PURCHASED", "Gacha"), GetAchievementProgress(Constants.PURCHASED_GACHA_CREW_ACHIEVEMENT_ID) + " / " + Constants.PURCHASED_GACHA_GUARANTEE_MAX_QTY);
        buyCrewPremiumPurchasedText.text = s;
    }

    /// <summary>
    /// Finds the player's record by its achievementId value, not by the dictionary key, and counts
    /// one more draw. Reaching the maximum resets progress to 0, so the shown count runs from 0 up
    /// to max minus one. With no record yet, one is created at progress 1 and added under the
    /// achievement id as its key.
    /// </summary>
    void IncreaseAchievementProgress(int achievementId)
    {
        bool entryFound = false;
        foreach(KeyValuePair<long, PlayerAchievement> kv in GameState.me.achievements)
        {
            if (kv.Value.achievementId == achievementId)
            {
                kv.Value.progress += 1;
                if (kv.Value.progress >= Constants.PURCHASED_GACHA_GUARANTEE_MAX_QTY) kv.Value.progress = 0;
                entryFound = true;
                break;
            }
        }
        if (!entryFound)
        {
            PlayerAchievement s = new PlayerAchievement();
            s.achievementId = achievementId;
            s.progress = 1;
            s.userId = GameState.me.id;
            GameState.me.achievements.Add(achievementId, s);
        }
    }

    /// <summary>
    /// Linear scan by achievementId; returns 0 when the player has no record, so a new player sees
    /// 0 / max.
    /// </summary>
    int GetAchievementProgress(int achievementId)
    {
        foreach (KeyValuePair<long, PlayerAchievement> kv in GameState.me.achievements)
        {
            if (kv.Value.achievementId == achievementId)
            {
                return kv.Value.progress;
            }
        }

        return 0;
    }

    /// <summary>
    /// Refreshes the owned token counts for all four draw types and the crew and parts storage
    /// usage; called again after any token or inventory change.
    /// </summary>
    public void UpdateGachaQtyDisplay()
    {
        buyCrewPanel2AmountText.text    = LocalizationPackage.Language.Get("YOU_HAVE", "General") + " " + GameState.me.GetItemAmount((int)GachaID.Crew_Elite);
        buyCrewPanel3AmountText.text    = LocalizationPackage.Language.Get("YOU_HAVE", "General") + " " + GameState.me.GetItemAmount((int)GachaID.Crew_Regular);
        buyItemPanel2AmountText.text    = LocalizationPackage.Language.Get("YOU_HAVE", "General") + " " + GameState.me.GetItemAmount((int)GachaID.Item_Rare_Crate);
        buyItemPanel3AmountText.text    = LocalizationPackage.Language.Get("YOU_HAVE", "General") + " " + GameState.me.GetItemAmount((int)GachaID.Item_Standard_Crate);
        crewReservesText.text           = StorageController.GetStorageCount(StorageController.StorageType.Crew) + " / " + StorageController.GetMaxStorageCount(StorageController.StorageType.Crew);
        itemStorageText.text            = StorageController.GetStorageCount(StorageController.StorageType.Parts) + " / " + StorageController.GetMaxStorageCount(StorageController.StorageType.Parts);
    }

    /// <summary>
    /// Returns true when the target storage is at or above its limit, so a draw is refused once the
    /// count equals the maximum. Any type other than Item is checked against crew storage.
    /// </summary>
    bool IsInventoryLimit(GachaType type)
    {
        int currentAmount = 0;
        if (type == GachaType.Item)
        {
            currentAmount = StorageController.GetStorageCount(StorageController.StorageType.Parts);
            if (currentAmount >= GameState.me.partsInventoryMax)
            {
                return true;
            }
        }
        else
        {
            currentAmount = StorageController.GetStorageCount(StorageController.StorageType.Crew);
            if (currentAmount >= GameState.me.crewsInventoryMax)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens the in-app purchase screen; used as the confirm callback of the unobtainium shortfall
    /// dialog.
    /// </summary>
    void BuyMorePremiumCurrency()
    {
        IAPManager.Show();
    }

    /// <summary>
    /// Entry point of a draw. The settings are stored on the controller first, because
    /// OpenGachaConfirmed runs later as a dialog callback with no arguments and reads them from the
    /// fields.
    /// </summary>
    public void OpenGacha(GachaType type, GachaID gachaID, int quantity = 1)
    {
        gachaType = type;
        this.gachaID = gachaID;
        this.quantity = quantity;
        
        // Storage is checked before any cost, so a player with full storage is never shown a price
        // or charged.
        if (IsInventoryLimit(gachaType))
        {
            string text = string.Empty;
            if (gachaType == GachaType.Crew)
            {
                text = LocalizationPackage.Language.Get("CREW_FULL", "Gacha") + ".\n";
                text += LocalizationPackage.Language.Get("REMOVE_SOME_CREW", "Gacha") + ".\n";
                text += "(" + StorageController.GetStorageCount(StorageController.StorageType.Crew) + " / " + GameState.me.crewsInventoryMax + ")";
            }
            else
            {
                text = LocalizationPackage.Language.Get("INVENTORY_FULL", "Gacha") + ".\n";
                text += LocalizationPackage.Language.Get("REMOVE_SOME_ITEM", "Gacha") + ".\n";
                text += "(" + StorageController.GetStorageCount(StorageController.StorageType.Parts) + " / " + GameState.me.partsInventoryMax + ")";
            }

            MessageControllerNew.ShowMessage(text, MessageControllerNew.Type.Close);
            return;
        }
       
        // Premium purchases skip the credit dialog; their currency check happens in
        // OpenGachaConfirmed.
        if (gachaID == GachaID.Crew_Elite_Buy || gachaID == GachaID.Item_Rare_Crate_Buy)
        {
            OpenGachaConfirmed();
        }
        else
        {
            Item item = (Item)gachaItems[(int)gachaID];
            // Example: quantity 3 with an item cost of 500 asks the player to confirm 1500
            // credits, while a cost of 0 goes straight to the confirmed step. OpenGachaConfirmed
            // resets and recomputes creditsCost, so this value only feeds the dialog.
            creditsCost = quantity * item.cost;

            if (creditsCost <= 0)
            {
                OpenGachaConfirmed();
            }
            else
            {
                string text = string.Format(LocalizationPackage.Language.Get("IT_WILL_COST_X", "Gacha"), creditsCost, LocalizationPackage.Language.Get("Credits", "General"), ("<color=lime>" + item.translatedName() + "</color>")) + ". ";
                text += LocalizationPackage.Language.Get("PROCEED", "Gacha");
                MessageControllerNew.ShowMessage(text, MessageControllerNew.Type.Confirm, OpenGachaConfirmed);
            }
        }
    }

    /// <summary>
    /// Validates balances, prepares the reveal and sends the open request; each early return leaves
    /// no request sent and no currency or tokens changed.
    /// </summary>
    void OpenGachaConfirmed()
    {
        // Covers a call that arrives before Start has filled the table.
        if (gachaItems == null)
        {
            gachaItems = GameState.configs["Gacha"] as Hashtable;
        }

        // Read before gachaID is remapped; only the token branch of the switch uses it.
        int itemPartsAmount = GameState.me.GetItemAmount((int)gachaID);
        isPurchase = false; //check if user is purchasing ship/crate or uses event shard for the gacha
        int credits = 0;
        int unobtainium = 0;
        // All per-draw amounts are cleared so values left by an earlier draw cannot be charged
        // again.
        creditsCost = 0;
        unobtainiumCost = 0;
        deductItemFlag = false;

        switch (gachaID)
        {
            // Purchase path: the id becomes the base crew id and the premium price times quantity
            // is charged; credits and tokens are not used.
            case GachaID.Crew_Elite_Buy:
                gachaID = GachaID.Crew_Elite;

                Item crew_elite = (Item)gachaItems[(int)gachaID];
                unobtainiumCost = quantity * crew_elite.price;
                isPurchase = true;
                break; 
            // Same as the crew purchase path, for the rare item crate.
            case GachaID.Item_Rare_Crate_Buy:
                gachaID = GachaID.Item_Rare_Crate;

                Item rare_crate = (Item)gachaItems[(int)gachaID];
                unobtainiumCost = quantity * rare_crate.price;
                isPurchase = true;
                break;
            // Token path: the player must own at least quantity tokens of this id. The credit cost
            // is quantity times item.cost, and the tokens are removed once the server replies.
            default:
                Item gachaItem = (Item)gachaItems[(int)gachaID];
                if(itemPartsAmount < quantity)
                {
                    string text = string.Format(LocalizationPackage.Language.Get("NOT_ENOUGH_ITEM", "Gacha"), ("<color=lime>" + gachaItem.translatedName() + "</color>")) + ".\n";
                    text += string.Format(LocalizationPackage.Language.Get("FIND_BY_SORTIE_MISSIONS", "Gacha"), ("<color=lime>" + gachaItem.translatedName() + "</color>")) + ".";
                    MessageControllerNew.ShowMessage(text, MessageControllerNew.Type.Close);
                    return;
                }
                creditsCost = quantity * gachaItem.cost;
                deductItemFlag = true;

                break;
        }

        // creditsCost is 0 on the purchase path, so only the token path can fail this check
        // through its cost.
        credits = GameState.me.credits - creditsCost;
        if (credits < 0)
        {
            string text = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("Credits", "General")) + ". " + LocalizationPackage.Language.Get("GET_MORE_FROM_DOING_SORTIES", "General") + ".";
            MessageControllerNew.ShowMessage(text, MessageControllerNew.Type.Close);
            return;
        }

        // The condition ignores the unobtainium balance when nothing is owed; a shortfall offers
        // the currency shop through BuyMorePremiumCurrency.
        unobtainium = GameState.me.unobtanium - unobtainiumCost;
        if (unobtainiumCost > 0 && unobtainium < 0)
        {
            string text = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ". " + LocalizationPackage.Language.Get("BUY_MORE_NOW", "General") + "?";
            MessageControllerNew.ShowMessage(text, MessageControllerNew.Type.Confirm, BuyMorePremiumCurrency);
            return;
        }

        // The request carries the session token and the resolved id; isPurchase is added only for
        // premium purchases.
        string path = "player/gacha/open";
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("id", ((int)gachaID).ToString());
        if (isPurchase)
        {
            form.AddField("isPurchase", "1");
        }

        // A non-closable loading message, the background and the crew or item FX setup are shown
        // before the reply; OpenGachaResult hides the message.
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose, null);
        gachaResultBGImageCanvas.SetActive(true);
        if (gachaType == GachaType.Crew)
        {
            SetupCrewResultFX();
        }
        else
        {
            SetupItemResultFX();
        }

        // On success the reply text goes to OpenGachaResult; on an error BgServer.ErrorResponse
        // receives it and no local balance is changed.
        BgServer.CreatePost(path, form).Subscribe(
             x =>
             {
                 OpenGachaResult(x);
             },
             ex =>
             {
                 BgServer.ErrorResponse(ex);
             });
    }
    
    /// <summary>
    /// Builds a server-style record with a random id and a rarity of 1 or 2, since the integer
    /// Random.Range excludes its upper bound, and passes it to OpenGachaResult to run the reveal
    /// without a request.
    /// </summary>
    void TestServerDelayOpenGacha()
    {
        int rarity = UnityEngine.Random.Range(1, 3);
        if (UnityEngine.Random.Range(0, 1) == 0)
        {
            gachaType = GachaType.Item;
            OpenGachaResult("{\"Id\":" + UnityEngine.Random.Range(0, 999999) + ",\"UserId\":778933,\"ShipId\":0,\"ItemId\":141,\"ItemType\":1,\"ItemRarity\":" + rarity + ",\"ItemOrder\":0,\"Xp\":0,\"Level\":1,\"Status\":1}");
        }
        else
        {
            gachaType = GachaType.Crew;
            OpenGachaResult("{\"Id\":" + UnityEngine.Random.Range(0, 999999) + ",\"UserId\":778933,\"ShipId\":0,\"ItemId\":100,\"ItemType\":5,\"ItemRarity\":" + rarity + ",\"ItemOrder\":0,\"Xp\":0,\"Level\":1,\"Status\":1}");
        }
    }

    /// <summary>
    /// Applies a server reply. HasError returning null marks an error reply; the reveal is then
    /// closed and nothing is charged.
    /// </summary>
    void OpenGachaResult(string result)
    {
        buyPanel.SetActive(false);
        MessageControllerNew.Hide();
        JSONNode jSONNode = BgServer.HasError(result);
        if (jSONNode == null)
        {
            HideGachaPanel();
            return;
        }

        // Add to inventory list
        PlayerInventory inventory = new PlayerInventory();
        // The returned record becomes a new inventory entry stored under its own id.
        inventory.initInventory(jSONNode);
        GameState.me.inventory.Add(inventory.id, inventory);

        UpdateGachaQtyDisplay();
        MainMenuController.current.ShowGachaResult();

        // Local balances drop by the amounts fixed in OpenGachaConfirmed; new balances are not
        // read from the reply.
        GameState.me.unobtanium -= unobtainiumCost;
        GameState.me.credits -= creditsCost;
        ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
        ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
        // Only the token path removes owned tokens, then refreshes the counts on this screen and
        // in the main menu.
        if (deductItemFlag)
        {
            GameState.me.RemoveItemByItemId((int)gachaID, quantity);
            UpdateGachaQtyDisplay();
            MainMenuController.current.UpdateGachaAmountDisplay();
        }

        // The reveal follows the returned item's type rather than gachaType. The crew path runs
        // SetupCrewResultFX again to clear FX children before ShowCrewFXModel adds a new one, and
        // shows a loading message that the coroutine hides once the avatar texture has loaded.
        if (inventory.itemType == PlayerInventory.CREW_TYPE)
        {
            SetupCrewResultFX();
            MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General") + "...", MessageControllerNew.Type.NoClose, null);
            StartCoroutine(ShowCrewGachaPanel(inventory));
        }
        else
        {
            StartCoroutine(ShowItemGachaPanel(inventory));
        }
        //Update Gacha Achievement Progress (for viral marketing)
        switch (gachaID)
        {
            // gachaID holds the base id here, so both a premium purchase and the use of an owned
            // elite or rare token count toward the guarantee; standard and regular draws do not.
            case GachaID.Crew_Elite:
                IncreaseAchievementProgress(Constants.PURCHASED_GACHA_CREW_ACHIEVEMENT_ID);
                break;
            case GachaID.Item_Rare_Crate:
                IncreaseAchievementProgress(Constants.PURCHASED_GACHA_ITEM_ACHIEVEMENT_ID);
                break;
            default:
                break;
        }

        // Refreshed after the count changes so the panels show the new progress at once.
        UpdateAchievementProgressText();
    }

    /// <summary>
    /// Hides the three stat rows and the skill panel and blanks their texts, so a result with fewer
    /// than three stats shows nothing left from the previous one.
    /// </summary>
    void ResetGachaItemDetails()
    {
        stat1Panel.SetActive(false);
        stat2Panel.SetActive(false);
        stat3Panel.SetActive(false);
        
        panelSkill.gameObject.SetActive(false);
        
        stat1NameText.text = string.Empty;
        stat1ValueText.text = string.Empty;

        stat2NameText.text = string.Empty;
        stat2ValueText.text = string.Empty;

        stat3NameText.text = string.Empty;
        stat3ValueText.text = string.Empty;
    }

    /// <summary>
    /// Coroutine for a crew reveal: spawns the rarity FX, fills the stats, waits for the avatar
    /// texture, then fills skill, description and stars and starts the avatar's TeleportIn
    /// animation.
    /// </summary>
    IEnumerator ShowCrewGachaPanel(PlayerInventory p)
    {

        ShowCrewFXModel(p);
        gachaResultPanel.SetActive(true);
        gachaResultBGImageCanvas.SetActive(true);

        //show crew gacha panel
        ResetGachaItemDetails();

        // Stats are taken at the highest level allowed for the rarity, not the crew's current
        // level. Only values that are neither empty nor "0" fill slots 1 to 3 in order, and later
        // ones are skipped. Example: values "", "5", "0", "12", "3", "7" fill the slots with 5, 12
        // and 3 and skip 7.
        Dictionary<string, string> details = p.GetStats(overrideLevel: Rarity.GetMaxLevel(p.rarity));
        int statCounter = 1;
        foreach (KeyValuePair<string, string> kv in details)
        {
            // Limit details to 3 stats
            if (kv.Value == string.Empty || kv.Value == "0" || statCounter > 3)
            {
                continue;
            }

            switch (statCounter)
            {
                case 1:
                    stat1Panel.SetActive(true);
                    stat1NameText.text = Utils.translatedItemStatName(kv.Key);
                    stat1ValueText.text = kv.Value.ToString();
                    break;
                case 2:
                    stat2Panel.SetActive(true);
                    stat2NameText.text = Utils.translatedItemStatName(kv.Key);
                    stat2ValueText.text = kv.Value.ToString();
                    break;
                case 3:
                    stat3Panel.SetActive(true);
                    stat3NameText.text = Utils.translatedItemStatName(kv.Key);
                    stat3ValueText.text = kv.Value.ToString();
                    break;
            }
            
            statCounter++;
        }
        
        // p.item must be a Crew here, or the name read below throws; OpenGachaResult chose this
        // path from itemType.
        Crew crew = p.item as Crew;

        gachaResultNameLabel.text = crew.translatedName();

        List<Skill> skills = crew.skills;
        crewGachaAvatarSpriteHolder.gameObject.SetActive(true);
        // The avatar is blanked and disabled while the texture loads so the previous crew's image
        // cannot show; it is enabled only after all details are set.
        crewGachaAvatarSpriteHolder.texture = null;
        crewGachaAvatarSpriteHolder.color = Color.black;
        crewGachaAvatarSpriteHolder.enabled = false;
        // Waits for the asset bundle texture before revealing the rest; the loading message stays
        // up until then.
        yield return StartCoroutine(Utils.SetTextureAssetBundle(crew.iconNameFull, crewGachaAvatarSpriteHolder, Utils.TextureType.Crew));

        gachaResultItemDetailsPanel.SetActive(true);
        gachaItemResultTextureSpriteHolder.SetActive(false);
        MessageControllerNew.Hide();

        if (skills.Count > 0)
        {
            panelSkill.gameObject.SetActive(true);
            for (int i = 0; i < skills.Count; i++)
            {
                Skill skill = skills[i];
                labelSkillName.text = skill.translatedName();
                labelSkillDesc.text = skill.translatedDescription();
            }
        }
        else
        {
            panelSkill.gameObject.SetActive(false);
        }

        gachaResultDescriptionLabel.text = p.item.translatedDescription();

        //hide/show stars
        for (int i = 0; i < 9; i++)
        {
            // Stars 0 to rarity minus 1 are shown and the rest hidden. All shown stars use the
            // single sprite that Rarity.GetRaritySprite names for the rarity, and an unknown name
            // keeps the image's current sprite. Example: rarity 4 shows stars 0 to 3.
            Image tempStar = gachaRaritySprites[i];

            if (i < p.rarity)
            {
                tempStar.gameObject.SetActive(true);

                string raritySprite = Rarity.GetRaritySprite(p.rarity);
                if (raritySprite != null)
                {
                    switch (raritySprite)
                    {
                        case "bronze_star":
                            tempStar.sprite = rarityBronzeStar;
                            break;
                        case "silver_star":
                            tempStar.sprite = raritySilverStar;
                            break;
                        case "gold_star":
                            tempStar.sprite = rarityGoldStar;
                            break;
                    }
                }

            }
            else
            {
                tempStar.gameObject.SetActive(false);
            }
        }

        crewGachaAvatarSpriteHolder.enabled = true;
        // Setting TeleportIn starts the avatar's entry animation; HideGachaPanel clears it so the
        // next reveal can trigger it again.
        crewGachaAvatarSpriteHolder.GetComponent<Animator>().SetBool("TeleportIn", true);

        gachaResultPanel.SetActive(true);

        yield return null;
    }

    /// <summary>
    /// Prepares a crew reveal: shows the crew FX base, hides the chest and removes FX children
    /// spawned by an earlier ShowCrewFXModel. Destroy takes effect at the end of the frame, so
    /// removing children while iterating the transform is allowed.
    /// </summary>
    void SetupCrewResultFX()
    {
        crewGachaBaseFXModelHolder.SetActive(true);
        itemGachaChestModelHolder.SetActive(false);
        //clean up gacha special fx model
        if (crewGachaSpecialFXModelHolder.transform.childCount > 0)
        {
            foreach (Transform child in crewGachaSpecialFXModelHolder.transform)
            {
                if (child.gameObject != crewGachaSpecialFXModelHolder)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Maps crew rarity to a vertical burst prefab from Resources: 1 and 2 add none, 3 a line
    /// burst, 4 lightning, 5 to 9 a sun burst, and any other value adds nothing.
    /// </summary>
    void ShowCrewFXModel(PlayerInventory p)
    {
        string path = "FX/gacha/crew_gacha_fx/";
        string prefabName = string.Empty;

        switch (p.rarity)
        {
            case 1: // common 
            case 2: 
                break;
            case 3: //uncommon - show line burst vertical FX
                prefabName = path + "fx_line_burst_vertical";
                break;
            case 4: //rare - show lightning burst vertical FX
                prefabName = path + "fx_lightning_burst_vertical";
                break;
            case 5: //ultra rare - show sun burst vertical FX
            case 6:
            case 7:
            case 8:
            case 9:
                prefabName = path + "fx_sun_burst_vertical";
                break;
            default:
                break;
        }

        if (prefabName != string.Empty)
        {
            // Resources.Load returns null for a missing path, and Instantiate then throws.
            // SetParent with worldPositionStays false keeps the prefab's local offsets relative to
            // the holder.
            GameObject prefab = Instantiate(Resources.Load(prefabName)) as GameObject;
            prefab.transform.SetParent(crewGachaSpecialFXModelHolder.transform, false);
        }
    }

    /// <summary>
    /// Prepares an item reveal. It runs after gachaID has been remapped, so a premium crate
    /// purchase selects the rare chest. FX spawned by the previous ShowItemFXModel are removed, and
    /// only the chosen chest is activated.
    /// </summary>
    void SetupItemResultFX()
    {
        itemGachaChestModelHolder.SetActive(true);
        crewGachaBaseFXModelHolder.SetActive(false);
        //clean up gacha base fx model
        if (itemGachaBaseFXModelHolder.transform.childCount > 0)
        {
            foreach (Transform child in itemGachaBaseFXModelHolder.transform)
            {
                if (child.gameObject != itemGachaBaseFXModelHolder)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }

        if (gachaID == GachaID.Item_Rare_Crate)
        {
            itemGachaFXModelSelected = itemGachaFXModelRare;
            if (itemGachaFXModelStandard != null) itemGachaFXModelStandard.SetActive(false);
        }
        else
        {
            itemGachaFXModelSelected = itemGachaFXModelStandard;
            if (itemGachaFXModelRare != null) itemGachaFXModelRare.SetActive(false);
        }

        if (itemGachaFXModelSelected != null)
        {
            itemGachaFXModelSelected.SetActive(true);

            //already setup the intial state of animation to begin in reverse for a closeup animation
            Animation itemGachaFXModelSelectedAnimation = itemGachaFXModelSelected.transform.GetComponent<Animation>();
            if (itemGachaFXModelSelectedAnimation != null)
            {
                // The clip is started and then set to play backward from time 0; ShowItemFXModel
                // later replays it forward from 0 when the result arrives.
                itemGachaFXModelSelectedAnimation.Play("open");
                itemGachaFXModelSelectedAnimation["open"].speed = -1;
                itemGachaFXModelSelectedAnimation["open"].time = 0;
            }
        }
    }

    /// <summary>
    /// Plays the chest-open reveal: enables the particle holder, plays the chest sound and adds a
    /// rarity prefab. The mapping matches the crew one except that rarity 2 gets the default burst.
    /// SetupItemResultFX must already have chosen a chest with an Animation component, since
    /// nothing here checks for null.
    /// </summary>
    void ShowItemFXModel(PlayerInventory p)
    {
        ShowItemFXParticleSystem();
        AudioManager.current.play_sfx("UI/sfx_ui_chest_get", false);
        string path = "FX/gacha/item_gacha_fx/";
        string prefabName = string.Empty;

        switch (p.rarity)
        {
            case 1: // common - default FX
                break;
            case 2: // uncommon - default FX
                prefabName = path + "fx_item_gacha_default";
                break;
            case 3: //rare - show line burst FX
                prefabName = path + "fx_line_burst";
                break;
            case 4: //ultra rare - show lightning burst FX
                prefabName = path + "fx_lightning_burst";
                break;
            case 5: //legendary - show sun burst FX
            case 6:
            case 7:
            case 8:
            case 9:
                prefabName = path + "fx_sun_burst";
                break;
            default:
                break;
        }

        if (prefabName != string.Empty)
        {
            GameObject prefab = Instantiate(Resources.Load(prefabName)) as GameObject;
            prefab.transform.SetParent(itemGachaBaseFXModelHolder.transform, false);

        }

        //play default open animation
        Animation itemGachaFXModelSelectedAnimation = itemGachaFXModelSelected.transform.GetComponent<Animation>();
        // StopAll stops any other clip. Time is reset after Play so the clip restarts from its
        // first frame even after the reverse setup.
        itemGachaFXModelSelectedAnimation.Play("open", PlayMode.StopAll);
        itemGachaFXModelSelectedAnimation["open"].time = 0;
        itemGachaFXModelSelectedAnimation["open"].speed = 1;
    }
    
    void ShowItemFXParticleSystem()
    {
        itemGachaBaseFXModelHolder.SetActive(true);
    }

    void HideItemFXParticleSystem()
    {
        itemGachaBaseFXModelHolder.SetActive(false);
    }

    /// <summary>
    /// Fills the result panel for an item with its name, description, up to three stats at the
    /// rarity's maximum level and the stars, and switches the view from the crew avatar to the item
    /// image holder.
    /// </summary>
    public void SetItemGachaDetails(PlayerInventory p)
    {
        //item gacha details
        ResetGachaItemDetails();
        
        gachaResultNameLabel.text = p.item.translatedName();
        gachaResultDescriptionLabel.text = p.item.translatedDescription();

        Dictionary<string, string> details = p.GetStats(overrideLevel: Rarity.GetMaxLevel(p.rarity));
        int statCounter = 1;
        foreach (KeyValuePair<string, string> kv in details)
        {
            // Limit details to 3 stats, skipping empty and zero values
            if (kv.Value == string.Empty || kv.Value == "0" || kv.Value == "+0" || kv.Value == "0%" || kv.Value == "0 %" || statCounter > 3)
            {
                continue;
            }

            switch (statCounter)
            {
                case 1:
                    stat1Panel.SetActive(true);
                    stat1NameText.text = Utils.translatedItemStatName(kv.Key);
                    stat1ValueText.text = kv.Value.ToString();
                    break;
                case 2:
                    stat2Panel.SetActive(true);
                    stat2NameText.text = Utils.translatedItemStatName(kv.Key);
                    stat2ValueText.text = kv.Value.ToString();
                    break;
                case 3:
                    stat3Panel.SetActive(true);
                    stat3NameText.text = Utils.translatedItemStatName(kv.Key);
                    stat3ValueText.text = kv.Value.ToString();
                    break;
            }
            
            statCounter++;
        }

        gachaResultItemDetailsPanel.SetActive(true);
        gachaResultBGImageCanvas.SetActive(true);
        gachaItemResultTextureSpriteHolder.SetActive(true);
        crewGachaAvatarSpriteHolder.gameObject.SetActive(false);

        //hide/show stars
        for (int i = 0; i < 9; i++)
        {
            Image tempStar = gachaRaritySprites[i];

            if (i < p.rarity)
            {
                tempStar.gameObject.SetActive(true);

                string raritySprite = Rarity.GetRaritySprite(p.rarity);
                if (raritySprite != null)
                {
                    switch (raritySprite)
                    {
                        case "bronze_star":
                            tempStar.sprite = rarityBronzeStar;
                            break;
                        case "silver_star":
                            tempStar.sprite = raritySilverStar;
                            break;
                        case "gold_star":
                            tempStar.sprite = rarityGoldStar;
                            break;
                    }
                }
            }
            else
            {
                tempStar.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Coroutine for an item reveal. Details and FX come first so the chest opens while the icon
    /// loads, then the loaded texture is also turned into a Sprite for gachaItemResultImage.
    /// </summary>
    public IEnumerator ShowItemGachaPanel(PlayerInventory p)
    {
        gachaResultPanel.SetActive(true);
        
        string iconName = p.item.iconName;
        SetItemGachaDetails(p);
        ShowItemFXModel(p);

        yield return StartCoroutine(Utils.SetTextureAssetBundle(iconName, gachaItemResultTextureSprite, Utils.TextureType.Equipment, bAnimateTextureChange: true));

        // The loaded texture must be a Texture2D. The sprite covers the whole texture, with its
        // pivot at the bottom-left corner and 1 pixel per unit.
        Texture2D tex = gachaItemResultTextureSprite.texture as Texture2D;
        Rect rec = new Rect(0, 0, tex.width, tex.height);
        gachaItemResultImage.sprite = Sprite.Create(tex, rec, new Vector2(0.0f, 0.0f), 1f);

        yield return null;
    }

    public void GachaResultsContinue()
    {
        //if the slide-in animations are still playing, skip them to their end; otherwise close the result
        AnimatorStateInfo animatorStateInfo = gachaResultItemDetailsAnimator.GetCurrentAnimatorStateInfo(layerIndex: 0);
        bool bAnimationsFinished = false;

        // A normalizedTime of 1 or more means the current state has played through once. The
        // details and bottom panels must both be done, plus the crew or item animator that matches
        // gachaType.
        if (animatorStateInfo.normalizedTime >= 1.0f)
        {
            animatorStateInfo = gachaResultBottomPanelAnimator.GetCurrentAnimatorStateInfo(layerIndex: 0);
            if (animatorStateInfo.normalizedTime >= 1.0f)
            {
                bAnimationsFinished = true;

                if (gachaType == GachaController.GachaType.Crew)
                {
                    animatorStateInfo = gachaResultCrewAnimator.GetCurrentAnimatorStateInfo(layerIndex: 0);
                    if (animatorStateInfo.normalizedTime < 1.0f)
                    {
                        bAnimationsFinished = false;
                    }
                }
                else if (gachaType == GachaController.GachaType.Item)
                {
                    animatorStateInfo = gachaResultItemAnimator.GetCurrentAnimatorStateInfo(layerIndex: 0);
                    if (animatorStateInfo.normalizedTime < 1.0f)
                    {
                        bAnimationsFinished = false;
                    }
                }
            }
        }

        if (bAnimationsFinished == false)
        {
            // Playing each state at normalized time 1 on layer 0 jumps it to its last frame. Both
            // the crew and the item animator are jumped regardless of gachaType.
            gachaResultItemDetailsAnimator.Play("DetailsPanelSlideInAnimation", 0, 1f);
            gachaResultBottomPanelAnimator.Play("BottomPanelSlideInAnimation", 0, 1f);

            gachaResultCrewAnimator.Play("CrewGachaInAnimation", 0, 1f);
            gachaResultItemAnimator.Play("ItemHolderAppearAnimation", 0, 1f);

            return;
        }

        // Reached only on a tap after every checked animation has finished.
        AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);
        HideGachaPanel();
    }

    /// <summary>
    /// Leaves the gacha screen: closes any result, restores all resource displays and closes the
    /// submenu with its sound.
    /// </summary>
    public void HideMainPanel()
    {
        //Hide all gacha stuff
        HideGachaPanel();
        ResourcesPanel.current.ShowAllResources();
        MainMenuController.current.CloseSubMenu(playSFX: true);
    }

    /// <summary>
    /// Ends a reveal: hides the result UI and FX holders, resets the crew avatar, shows the buy
    /// panel that OpenGachaResult hid and tells the main menu the result is gone. It is also the
    /// path taken on an error reply.
    /// </summary>
    public void HideGachaPanel()
    {
        gachaResultPanel.SetActive(false);
        crewGachaBaseFXModelHolder.SetActive(false);
        itemGachaChestModelHolder.SetActive(false);
        gachaResultBGImageCanvas.SetActive(false);

        HideItemFXParticleSystem();

        if (gachaType == GachaController.GachaType.Crew)
        {
            // Unity's overloaded bool check skips the reset when the avatar object has been
            // destroyed.
            if (crewGachaAvatarSpriteHolder)
            {
                crewGachaAvatarSpriteHolder.GetComponent<Animator>().SetBool("TeleportIn", false);
                crewGachaAvatarSpriteHolder.gameObject.SetActive(false);
            }
        }
        else
        {
            HideItemFXParticleSystem();
        }

        buyPanel.SetActive(true);

        MainMenuController.current.HideGachaResult();
    }

    /// <summary>
    /// Header and button labels that UpdateUITranslations fills.
    /// </summary>
    public Text txtTitle = null;
    public Text txtCrewReserve = null;
    public Text txtStorage = null;
    public Text txtBack = null;

    public Text txtCrewHirePremiumButton = null;
    public Text txtCrewUsePremiumButton = null;
    public Text txtCrewUseNormalButton = null;
    public Text txtPartBuyPremiumButton = null;
    public Text txtPartUsePremiumButton = null;
    public Text txtPartUseNormalButton = null;

    /// <summary>
    /// Sets header and button texts from the localization tables; called from Start. An exception,
    /// such as one from an unassigned label, is logged as a warning, and every assignment after the
    /// failing one is skipped.
    /// </summary>
    public void UpdateUITranslations()
    {
        try
        {
            txtTitle.text = LocalizationPackage.Language.Get("SHOPS", "General");
            txtCrewReserve.text = LocalizationPackage.Language.Get("CREW_RESERVES", "General");
            txtStorage.text = LocalizationPackage.Language.Get("Storage", "General");
            txtBack.text = LocalizationPackage.Language.Get("BACK", "General");

            txtCrewHirePremiumButton.text = LocalizationPackage.Language.Get("HIRE", "General");
            txtCrewUsePremiumButton.text = LocalizationPackage.Language.Get("USE", "General");
            txtCrewUseNormalButton.text = LocalizationPackage.Language.Get("USE", "General");
            txtPartBuyPremiumButton.text = LocalizationPackage.Language.Get("BUY", "General");
            txtPartUsePremiumButton.text = LocalizationPackage.Language.Get("USE", "General");
            txtPartUseNormalButton.text = LocalizationPackage.Language.Get("USE", "General");
        }
        catch(Exception e)
        {
            Debug.LogWarning(e);
        }
    }
}

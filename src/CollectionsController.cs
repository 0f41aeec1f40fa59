/*
 * Shows a paged grid of collectible crew and part items, drawing each one as revealed or locked
 * depending on whether the player has unlocked it. On the first ShowTab, InitOnce fills the frames
 * with loading text, splits the Item config into crew and parts lists sorted by translated name,
 * works out page counts and asks the server for the unlock list. The reply fills itemUnlockResult
 * and the unlock counts, then PopulateFrames and UpdatePageNumbers draw the page. Later tab
 * switches and page buttons reuse the cached lists and unlock data, and both collections share the
 * same frames and the single page index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class CollectionsController : MonoBehaviour {
    public enum CollectionType
    {
        Crew,
        Item
    }
    /// <summary>
    /// Holds the last instance to run Awake; CollectionTabButton and ObjectivesController reach
    /// this controller through it.
    /// </summary>
    public static CollectionsController current;
    public CollectionType type = CollectionType.Crew;
    public int page = 0;
    public Text titleText;
    public Text pageText;
    public CollectionFrame[] frames;
    public Toggle crewToggle;
    public Sprite rarityStarBronze;
    public Sprite rarityStarSilver;
    public Sprite rarityStarGold;
    public Sprite rarityFrameBlank;
    public Sprite rarityFrameBronze;
    public Sprite rarityFrameSilver;
    public Sprite rarityFrameGold;

    /// <summary>
    /// InitOnce sets this before the server reply arrives, so a second ShowTab call sends no
    /// further request.
    /// </summary>
    bool initOnceFlag;
    private int maxCrewPage;
    private int maxPartsPage;
    private List<Item> crewOrdered;
    private List<Item> partsOrdered;
    private int unlockedCrew;
    private int unlockedParts;
    /// <summary>
    /// Keyed by item id, and a key being present is what marks an item as unlocked in
    /// PopulateFrames; it stays empty until a server reply is parsed.
    /// </summary>
    private Dictionary<int, PlayerItemUnlock> itemUnlockResult;
    /// <summary>
    /// Static, so every instance shares the config table that InitOnce reads.
    /// </summary>
    private static Hashtable confItem;

    void Awake()
    {
        current = this;
        initOnceFlag = false;
        itemUnlockResult = new Dictionary<int, PlayerItemUnlock>();

    }

    /// <summary>
    /// Runs only on the first ShowTab and returns without drawing any item, so the loading
    /// placeholders stay until CheckProgressResult calls PopulateFrames.
    /// </summary>
    void InitOnce()
    {
        //default blank 
        for (int i = 0; i < frames.Length; i++)
        {
            frames[i].numberText.text = string.Empty;
            frames[i].nameText.text =  LocalizationPackage.Language.Get("LOADING", "General");
            frames[i].rarityStarsHolder.SetActive(false);
            frames[i].itemImage.color = Color.black;
        }
        pageText.text = "-";
        titleText.text = "-";

        initOnceFlag = true;

        //get crew data ordered
        confItem = GameState.configs["Item"] as Hashtable;
        crewOrdered = new List<Item>();
        partsOrdered = new List<Item>();
        foreach (DictionaryEntry entry in confItem)
        {
            Item item = entry.Value as Item;
            //skip invalid item
            if (!item.canEquip) continue;
            if (item.description == "Template") continue;
            if (item.type > 5) continue;
            if (item.type == (int)Item.Type.Crew)
            {
                crewOrdered.Add(item);
                continue;
            }
          
            // Every remaining item that is not crew goes to the parts list.
            if (item.type != (int)Item.Type.Crew)
            {
                partsOrdered.Add(item);
                continue;
            }
        }

        // Because the lists are sorted by translated name, the order, and so each item's shown
        // number, follows the current language.
        crewOrdered = crewOrdered.OrderBy(o => o.translatedName()).ToList();
        partsOrdered = partsOrdered.OrderBy(o => o.translatedName()).ToList();

        // Example: 25 crew items and 12 frames give ceil(25 / 12) = 3 pages, while an empty list
        // gives 0 pages.
        maxCrewPage = Mathf.CeilToInt((float)crewOrdered.Count / (float)frames.Length);
        maxPartsPage = Mathf.CeilToInt((float)partsOrdered.Count / (float)frames.Length);

        CheckProgress();
        
    }

    /// <summary>
    /// Before initialisation the Crew tab is shown explicitly, which runs InitOnce; after that,
    /// this method only switches the toggle on.
    /// </summary>
    public void SelectDefaultTab()
    {
        crewToggle.isOn = true;

        if (!initOnceFlag)
            ShowTab(CollectionType.Crew);
    }

    /// <summary>
    /// The first call only records the type and starts InitOnce, and the tab is drawn when the
    /// server reply arrives, using whatever type is set at that moment; later calls go back to page
    /// 0.
    /// </summary>
    public void ShowTab(CollectionType type)
    {
        this.type = type;

        if (!initOnceFlag) {
            InitOnce ();
            return;
        }
        page = 0;
        PopulateFrames();
        UpdatePageNumbers();
    }

    /// <summary>
    /// Puts every frame into the blank state before a page is drawn, so nothing from the previous
    /// page stays on screen.
    /// </summary>
    private void ResetFrames()
    {
        //default blank 
        for (int i = 0; i < frames.Length; i++)
        {
            frames[i].itemImage.color = Color.black;
            frames[i].itemUnlock = null;
            frames[i].lockImage.SetActive(false);
            frames[i].nameText.text = "-";
            frames[i].SetRarityStars();
            frames[i].SetRarityFrame();
        }
    }

    public void PopulateFrames()
    {
        ResetFrames();

        // Frames are still reset while the object is inactive, but no title is set and no icon
        // download is started.
        if (!gameObject.activeInHierarchy) return;
        Utils.ResetIconTextureDownloadingQueue();

        List<Item> itemToShow;
        if (type == CollectionType.Crew)
        {
            itemToShow = crewOrdered;
            titleText.text = LocalizationPackage.Language.Get("COLLECTED", "Objectives") + ": " + unlockedCrew + " / " + crewOrdered.Count;
        }
        else
        {
            itemToShow = partsOrdered;
            titleText.text = LocalizationPackage.Language.Get("COLLECTED", "Objectives") + ": " + unlockedParts + " / " + partsOrdered.Count;
        }

        // Example: page 2 with 12 frames starts at item index 24, so the first frame shows number
        // 25.
        int startFrameId = page * frames.Length;

        for (int a = 0; a < frames.Length; a++)
        {
            int itemIndex = startFrameId + a;

            // Past the end of the list a frame is blanked and its image hidden; this happens on a
            // last page the items do not fill.
            if (itemIndex >= itemToShow.Count)
            {
                frames[a].numberText.text = string.Empty;
                frames[a].itemImage.gameObject.SetActive(false);
                frames[a].itemImage.color = Color.black;
                frames[a].itemUnlock = null;
                frames[a].lockImage.SetActive(false);
                frames[a].nameText.text = "-";
            }
            else
            {
                frames[a].itemImage.gameObject.SetActive(true);
                //unlocked
                if (itemUnlockResult.ContainsKey(itemToShow[itemIndex].id))
                {
                    frames[a].itemImage.color = Color.white;
                    frames[a].itemUnlock = itemUnlockResult[itemToShow[itemIndex].id];
                    frames[a].lockImage.SetActive(false);
                    frames[a].nameText.text = itemToShow[itemIndex].translatedName();
                }
                //locked
                else
                {
                    frames[a].itemImage.color = Color.black;
                    frames[a].itemUnlock = null;
                    frames[a].lockImage.SetActive(true);
                    frames[a].nameText.text = "???";
                }
                // The item is set on the frame before SetRarityStars and SetRarityFrame are called
                // for it.
                frames[a].item = itemToShow[itemIndex];

                frames[a].SetRarityStars();
                frames[a].SetRarityFrame();

                frames[a].numberText.text = (itemIndex+1) + string.Empty;

                // Crew icons load from a 'Thumb/' path with the crew texture type, while every
                // other item loads by icon name alone as equipment.
                if (itemToShow[itemIndex].type == (int)Item.Type.Crew)
                {
                    StartCoroutine(Utils.SetTextureAssetBundle("Thumb/" + itemToShow[itemIndex].iconName, frames[a].itemImage, Utils.TextureType.Crew, true, false)); //true to queue download
                }
                    
                else //normal part
                {
                    StartCoroutine(Utils.SetTextureAssetBundle(itemToShow[itemIndex].iconName, frames[a].itemImage, Utils.TextureType.Equipment, true, false)); //true to queue download
                }
                
            }
        }
    }

    /// <summary>
    /// Wraps to the first page after the last: with 3 pages, page 2 becomes 3, which is not below
    /// 3, so it resets to 0.
    /// </summary>
    void NextPage()
    {
        page++;
        int maxPage =0;
        if (type == CollectionType.Crew)
        {
            maxPage = maxCrewPage;
        }
        else
        {
            maxPage = maxPartsPage;
        }
        if (page >= maxPage)
        {
            page = 0;
        }

        UpdatePageNumbers();
        PopulateFrames();
    }

    /// <summary>
    /// Wraps from the first page to the last: with 3 pages, page 0 becomes -1 and is set to 2.
    /// </summary>
    void PreviousPage()
    {
        page--;

        int maxPage = 0;
        if (type == CollectionType.Crew)
        {
            maxPage = maxCrewPage;
        }
        else
        {
            maxPage = maxPartsPage;
        }

        if (page < 0)
        {
            page = maxPage-1;
        }

        UpdatePageNumbers();
        PopulateFrames();
    }

    public void NextPageButtonClick()
    {
        NextPage();
    }

    public void PreviousPageButtonClick()
    {
        PreviousPage();
    }

    void UpdatePageNumbers()
    {
        int maxPage = 0;
        if (type == CollectionType.Crew)
        {
            maxPage = maxCrewPage;
        }
        else
        {
            maxPage = maxPartsPage;
        }
        // Shown one-based, so page index 0 of 3 reads '1 / 3'.
        pageText.text = (page+1) + " / " + maxPage;
    }

    #region ITEM COLLECTION UNLOCK

    /// <summary>
    /// Posts the session token; the reply is handled in the subscription, and a failure goes to
    /// BgServer.ErrorResponse with a message.
    /// </summary>
    private void CheckProgress()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        
        BgServer.CreatePost("player/item_unlock/get", form).Subscribe(
            x => {
                CheckProgressResult(x);
            },
            ex => BgServer.ErrorResponse(ex, "Error Checking Collections Progress"));
    }

    private void CheckProgressResult(string result)
    {
        JSONNode N = BgServer.HasError(result);
        // A reply without Status equal to '1', or without an unlock array, leaves the previous
        // unlock data and counts in place.
        if (N["Status"] == null || N["Status"].Value != "1") return;

        if (N["PlayerItemUnlockResult"] == null) return;

        unlockedCrew = 0;
        unlockedParts = 0;
        // The counts and the dictionary are rebuilt from scratch, so a repeated reply does not add
        // to them.
        itemUnlockResult = new Dictionary<int, PlayerItemUnlock>();

        for (int i=0; i<N["PlayerItemUnlockResult"].Count; i++)
        {
            PlayerItemUnlock itemUnlock = new PlayerItemUnlock();
            itemUnlock.itemId = N["PlayerItemUnlockResult"][i]["Id"].AsInt;
            itemUnlock.rarity = N["PlayerItemUnlockResult"][i]["Rarity"].AsInt;

            //dictionary contains item unlock rarity
            itemUnlockResult.Add(itemUnlock.itemId, itemUnlock);

            //check unlock crew / parts for display purpose
            if (confItem.ContainsKey(itemUnlock.itemId))
            {
                Item item = confItem[itemUnlock.itemId] as Item;

                if (item.type == (int)Item.Type.Crew)
                {
                    unlockedCrew++;
                }
                else if (Constants.ITEM_PARTS_TYPES.Contains(item.type))
                {
                    unlockedParts++;
                }
            }

        }

        // Draws the current tab and page now that unlock data exists.
        PopulateFrames();
        UpdatePageNumbers();
    }

    #endregion
}

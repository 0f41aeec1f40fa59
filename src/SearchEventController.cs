/*
 * Runs the single search event on the explore map. It takes the first entry of
 * GameState.me.searchEvents and shows it on a marker with a countdown. It opens a panel that
 * offers to spend fuel on a search. A search posts the event id to the server while a 1.5 second
 * tween fills a progress bar. The reply adds loot, deducts fuel and may swap in a new event.
 * thisEvent, searchEventButton and searchEventMarkerComponent are set by Start and reused by every
 * later step.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;

public class SearchEventController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. Markers reach the panel through it, so the most recently woken controller
	/// receives their clicks.
	/// </summary>
	public static SearchEventController current;
	
	public GameObject		searchEventPanel;
	public Button[] 		searchEventMarkerButtonsList;
	private Button 			searchEventButton;
	public Text				titleText;
	public Button			startSearchButton;
	public Button 			closeButton;
	public RawImage			searchImage;
	
	public GameObject		descriptionPanel;
	public GameObject		searchPanel;
	public GameObject		resultsPanel;
	public Text				descriptionText;
	
	public Image			progressBarImage;

	public Text				progressText;

	public GameObject		resultsLootItemHolder;
	public RawImage			resultsLootItemRawImage;
	public Image			resultsResourceLootImage;
	public Text				resultsQuantity;
	
	public Sprite			icoCredits;
	public Sprite			icoMineral;
	public Sprite			icoUnobtanium;
	
	private Hashtable 		configSearchEvent;
	private SearchEvent 	thisEvent;
	/// <summary>
	/// Becomes true only when the server answers, and it gates the results page.
	/// </summary>
	private bool			searchCompleted;
	
	private float			nextUpdateTime;
	
	private SearchEventMarker 	searchEventMarkerComponent;

	public Text txtSearching;
	public Text txtSearchTeamFound;
	public Text txtSearchYesButton;
	public Text txtSearchNoButton;

	private void Awake()
	{
		current = this;
		titleText.text = string.Empty;
		descriptionText.text = string.Empty;
		searchEventPanel.SetActive(false);
	}

	private void HideAllMarkers()
	{
		for (int i = 0; i < searchEventMarkerButtonsList.Length; i++)
		{
			searchEventMarkerButtonsList [i].gameObject.SetActive(false);
		}
	}

	private void ShowMarker(int cellId)
	{
		HideAllMarkers();

		// The first button in the list serves as the marker. Its SearchEventMarker component is
		// cached for the timer updates.
		searchEventButton = searchEventMarkerButtonsList [0];
		searchEventMarkerComponent = searchEventButton.GetComponent<SearchEventMarker>();

		searchEventButton.gameObject.SetActive (true);
	}

	// Use this for initialization
	private void Start ()
	{
		HideAllMarkers ();

		// With no events every marker stays hidden and thisEvent stays null. Otherwise only the
		// first event is shown.
		if (GameState.me.searchEvents == null || GameState.me.searchEvents.Count <= 0) 
			return;
		else
		{
			thisEvent = GameState.me.searchEvents [0].searchEvent;
			ShowMarker(GameState.me.searchEvents[0].cellId);
			UpdateSearchMarkerTimer();

			UpdateUITranslations();
		}
	}

	private void UpdateSearchMarkerTimer()
	{
		var startHoldDate = GameState.me.searchEvents[0].startTime;
		searchEventMarkerComponent.timerText.text = DateUtils.ConvertDateTimeToCountdownTime(startHoldDate);

		// A countdown of 00:00:00 is blanked, and a blank timer means the event is available: its
		// real name shows and the button becomes clickable. While it counts down, the name reads
		// ??? and clicks are off.
		if(searchEventMarkerComponent.timerText.text == "00:00:00")
		{
			searchEventMarkerComponent.timerText.text = string.Empty;
		}
		
		if(searchEventMarkerComponent.timerText.text == string.Empty)
		{
			searchEventMarkerComponent.nameText.text = thisEvent.translatedName();
			searchEventButton.enabled = true;
		}
		else
		{
			searchEventMarkerComponent.nameText.text = "???";
			searchEventButton.enabled = false;
		}
	}
	
	private void Update()
	{
		if(Time.time >= this.nextUpdateTime)
		{
			if(this.searchEventMarkerComponent != null)
			{
				// Refreshing stops once the timer is blank or zero, and resumes only if a new
				// event sets a running countdown.
				if(searchEventMarkerComponent.timerText.text == "00:00:00" ||
				    searchEventMarkerComponent.timerText.text == string.Empty)
				{
					return;
				}
				
				// The target starts at zero and grows by one per refresh, not from Time.time, so
				// after a gap the refresh runs every frame until the target catches up.
				this.nextUpdateTime = this.nextUpdateTime + 1;
				this.UpdateSearchMarkerTimer();
			}
		}
	}

	private void TestMode()
	{
		searchEventPanel.SetActive(true);
	}
	
	public void ShowSearchEventPanel()
	{		
		// no one wants to do this during the tutorial...
		if (GameState.me.tutorial == 6)
			return;
		
		searchEventPanel.SetActive(true);
		descriptionPanel.SetActive(true);
		searchPanel.SetActive(false);
		resultsPanel.SetActive(false);
		startSearchButton.gameObject.SetActive(true);
		closeButton.gameObject.SetActive(true);
		
		titleText.text = thisEvent.translatedName();

		// The fuel cost and fuel word are coloured cyan and the event name lime. They fill the
		// three placeholders of USE_X_TO_SEARCH in that order, and a question mark is appended.
		var searchSystemMessage = string.Format(
            LocalizationPackage.Language.Get("USE_X_TO_SEARCH", "Stages"),
            "<color=cyan>" + thisEvent.fuel_cost + "</color>",
            "<color=cyan>" + LocalizationPackage.Language.Get("Fuel", "General", "Fuel") +"</color>",
            "<color=lime>" + thisEvent.translatedName() + "</color>") + "?";

		descriptionText.text = searchSystemMessage;
		
		// The image loads from the events asset bundle path in a coroutine, so it can appear after
		// the panel.
		StartCoroutine(Utils.SetTextureAssetBundle("events/"+thisEvent.image, searchImage, Utils.TextureType.Standard, true, false));
	}
	
	public void StartSearchButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		StartSearch();
	}

	private void StartSearch()
	{
		descriptionPanel.SetActive(false);
		searchPanel.SetActive(true);
		resultsPanel.SetActive(false);
		progressBarImage.fillAmount = 0;
		progressText.text = "0%";
		// Both buttons stay hidden until a result arrives, so a search cannot be restarted or
		// closed midway.
		startSearchButton.gameObject.SetActive(false);
		closeButton.gameObject.SetActive(false);
		
		searchCompleted = false;
		
		// The request goes out before the tween starts, so the reply and the animation run side by
		// side.
		SearchSubmit();
		 
		// iTween calls SearchTweenUpdate and SearchTweenComplete by name on this object, so
		// renaming either breaks the progress bar.
		iTween.ValueTo(gameObject, iTween.Hash("from",0f,"to",1f, "time", 1.5f, "ignoretimescale", true, "delay", 0, "easeType",iTween.EaseType.easeInOutCubic, "onupdate","SearchTweenUpdate", "onupdatetarget",gameObject,"oncomplete","SearchTweenComplete")); 
	}
	
	private void SearchTweenUpdate(float val)
	{
		progressBarImage.fillAmount = val;
		// The value runs from 0 to 1. For example, 0.456 fills the bar to 0.456 and reads 46%.
		progressText.text = Mathf.RoundToInt(val*100) + "%";
	}
	
	private void SearchTweenComplete()
	{
		// Both the tween's end and the reply handler call this. The results page opens on
		// whichever call finds searchCompleted set.
		if(searchCompleted)
		{
			searchPanel.SetActive(false);
			resultsPanel.SetActive(true);
			closeButton.gameObject.SetActive(true);
		}
	}
	
	private void SearchSubmit()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("searchEventId", thisEvent.id.ToString());
		
		BgServer.CreatePost("explore/search_event", form)
			.Subscribe(
				x => SearchCompleteResult(x),
				ex => {
					// A failed request reports the error and closes the panel without deducting
					// fuel.
					BgServer.ErrorResponse(ex, "Error Start Search Event");
					CloseSearchEventPanel();
				});
	}
	
	private void SearchCompleteResult(string res)
	{
		// The results page opens before the reply is checked, and an error reply then closes the
		// whole panel.
		searchCompleted = true;
		SearchTweenComplete();
		
		JSONNode json = BgServer.HasError(res, true);
		if (json == null) 
		{
			CloseSearchEventPanel();
			return;
		}
		
		// deal with item loot
		if (json["Loot"] != null)
			DisplayItemLoot(json["Loot"]);
		
		// deal with resource loot
		if (json["ResourceLoot"] != null)
			DisplayResourceLoot(json["ResourceLoot"]);

        // Fuel is deducted locally only after a valid reply, using the event's own cost.
        GameState.me.RemoveExploreEnergy(thisEvent.fuel_cost);

        if (CombinedExploreController.current)
            CombinedExploreController.current.UpdateFuelPanels();            
		
		if(json["RegenStarted"] != null)
			GameState.me.regenStarted = json["RegenStarted"].AsLong;
		
		// set the new PlayerSearchEvent & cellId if we got one back
		if(json["NewPlayerSearchEvent"] != null)
		{
			// The new event replaces slot zero and becomes thisEvent, and the marker and countdown
			// restart for it.
			GameState.me.searchEvents[0].init(json["NewPlayerSearchEvent"]);
			thisEvent = GameState.me.searchEvents [0].searchEvent;
			ShowMarker(GameState.me.searchEvents[0].cellId);
			UpdateSearchMarkerTimer();
		}
	}
	
	private void DisplayItemLoot(JSONNode theLoot)
	{
		if (GameState.me == null)
			return;
		
		PlayerInventory item = new PlayerInventory();
		item.initInventory(theLoot);
		GameState.me.inventory.Add(item.id, item);
		
		// If a reply carries both kinds of loot, DisplayResourceLoot runs second and hides this
		// holder again, though the item stays in the inventory.
		resultsResourceLootImage.gameObject.SetActive(false);
		resultsLootItemHolder.SetActive(true);

		StartCoroutine(Utils.SetTextureAssetBundle(item.item.iconNameThumb, resultsLootItemRawImage, item.item.textureType, true, false));
		EquipmentNewGUIIcon treasureIcon = resultsLootItemHolder.GetComponent<EquipmentNewGUIIcon>();
		
		// Only crew and part items show rarity stars. Every other item shows zero.
		if(item.item.type == (int)Item.Type.Crew || Constants.ITEM_PARTS_TYPES.Contains(item.item.type))
		{
			treasureIcon.SetRarityStars(item.rarity);
		}
		else
			treasureIcon.SetRarityStars(0);
		
		resultsQuantity.text = item.item.translatedName();
	}
	
	private void DisplayResourceLoot(JSONNode resourceLoot)
	{
		// Resource loot missing either Qty or Type is ignored.
		if(resourceLoot["Qty"] == null || resourceLoot["Type"] == null)
			return;
		
		resultsResourceLootImage.gameObject.SetActive(true);
		resultsLootItemHolder.SetActive(false);
		
		int num = resourceLoot["Qty"].AsInt;
		string type = resourceLoot["Type"].Value;
		// For example, Qty 50 with Type Credit adds 50 credits, refreshes the display if one
		// exists and shows x 50. An unlisted type changes no balance and keeps the previous
		// sprite, but it still shows the quantity.
		switch(type)
		{
			case("Unobtainium"):
			{
				resultsResourceLootImage.sprite = icoUnobtanium;
				GameState.me.unobtanium += num;
				if(ResourcesPanel.current != null)
					ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
				break;
			}
			case("Credit"):
			{
				resultsResourceLootImage.sprite = icoCredits;
				GameState.me.credits += num;
				if(ResourcesPanel.current != null)
					ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
				break;
			}
			case("Mineral"):
			{
				resultsResourceLootImage.sprite = icoMineral;
				GameState.me.mineral += num;
				if(ResourcesPanel.current != null)
					ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
				break;
			}
		}
		resultsQuantity.text = "x "+num.ToString();
	}

	// close the search panel
	public void CloseButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		CloseSearchEventPanel();
	}
	
	private void CloseSearchEventPanel()
	{
		searchEventPanel.SetActive(false);
	}

	public void UpdateUITranslations()
	{
		// A failure while filling the labels is logged as a warning instead of escaping into
		// Start.
		try
		{
			this.txtSearching.text = LocalizationPackage.Language.Get("SEARCHING", "Stages") + "...";
            this.txtSearchTeamFound.text = LocalizationPackage.Language.Get("YOUR_TEAM_FOUND", "Stages");
            this.txtSearchYesButton.text = (LocalizationPackage.Language.Get("YES", "General")).ToUpper();
            this.txtSearchNoButton.text = (LocalizationPackage.Language.Get("CLOSE", "General")).ToUpper();
		}
		catch(System.Exception e)
		{
			Debug.LogWarning(e);
		}
	}
}

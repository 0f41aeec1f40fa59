/*
 * Runs the combined exploration map scene. It fills NPC stage, bounty (PvP) and campaign node
 * markers from GameState and CombatState data, shows the player's profile and fuel, and turns a
 * marker tap into a battle request. A tap goes through SelectMarker, which fills the target panel
 * and opens fleet management through ShowFleetManage. ConfirmAttack applies a once-a-day
 * excess-resource warning and an optional threat warning, then MoveShipToMarker animates the
 * flagship with iTween; the tween's completion callbacks reach FlagshipReachedMarker, which calls
 * InitiateExplore or InitiatePVP to post the fleet, and their reply handlers spend fuel, set
 * CombatState and load the combat scene. The selected marker, stage and matchup fields, plus the
 * isFlagshipMoving and isLoading flags, carry state between these steps, and Start must fetch the
 * fleet panel component before any of them runs.
 */
#pragma warning disable 414, 168

using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LocalizationPackage;
using PixelCrushers.DialogueSystem;
using SimpleJSON;
using UniRx;

public class CombinedExploreController : MonoBehaviour {
	/// <summary>
	/// Set in Awake to the newest instance, so other scripts in the scene can call back into this
	/// controller, for example RefreshPVPMatchesDone.
	/// </summary>
	public static CombinedExploreController current;
	
	public bool pvpListRefreshCalled = false;
	
	// UI Variables
	
	public GameObject topPanel;
	/// <summary>
	/// Fixed NPC stage slots. The slot index also picks the level requirement in
	/// RandomizeNPCMarkers, and slot 0 is the one highlighted for the next stage and the only one
	/// tutorial step 6 accepts.
	/// </summary>
	public CombinedExploreMarker[] npcMarkers;
	/// <summary>
	/// PvP slots filled in CombatState.matchups order; slots past the end of that list are hidden.
	/// </summary>
	public CombinedExploreMarker[] bountyMarkers;
	public CombinedExploreMarker[] clanMarkers;
	
	public GameObject spaceSceneHolder;
	public SU_SpaceSceneCamera spaceCamera;
	/// <summary>
	/// Hidden while the scene loads and while a battle request is pending; PreloadElements and
	/// RefreshPVPMatchesDone show them again.
	/// </summary>
	public GameObject[] mainCanvases;
	
	//Explore Data
	public Text fuelLabel;
	public Text fuelTimeLabel;
	public Image progressFuelBar;
	
	public Text bountyFuelLabel;
	public Text bountyFuelTimeLabel;
	public Image progressFuelBarPvp;
	
	public CanvasGroup targetPanelCanvasGroup;
	public GameObject resetBountyTargetsPanel;
	public Text resetBountyTargetsCostText;
	public Animator targetPanelAnimator;
	public Image targetPanelAttackBountyImage;
	public Image targetPanelAttackFuelImage;
	
	public ScrollRect mapScrollRect;
	/// <summary>
	/// Normalized scroll position captured in Awake; PanMap measures the camera yaw from the offset
	/// against this value.
	/// </summary>
	private Vector2 originalMapPosition;
	private Vector3 originalMapRotation;
	
	public Toggle autoCombatToggle;
	public Toggle threatLevelWarningToggle;
	
	public Text nameLabel;
	public Text levelLabel;
	public Text expLabel;
	public Slider expBarSlider;
	public Text infamyLabel;
	public Text threatLabel;
	public RawImage playerImage;
	
	public Text markerNameLabel;
	public Text markerGuildNameLabel;
	
	public GameObject markerRightPanel;
	public Text markerRightTextLabel;
	public Text markerRightTextValueLabel;
	public Text markerActionCostLabel;
	
	public Image[] markerShipsIcons;
	public Sprite[] markerShipsClassIconsLibrary;
	public Sprite[] ratingsIconsLibrary;
	
	/// <summary>
	/// NPC slot 0 uses the yellow frame when a next stage was found and the blue one otherwise.
	/// </summary>
	public Sprite markerFrameSpriteYellow;
	public Sprite markerFrameSpriteBlue;
	
	// Node Variables
	
	public GameObject stageNodesHolder;
	public GameObject resourceNodesHolder;
	
	// Explore Variables
	
	private CombinedExploreMarker selectedMarker;
	/// <summary>
	/// Set by SelectMarker and written into CombatState.selectedStage.stage by InitiateExplore just
	/// before the request is sent.
	/// </summary>
	private Stage selectedStage;
	private PlayerCombatFleet selectedPvpMatchup;
	
	/// <summary>
	/// Bounty contracts spent per PvP attack. It is used both for the affordability checks and for
	/// the local deduction after the server accepts the attack.
	/// </summary>
	public const int PVPFuelCost = 1;
	/// <summary>
	/// Config tables are read lazily from GameState.configs by whichever method needs them first,
	/// so the methods can run in any order.
	/// </summary>
	private Hashtable configArea;
	private Hashtable configStage;
	private Hashtable configStageNode;
	
	// Fleet Panel
	
	public GameObject fleetPanel;
	private CombinedExploreFleetManagement efm;
	

    //tutorial dialogue systems
	//Dialogue System
	public DialogueDatabase tutorialEn;
    public DialogueDatabase tutorialZhtw;

	/// <summary>
	/// Static, so once loaded the crew table lookup is shared by every instance and reused after
	/// the scene reloads.
	/// </summary>
	private static Hashtable confCrew;
	
	
	// Flagship
	public GameObject flagshipHolder;
	public GameObject flagshipDestination;
	public GameObject flagship;
	public GameObject warpOut;
	public GameObject warpIn;
	/// <summary>
	/// True from MoveShipToMarker until FlagshipReachedMarker. While it is set, marker taps and new
	/// moves are ignored.
	/// </summary>
	private bool isFlagshipMoving;
	/// <summary>
	/// Set after a start request is posted and cleared by its reply or error handler; while set, a
	/// second start request is refused.
	/// </summary>
	private bool isLoading;
	
	
	// swipe map to navigate
	public UnityEngine.UI.GraphicRaycaster SortieMapGR;
	public RectTransform SortieMapScrollContent;
	
	/// <summary>
	/// Active scene captured in Start. Update handles Escape only while that scene is named
	/// explore_combined.
	/// </summary>
	private UnityEngine.SceneManagement.Scene current_scene;

	// Campaign Panel
	public GameObject campaignPanel;
	public RawImage campaignPanelImage;
	public Text campaignStageTitle;
	public Text campaignNodeTitle;
	public Text campaignDesc;
	public Text campaignYesFuelValueText;
	public GameObject campaignYesButton;
	public GameObject campaignLockedButton;

	// Tutorial
	public GameObject tutorialArrow;
	public GameObject tutorialArrow2;

	// Translations
	public Text txtReturnToBase;
	public Text txtFormation;
	public Text txtAutoCombat;
	public Text txtRangePenalty;
	public Text txtFormationAttack;
	public Text txtFormationCancel;
	public Text txtYourFleet;
	public Text txtEnemyFleet;
	public Text txtAttackDirection;
	public Text txtPlayerAccuracyNone;
	public Text txtEnemyAccuracyNone;
	public Text txtPlayerAccuracy10;
	public Text txtEnemyAccuracy10;
	public Text txtPlayerAccuracy5;
	public Text txtEnemyAccuracy5;
	public Text txtReset;
	public Text txtResetAllBounty;
	public Text txtTargetAttack;
	public Text txtCost;
	public Text txtCampaignPanelYesUseButton;
	public Text txtCampaignPanelCloseButton;
	public Text txtCampaignPanelLockedButton;

	void Awake()
    {
        current = this;
		
		// The loader is initialised here and stays up until PreloadElements hides it in Start.
		SceneLoaderController.Init(true);
		SceneLoaderController.ShowLoaderProgress(0f, false);
		
		// Baseline for PanMap; it has to be read before the user can scroll.
		originalMapPosition = mapScrollRect.normalizedPosition;

        isLoading = false;
		fleetPanel.SetActive(true);
		pvpListRefreshCalled = false;
		
		// Canvases and the target panel start hidden, and PreloadElements shows the canvases once
		// Start has run.
		HideMainCanvas();
		HideTargetPanel();
		campaignPanel.SetActive(false);
    }
	
	private void HideMainCanvas()
    {
		for (int i = 0; i < mainCanvases.Length; i++)
        {
			mainCanvases[i].SetActive(false);
		}
	}
	
	private void ShowMainCanvas()
    {
		for (int i = 0; i < mainCanvases.Length; i++)
        {
			mainCanvases[i].SetActive(true);
		}
	}
	
	void Start()
    {
        //audio
        AudioManager.current.play_bgm("lhomme_pensant", true);
        // Fetched before anything else in Start, because SelectMarker, ShowFleetManage and the
        // attack flow all work through efm.
        efm = fleetPanel.GetComponent<CombinedExploreFleetManagement> ();
        ResourcesPanel.current.UpdateAllDisplay();
        UpdateFuelPanels();
        SetPlayerDisplay();

		// PreloadElements shows the canvases and runs any tutorial step before the NPC markers,
		// PvP markers and stage nodes are filled.
		PreloadElements();
		RandomizeNPCMarkers();
		RandomizePVPMarkers();
		PopulateStageNodes();
		
		current_scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
	}
	
	void Update()
	{
		if (current_scene.name != "explore_combined") return;
		
		// Each Escape press closes only the topmost open layer, checked in this order. The scene
		// goes back to the main menu only when none of them is open and no message, shop, purchase
		// or infamy popup is active; those popups block the key and are left open.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (Calbevia.Instance && Calbevia.Instance.isOpen) {
				Calbevia.Instance.Close();
				return;
			}
			if (GetMoreController.current && GetMoreController.current.mainPanel.activeInHierarchy) {
				GetMoreController.current.Hide();
				return;
			}
			if (CombinedExploreFleetManagement.current && CombinedExploreFleetManagement.current.IsActive()) {
				CombinedExploreFleetManagement.current.Hide();
				return;
			}
			// The target panel is hidden through alpha rather than by deactivation, so an alpha of
			// 1 is what marks it as open.
			if (targetPanelCanvasGroup.alpha == 1f) {
				HideTargetPanel();
				return;
			}
			if (ObjectivesController.current && ObjectivesController.current.mainPanel.activeInHierarchy) {
				ObjectivesController.current.HideButtonClick();
				return;
			}
			if (MessageControllerNew.isActive || ShopPopupController.isActive || IAPManager.isActive || InfamyPanelController.isActive) {
				return;
			}
			GoToMainMenu();
		}
	}

	
	/// <summary>
	/// Returns the first player stage found with the given difficulty that has an enemy fleet,
	/// attempts under its daily limit, stageType 0 and status 0, or null if there is none. When
	/// several qualify, the dictionary's iteration order decides which one is returned.
	/// </summary>
	private Stage GetFurthestStageByDifficulty(int difficulty)
	{
		Dictionary<long, PlayerStage> playerStages = GameState.me.stages;
		Stage furthestStage = null;
		
		foreach (KeyValuePair<long, PlayerStage> i in playerStages)
		{
			Stage stage = i.Value.stage;
			if (stage == null || stage.fleet == null || stage.fleet.list.Count <= 0) continue;
			if (stage.difficulty != difficulty) continue;
			if (i.Value.attempt >= i.Value.dailyLimit) continue;
			if (i.Value.stage.stageType != 0) continue;
			if (i.Value.status == 0)
			{	
				furthestStage = stage;
				break;
			}
		}

		return furthestStage;
	}
	
	private void RandomizeNPCMarkers()
	{
		if (configArea == null) { configArea = GameState.configs["Area"] as Hashtable; }
		if (configStage == null) { configStage = GameState.configs["Stage"] as Hashtable; }
		
		Dictionary<long, PlayerStage> playerStages;
		List<Stage> randomStages = new List<Stage>();
		playerStages = GameState.me.stages;
		
		Stage furthestStage = null;
		
		// Easy to Hard
        furthestStage = GetFurthestStageByDifficulty(1);

		if (furthestStage == null)
			furthestStage = GetFurthestStageByDifficulty(2);

		if (furthestStage == null) 
			furthestStage = GetFurthestStageByDifficulty(3);
		// End of Easy to Hard
		
		// Set Default To Blue Frame
		npcMarkers[0].frameImage.sprite = markerFrameSpriteBlue;

		if (furthestStage != null)
		{
			randomStages.Add(furthestStage);
			
			// Set Frame To Yellow Frame
			npcMarkers[0].frameImage.sprite = markerFrameSpriteYellow;
			npcMarkers[0].frameImageAnimator.Play("Pulsate", 0);
		}
		
		// After that, each configured stage with a fleet joins the list when the player has a
		// visible record for it with attempts left and stageType 0. Contains stops a stage from
		// being added twice when several records match it, and the stage already placed in slot 0
		// is skipped.
		foreach (DictionaryEntry entry in configStage)
		{
			Stage stage = entry.Value as Stage;

			if (stage.fleet == null || stage.fleet.list.Count <= 0) continue;

			foreach (KeyValuePair<long, PlayerStage> i in playerStages)
			{
				if (stage.id != i.Value.stageId) continue;
				if (i.Value.attempt >= i.Value.dailyLimit) continue;
				if (i.Value.stage == furthestStage) continue;
				if (!i.Value.visible) continue;
				if (randomStages.Contains(stage)) continue;
				if (i.Value.stage.stageType != 0) continue;
				
				randomStages.Add(stage);
			}
		}
		
		// Player level needed per slot, by slot index. A level 7 player gets slots 0 to 2 open,
		// while slots 3 and 4 show the unlock text for levels 10 and 15.
		int[] unlockValues = {1, 1, 5, 10, 15};
		
		for (int i = 0; i < npcMarkers.Length; i++)
        {
			if (randomStages.Count > i && randomStages[i] != null)
            {
				npcMarkers[i].gameObject.SetActive(true);
				npcMarkers[i].id = randomStages[i].id;
				npcMarkers[i].stage = randomStages[i];
				
				// A locked slot keeps its stage data but shows only the unlock text and the lock
				// image; continue skips the icon and rating setup.
				if (GameState.me.level < unlockValues[i])
                {
					npcMarkers[i].nameText.text = string.Format(Language.Get("UNLOCKED_AT_LEVEL", "General"), unlockValues[i]);
					npcMarkers[i].GetComponent<Button>().interactable = false;
					npcMarkers[i].ratingImage.gameObject.SetActive(false);
					npcMarkers[i].markerLockedImage.gameObject.SetActive(true);

					for (int j = 0; j < npcMarkers[i].difficultyImages.Length; j++)
                    {
						npcMarkers[i].difficultyImages[j].gameObject.SetActive(false);
					}
					continue;
				} else {
					npcMarkers[i].markerLockedImage.gameObject.SetActive(false);
					npcMarkers[i].GetComponent<Button>().interactable = true;
				}

				// Picks the ship with the strictly highest level. Ties keep the earlier ship, and
				// index 0 stays when no ship's level is above 0.
				int shipLevel = 0;
				int highestLevelShipIndex = 0;
				for (int j = 0; j < randomStages[i].fleet.list.Count; j++)
				{
					if (randomStages[i].fleet.list[j].ship.level > shipLevel)
					{
						highestLevelShipIndex = j;
						shipLevel = randomStages[i].fleet.list[j].ship.level;
					}
				}
				
				int starRating = randomStages[i].starRating;
				
				// Shows as many difficulty images as the star rating; a rating of 3 turns on
				// images 0 to 2 and hides the rest.
				for (int j = 0; j < npcMarkers[i].difficultyImages.Length; j++)
				{
					if (j < starRating)
					{
						npcMarkers[i].difficultyImages[j].gameObject.SetActive(true);
					} else { npcMarkers[i].difficultyImages[j].gameObject.SetActive(false); }
				}
				
				npcMarkers[i].ratingImage.gameObject.SetActive(false);
				
				// The score on the player's record for this stage picks the rating sprite by
				// index, so a score of 2 uses ratingsIconsLibrary[2]. A score of 0 leaves the
				// rating hidden.
				foreach (KeyValuePair<long, PlayerStage> pStage in playerStages)
				{
					if (pStage.Value.stageId == randomStages[i].id) 
					{
						if (pStage.Value.score > 0)
						{
							npcMarkers[i].ratingImage.sprite = ratingsIconsLibrary[pStage.Value.score];
							npcMarkers[i].ratingImage.gameObject.SetActive(true);
						}
						break;
					}
				}

				npcMarkers[i].nameText.text = randomStages[i].translatedName();
				// The ship icon loads from an asset bundle in a coroutine, so the image updates a
				// few frames later.
				StartCoroutine(Utils.SetTextureAssetBundle(randomStages[i].fleet.list[highestLevelShipIndex].ship.Icon, npcMarkers[i].markerImage, Utils.TextureType.Ship, true, true));

			} else {
				// Slots beyond the list are hidden and made non-interactable.
				npcMarkers[i].gameObject.SetActive(false);
				npcMarkers[i].GetComponent<Button>().interactable = false;
			}
		}
	}
	
	/// <summary>
	/// Scans configured stages on the given node that have a fleet and returns one whose player
	/// record has status 0. A stage whose record has any other status is passed over, and so is one
	/// with no record. When several qualify, Hashtable order decides which one is returned; null
	/// means the node has no playable stage.
	/// </summary>
	public Stage GetActiveStage(int stageNodeId)
	{
		Dictionary<long, PlayerStage> playerStages = GameState.me.stages;
		
		if (configStage == null) { configStage = GameState.configs["Stage"] as Hashtable; }
		
		foreach (DictionaryEntry entry in configStage)
		{
			Stage stage = entry.Value as Stage;

			if (stage.stageNodeId != stageNodeId) continue;
			
			if (stage.fleet == null || stage.fleet.list.Count <= 0) continue;
			
			foreach (KeyValuePair<long, PlayerStage> i in playerStages)
			{
				if (i.Value.stageId == stage.id) 
				{
					if (i.Value.status == 0)
						return stage;
					else break;
				}
			}
		}
		
		return null;
	}
	
	private void PopulateStageNodes()
	{
		if (configStage == null) { configStage = GameState.configs["Stage"] as Hashtable; }
		if (configStageNode == null) { configStageNode = GameState.configs["StageNode"] as Hashtable; }
		
		// The first pass links each configured stage to its StageNode by id, so stage.stageNode is
		// set before any marker is built.
		foreach (DictionaryEntry entry in configStage)
		{
			Stage stage = entry.Value as Stage;
			
			foreach (DictionaryEntry stageNodeEntry in configStageNode)
			{
				StageNode stageNode = stageNodeEntry.Value as StageNode;
				if (stage.stageNodeId == stageNode.id)
				{
					stage.stageNode = stageNode;
				}
			}
		}
		
		// The second pass makes one marker per node from the prefab under Resources, placed at the
		// node's configured x and y as an anchored position inside stageNodesHolder.
		foreach (DictionaryEntry stageNodeEntry in configStageNode)
		{
			StageNode stageNode = stageNodeEntry.Value as StageNode;
			Stage stage = GetActiveStage(stageNode.id);
			
			GameObject markerHolder = (GameObject)Instantiate(Resources.Load("GUI/ExploreCombined/Stage Node Marker Button", typeof(GameObject)));
			// With false, the prefab keeps its local layout instead of its world position, so the
			// anchored position set below applies in the holder's space.
			markerHolder.transform.SetParent(stageNodesHolder.transform, false);
			
			RectTransform markerRec = markerHolder.GetComponent<RectTransform>();
			markerRec.anchoredPosition = new Vector2(stageNode.x, stageNode.y);
			
			StageNodeMarker marker = markerHolder.GetComponent<StageNodeMarker>();
			
			// A prefab without a StageNodeMarker is logged and skipped, but the object it
			// instantiated stays in the holder.
			if (marker == null)
			{
				Debug.LogWarning("Node Marker not found");
				continue;
			}
			
			// A node with an empty image name shows the fallback image; any other name loads the
			// texture from the nodes/node_ path plus that name.
			if (stageNode.image == string.Empty)
			{
				marker.fallbackImage.gameObject.SetActive(true);
				marker.markerImage.gameObject.SetActive(false);
			} else
			{
				marker.fallbackImage.gameObject.SetActive(false);
				marker.markerImage.gameObject.SetActive(true);
				StartCoroutine(Utils.SetTextureAssetBundle("nodes/" + "node_" + stageNode.image, marker.markerImage, Utils.TextureType.Standard, true, true));
			}
			
			marker.nameText.text = stageNode.translatedName();
			marker.stageNode = stageNode;
			
			// Nodes with a playable stage get a pulsing frame. The stage set here is what
			// SelectMarker later reads to show the campaign panel as open or locked.
			if (stage != null)
            {
				marker.stage = stage;
				marker.frameImage.gameObject.SetActive(true);
				marker.frameImageAnimator.Play("Pulsate", 0);
			} else
			{
				marker.frameImage.gameObject.SetActive(false);
			}
		}
	}


	
	/// <summary>
	/// Callback for when the PvP list has been refreshed: it rebuilds the bounty markers, closes
	/// the waiting message and shows the canvases again.
	/// </summary>
	public void RefreshPVPMatchesDone()
	{
		RandomizePVPMarkers();
		
		MessageControllerNew.Hide();
		
		ShowMainCanvas();
	}
	
	private void RandomizePVPMarkers()
	{
		// Slot i shows CombatState.matchups[i], and its id is that list index. With 3 matchups and
		// 5 slots, slots 3 and 4 are hidden.
		for (int i = 0; i < bountyMarkers.Length; i++)
        {
			if (i >= CombatState.matchups.Count) {
				bountyMarkers[i].gameObject.SetActive(false);
				continue;
			}
			
			PlayerCombatFleet data = CombatState.matchups[i];
			
			bountyMarkers[i].gameObject.SetActive(true);
			bountyMarkers[i].GetComponent<Button>().interactable = true;
			
			bountyMarkers[i].id = i;
			bountyMarkers[i].pvpMatchUp = data;
			bountyMarkers[i].nameText.text = data.name;
			
			// The guild line is shown only for a non-empty guild name, wrapped as "< name >".
			if (data.guildName != null && data.guildName != string.Empty) {
				bountyMarkers[i].guildNameHolder.SetActive(true);
				bountyMarkers[i].guildNameText.text = "< " + data.guildName + " >";
			} else {
				bountyMarkers[i].guildNameHolder.SetActive(false);
			}

			bountyMarkers[i].infamyText.text = Language.Get("INFAMY", "General") + ": " + data.pvpPoint;
			bountyMarkers[i].threatLevelText.text = Language.Get("THREAT_LEVEL", "General") + ": " + data.combatPoint;
			// Stored on the marker because ConfirmAttack compares bounty targets against the
			// marker's own threat value.
			bountyMarkers[i].threatLevel = data.combatPoint;
			
			int shipLevel = 0;
			ShipCombat highestLevelShip = null;
			
			List<ShipCombat> ships = data.ships;
			for (int j = 0; j < ships.Count; j++)
			{
				var ship = ships[j];
				if (ship.level > shipLevel)
				{
					highestLevelShip = ship;
					shipLevel = ship.level;
				}
			}

			// No icon is loaded when the ship list is empty or every ship has level 0, so the
			// marker keeps whatever image it already had.
			if (highestLevelShip != null)
			{
				StartCoroutine(Utils.SetTextureAssetBundle(highestLevelShip.Icon, bountyMarkers[i].markerImage, Utils.TextureType.Ship, true, true));
			}
		}
	}
	
	// Load

	private void PreloadElements()
	{
		// Hides the loader, shows the canvases and sets the translated labels. It then runs the
		// tutorial step for GameState.me.tutorial: step 6 starts the sortie map conversation and
		// centres the map 50 units above the second arrow, and step 11 starts the resource node
		// tutorial when that controller exists.
		SceneLoaderController.HideLoaderProgress();
		ShowMainCanvas();
		UpdateUITranslations();
		
		switch (GameState.me.tutorial)
        {
		case 6:
			TutorialController.StartConversation("SortieMapTutorial1");
			tutorialArrow2.gameObject.SetActive(true);
			// The first call moves the map content before the arrow's position is read for the
			// second call.
			CenterCameraOnPosition(0f, 0f);
			CenterCameraOnPosition(tutorialArrow2.transform.position.x, tutorialArrow2.transform.position.y + 50f);
			break;
        case 11:
            if (ResourceNodeController.current != null)
            {
                ResourceNodeController.current.StartResourceNodeTutorial();
            }
            break;
		}
	}
	
	public void GoToMainMenu()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_select_marker", false);
		// Canvases are hidden before the main menu scene load starts.
		HideMainCanvas();
		SceneLoaderController.CallSceneLoader("main_menu", "Back Button", true);
	}
	
	public void HideCampaignPanelButtonClick()
    {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		HideCampaignPanel();
	}
	
	private void HideCampaignPanel()
    {
		campaignPanel.SetActive(false);
	}
	
	public void HideTargetPanel()
    {
		// Hidden through the CanvasGroup, so the panel object stays active; turning off
		// interaction and raycast blocking lets taps pass through to the map.
		targetPanelCanvasGroup.alpha = 0f;
		targetPanelCanvasGroup.interactable = false;
		targetPanelCanvasGroup.blocksRaycasts = false;
	}
	
	public void ShowTargetPanel()
    {
		targetPanelCanvasGroup.alpha = 1f;
		targetPanelCanvasGroup.interactable = true;
		targetPanelCanvasGroup.blocksRaycasts = true;
	}
	
	private void TargetPanelSlideIn()
	{
		ShowTargetPanel();
		AudioManager.current.play_sfx("UI/sfx_ui_appear", false);
		// ShowTargetPanel makes the panel visible and interactive first, and the SlideIn trigger
		// then animates it in.
		targetPanelAnimator.SetTrigger("SlideIn");
	}	
	
	public void SelectMarker(CombinedExploreMarker marker)
    {
		// Taps are ignored while the flagship is moving.
		if (isFlagshipMoving) { return; }
		
		// Stored before the tutorial check, so FlagshipReachedMarker and ShowFleetManage work on
		// this marker even during the tutorial.
		selectedMarker = marker;

		//tutorial:
		if (GameState.me.tutorial == 6) {
			if (marker != npcMarkers[0]) { 
				return;
			}
			else {
				targetPanelAttackBountyImage.gameObject.SetActive(false);
				targetPanelAttackFuelImage.gameObject.SetActive(false);
				markerActionCostLabel.text = string.Empty;
				efm.ShowTutorialFormation();
				return;
			}
		}
		
		switch (selectedMarker.markerType)
		{
		case CombinedExploreMarker.MarkerType.Bounty:
			resetBountyTargetsPanel.SetActive(true);
			// The reset fee shown is the player level times 100, so level 25 costs 2,500. The cost
			// fades to red when credits fall short.
			int fee = GetResetBountyTargetsFee();
			resetBountyTargetsCostText.text = String.Format("{0:n0}", fee);
			
			if (GameState.me.credits < fee) { resetBountyTargetsCostText.CrossFadeColor(Color.red, 0.5f, true, false); }
			else { resetBountyTargetsCostText.color = Color.white; }
			
			// ShowFleetManage may open the PvP fuel purchase panel and return instead of opening
			// the fleet panel, but the target fields below are filled either way.
			ShowFleetManage();
			
			targetPanelAttackBountyImage.gameObject.SetActive(true);
			targetPanelAttackFuelImage.gameObject.SetActive(false);
			
			selectedPvpMatchup = selectedMarker.pvpMatchUp;
			
			if (selectedPvpMatchup == null) {
				Debug.LogError("Empty Matchup data");
				return;
			}
			
			markerNameLabel.text = selectedPvpMatchup.name;
			markerGuildNameLabel.text = string.Empty;
			
			markerActionCostLabel.gameObject.SetActive(true);
			markerActionCostLabel.text = PVPFuelCost.ToString();
			// The cost turns grey when the player has fewer bounty contracts than PVPFuelCost.
			if (GameState.me.energyPvp < PVPFuelCost) { markerActionCostLabel.color = Color.grey; }
			else { markerActionCostLabel.color = Color.white; }
			
			for (int i = 0; i < markerShipsIcons.Length; i++)
            {
				Image shipColumnImage = markerShipsIcons[i];
				
				if (i < selectedPvpMatchup.ships.Count)
                {
					shipColumnImage.gameObject.SetActive(true);
					ShipCombat ship = selectedPvpMatchup.ships[i];
					
					shipColumnImage.GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(false);

					// Class icon k is used for ship class id k + 1, so class 3 shows library entry
					// 2. A ship with no class, or an id past the library, shows no class icon.
					for (int k = 0; k < markerShipsClassIconsLibrary.Length; k++)
                    {
						if (ship.shipclass != null && ship.shipclass.id == k + 1)
                        {
							shipColumnImage.GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(true);
							shipColumnImage.GetComponent<CombinedExploreShipIcon>().shipClassIcon.sprite = markerShipsClassIconsLibrary[k];
						}
					}

					StartCoroutine(Utils.SetTextureAssetBundle(ship.Icon, shipColumnImage.GetComponent<CombinedExploreShipIcon>().shipSpriteImage, Utils.TextureType.Ship, true, false));
				} else
				{
					shipColumnImage.gameObject.SetActive(false);
				}
			}
			
			markerRightPanel.SetActive(true);
			// The right-hand panel shows the target's infamy, and its label text comes from
			// UpdateUITranslations.
			markerRightTextValueLabel.text = String.Format("{0:n0}", selectedPvpMatchup.pvpPoint);
		break;
		
		case CombinedExploreMarker.MarkerType.NPC:
			resetBountyTargetsPanel.SetActive(false);
			ShowFleetManage();
			
			// The NPC branch reads the stage attached to the marker by RandomizeNPCMarkers and
			// compares its fuel cost with explore fuel rather than bounty contracts.
			selectedStage = selectedMarker.stage;
			
			markerNameLabel.text = selectedStage.translatedName();
			markerGuildNameLabel.text = string.Empty;
			
			markerActionCostLabel.gameObject.SetActive(true);
			markerActionCostLabel.text = selectedStage.fuelCost.ToString();
			if (GameState.me.energy < selectedStage.fuelCost) { markerActionCostLabel.color = Color.grey; }
			else { markerActionCostLabel.color = Color.white; }
			
			targetPanelAttackBountyImage.gameObject.SetActive(false);
			targetPanelAttackFuelImage.gameObject.SetActive(true);
			
			for (int i = 0; i < markerShipsIcons.Length; i++)
            {
				if (i < selectedStage.fleet.list.Count)
                {
					markerShipsIcons[i].gameObject.SetActive(true);

					markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(false);
					for (int j = 0; j < markerShipsClassIconsLibrary.Length; j++)
                    {
						if (selectedStage.fleet.list[i].ship.shipclass.id == j + 1)
                        {
							markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(true);
							markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.sprite = markerShipsClassIconsLibrary[j];
						}
					}

					StartCoroutine(Utils.SetTextureAssetBundle(selectedStage.fleet.list[i].ship.Icon, markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipSpriteImage, Utils.TextureType.Ship, true, false));
				} else
				{
					markerShipsIcons[i].gameObject.SetActive(false);
				}
			}
			
			markerRightPanel.SetActive(false);
		break;
		
		// Campaign nodes open the campaign panel instead of the target panel. A null stage means
		// no playable stage, so the panel shows the locked button, no stage title or cost, and the
		// node's own description instead of a translated one.
		case CombinedExploreMarker.MarkerType.Node:
			selectedStage = selectedMarker.stage;
			bool open = selectedStage != null;
			campaignNodeTitle.text = ((StageNodeMarker)selectedMarker).stageNode.translatedName();
			campaignStageTitle.text = open ? selectedStage.translatedName() : string.Empty;
			campaignDesc.text = open ? selectedStage.translatedDescription() : ((StageNodeMarker)selectedMarker).stageNode.description;
			campaignYesFuelValueText.text = open ? selectedStage.fuelCost.ToString() : string.Empty;
			campaignYesButton.SetActive(open);
			campaignLockedButton.SetActive(!open);
			campaignPanel.SetActive(true);
		break;
		
		// A resource node acts like an NPC stage when it is ready for invasion and has a stage.
		// When it isn't ready for invasion, a node ready for collection sends the flagship
		// straight there, and any other node shows a message.
		case CombinedExploreMarker.MarkerType.Resource:
                Utils.DebugLog("clicked on resource node");
                ResourceNodeMarker resMarker = selectedMarker as ResourceNodeMarker;
                if (resMarker != null && resMarker.stage != null && resMarker.isReadyForInvasion)
                {
                    Utils.DebugLog(" stage name is :" + resMarker.stage.translatedName());
                    Utils.DebugLog(" node id is :" + resMarker.resourceNode.id);
                    Utils.DebugLog(" CombatState node id is :" + CombatState.resourceNodeId);

                    resetBountyTargetsPanel.SetActive(false);
                    ShowFleetManage();

                    selectedStage = selectedMarker.stage;

                    markerNameLabel.text = selectedStage.translatedName();
                    markerGuildNameLabel.text = string.Empty;

                    markerActionCostLabel.gameObject.SetActive(true);
                    markerActionCostLabel.text = selectedStage.fuelCost.ToString();
                    if (GameState.me.energy < selectedStage.fuelCost) { markerActionCostLabel.color = Color.grey; }
                    else { markerActionCostLabel.color = Color.white; }

                    targetPanelAttackBountyImage.gameObject.SetActive(false);
                    targetPanelAttackFuelImage.gameObject.SetActive(true);

                    for (int i = 0; i < markerShipsIcons.Length; i++)
                    {
                        if (i < selectedStage.fleet.list.Count)
                        {
                            markerShipsIcons[i].gameObject.SetActive(true);

                            markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(false);
                            for (int j = 0; j < markerShipsClassIconsLibrary.Length; j++)
                            {
                                if (selectedStage.fleet.list[i].ship.shipclass.id == j + 1)
                                {
                                    markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.gameObject.SetActive(true);
                                    markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipClassIcon.sprite = markerShipsClassIconsLibrary[j];
                                }
                            }

                            StartCoroutine(Utils.SetTextureAssetBundle(selectedStage.fleet.list[i].ship.Icon, markerShipsIcons[i].GetComponent<CombinedExploreShipIcon>().shipSpriteImage, Utils.TextureType.Ship, true, false));
                        }
                        else
                        {
                            markerShipsIcons[i].gameObject.SetActive(false);
                        }
                    }

                    markerRightPanel.SetActive(false);

                }
                if (resMarker != null && !resMarker.isReadyForInvasion)
                {
                    if (resMarker.isReadyForCollection)
                    {
                        Utils.DebugLog("Ready for collection");
                        // Collection skips the target panel and the attack confirmation;
                        // FlagshipReachedMarker starts the collect when the move ends.
                        MoveShipToMarker();
                    }
                    else
                    {
                        MessageControllerNew.ShowMessage("Not ready for collection.", MessageControllerNew.Type.Close, null, null);
                    }
                }
            break;

        default:
            // Any other marker type just hides the target panel.
            HideTargetPanel();
            break;
		}
	}
	
	/// <summary>
	/// Turns the flagship part of the way toward the target on each call. It computes the full
	/// LookAt rotation, then slerps from the old rotation by deltaTime times 5, about 8% at 60 fps.
	/// param must be a GameObject or null.
	/// </summary>
	private void FlagshipLookAt(UnityEngine.Object param)
    {
		GameObject target = (GameObject)param;
		
		if (target == null || flagship == null) return;
		
		Vector3 relativePos = target.transform.position;
		
		Quaternion rotation = flagship.transform.rotation;
		
		flagship.transform.LookAt(relativePos, flagship.transform.up);
		
		Vector3 rotationTemp = flagship.transform.rotation.eulerAngles;
		
		flagship.transform.rotation = Quaternion.Slerp(rotation, Quaternion.Euler(rotationTemp), Time.deltaTime * 5);
	}
	
	private void FlagshipWarpIn() {
		// Second half of a move, called by name from the warp-out tween. The destination is 50
		// units behind the marker along its forward axis, the same point MoveShipToMarker gave
		// flagshipDestination.
		Vector3 offsetPos = selectedMarker.gameObject.transform.localPosition;
		offsetPos += selectedMarker.gameObject.transform.forward * -50;
		
		flagshipHolder.transform.localPosition = offsetPos;
		warpIn.gameObject.SetActive(false);
		flagship.transform.localPosition = Vector3.zero;
		// The warp-in effect is placed at the destination. The holder is then pulled 40 units back
		// along the flagship's forward axis and the flagship is hidden, so it can fly into the
		// effect.
		warpIn.transform.position = flagshipHolder.transform.position;
		warpIn.SetActive(true);
		
		Vector3 offsetPosWarpOut = flagship.transform.position - (flagship.transform.forward * 40);
		
		flagship.gameObject.SetActive(false);
		flagshipHolder.transform.position = offsetPosWarpOut;

		// Recentres the map on flagshipDestination, using the same shift as
		// CenterCameraOnPosition.
		SortieMapScrollContent.anchoredPosition = new Vector2(0f, 0f);
		
		float offsetX = SortieMapScrollContent.transform.position.x - flagshipDestination.transform.position.x;
		float offsetY = SortieMapScrollContent.transform.position.y - flagshipDestination.transform.position.y;
		SortieMapScrollContent.transform.position = new Vector3(SortieMapScrollContent.transform.position.x + offsetX, SortieMapScrollContent.transform.position.y + offsetY, SortieMapScrollContent.transform.position.z);
		
		// Stops any tween still running from an earlier move, so it can't fight this one.
		iTween.Stop(flagship);
		iTween.Stop(flagshipHolder);
		
		// Uses a 0.75 s delay and then a 0.5 s ease-out. iTween finds the onupdate and oncomplete
		// methods by name on this GameObject, so renaming FlagshipWarpInUpdate or
		// FlagshipReachedMarker would stop moves from finishing.
		iTween.MoveTo(flagshipHolder, iTween.Hash(
			"position", warpIn.transform.localPosition,
			"easetype", iTween.EaseType.easeOutQuint,
			"islocal", true,
			"delay", 0.75f,
			"time", 0.5f,
			"onupdatetarget", this.gameObject,
			"onupdate", "FlagshipWarpInUpdate",
			"oncompletetarget", this.gameObject,
			"oncomplete", "FlagshipReachedMarker"
		));
		
		// store position in player prefs
		PlayerPrefs.SetFloat("SortieMapFlagshipLastPosX", offsetPos.x);
		PlayerPrefs.SetFloat("SortieMapFlagshipLastPosY", offsetPos.y);
		PlayerPrefs.SetFloat("SortieMapFlagshipLastPosZ", offsetPos.z);
		
		// These keys and the flagship keys above are read back by SetPlayerDisplay, so the map
		// reopens at the last destination.
		PlayerPrefs.SetFloat("SortieMapScrollPosX", SortieMapScrollContent.anchoredPosition.x);
		PlayerPrefs.SetFloat("SortieMapScrollPosY", SortieMapScrollContent.anchoredPosition.y);
	}
	
	private void FlagshipWarpInUpdate()
	{
		// Runs on each tween update and shows the flagship again, which FlagshipWarpIn hid.
		if (flagship == null) { return; }
		
		if (!GameObjectExtensions.GetActive(flagship)) {
			flagship.SetActive(true);
		}
	}
	
	private void FlagshipReachedMarker()
	{	
		// Clears the move lock and re-enables the map before dispatching on the marker type.
		isFlagshipMoving = false;
		
		if (SortieMapGR != null)
		{
			SortieMapGR.enabled = true;
		}
		
		warpIn.SetActive(false);
		warpOut.SetActive(false);
		
		//tutorial check
		if (GameState.me.tutorial == 6) {
			TutorialController.StartCombatTutorial2(efm.FleetDataToJSONString());
			return;
		} 
		
		// Reset here so that only a resource invasion below carries a node id into the battle
		// request.
		CombatState.resourceNodeId = 0;
		
        switch (selectedMarker.markerType)
        {
            case CombinedExploreMarker.MarkerType.Node:
            case CombinedExploreMarker.MarkerType.NPC:
            case CombinedExploreMarker.MarkerType.Bounty:
                PostResourceCheckConfirmAttack();
            break;
            
            case CombinedExploreMarker.MarkerType.Resource:
                Utils.DebugLog("clicked on resource node");
                ResourceNodeMarker resMarker = selectedMarker as ResourceNodeMarker;
                if (resMarker != null && resMarker.stage != null && resMarker.isReadyForInvasion)
                {
                    CombatState.resourceNodeId = resMarker.resourceNode.id;
                    PostResourceCheckConfirmAttack();
                }
                // Collection is handed to ResourceNodeController, which must exist in the scene.
                if (resMarker != null && resMarker.isReadyForCollection && !resMarker.isReadyForInvasion)
                {
                    Utils.DebugLog("Ready for collection");
                    ResourceNodeController.current.StartCollect(resMarker);
                }
            break;
			default:
				HideTargetPanel();
			break;
        }
	}
	
	private void SetPlayerDisplay()
    {
		nameLabel.text = GameState.me.name;
		
		// At max level the level label reads MAX, and the XP label below reads a dash.
		if (GameState.me.level >= Level.MAX_PLAYER_LEVEL) {
			levelLabel.text = Language.Get("MAX", "General", "max");
		} else {
			levelLabel.text = GameState.me.level.ToString();
		}
		
		// XP thresholds come from GetPlayerXpByLevel2. With 1,000 for the current level, 1,500 for
		// the next and 1,200 earned, the label says 300 to next level and the slider reads 200 of
		// 500.
		int nextLevelXp = Level.GetPlayerXpByLevel2(GameState.me.level + 1);
		int xp = nextLevelXp - GameState.me.xp;
		
		if (GameState.me.level >= Level.MAX_PLAYER_LEVEL) {
			expLabel.text = "-";
		} else {
			expLabel.text = String.Format("{0:n0}",  xp) + " " + Language.Get("TO_NEXT_LEVEL", "General");
		}

		expBarSlider.maxValue = Level.GetPlayerXpByLevel2(GameState.me.level + 1) - Level.GetPlayerXpByLevel2(GameState.me.level);
		expBarSlider.value = GameState.me.xp - Level.GetPlayerXpByLevel2(GameState.me.level);
		
		infamyLabel.text = String.Format("{0:n0}", GameState.me.pvpPoint);
		
		threatLabel.text = String.Format("{0:n0}", GameState.me.combatPoint);
		
		// Load Player Image
		int crewId = GameState.me.profile;
		
		if (crewId == 0) // Default crew used for flagship
 {
			// Uses the first crew item in inventory order that has a nonzero status and itemOrder
			// 1.
			foreach (KeyValuePair<long, PlayerInventory> i in GameState.me.inventory)
			{
				PlayerInventory pInventory = i.Value;
				
				if (pInventory.itemType != (int)Item.Type.Crew || pInventory.status == 0 || pInventory.itemOrder != 1) continue;
				
				crewId = pInventory.item.id;
				break;
			}
		}
		
		if (confCrew == null) { confCrew = GameState.configs["Crew"] as Hashtable; }
		// The crew table is keyed by crew id; an id that has no entry gives null here.
		Crew playerCrew = confCrew[crewId] as Crew;

		StartCoroutine(Utils.SetTextureAssetBundle(playerCrew.iconNameThumb, playerImage, Utils.TextureType.Crew, true, false));
		
		// Restores the flagship position and map scroll saved by FlagshipWarpIn and
		// PostResourceCheckConfirmAttack. The flagship is moved only when all three coordinates
		// are stored.
		if (PlayerPrefs.HasKey("SortieMapFlagshipLastPosX") && PlayerPrefs.HasKey("SortieMapFlagshipLastPosY") && PlayerPrefs.HasKey("SortieMapFlagshipLastPosZ"))
		{
			Vector3 flagshipLastPos = new Vector3(PlayerPrefs.GetFloat("SortieMapFlagshipLastPosX"), PlayerPrefs.GetFloat("SortieMapFlagshipLastPosY"), PlayerPrefs.GetFloat("SortieMapFlagshipLastPosZ"));
			flagshipHolder.transform.localPosition = flagshipLastPos;
		}
		
		if (PlayerPrefs.HasKey("SortieMapScrollPosX") && PlayerPrefs.HasKey("SortieMapScrollPosY"))
		{
			SortieMapScrollContent.anchoredPosition = new Vector2(PlayerPrefs.GetFloat("SortieMapScrollPosX"), PlayerPrefs.GetFloat("SortieMapScrollPosY"));
		}
	}

	public void SetFuelDisplay(int new_amount)
	{
		// new_amount only chooses between FULL and the countdown; the label and bar read GameState
		// directly.
		UpdateExploreFuelDisplay();
		
		if (new_amount >= GameState.me.maxEnergy) {
			fuelTimeLabel.text = Language.Get("FULL", "General");
		} else {
			UpdateExploreFuelCountdown();
		}
	}

	public void SetBountyFuelDisplay(int new_amount)
	{
		UpdateBountyFuelDisplay();
		
		if (new_amount >= GameState.me.maxEnergyPvp) {
			bountyFuelTimeLabel.text = Language.Get("FULL", "General");
		} else {
			UpdateBountyFuelCountdown();
		}
	}
	
	public void PanMap()
	{
		// The camera yaw is the original yaw plus 30 degrees per unit of horizontal normalized
		// offset, so scrolling from 0.5 to 1.0 adds 15 degrees. Vertical scrolling doesn't rotate
		// the camera.
		Vector2 offset = mapScrollRect.normalizedPosition - originalMapPosition;
		
		spaceCamera.transform.eulerAngles = new Vector3(originalMapRotation.x, originalMapRotation.y + (offset.x * 30f), originalMapRotation.z);
	}
	
	public void MoveShipToMarker()
    {
		if (selectedMarker == null) { return; }
		
		if (isFlagshipMoving) {return;}
		// Lock taken here and released in FlagshipReachedMarker, so a second call during a move
		// does nothing.
		isFlagshipMoving = true;
			
		if (SortieMapGR != null)
		{
			SortieMapGR.enabled = false;
		}
		
		HideTargetPanel();
		CombinedExploreFleetManagement.current.Hide();
		
		warpOut.SetActive(false);
		AudioManager.current.play_sfx("UI/sfx_ui_select_marker", false);
		
		// Destination is 50 units behind the marker along its forward axis; FlagshipWarpIn
		// computes the same point.
		Vector3 offsetPos = selectedMarker.gameObject.transform.localPosition;
		offsetPos += selectedMarker.gameObject.transform.forward * -50;
		
		flagshipDestination.transform.localPosition = offsetPos;
		
		// Recentres the map on the flagship's current spot before it leaves.
		SortieMapScrollContent.anchoredPosition = new Vector2(0f, 0f);
		float movementXOffset = SortieMapScrollContent.transform.position.x - flagshipHolder.transform.position.x;
		float movementYOffset = SortieMapScrollContent.transform.position.y - flagshipHolder.transform.position.y;
		SortieMapScrollContent.transform.position = new Vector3(SortieMapScrollContent.transform.position.x + movementXOffset, SortieMapScrollContent.transform.position.y + movementYOffset, SortieMapScrollContent.transform.position.z);

		// When the flagship is already at the destination, the warp animation is skipped and the
		// arrival step runs at once.
		if (flagshipDestination.transform.localPosition == flagshipHolder.transform.localPosition)
		{
			FlagshipReachedMarker();
			return;
		}
		
		// The warp-out effect plays where the flagship stands now.
		warpOut.transform.localPosition = flagshipHolder.transform.localPosition;
		warpOut.SetActive(true);
		
		iTween.Stop(flagship);
		iTween.Stop(flagshipHolder);
		
		// After a 0.75 s delay, the tween runs for 0.5 s with an ease-in; iTween then calls
		// FlagshipWarpIn by name.
		iTween.MoveTo(flagshipHolder, iTween.Hash(
			"position", warpOut.transform.localPosition,
			"easetype", iTween.EaseType.easeInQuint,
			"islocal", true,
			"delay", 0.75f,
			"time", 0.5f,
			"oncompletetarget", this.gameObject,
			"oncomplete", "FlagshipWarpIn"
		));
	}
	
	public void ShowFleetManage()
    {
		// For stage markers (resource, node, NPC), checks explore fuel against the stage cost,
		// finds the player's record for the stage, stores it in CombatState.selectedStage and
		// loads the stage fleet as the enemy. For bounties, checks bounty contracts and converts
		// the matchup's ships instead. When fuel is low, the purchase panel opens and the method
		// returns before the fleet panel opens.
		PlayerStage playerStage = null;
		Dictionary<long, PlayerStage> playerStages = GameState.me.stages;
		
        switch (selectedMarker.markerType)
        {
            case CombinedExploreMarker.MarkerType.Resource:
                if (GameState.me.energy < selectedMarker.stage.fuelCost) {
                    GetMoreController.current.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
                    return;
                }

                foreach (KeyValuePair<long, PlayerStage> pStage in playerStages)
                {
                    PlayerStage stage = pStage.Value;
                    if (stage.stageId == selectedMarker.stage.id)
                    {
                        playerStage = stage;
                        break;
                    }
                }

                // Records the player's stage in CombatState; InitiateExplore later writes the
                // selected stage onto this same record.
                CombatState.selectedStage = playerStage;

                // The fleet name is set before Show, so the formation saved under that PlayerPrefs
                // key is the one loaded. InitiateExplore and InitiatePVP write the fleet back
                // under the same keys.
                CombinedExploreFleetManagement.playerPrefFleetName = "explore_fleet";
                CombinedExploreFleetManagement.current.Show();
                // Init Enemy Fleet

                efm.enemyShips = playerStage.stage.fleet.ships;
                efm.enemyFleetShips = playerStage.stage.fleet.list;
                // An empty string makes the fleet panel read the player's formation from prefs, as
                // the trailing comment says, instead of from JSON.
                efm.JSONStringToPlayerFleetData(string.Empty); // Use prefs
                efm.LoadEnemyFleet();
                efm.lblEnemyThreatLevel.text = Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": " + selectedMarker.stage.threatLevel;
               break;
                
            case CombinedExploreMarker.MarkerType.Node:
                // The campaign panel is closed first, so the fleet panel or the fuel purchase
                // panel isn't shown behind it.
                HideCampaignPanel();
                if (GameState.me.energy < selectedMarker.stage.fuelCost) {
                    GetMoreController.current.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
                    return;
                }

                foreach (KeyValuePair<long, PlayerStage> pStage in playerStages)
                {
                    PlayerStage stage = pStage.Value;
                    if (stage.stageId == selectedMarker.stage.id)
                    {
                        playerStage = stage;
                        break;
                    }
                }

                CombatState.selectedStage = playerStage;

                CombinedExploreFleetManagement.playerPrefFleetName = "explore_fleet";
                CombinedExploreFleetManagement.current.Show();
                // Init Enemy Fleet

                efm.enemyShips = playerStage.stage.fleet.ships;
                efm.enemyFleetShips = playerStage.stage.fleet.list;
                efm.JSONStringToPlayerFleetData(string.Empty); // Use prefs
                efm.LoadEnemyFleet();
                efm.lblEnemyThreatLevel.text = Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": " + selectedMarker.stage.threatLevel;
            break;
            
            case CombinedExploreMarker.MarkerType.NPC:

                if (GameState.me.energy < selectedMarker.stage.fuelCost) {
                    GetMoreController.current.Show(Constants.RESOURCE_TYPE.EXPLORE_FUEL);
                    return;
                }

                foreach (KeyValuePair<long, PlayerStage> pStage in playerStages)
                {
                    PlayerStage stage = pStage.Value;

                    if (stage.stageId == selectedMarker.stage.id) {
                        playerStage = stage;
                        break;
                    }
                }

                CombatState.selectedStage = playerStage;

                CombinedExploreFleetManagement.playerPrefFleetName = "explore_fleet";
                CombinedExploreFleetManagement.current.Show();
                // Init Enemy Fleet

                efm.enemyShips = playerStage.stage.fleet.ships;
                efm.enemyFleetShips = playerStage.stage.fleet.list;
                efm.JSONStringToPlayerFleetData(string.Empty); // Use prefs
                efm.LoadEnemyFleet();
                efm.lblEnemyThreatLevel.text = Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": " + selectedMarker.stage.threatLevel;
            break;
            
			case CombinedExploreMarker.MarkerType.Bounty:
            {
                if (GameState.me.energyPvp < PVPFuelCost) {
                    GetMoreController.current.Show(Constants.RESOURCE_TYPE.PVP_FUEL);
                    return;
                }

                CombinedExploreFleetManagement.playerPrefFleetName = "pvp_fleet";
                CombinedExploreFleetManagement.current.Show();
                
                // The matchup is stored for InitiatePVP, which sends its key to the server.
                CombatState.selectedMatchup = selectedMarker.pvpMatchUp;

                List<PlayerShip> playerShips = new List<PlayerShip>();
                List<PlayerFleetShip> playerFleetShips = new List<PlayerFleetShip>();
            
                // Each ShipCombat is copied into a PlayerShip and a PlayerFleetShip with the same
                // row and col, because the fleet panel's enemy view takes those types.
                foreach (ShipCombat s in CombatState.selectedMatchup.ships)
                {
                    PlayerShip ps = new PlayerShip();
                    ps.id = s.id;
                    ps.level = s.level;
                    ps.status = s.status;
                    ps.ship = s.ship;
                    ps.shipclass = s.shipclass;
                    ps.skin = s.skin;
                    ps.row = s.row;
                    ps.col = s.col;
                    playerShips.Add(ps);

                    PlayerFleetShip pfs = new PlayerFleetShip();
                    pfs.ship = ps;
                    pfs.row = s.row;
                    pfs.col = s.col;
                    playerFleetShips.Add(pfs);
                }

                efm.enemyShips = playerShips;
                efm.enemyFleetShips = playerFleetShips;
                efm.JSONStringToPlayerFleetData(string.Empty); // Use prefs
                efm.LoadEnemyFleet();
                // A bounty's threat comes from the marker, which was set from the matchup's
                // combatPoint, not from a stage.
                efm.lblEnemyThreatLevel.text = Language.Get("THREAT_LEVEL", "General", "Threat Level") + ": " + selectedMarker.threatLevel;
			break;
            }
		}
	}
	
	public void ConfirmAttack()
    {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		

        //tutorial check
        if (GameState.me.tutorial == 6) {
			efm.btnAttack.interactable = false;
			MoveShipToMarker();
        } else {
			// The excess-resource warning shows at most once per calendar day. The culture's short
			// date string is stored when the warning fires and compared on later attacks.
			System.DateTime today = DateTime.Today;
			string todayString = today.ToString("d");
			string savedString = PlayerPrefs.GetString("excess_resource_remind", string.Empty);

			if (savedString != todayString)
			{
				// When it fires, it replaces the threat warning for this attack; confirming moves
				// the ship without a threat check.
				if (GameState.me.credits > GameState.me.creditsCapacity || GameState.me.mineral > GameState.me.mineralCapacity)
				{
					PlayerPrefs.SetString("excess_resource_remind", todayString);
					PlayerPrefs.Save();
					MessageControllerNew.ShowMessage("You have excess resources.\n(Capacity can be increased through research)\nExcess resources will not be stored.\nDo you still want to continue?", MessageControllerNew.Type.Confirm, MoveShipToMarker, null);
				} else
				{
					// The threat check runs only when the warning toggle is on. A bounty uses the
					// marker's threat value; any other marker uses its stage's threatLevel.
					if (threatLevelWarningToggle.isOn && selectedMarker != null)
					{
						int threat = 0;
						if (selectedMarker.markerType == CombinedExploreMarker.MarkerType.Bounty)
						{
							threat = selectedMarker.threatLevel;
						} else {
							threat = selectedMarker.stage.threatLevel;
						}
						
						Utils.DebugLog("check if " + CombatState.currentThreatLevel * 1.1f + " < " + threat);
						
						// Warns when the enemy threat is above 110% of the player's current threat
						// level. At 1,000 the limit is 1,100, so an enemy at 1,101 or more
						// triggers the confirm.
						if (CombatState.currentThreatLevel * 1.1f < threat)
						{
							MessageControllerNew.ShowMessage("Warning: The enemy fleet is stronger than your fleet.\nDo you still want to attack?", MessageControllerNew.Type.Confirm, MoveShipToMarker, null);
						} else {
							MoveShipToMarker();
						}
					} else {
						MoveShipToMarker();
					}
				}
			} else {
				// Already reminded today, so only the threat check applies.
				if (threatLevelWarningToggle.isOn && selectedMarker != null)
				{
					int threat = 0;
					if (selectedMarker.markerType == CombinedExploreMarker.MarkerType.Bounty)
					{
						threat = selectedMarker.threatLevel;
					} else {
						threat = selectedMarker.stage.threatLevel;
					}
					
					Utils.DebugLog("check if " + CombatState.currentThreatLevel * 1.1f + " < " + threat);
					
					if (CombatState.currentThreatLevel * 1.1f < threat)
					{
						MessageControllerNew.ShowMessage("Warning: The enemy fleet is stronger than your fleet.\nDo you still want to attack?", MessageControllerNew.Type.Confirm, MoveShipToMarker, null);
					} else {
						MoveShipToMarker();
					}
				} else {
					MoveShipToMarker();
				}
			}
        }
	}
	
	public void PostResourceCheckConfirmAttack()
	{
		// Called on arrival. Resource, node and NPC markers start an exploration battle and
		// bounties start a PvP battle, and the scroll position is saved for the return trip either
		// way.
		switch (selectedMarker.markerType)
        {
		case CombinedExploreMarker.MarkerType.Resource:
			InitiateExplore();
			break;
		case CombinedExploreMarker.MarkerType.Node:
			InitiateExplore();
			break;
		case CombinedExploreMarker.MarkerType.NPC:
			InitiateExplore();
		break;
		case CombinedExploreMarker.MarkerType.Bounty:
			InitiatePVP();
		break;
		}
		
		PlayerPrefs.SetFloat("SortieMapScrollPosX", SortieMapScrollContent.anchoredPosition.x);
		PlayerPrefs.SetFloat("SortieMapScrollPosY", SortieMapScrollContent.anchoredPosition.y);
	}
	
	public void InitiateExplore()
    {
		if (isLoading) { return; }
		
		// Returns without a message when the fleet panel reports the fleet as invalid.
		if (!efm.IsValidFleet()) { return; }

		// Writes the selected stage onto the PlayerStage record chosen in ShowFleetManage, so this
		// must run after that method.
		CombatState.selectedStage.stage = selectedStage;
		Stage stage = CombatState.selectedStage.stage;

		// Fuel is checked again here, not only when the fleet panel opened; the message names the
		// stage cost.
		if (GameState.me.energy < stage.fuelCost) {
			MessageControllerNew.ShowMessage("Insufficient fuel. Need " + stage.fuelCost + " fuel.", MessageControllerNew.Type.Close, null, null);
			return;
		}
		
		// The attack button and canvases are disabled before posting; ResExplore then loads the
		// combat scene.
		efm.btnAttack.interactable = false;

		MessageControllerNew.ShowMessage(Language.Get("ENTERING_BATTLE", "General") + "...", MessageControllerNew.Type.NoClose, null, null);
		
		HideMainCanvas();
		
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		// stageId carries the id of the player's stage record, not the configured stage id.
		form.AddField("stageId", CombatState.selectedStage.id.ToString());
		form.AddField("fleet", efm.FleetDataToJSONString());
		// Saved under the key ShowFleetManage loads from, so the next attack starts with this
		// formation.
		PlayerPrefs.SetString("explore_fleet", efm.FleetDataToJSONString());

        // The reply goes to ResExplore. On error, the loading flag is cleared and the error is
        // reported.
        BgServer.CreatePost("explore/start_str", form, null, false, null)
            .Subscribe(x => ResExplore(x),
                       ex => {
                           isLoading = false;
                           BgServer.ErrorResponse(ex, "Error Start Exploration", true);
                       });
		// Set after posting; it blocks a repeated call until the reply or error handler clears it.
		isLoading = true;
	}
	
	private void ResExplore(string res)
	{
		isLoading = false;
		
		MessageControllerNew.Hide();
		
		// HasError returns null for an error reply, and the method stops there.
		JSONNode N = BgServer.HasError(res, true);
		if (N == null) { return; }
		
		CombatState.state = "explore";
		// Combat returns to this scene instead of a default one.
		CombatState.returnSceneOverride = "explore_combined";
		// A backup of the raw reply is stored with the state and the combat scene name.
		CombatBackup.SetBackup(res, CombatState.state, "combat2");
		
		// Fuel is deducted locally only after the server accepts, using the stage cost. The regen
		// start time comes from the reply so the countdown matches the server.
		GameState.me.RemoveExploreEnergy(CombatState.selectedStage.stage.fuelCost);
		SetFuelDisplay(GameState.me.energy);
		GameState.me.regenStarted = N["RegenStarted"].AsLong;
		
		CombatState.InitCombat(N);
		
		SceneLoaderController.CallSceneLoader("combat2", string.Empty, true);
	}
	
	public void InitiatePVP()
    {
		if (isLoading) { return; }
		
		if (!efm.IsValidFleet()) { return; }
		
		// Bounty contracts are checked again before posting.
		if (GameState.me.energyPvp < PVPFuelCost) {
			MessageControllerNew.ShowMessage("Insufficient Bounty Contracts. Need " + PVPFuelCost + " Bounty Contract.", MessageControllerNew.Type.Close, null, null);
			return;
		}
		
		efm.btnAttack.interactable = false;

		MessageControllerNew.ShowMessage(Language.Get("ENTERING_BATTLE", "General") + "...", MessageControllerNew.Type.NoClose, null, null);
		
		HideMainCanvas();
		
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		// The matchup key stored by ShowFleetManage tells the server which target is being
		// attacked.
		form.AddField("key", CombatState.selectedMatchup.key);
		form.AddField("fleet", efm.FleetDataToJSONString());
		// Saved under pvp_fleet, the key ShowFleetManage uses for bounties.
		PlayerPrefs.SetString("pvp_fleet", efm.FleetDataToJSONString());

        // The reply goes to ResPvpStart. On error, the loading flag is cleared and the error is
        // reported.
        BgServer.CreatePost("pvp/start_str", form, null, false, null)
            .Subscribe(x => ResPvpStart(x),
                       ex => {
                           isLoading = false;
                           BgServer.ErrorResponse(ex, "Error Start PvP", true);
                       });
		isLoading = true;
	}
	
	private void ResPvpStart(string res)
	{
		isLoading = false;
		
		MessageControllerNew.Hide();
		
		JSONNode N = BgServer.HasError(res, true);
		if (N == null) { return; }

		// One contract is removed locally after the server accepts, and the bounty fuel display is
		// refreshed from the new count.
		GameState.me.RemovePVPEnergy(PVPFuelCost); // Use cost as reference
		SetBountyFuelDisplay(GameState.me.energyPvp);
		GameState.me.regenStartedPvp = N["RegenStarted"].AsLong;

		CombatState.InitCombat(N);
		CombatState.state = "pvp";
		// Combat returns to this scene, and the reply is kept as a backup under the pvp state.
		CombatState.returnSceneOverride = "explore_combined";
		CombatBackup.SetBackup(res, CombatState.state, "combat2");
		
		SceneLoaderController.CallSceneLoader("combat2", string.Empty, true);
	}
	
	/// <summary>
	/// Refreshes both fuel bars and both countdowns from GameState. Start calls it once; the
	/// countdown methods are public for repeated calls.
	/// </summary>
	public void UpdateFuelPanels()
	{
		UpdateExploreFuelDisplay();
		UpdateExploreFuelCountdown();
		UpdateBountyFuelDisplay();
		UpdateBountyFuelCountdown();
		
	}
	
	public void UpdateExploreFuelDisplay()
	{
		fuelLabel.text = String.Format("{0:n0}",  GameState.me.energy) + " / " + String.Format("{0:n0}",  GameState.me.maxEnergy);
		// The float cast avoids integer division, so 30 of 60 fuel fills half the bar instead of
		// none.
		progressFuelBar.fillAmount = (float)GameState.me.energy / GameState.me.maxEnergy;
	}
	
	public void UpdateExploreFuelCountdown()
	{
		// The countdown shows only while regeneration has started and fuel is below max; otherwise
		// the label reads FULL.
		if (GameState.me.regenStarted > 0 && GameState.me.energy < GameState.me.maxEnergy)
		{
			// A countdown above 10000 seconds leaves the label unchanged.
			if (GameState.energyCountdown > 10000) { return; }
			// Seconds are shown as mm:ss, so 125 becomes 02:05.
			fuelTimeLabel.text = Mathf.Floor((int)GameState.energyCountdown / 60).ToString("00") + ":" + ((int)GameState.energyCountdown % 60).ToString("00");
		} else {
			fuelTimeLabel.text = Language.Get("FULL", "General");
		}
	}
	
	public void UpdateBountyFuelDisplay()
	{
		bountyFuelLabel.text = String.Format("{0:n0}",  GameState.me.energyPvp) + " / " + String.Format("{0:n0}",  GameState.me.maxEnergyPvp);
		progressFuelBarPvp.fillAmount = (float)GameState.me.energyPvp / GameState.me.maxEnergyPvp;
	}
	
	public void UpdateBountyFuelCountdown()
	{
		if (GameState.me.regenStartedPvp > 0 && GameState.me.energyPvp < GameState.me.maxEnergyPvp)
		{		
			// A countdown above 10000 seconds leaves the label unchanged. Otherwise it is shown as
			// mm:ss like the explore timer.
			if (GameState.energyCountdownPvp > 10000) { return; }
			bountyFuelTimeLabel.text = Mathf.Floor((int)GameState.energyCountdownPvp / 60).ToString("00") + ":" + ((int)GameState.energyCountdownPvp % 60).ToString("00");
		} else {
			bountyFuelTimeLabel.text = Language.Get("FULL", "General");
		}
	}
	
	public void UpdateAutoCombatSettings()
	{
		// Stored as 1 or 0 under autoplay, for code outside this controller to read.
		if (autoCombatToggle.isOn)
		{
			PlayerPrefs.SetInt("autoplay", 1);
		} else {
			PlayerPrefs.SetInt("autoplay", 0);
		}
	}
	
	public void UpdateThreatLevelWarningSettings()
	{
		// Stored as 1 or 0 under threatLevelWarning. ConfirmAttack reads the toggle itself, not
		// this key.
		if (threatLevelWarningToggle.isOn)
		{
			PlayerPrefs.SetInt("threatLevelWarning", 1);
		} else {
			PlayerPrefs.SetInt("threatLevelWarning", 0);
		}
	}
	
	public void ResetBountyTargetsSubmitButtonClick()
    {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		
		// The confirmation names the fee; SubmitResetBountyTargets runs only if the player
		// confirms.
		int fee = GetResetBountyTargetsFee();
		MessageControllerNew.ShowMessage("Reset all Bounty Targets with " + String.Format("{0:n0}", fee) + " credits?", MessageControllerNew.Type.Confirm, SubmitResetBountyTargets, null);
	}
	
	public int GetResetBountyTargetsFee()
	{
		// The fee scales with player level: level 12 pays 1,200 credits.
		return GameState.me.level * 100;
	}
	
	public void SubmitResetBountyTargets()
	{
		// Credits are checked on the client before posting. The deduction happens in
		// ResetBountyTargetsResult once the reply arrives.
		if (GameState.me.credits < GetResetBountyTargetsFee())
		{
			MessageControllerNew.ShowMessage("You do not have enough credits.", MessageControllerNew.Type.Close, null, null);
			return;
		}
		
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		
		MessageControllerNew.ShowMessage(Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose, null, null);
		
		// The reply goes to ResetBountyTargetsResult; errors go to BgServer.ErrorResponse.
		BgServer.CreatePost("pvp/reset", form, null, true, null)
            .Subscribe(x => ResetBountyTargetsResult(x),
                       ex => BgServer.ErrorResponse(ex, "Error ResetBountyTargets reset", true));
	}
	
	private void ResetBountyTargetsResult(string res)
	{
		MessageControllerNew.ShowMessage("Reset of Bounty Targets completed.", MessageControllerNew.Type.Close, null, null);
		
		JSONNode N = BgServer.HasError(res, true);
		if (N == null) { return; }
		
		// On success, credits drop by the fee at the current level and the currency display
		// refreshes.
		GameState.me.credits -= GetResetBountyTargetsFee();
		ResourcesPanel.current.UpdateIngameCurrencyDisplay(0);

        // The matchup list is replaced from the reply's Matchups array, and the bounty markers are
        // rebuilt from it.
        JSONArray list = N["Matchups"] as JSONArray;
        CombatState.InitPvpList2(list);

		RandomizePVPMarkers();
	}
	
	private IEnumerator ShowTutorialArrow()
	{
		// Stops at once if no arrow is assigned. Otherwise it waits two seconds of frame time,
		// then shows the arrow.
		if (tutorialArrow == null) { yield break; }
		
		float elapsedTime = 0.0f;
		while (elapsedTime < 2f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		tutorialArrow.SetActive(true);
	}

	//tutorial
	public void EndSortieMapTutorial1(){
		return ;
	}

	//tutorial
	public void EndSortieMapTutorial2(){
		return ;
	}

	private void CheckForCreditsToUnlockShip1()
	{
		// Starts the waiting conversation once credits reach the tutorial's unlock amount.
		if (GameState.me.credits >= TutorialController.UNLOCK_SHIP1_CREDIT)
		{
			TutorialController.StartConversation("AwaitingCreditsToUnlockShip1");
		}
	}
	
	private void CheckForCreditsToUnlockShip2()
	{
		
	}
	
	public void RedirectToHanger()
	{
		// Loads the fleet_manage scene through the scene loader.
		SceneLoaderController.CallSceneLoader("fleet_manage", string.Empty, true);
	}
    
    public void CenterCameraOnPosition(float targetX, float targetY) 
    {
        // Resets the content, then shifts it by its own position minus the target. With the
        // content at x 100 and a target at x 30, the content moves to 170, so a child that sat at
        // 30 ends up at 100.
        SortieMapScrollContent.anchoredPosition = new Vector2(0f, 0f);
        
        float offsetX = SortieMapScrollContent.transform.position.x - targetX;
        float offsetY = SortieMapScrollContent.transform.position.y - targetY;
        SortieMapScrollContent.transform.position = new Vector3(SortieMapScrollContent.transform.position.x + offsetX, SortieMapScrollContent.transform.position.y + offsetY, SortieMapScrollContent.transform.position.z);
    }

    public void EnableMapScrolling(bool flg = true)
    {
        if (SortieMapGR != null)
        {
            // flg defaults to true. It turns map dragging and tapping on or off through the
            // raycaster, as the flagship moves do.
            SortieMapGR.enabled = flg;
        }
    }
    
    public void ShowTutorialMarkerAlert()
    {
        // Shows the hint for 2 seconds.
        TutorialController.ShowTutorialMessage("Tap the map marker.", 2.0f);
    }
    
    #region Multilingual Support Functions
    
    public void UpdateUITranslations()
    {
        // An exception from a missing label or lookup is logged as a warning. Labels after the
        // failing one keep their old text, and PreloadElements carries on.
        try
		{
		txtReturnToBase.text = Language.Get("RETURN_TO_BASE", "General");
        txtFormation.text = Language.Get("FORMATION", "General");
		txtAutoCombat.text = Language.Get("AUTO_COMBAT", "General");
        txtRangePenalty.text = Language.Get("RANGE_PENALTY", "General");
        txtTargetAttack.text = Language.Get("ATTACK", "General");
        txtFormationAttack.text = Language.Get("ATTACK", "General");
		txtFormationCancel.text = Language.Get("CANCEL", "General");
        txtYourFleet.text = Language.Get("YOUR_FLEET", "General");
        txtEnemyFleet.text = Language.Get("ENEMY_FLEET", "General");
		txtAttackDirection.text = Language.Get("ATTACK_DIRECTION", "General");
        txtPlayerAccuracyNone.text = Language.Get("NONE", "General");
        txtEnemyAccuracyNone.text = Language.Get("NONE", "General");
        txtPlayerAccuracy10.text = "-10% " + Language.Get("ACCURACY", "General");
        txtEnemyAccuracy10.text = "-10% " + Language.Get("ACCURACY", "General");
        txtPlayerAccuracy5.text = "-5% " + Language.Get("ACCURACY", "General");
        txtEnemyAccuracy5.text = "-5% " + Language.Get("ACCURACY", "General");
        txtReset.text = Language.Get("RESET", "General");
        txtResetAllBounty.text = Language.Get("RESET_ALL_BOUNTY_TARGETS", "General") + "?";
		txtCost.text = Language.Get("COST", "General");
		markerRightTextLabel.text = Language.Get("INFAMY", "General");
		txtCampaignPanelYesUseButton.text = Language.Get("USE", "General").ToUpper();
		txtCampaignPanelCloseButton.text = Language.Get("CLOSE", "General").ToUpper();
		txtCampaignPanelLockedButton.text = Language.Get("LOCKED", "General").ToUpper();
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogWarning(e);
        }
    }
    
    #endregion


}

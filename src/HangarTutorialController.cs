/*
 * Runs a scripted hangar tutorial as a numbered step machine. StartHangarTutorial builds mock
 * PlayerInventory items from inline JSON, arranges the panels and picks the first step: 100 when
 * GameState.me.tutorial is 7, otherwise 0. processTutorial then runs the case for the current
 * hangarTutorialProgress. Each case starts a DialogueManager conversation, shows a message, or
 * wires a one-shot button listener, and many of those listeners call updateTutorialProgress, which
 * increments the step and dispatches again. A tutorial arrow is kept on the next target, and
 * EndHangarTutorial restores the base panel and, for two tutorial values, records progress and
 * loads the main menu.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using SimpleJSON;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using LocalizationPackage;

/// <summary>
/// The equipment and upgrade screens are faked with prebuilt icons and hardcoded text. Only the
/// PlayerInventory objects built in StartHangarTutorial supply real item names, descriptions and
/// stats.
/// </summary>
public class HangarTutorialController : MonoBehaviour
{
	/// <summary>
	/// Shown again by EndHangarTutorial and hidden while the tutorial runs; the tutorialPanel
	/// beside it is toggled the opposite way.
	/// </summary>
	public GameObject basePanel;
	public GameObject tutorialPanel;
		
	public GameObject equipmentPanel;
	public GameObject inventoryPanel;
	public GameObject powerupButton;
	
	/// <summary>
	/// Slot click areas get their tutorial listeners added by processTutorial and cleared by the
	/// handler they invoke, so each slot reacts only at the step that expects it.
	/// </summary>
	public Button clickAreaWeap1;
	public Button clickAreaWeap2;
	public Button clickAreaWeap3;
	public Button clickAreaEngine;
	public Button clickAreaArmor;
	public Button clickAreaShield;
	public Button clickAreaCrew;

	
	public Button clickAreaShip1;
	public GameObject ship1HighlightImage;
	
	public Button clickAreaShip2;
	public GameObject ship2HighlightImage;
	
	/// <summary>
	/// Gets clickInventoryPanelCloseBtn attached after an item is picked, or after the upgrade
	/// panel is closed; that close is what advances most equipment steps.
	/// </summary>
	public Button inventoryPanelCloseBtn;
	public Button powerupPanelOpenBtn;
	public Button powerupPanelCloseBtn;
	public Button powerupResultPanelCloseBtn;
	/// <summary>
	/// These three fodder areas are enabled one per step (105, 106, 107), and each passes its order
	/// (1, 2 or 3) as the count that drives the shown XP gain.
	/// </summary>
	public Button clickAreaPowerupFodder;
	public Button clickAreaPowerupFodder2;
	public Button clickAreaPowerupFodder3;
	public Button clickAreaPowerupButton;

	/// <summary>
	/// The pointer object moved by positionTutorialArrow and the tracking logic in Update; every
	/// arrow helper checks it for null before touching it.
	/// </summary>
	public GameObject tutorialArrowPanel;
	
	// Weapons
	public GameObject spaceCannonIcon;
	public GameObject gaussAutoannonIcon;
	public GameObject spaceTorpedoIcon;
	public Button spaceTorpedoIconClickArea;
	
	// Armors
	public GameObject terasteelPlatingIcon;
	public Button terasteelPlatingIconClickArea;
	
	// Shields
	public GameObject kineticShellIcon;
	public GameObject kineticShell2Icon;
	public Button kineticShellIconClickArea;
	
	// Engines
	public GameObject fluxEngineIcon;
	public Button fluxEngineIconClickArea;
	
	// Space Scanner
	public GameObject scannerProbeIcon;
	public Button scannerProbeIconClickArea;
	
	// Crew
	public GameObject crewLuciaIcon;
	public GameObject crewHoshizoraIcon;
	public Button crewHoshizoraIconClickArea;
	
	// Ships Equipments
	public GameObject shipVengeanceIcon;
	public GameObject shipElementalIcon;
	public GameObject shipCaduceusIcon;
	
	// Equipped Weapons
	public GameObject spaceCannonIconEquipped;
	public GameObject gaussAutoannonIconEquipped;
	public GameObject spaceTorpedoIconEquipped;
	
	// Equipped Armors
	public GameObject terasteelPlatingIconEquipped;
	
	// Equipped Shields
	public GameObject kineticShellIconEquipped;
	
	// Equipped Engines
	public GameObject fluxEngineIconEquipped;
	
	// Equipped Space Scanner
	public GameObject scannerProbeIconEquipped;
	
	// Equipped Crew
	public GameObject crewLuciaIconEquipped;
	public GameObject crewHoshizoraIconEquipped;
	
	// Item enchance fodders
	public GameObject powerupFodderIcon;
	public GameObject powerupFodderIcon2;
	public GameObject powerupFodderIcon3;
	public GameObject powerupSelectedFodderIcon;
	public GameObject powerupSelectedFodderIcon2;
	public GameObject powerupSelectedFodderIcon3;
	
	public Text inventoryHeaderText;
	public Text inventoryPanelPowerUpButtonText;
	public Text powerupBackButtonLabel;

	// Details section
	public GameObject crewDetailsPanel;
	public Text crewDetailsHeaderText;
	public Text crewDetailsLevelText;
	public Text crewDetailsExpLabel;
	public Text crewDetailsEXPText;
	public Slider crewDetailsEXPSlider;
	public Text crewDetailsStatsText;
	public Text crewDetailsDescriptionText;
	public Text crewDetailsSpecialLabel;
	public Text crewDetailsSkillName;
	public Text crewDetailsSkillDescription;
	public RawImage crewDetailsAvatarImage;
	public Animator crewDetailsDialogueAnimator;
	public GameObject crewDetailsRarityPanel;
	public GameObject crewDetailsDialoguePanel;
	public Text crewDetailsDialogueLabel;
	public CrewSkillIcon[] crewDetailsSkillIcons;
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
	public Text WeaponsLabel;
	public Text PartsLabel;
	public Text CaptainLabel;
	
	/// <summary>
	/// These PlayerInventory fields stay null until StartHangarTutorial builds them.
	/// displayEquipInfo and the upgrade steps dereference them, so those paths must not run before
	/// the tutorial is started.
	/// </summary>
	private PlayerInventory spaceTorpedo;
	private PlayerInventory terasteelPlating;
	private PlayerInventory kineticShell;
	/// <summary>
	/// Holds the pre-upgrade copy. Its JSON matches kineticShell; fluxEngineOld below differs from
	/// fluxEngine only in Level (1 versus 2), so the upgrade steps can show a before and an after
	/// state.
	/// </summary>
	private PlayerInventory kineticShellOld;
	private PlayerInventory fluxEngine;
	private PlayerInventory fluxEngineOld;
	private PlayerInventory scannerProbe;
	private PlayerInventory crewLucia;
	private PlayerInventory crewHoshizora;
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
	public GameObject selectedComponentsHolder;
	public UnityEngine.UI.Button enhanceButton;
	public Text enhanceButtonText;
	public GameObject enhanceItemPrefab;
	public GameObject sceneObjects;
	public GameObject resultsPanel;
	public GameObject resultsBGPanelCanvas;
	public Text resultsLevelText;
	public Slider resultsXPSlider;
	public GameObject resultsRarityPanel;
	public UnityEngine.UI.RawImage resultsItemRawImage;
	public GameObject resultsItemIconHolderPanel;
	public ParticleSystem enhanceAnimBurst;
	public GameObject animBGFX;
	public GameObject shipEnhanceResultHolder;
	public Text inventoryPanelTitleLabel;

	/// <summary>
	/// Current step number. Cases 0–14 form the equipment walkthrough and 100–110 the upgrade
	/// walkthrough. Any other value matches no case in processTutorial and does nothing.
	/// </summary>
	private int hangarTutorialProgress;
	/// <summary>
	/// Set together with trackedObject by TrackGameObject. While both are set, Update moves the
	/// arrow every frame.
	/// </summary>
	private bool isArrowTrackingObject;
	private GameObject trackedObject;
	/// <summary>
	/// These two objects bound the arrow's x position while an object is tracked, keeping the arrow
	/// on screen when the target scrolls past either edge.
	/// </summary>
	public GameObject ScrollStart;
	public GameObject ScrollEnd;
	
	void Start()
	{
		// hide the arrow initially.
		ShowTutorialArrow (false);
	}
	
	/// <summary>
	/// Moves the arrow to a world position and shows it. A y scale of -1 mirrors the arrow
	/// vertically; step 109 uses this for the close button. The scale is reset to 1 on every
	/// unflipped call, so a flip never carries over.
	/// </summary>
	public void positionTutorialArrow(Vector3 position, bool isFlipped = false)
	{
		if (tutorialArrowPanel == null)
			return;
		
		tutorialArrowPanel.transform.position = position;
		
		if (isFlipped)
		{
			tutorialArrowPanel.transform.localScale = new Vector3 (1f, -1f, 1f);
		}
		else
		{
			tutorialArrowPanel.transform.localScale = new Vector3 (1f, 1f, 1f);
		}
		
		ShowTutorialArrow (true);
	}
	
	/// <summary>
	/// Waits until the end of the frame before reading the target's position. The inventory panel
	/// has just been activated in the same call, and waiting lets its layout run before the
	/// position is read. The arrow's flip state is left as it was.
	/// </summary>
	private System.Collections.IEnumerator positionTutorialArrowEndFrame(GameObject go)
	{
		yield return new WaitForEndOfFrame ();

		tutorialArrowPanel.transform.position = go.transform.position;
		ShowTutorialArrow (true);
	}
	
	private void ShowTutorialArrow(bool flg)
	{
		if (tutorialArrowPanel == null)
			return;

		tutorialArrowPanel.gameObject.SetActive (flg);
	}

	/// <summary>
	/// Clamps the tracked object's x into [ScrollStart.x, ScrollEnd.x] and keeps its y and z. For
	/// example, with a start of 0, an end of 3 and a target at x = 5, the arrow sits at x = 3.
	/// Every frame this also calls positionTutorialArrow, which shows the arrow again.
	/// </summary>
	void Update()
	{
		if (isArrowTrackingObject && trackedObject != null)
		{
			float posX = trackedObject.transform.position.x < ScrollStart.transform.position.x ?  ScrollStart.transform.position.x : trackedObject.transform.position.x;
			posX = posX > ScrollEnd.transform.position.x ? ScrollEnd.transform.position.x : posX;
			positionTutorialArrow(new Vector3(posX, trackedObject.transform.position.y, trackedObject.transform.position.z), false);
		}
	}

	/// <summary>
	/// A null argument turns tracking off, clears the target and hides the arrow. A non-null
	/// argument only starts tracking; the arrow appears on the next Update.
	/// </summary>
	public void TrackGameObject(GameObject go)
	{
		if (go == null)
		{
			isArrowTrackingObject = false;
			trackedObject = null;
			ShowTutorialArrow (false);
			return;
		}

		isArrowTrackingObject = true;
		trackedObject = go;
	}

	/// <summary>
	/// Entry point. Must run before any other tutorial method, because it creates the mock
	/// inventories, sets the panel layout and picks the starting step before the first dispatch.
	/// </summary>
	public void StartHangarTutorial()
	{
		#region Localization Translations Script
		// All label assignments share one try block, so if one label reference is null the
		// exception is logged and every assignment after it is skipped.
		try
		{
			WeaponsLabel.text = Language.Get("WEAPONS_TO_UPPER", "Game Terms", "WEAPONS");
			PartsLabel.text = Language.Get("PARTS_TO_UPPER", "Game Terms", "PARTS");
			CaptainLabel.text = Language.Get("CAPTAIN_TO_UPPER", "Game Terms", "CAPTAIN");

			crewDetailsExpLabel.text = Language.Get("EXP", "General", "EXP");
			itemDetailsExpLabel.text = Language.Get("EXP", "General", "EXP");
			
			crewDetailsSpecialLabel.text = Language.Get("CREW_SPECIAL_TOUPPER", "Game Terms", "SPECIAL");
			itemDetailsSpecialLabel.text = Language.Get("SPECIAL", "General", "SPECIAL");

			inventoryPanelPowerUpButtonText.text = Language.Get (PowerupController.ITEM_UPGRADE_TEXT, "General", PowerupController.ITEM_UPGRADE_TEXT).ToUpper();
			enhanceButtonText.text = Language.Get (PowerupController.ITEM_UPGRADE_TEXT, "General", PowerupController.ITEM_UPGRADE_TEXT).ToUpper();

			inventoryPanelTitleLabel.text = Language.Get("SELECT_COMPONENTS", "General", "SELECT COMPONENTS");

			powerupBackButtonLabel.text = Language.Get("BACK", "General", "BACK");
		}
		catch (System.Exception ex)
		{
			Debug.LogWarning(ex);
		}
		#endregion

		// Setup Small Space Torpedo
		spaceTorpedo = new PlayerInventory();
		// Each item is built by parsing a JSON record with PlayerInventory.initInventory rather
		// than loading it from the player's data. That keeps the tutorial's items out of the
		// player's inventory.
		spaceTorpedo.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":3,\"ItemType\":1,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));

		// Setup Common Terasteel Plating Armor
		terasteelPlating = new PlayerInventory();
		terasteelPlating.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":4,\"ItemType\":2,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));

		// Setup Common Kinetic Shield
		kineticShell = new PlayerInventory();
		kineticShell.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));
		kineticShellOld = new PlayerInventory();
		kineticShellOld.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":573,\"ItemType\":3,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));

		// Setup Uncommon Flux Engine
		fluxEngine = new PlayerInventory();
		fluxEngine.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":8,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":2,\"Status\":1}"));
		fluxEngineOld = new PlayerInventory();
		fluxEngineOld.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":8,\"ItemType\":4,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1}"));

		// Setup Normal Scanner Probe
		scannerProbe = new PlayerInventory();
		// This record and the two crew records below carry a Skills array. The crew details view
		// later reads crew.skills[0] from the item for its skill name and description.
		scannerProbe.initInventory(SimpleJSON.JSON.Parse("{\"Id\":100,\"UserId\":0,\"ShipId\":0,\"ItemId\":16,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":100,\"SkillId\":165,\"SkillLevel\":1,\"IsSpecial\":false}]}"));

		// Setup Crew Lucia
		crewLucia = new PlayerInventory();
		crewLucia.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":705,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":0,\"SkillId\":188,\"SkillLevel\":1,\"IsSpecial\":false}]}"));

		// Setup Crew Hoshizora
		crewHoshizora = new PlayerInventory();
		crewHoshizora.initInventory(SimpleJSON.JSON.Parse("{\"Id\":0,\"UserId\":0,\"ShipId\":0,\"ItemId\":689,\"ItemType\":5,\"ItemRarity\":1,\"ItemOrder\":1,\"Xp\":0,\"Level\":1,\"Status\":1,\"Skills\":[{\"Id\":0,\"UserId\":0,\"InventoryId\":0,\"ItemId\":689,\"SkillId\":165,\"SkillLevel\":1,\"IsSpecial\":false}]}"));

		// Selects the ship found by GetShipIndex(6) as the starting view. Step 4 later switches to
		// the index for id 1.
		int FriendlyX6ShipIndex = EquipmentController.current.GetShipIndex(6);
		EquipmentController.current.SelectShip(FriendlyX6ShipIndex);
		
		// Starts from a clean inventory. Each step turns on only the icon it needs, so leftover
		// icons from the scene layout do not show.
		hideAllEquipIcons();

		basePanel.SetActive(false);
		equipmentPanel.SetActive(true);
		inventoryPanel.SetActive(false);
		powerupPanel.SetActive(false);

		crewHoshizoraIconEquipped.SetActive(false);
		shipCaduceusIcon.SetActive(false);
		tutorialPanel.SetActive(true);

		// When tutorial is 7, the flow jumps straight to the Caduceus/upgrade branch at 100.
		// EndHangarTutorial uses the same value 7 to decide which progress value to save.
		if (GameState.me.tutorial == 7)
		{
			// Auto go to step 2 but do not update the progress yet
			hangarTutorialProgress = 100;
		}
		else
		{
			// Otherwise reset the progress to zero
			hangarTutorialProgress = 0;
		}

		processTutorial ();
		
	}
	
	/// <summary>
	/// Every step transition goes through here. It increments by exactly one and dispatches
	/// immediately, so a handler that calls it twice skips a step.
	/// </summary>
	public void updateTutorialProgress()
	{
		hangarTutorialProgress++;
		processTutorial ();
	}
	
	/// <summary>
	/// Dispatches on hangarTutorialProgress. Dialogue cases (0, 5, 7, 9, 11, 13, 102) do not
	/// advance by themselves; moving on from them needs a call to the public
	/// updateTutorialProgress. Button cases advance from the listener they attach.
	/// </summary>
	private void processTutorial()
	{
		#region Debug
		Utils.DebugLog ("processTutorial: " + hangarTutorialProgress);
		#endregion

		switch (hangarTutorialProgress)
		{
			#region Initial
			case 0: // Start of tutorial
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("EquipTutorial1");
				break;
				
			// Shows the message and defers the advance to updateTutorialProgressWhenVisible, so
			// step 2 begins shortly after, once the trigger fires, rather than in this same call.
			case 1: // hoshizora joins
				MessageControllerNew.ShowMessage("Hoshizora has joined your crew.", MessageControllerNew.Type.Close);
				updateTutorialProgressWhenVisible (tutorialPanel);
				break;
			// Start of Hoshizora
			case 2: // crew slot
				// The crew slot opens the inventory with Hoshizora as the target. Picking her adds
				// the close-button listener, and closing the panel advances to step 3.
				TutorialController.ShowTutorialMessage ("Tap the crew slot to assign a new crew member.", 2f);

				crewLuciaIcon.SetActive (true);
				crewHoshizoraIcon.SetActive (true);
				clickAreaCrew.onClick.AddListener (() => { openInventoryPanelHandler(clickAreaCrew, crewHoshizoraIcon); } );
				positionTutorialArrow (clickAreaCrew.transform.position);
				inventoryHeaderText.text = Language.Get("CREW", "Game Terms", "Crew");
				displayEquipInfo(crewLuciaIcon);

				break;

			// Swaps the equipped crew icon to Hoshizora to reflect the assignment just made. The
			// Elemental's click area advances once and clears its own listeners so later taps do
			// nothing.
			case 3: // prompt to select the Elemental
				crewLuciaIconEquipped.SetActive (false);
				crewHoshizoraIconEquipped.SetActive (true);

				TutorialController.ShowTutorialMessage ("Tap the Elemental to select it.", 2f);
				clickAreaShip2.onClick.AddListener (() => { clickAreaShip2.onClick.RemoveAllListeners(); updateTutorialProgress(); } );
				positionTutorialArrow (clickAreaShip2.transform.position);

				break;

			// Switches the view to the second ship. It clears every equipped icon so the new ship
			// appears empty, then sets the crew slot to open the inventory targeting Lucia.
			case 4: // prompt to open crew slot
				ship1HighlightImage.SetActive (false);
				ship2HighlightImage.SetActive (true);

				EquipmentController.current.SelectShip(EquipmentController.current.GetShipIndex(1));

				spaceCannonIconEquipped.SetActive (false);
				gaussAutoannonIconEquipped.SetActive (false);
				spaceTorpedoIconEquipped.SetActive (false);
				terasteelPlatingIconEquipped.SetActive (false);
				kineticShellIconEquipped.SetActive (false);
				fluxEngineIconEquipped.SetActive (false);
				scannerProbeIconEquipped.SetActive (false);
				
				crewLuciaIconEquipped.SetActive (false);
				crewHoshizoraIconEquipped.SetActive (false);
				crewHoshizoraIcon.SetActive (false);

				TutorialController.ShowTutorialMessage ("Tap the crew slot to assign a new crew member.", 2f);
				clickAreaCrew.onClick.AddListener (() => { openInventoryPanelHandler(clickAreaCrew, crewLuciaIcon); } );
				positionTutorialArrow (clickAreaCrew.transform.position);
				
				break;
				
			case 5: // Lucia equipped
				crewLuciaIcon.SetActive (false);
				crewLuciaIconEquipped.SetActive (true);
				ShowTutorialArrow (false);
				
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("EquipTutorial2");
				
				break;

			// Two listeners are wired here: the slot opens the inventory, and the torpedo's own
			// click area starts the EquipTutorial3 conversation when the item is tapped. Steps 8,
			// 10 and 12 repeat this pattern for armor, shield and engine.
			case 6: // prompt to assign weapon escort
				spaceTorpedoIcon.SetActive (true);
				clickAreaWeap1.onClick.AddListener (() => { openInventoryPanelHandler(clickAreaWeap1, spaceTorpedoIcon); } );
				showTutorialDialogueOnClick (spaceTorpedoIconClickArea, "EquipTutorial3");
				positionTutorialArrow (clickAreaWeap1.transform.position);
				
				TutorialController.ShowTutorialMessage ("Tap an empty weapon slot.", 2f);
				inventoryHeaderText.text = Language.Get("WEAPON", "Game Terms", "Weapon");
				
				break;
				
			// Marks the torpedo as installed by swapping the inventory icon for the equipped icon.
			// The matching odd steps 9, 11 and 13 do the same for their items.
			case 7: // weapon equipped
				spaceTorpedoIcon.SetActive (false);
				spaceTorpedoIconEquipped.SetActive (true);
				ShowTutorialArrow (false);
				
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("EquipTutorial4");
				
				break;

			case 8: // prompt to assign armor escort
				terasteelPlatingIcon.SetActive (true);
				clickAreaArmor.onClick.AddListener (() => { openInventoryPanelHandler(clickAreaArmor, terasteelPlatingIcon); } );
				showTutorialDialogueOnClick (terasteelPlatingIconClickArea, "EquipTutorial5");
				positionTutorialArrow (clickAreaArmor.transform.position);
				
				TutorialController.ShowTutorialMessage ("Tap the Armor slot.", 2f);
				inventoryHeaderText.text = Language.Get("ARMOR", "Game Terms", "Armor");
				
				break;
				
			case 9: // armor equipped
				terasteelPlatingIcon.SetActive (false);
				terasteelPlatingIconEquipped.SetActive (true);
				ShowTutorialArrow (false);
				
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("EquipTutorial6");
				
				break;

			case 10: // prompt to assign shield escort
				kineticShellIcon.SetActive (true);
				TutorialController.ShowTutorialMessage ("Tap the Shield slot.", 2f);
				clickAreaShield.onClick.AddListener (() => { openInventoryPanelHandler(clickAreaShield, kineticShellIcon); } );
				showTutorialDialogueOnClick (kineticShellIconClickArea, "EquipTutorial7");
				positionTutorialArrow (clickAreaShield.transform.position);
				
				inventoryHeaderText.text = Language.Get("SHIELD", "Game Terms", "Shield");
				
				break;
				
			case 11: // shield equipped
				kineticShellIcon.SetActive (false);
				kineticShellIconEquipped.SetActive (true);
				ShowTutorialArrow (false);
				
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("EquipTutorial8");
				
				break;

			case 12: // prompt to assign engine escort
				fluxEngineIcon.SetActive (true);
				TutorialController.ShowTutorialMessage ("Tap the Engine slot.", 2f);
				clickAreaEngine.onClick.AddListener (() => { openInventoryPanelHandler(clickAreaEngine, fluxEngineIcon); } );
				showTutorialDialogueOnClick (fluxEngineIconClickArea, "EquipTutorial9");
				positionTutorialArrow (clickAreaEngine.transform.position);
				
				inventoryHeaderText.text = Language.Get("ENGINE", "Game Terms", "Engine");
				
				break;
				
			case 13: // engine equipped
				fluxEngineIcon.SetActive (false);
				fluxEngineIconEquipped.SetActive (true);
				ShowTutorialArrow (false);
				
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("EquipTutorial10");
				
				break;

			// This step is reached by an advance after EquipTutorial10. It ends this branch; steps
			// 100 and above are only reached by starting at 100.
			case 14: // end of EquipTutorial10
				EndHangarTutorial();
				break;
			// End of Hoshizora
			#endregion

			#region Caduceus 
			case 100: // Caduceus Unlock
				shipCaduceusIcon.SetActive (true);
				crewHoshizoraIconEquipped.SetActive (true);
				crewLuciaIconEquipped.SetActive (false);
				fluxEngineIconEquipped.SetActive (true);

				Ship s = null;
				
				// Searches the ship config table for TutorialController.UNLOCK_SHIP2_ID and stops
				// at the first match.
				foreach (DictionaryEntry de in GameState.configs ["Ship"] as Hashtable)
				{
					Ship ship = de.Value as Ship;
					
					Utils.DebugLog("s.id is " + ship.id);
					if (ship.id == TutorialController.UNLOCK_SHIP2_ID)
					{
						s = ship;
						break;
					}
				}
				
				// If the ship is found, the unlock message is shown and the step waits on the
				// visibility trigger. If not, the step advances at once, so step 101 runs inside
				// this same call.
				if (s != null)
				{
					MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("UNLOCKED", "General") + ": " + s.translatedName(), MessageControllerNew.Type.Close);
					updateTutorialProgressWhenVisible (tutorialPanel);
				}
				else
				{
					updateTutorialProgress();
				}
				break;

			case 101: // IV joins
				MessageControllerNew.ShowMessage("IV has joined your crew.", MessageControllerNew.Type.Close);
				updateTutorialProgressWhenVisible (tutorialPanel);
				break;

			case 102: // intro to powerup messages
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation("UpgradeTutorial1");

				break;
			
			// Tapping the engine slot opens the fake inventory with the Flux Engine preselected,
			// and it also starts UpgradeTutorial2 through a second listener on the same button.
			case 103: // highlight engine
				clickAreaEngine.onClick.AddListener (() => { powerupTutorialPart1(clickAreaEngine); } );
				showTutorialDialogueOnClick(clickAreaEngine, "UpgradeTutorial2");
				positionTutorialArrow(clickAreaEngine.transform.position);
				break;
			
			// The powerup button opens the upgrade panel and starts UpgradeTutorial3. Neither
			// listener advances the step; that is left to an updateTutorialProgress call.
			case 104: // highlight powerup
				positionTutorialArrow (powerupButton.transform.position);
				showTutorialDialogueOnClick(powerupPanelOpenBtn, "UpgradeTutorial3");
				powerupPanelOpenBtn.onClick.AddListener (() => { powerupTutorialPart2(powerupPanelOpenBtn); });
				break;
				
			// Each fodder tap advances by itself through onPowerupFodderClick, so steps 105, 106
			// and 107 chain directly to the enhance step at 108.
			case 105: //add fodder
				positionTutorialArrow (clickAreaPowerupFodder.transform.position);
				clickAreaPowerupFodder.onClick.AddListener (() => { powerupTutorialPart3(clickAreaPowerupFodder, powerupFodderIcon, powerupSelectedFodderIcon, 1); });
				
				break;

			case 106:
				positionTutorialArrow (clickAreaPowerupFodder2.transform.position);
				clickAreaPowerupFodder2.onClick.AddListener (() => { powerupTutorialPart3(clickAreaPowerupFodder2, powerupFodderIcon2, powerupSelectedFodderIcon2, 2); });
				break;

			case 107:
				positionTutorialArrow (clickAreaPowerupFodder3.transform.position);
				clickAreaPowerupFodder3.onClick.AddListener (() => { powerupTutorialPart3(clickAreaPowerupFodder3, powerupFodderIcon3, powerupSelectedFodderIcon3, 3); });
				break;
			
			// The enhance tap plays the result animation and then waits for the result panel's
			// close button. Closing it starts UpgradeTutorial4, and an updateTutorialProgress call
			// is needed to reach 109.
			case 108: // enhance button click
				positionTutorialArrow (clickAreaPowerupButton.transform.position);
				clickAreaPowerupButton.onClick.AddListener (() => { powerupTutorialPart4(clickAreaPowerupButton); });
				break;
				
			// The arrow is flipped for this target. Closing the upgrade panel returns to the
			// inventory, and closing the inventory then advances to 110.
			case 109: //close powerup
				powerupPanelCloseBtn.onClick.AddListener (() => { powerupTutorialPart6(powerupPanelCloseBtn); });
				positionTutorialArrow (powerupPanelCloseBtn.transform.position, true);
				break;
			
			case 110: //hangar tutorial done
				EndHangarTutorial();
				break;
			#endregion
		}
	}
	
	/// <summary>
	/// The click sound plays before the null check. Removing all listeners from the slot button
	/// makes a second tap unable to reopen the panel or stack handlers. The message shown is chosen
	/// by comparing the target against each known icon reference.
	/// </summary>
	private void openInventoryPanelHandler(Button button, GameObject tutorialArrowTarget = null)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		if (button == null)
			return;
		
		button.onClick.RemoveAllListeners();

		inventoryPanel.SetActive (true);
		equipmentPanel.SetActive (false);

		if (tutorialArrowTarget != null)
		{
			// The click handler is attached to the target icon before the arrow is moved. Tapping
			// it leads to the close-button listener that moves the step forward.
			addEquipIconHandler(tutorialArrowTarget);
			StartCoroutine(positionTutorialArrowEndFrame(tutorialArrowTarget));
		}

		if (tutorialArrowTarget == crewHoshizoraIcon)
		{
			TutorialController.ShowTutorialMessage ("Tap Hoshizora's portrait to assign her to the Vengeance.", 2f);
		}
		else if (tutorialArrowTarget == crewLuciaIcon)
		{
			TutorialController.ShowTutorialMessage ("Tap Lucia's portrait to assign her to the Elemental", 2f);
		}
		else if (tutorialArrowTarget == spaceTorpedoIcon)
		{
			TutorialController.ShowTutorialMessage ("Tap the Space Torpedo to install the weapon.", 2f);
		}
		else if (tutorialArrowTarget == terasteelPlatingIcon)
		{
			TutorialController.ShowTutorialMessage ("Tap the Terasteel plating to install it.", 2f);
		}
		else if (tutorialArrowTarget == kineticShellIcon)
		{
			TutorialController.ShowTutorialMessage ("Tap the Kinetic Shell to install it.", 2f);
		}
		else if (tutorialArrowTarget == fluxEngineIcon)
		{
			TutorialController.ShowTutorialMessage ("Tap the Flux Engine to install it.", 2f);
		}
	}

	/// <summary>
	/// Removes itself first, so one close press gives exactly one advance, even though several
	/// steps add this same listener.
	/// </summary>
	private void clickInventoryPanelCloseBtn()
	{
		inventoryPanelCloseBtn.onClick.RemoveListener (clickInventoryPanelCloseBtn);
		AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);

		inventoryPanel.SetActive (false);
		equipmentPanel.SetActive (true);

		itemDetailsPanel.SetActive (false);
		crewDetailsPanel.SetActive (false);
		updateTutorialProgress();
	}
	
	/// <summary>
	/// Opens the inventory with the Flux Engine icon ticked and highlighted, as if already
	/// selected, and shows the powerup button. It does not advance the step.
	/// </summary>
	private void powerupTutorialPart1(Button button)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		if (button == null)
			return;
		
		button.onClick.RemoveAllListeners();

		inventoryPanel.SetActive (true);
		equipmentPanel.SetActive (false);

		inventoryHeaderText.text = Language.Get("ENGINE", "Game Terms", "Engine");

		fluxEngineIcon.SetActive (true);
		EquipmentNewGUIIcon itemIcon = fluxEngineIcon.GetComponentInChildren<EquipmentNewGUIIcon>();
		if (itemIcon != null)
		{
			itemIcon.tickImage.SetActive (true);
			itemIcon.hightlightImage.SetActive (true);
			displayEquipInfo (fluxEngineIcon);
		}
		
		powerupButton.SetActive (true);

		ShowTutorialArrow (false);

	}
	
	/// <summary>
	/// Fills the upgrade panel from the level-1 fluxEngineOld with 0 XP before showing it. It hides
	/// sceneObjects, which part 6 shows again.
	/// </summary>
	private void powerupTutorialPart2(Button button)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		if (button == null)
			return;
		
		button.onClick.RemoveAllListeners();

		ShowEnhanceEngineStats (fluxEngineOld, 0);
		itemBuffedStatsLabel.text = "\n+ 0";
		
		equipmentPanel.SetActive (false);
		inventoryPanel.SetActive (false);
		powerupPanel.SetActive (true);

		sceneObjects.SetActive (false);

		ShowTutorialArrow (false);

	}
	
	/// <summary>
	/// Clears the area's listeners before applying the selection, so a fodder icon cannot be
	/// counted twice.
	/// </summary>
	private void powerupTutorialPart3(Button button, GameObject powerupFodderIcon, GameObject powerupSelectedFodderIcon, int cnt = 0)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_select_item", false);
		if (button == null)
			return;
		
		button.onClick.RemoveAllListeners();

		onPowerupFodderClick(powerupFodderIcon, powerupSelectedFodderIcon, cnt);
	}
	
	/// <summary>
	/// Adds the result-panel close listener only after the result is shown. Part 5 therefore runs
	/// once per enhance tap.
	/// </summary>
	private void powerupTutorialPart4(Button button)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		if (button == null)
			return;

		button.onClick.RemoveAllListeners ();

		ShowTutorialArrow (false);

		DisplayUpgradeResult();

		powerupResultPanelCloseBtn.onClick.AddListener (() => { powerupTutorialPart5(powerupResultPanelCloseBtn); } );
	
	}
	
	/// <summary>
	/// Switches the shown stats to the level-2 fluxEngine with 375 XP, the total the three fodders
	/// added (125 + 250, shown cumulatively as 375). The details slider is set to 75 of 500, which
	/// matches the 15.00% text.
	/// </summary>
	private void powerupTutorialPart5(Button button)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);

		if (button == null)
			return;
		
		button.onClick.RemoveAllListeners();

		ShowEnhanceEngineStats (fluxEngine, 375);
		itemBuffedStatsLabel.text = "\n+ 0";

		itemDetailsLevelText.text = "2/20";
		itemDetailsEXPText.text = "15.00%";
		itemDetailsEXPSlider.maxValue = 500;
		itemDetailsEXPSlider.value = 75;
		itemDetailsStatsText.text = GetStats (fluxEngine);
		

		if (upgradeItemIcon != null)
		{
			upgradeItemIcon.levelLabel.text = "2";
		}

		// Hides all fodder and selected-fodder icons and returns from the result view to the main
		// upgrade panel, undoing what DisplayUpgradeResult and the fodder steps turned on.
		powerupFodderIcon.SetActive (false);
		powerupFodderIcon2.SetActive (false);
		powerupFodderIcon3.SetActive (false);
		powerupSelectedFodderIcon.SetActive (false);
		powerupSelectedFodderIcon2.SetActive (false);
		powerupSelectedFodderIcon3.SetActive (false);

		powerupMainPanel.SetActive (true);
		resultsPanel.SetActive (false);
		resultsBGPanelCanvas.SetActive (false);
		animBGFX.SetActive (false);

		enhanceAnimBurst.gameObject.SetActive (false);
		
		PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
		PixelCrushers.DialogueSystem.DialogueManager.StartConversation("UpgradeTutorial4");
	}
	
	private void powerupTutorialPart6(Button button)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel", false);
		if (button == null)
			return;
		
		button.onClick.RemoveAllListeners();

		powerupPanel.SetActive (false);
		inventoryPanel.SetActive (true);
		sceneObjects.SetActive (true);

		inventoryPanelCloseBtn.onClick.AddListener (clickInventoryPanelCloseBtn);
		positionTutorialArrow(inventoryPanelCloseBtn.transform.position);
	}
	
	/// <summary>
	/// The shown XP gain is 125 times cnt, so the first fodder shows +125, the second +250 and the
	/// third +375. At a count of 3 or more, the extra lines show the level and stat gains from the
	/// final upgrade. It always advances the step at the end.
	/// </summary>
	private void onPowerupFodderClick(GameObject powerupFodderIcon, GameObject powerupSelectedFodderIcon, int cnt = 0)
	{
		PowerupIcon powerupIcon = powerupFodderIcon.GetComponentInChildren<PowerupIcon>();
		if (powerupIcon != null)
		{
			powerupIcon.hightlightImage.SetActive (true);
		}
		
		powerupSelectedFodderIcon.SetActive (true);
		
		int addXP = 125 * cnt;
		string itemBuffedStatsString = string.Empty;
		// The leading newlines line each value up with the matching row of itemStatsLabel, which
		// lists level, EXP, power, evade and speed in that order.
		if (cnt >= 3)
		{
			itemBuffedStatsString = "+ 1";
			itemBuffedStatsString += "\n+ " + addXP;
			itemBuffedStatsString += "\n+ 2";
			itemBuffedStatsString += "\n\n+ 2";
		}
		else
		{
			itemBuffedStatsString = "\n+ " + addXP;
		}

		itemBuffedStatsLabel.text = itemBuffedStatsString;

		updateTutorialProgress ();
		
	}
	
	/// <summary>
	/// Swaps the main upgrade panel for the result panel and starts the burst effect. It then
	/// animates the bar from level 1 with 0 XP.
	/// </summary>
	private void DisplayUpgradeResult()
	{
		powerupMainPanel.SetActive (false);
		ResourcesPanel.current.Hide();
		resultsPanel.SetActive (true);
		resultsBGPanelCanvas.SetActive (true);
		
		enhanceAnimBurst.gameObject.SetActive (true);
		enhanceAnimBurst.Play ();
		animBGFX.SetActive (true);
		
		resultsLevelText.text = "Level 1";
		resultsRarityPanel.SetActive (false);
		resultsItemIconHolderPanel.SetActive (true);
		
		AudioManager.current.play_sfx("sfx_charge", false);
		
		StartCoroutine(UpdateXPBar(1, 0, 1));
	}
	
	/// <summary>
	/// Fills the bar over animTime seconds in proportion to elapsed time. For example, at 1.5 s the
	/// added XP is RoundToInt(375 × 0.5) = 188. The loop ends once the added XP reaches 375, or on
	/// reaching maxLevel.
	/// </summary>
	private IEnumerator UpdateXPBar(int oldLevel, int oldXP, int itemRarity)
	{
		resultsXPSlider.gameObject.SetActive (true);
		
		float animTime = 3;
		float elapsedTime = 0;
		
		int addedXP = 0;
		int enhanceXP = 375;
	
		int displayXP = oldXP;
	
		int displayLevel = oldLevel;
	  
		int maxLevel = 20;
	  
		int xpNextLevel = 0;
		int xpCurrentLevel = 0;
		xpNextLevel = Level.GetXpByLevel2(displayLevel + 1);
		xpCurrentLevel = Level.GetXpByLevel2 (displayLevel);
		// The bar spans only the current level's XP range, so the slider shows progress within the
		// level rather than total XP.
		resultsXPSlider.maxValue = xpNextLevel - xpCurrentLevel;
		float xpBarValue = oldXP - xpCurrentLevel;
		resultsXPSlider.value = (xpBarValue < 0) ? 0 : xpBarValue;
	  
		resultsLevelText.text = "Level " + displayLevel;
	  
		while (addedXP < enhanceXP && displayLevel <= maxLevel)
		{
			elapsedTime += Time.deltaTime;
			addedXP = Mathf.RoundToInt((float)enhanceXP * (elapsedTime/animTime));
			displayXP = oldXP + addedXP;
			  
			xpBarValue = displayXP - xpCurrentLevel;
			resultsXPSlider.value = (xpBarValue < 0) ? 0 : xpBarValue;
			  
			// Unity's Slider clamps its value to maxValue, so reaching the maximum signals a
			// level-up. The level is then recomputed from total XP, the bar range is rebuilt for
			// that level, and the bar restarts from 0.
			if (resultsXPSlider.value >= resultsXPSlider.maxValue)
			{
				displayLevel = Level.GetLevelByXp2(oldXP + addedXP);
			  
				xpNextLevel = Level.GetXpByLevel2(displayLevel + 1);
				xpCurrentLevel = Level.GetXpByLevel2 (displayLevel);
				resultsXPSlider.maxValue = xpNextLevel - xpCurrentLevel;
				// At or past the level cap, the bar is pinned full and the level held at maxLevel
				// before the loop exits.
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
	/// Adds a listener to the first Button found in the icon's children. The listener is removed
	/// again in selectEquipIconHandler.
	/// </summary>
	private void addEquipIconHandler(GameObject equipIcon)
	{
		if (equipIcon == null)
			return;
		
		Button button = equipIcon.GetComponentInChildren<Button>();

		if (button != null)
		{
			button.onClick.AddListener(() => 
			{ 
				selectEquipIconHandler(equipIcon);
			});
		}
	}
	
	/// <summary>
	/// Ticks and highlights the chosen icon and fills the details panel. It clears the tick of one
	/// paired icon (Shield pairs with kineticShell2Icon, Hoshizora with crewLuciaIcon). Then it
	/// removes the icon's listeners and adds the close-button listener, so only one close listener
	/// is added per pick.
	/// </summary>
	private void selectEquipIconHandler(GameObject equipIcon)
	{
		if (equipIcon == null)
			return;

		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		EquipmentNewGUIIcon itemIcon = equipIcon.GetComponentInChildren<EquipmentNewGUIIcon>();

		if (itemIcon != null)
		{
			itemIcon.tickImage.SetActive (true);
			itemIcon.hightlightImage.SetActive (true);
			displayEquipInfo (equipIcon);
		}
		
		itemIcon = null;
		
		if (equipIcon.name.Equals ("Shield"))
		{
			itemIcon = kineticShell2Icon.GetComponentInChildren<EquipmentNewGUIIcon>();
		}
		else if (equipIcon.name.Equals ("Hoshizora"))
		{
			itemIcon = crewLuciaIcon.GetComponentInChildren<EquipmentNewGUIIcon>();
		}
		
		if (itemIcon != null)
		{
			itemIcon.tickImage.SetActive (false);
			itemIcon.hightlightImage.SetActive (false);
		}
		
		Button button = equipIcon.GetComponentInChildren<Button>();

		if (button != null)
		{
			button.onClick.RemoveAllListeners ();
		}
		
		inventoryPanelCloseBtn.onClick.AddListener (clickInventoryPanelCloseBtn);
		positionTutorialArrow (inventoryPanelCloseBtn.transform.position);
	}
	
	/// <summary>
	/// Adds a listener that restarts the named conversation on every click, stopping any running
	/// conversation first. It does not remove itself.
	/// </summary>
	private void showTutorialDialogueOnClick(Button clickArea, string tutorialTitle)
	{
		if (clickArea != null)
		{
			clickArea.onClick.AddListener (() => 
			                               { 
				PixelCrushers.DialogueSystem.DialogueManager.StopConversation();
				PixelCrushers.DialogueSystem.DialogueManager.StartConversation (tutorialTitle);
			});
		}
	}

	/// <summary>
	/// Picks the details content from the icon GameObject's name, so renaming an icon in the scene
	/// changes which branch runs. Any name not listed hides both panels and calls
	/// EndHangarTutorial.
	/// </summary>
	private void displayEquipInfo(GameObject equipIcon)
	{
		if (equipIcon == null)
			return;		
		
		// The icon texture is copied into the item details image for every name except "Crew". The
		// crew branches show their avatar through crewDetailsAvatarImage instead.
		if (!equipIcon.name.Equals ("Crew"))
		{
			RawImage rawImg = equipIcon.GetComponentInChildren<RawImage>();
			
			if (rawImg != null)
			{
				itemDetailsIconImage.texture = rawImg.texture;
			}
		}
		
		Crew crew;
		
		Dictionary<string, string> extra = crewHoshizora.GetStats(0, 0, true);
		string tempStat = string.Empty;
		
		switch (equipIcon.name)
		{
			// Both weapon cases here use fixed text, while Weap3 and the other item cases below
			// read from the mock inventories.
			case "Weap1": // Weapon 1: Space Cannon
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = "Space Cannon";
				itemDetailsLevelText.text = "1/20";
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = "Power Cost: 3\nPhysical Damage: 825\nAccuracy: 90%\nSpeed: -10";
				itemDetailsDescriptionText.text = "Power Req - 10";
				break;
				
			case "Weap2": // Weapon 2: Gauss AutoCannon
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = "Gauss Autocannon";
				itemDetailsLevelText.text = "1/20";
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = "Power Cost: 12\nPhysical Damage: 720\nAccuracy: 85%";
				itemDetailsDescriptionText.text = "Power Req - 5";
				
				break;
				
			case "Weap3": // Weapon 3: Small Space Torpedo
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = spaceTorpedo.item.translatedName();
				itemDetailsLevelText.text = spaceTorpedo.level + "/" + Rarity.GetMaxLevel(spaceTorpedo.rarity);
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = GetStats(spaceTorpedo);
				itemDetailsDescriptionText.text = spaceTorpedo.item.translatedDescription();
				break;
				
			case "Armor": // Armor 1: Terrasteel Plating
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = terasteelPlating.item.translatedName();
				itemDetailsLevelText.text = terasteelPlating.level + "/" + Rarity.GetMaxLevel(terasteelPlating.rarity);
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = GetStats(terasteelPlating);
				itemDetailsDescriptionText.text = terasteelPlating.item.translatedDescription();
				break;
				
			case "Shield": // Shield 1: Kinetic Shell
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = kineticShell.item.translatedName();
				itemDetailsLevelText.text = kineticShell.level + "/" + Rarity.GetMaxLevel(kineticShell.rarity);
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = GetStats(kineticShell);
				itemDetailsDescriptionText.text = kineticShell.item.translatedDescription();
				break;
			
			case "ShieldOld": // OLD Shield 1: OLD Kinetic Shell
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = kineticShellOld.item.translatedName();
				itemDetailsLevelText.text = kineticShellOld.level + "/" + Rarity.GetMaxLevel(kineticShellOld.rarity);
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = GetStats(kineticShellOld);
				itemDetailsDescriptionText.text = kineticShellOld.item.translatedDescription();
				break;
				
			// The Engine icon shows the level-1 fluxEngineOld; the level-2 fluxEngine is only
			// displayed after the upgrade, in part 5.
			case "Engine": // Engine 1: Flux Engine OLD
				itemDetailsPanel.SetActive (true);
				itemDetailsHeaderText.text = fluxEngineOld.item.translatedName();
				itemDetailsLevelText.text = fluxEngineOld.level + "/" + Rarity.GetMaxLevel(fluxEngineOld.rarity);
				itemDetailsEXPText.text = string.Empty;
				itemDetailsStatsText.text = GetStats(fluxEngineOld);
				itemDetailsDescriptionText.text = fluxEngineOld.item.translatedDescription();
				break;
				
			case "Crew": // Space Scanner: Normal Scanner Probe
				crewDetailsPanel.SetActive (true);
				
				crew = (scannerProbe.item as Crew);
				
				crewDetailsHeaderText.text = crew.translatedName();
				crewDetailsDescriptionText.text = crew.translatedDescription();
				crewDetailsLevelText.text = scannerProbe.level + "/" + Rarity.GetMaxLevel(scannerProbe.rarity);
				crewDetailsEXPText.text = string.Empty;
				extra = scannerProbe.GetStats(0, 0, true);
				tempStat = string.Empty;
				
				// Builds one "Name: value" line per stat, translated through
				// Utils.translatedItemStatName, and shows them all without filtering by type.
				foreach (KeyValuePair<string, string> entry in extra)
				{
					string translatedStat = Utils.translatedItemStatName(entry.Key);
					tempStat += translatedStat + ": " + entry.Value + "\n";
				}
				
				crewDetailsStatsText.text = tempStat;
				
				break;
				
			case "Lucia": 
			case "Hoshizora": // Crew 1: Lucia / Hoshizora
				crewDetailsPanel.SetActive (true);
				
				PlayerInventory inventory = null;

				if (equipIcon.name.Equals ("Hoshizora"))
				{
					inventory = crewHoshizora;
					TutorialController.ShowTutorialMessage ("Tap the close button", 2f);
				}
				else
				{
					inventory = crewLucia;
				}
				
				crew = (inventory.item as Crew);
				
				crewDetailsHeaderText.text = crew.translatedName();
				crewDetailsDescriptionText.text = crew.translatedDescription();
				crewDetailsLevelText.text = inventory.level + "/" + Rarity.GetMaxLevel(inventory.rarity);
				crewDetailsEXPText.text = string.Empty;
				extra = inventory.GetStats(0, 0, true);
				tempStat = string.Empty;
				
				foreach (KeyValuePair<string, string> entry in extra)
				{
					string translatedStat = Utils.translatedItemStatName(entry.Key);
					tempStat += translatedStat + ": " + entry.Value + "\n";
				}
				
				crewDetailsStatsText.text = tempStat;
				// Starts a coroutine that loads the crew avatar from an asset bundle, so the image
				// may appear a moment after the text.
				StartCoroutine(Utils.SetTextureAssetBundle(crew.iconNameFull, crewDetailsAvatarImage, Utils.TextureType.Crew));
				
				// Only the first skill is shown. With no skills, both skill labels are cleared so
				// text from an earlier selection does not remain.
				if (crew.skills.Count > 0)
				{
					Skill skill = crew.skills[0];
					crewDetailsSkillName.text = skill.translatedName();
					crewDetailsSkillDescription.text = skill.translatedDescription();
				}
				else
				{
					crewDetailsSkillName.text = string.Empty;
					crewDetailsSkillDescription.text = string.Empty;
				}
				
				break;
				
			default:
				itemDetailsPanel.SetActive (false);
				crewDetailsPanel.SetActive (false);
				EndHangarTutorial();
				break;
		}
	}
	
	/// <summary>
	/// Hides the inventory icons only; the equipped icons are set by the individual steps.
	/// </summary>
	private void hideAllEquipIcons()
	{
		spaceCannonIcon.SetActive (false);
		gaussAutoannonIcon.SetActive (false);
		
		spaceTorpedoIcon.SetActive (false);
		
		terasteelPlatingIcon.SetActive (false);
		
		kineticShellIcon.SetActive (false);
		kineticShell2Icon.SetActive (false);
		
		fluxEngineIcon.SetActive (false);
		
		scannerProbeIcon.SetActive (false);
		
		crewLuciaIcon.SetActive (false);
		crewHoshizoraIcon.SetActive (false);
	}
	
	/// <summary>
	/// Always restores the base panel and hides the tutorial UI and arrow. It saves progress and
	/// leaves the scene only when GameState.me.tutorial is TUTORIAL_HANGAR_UNLOCK_SHIP_2 (saved as
	/// 5) or 7 (saved as 8). For any other value the player stays in the hangar.
	/// </summary>
	public void EndHangarTutorial()
	{
		basePanel.SetActive (true);
		tutorialPanel.SetActive (false);
		ShowTutorialArrow (false);
		
		if (GameState.me.tutorial == TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_2)
		{
			TutorialController.UpdateTutorialProgress(5);

			SceneLoaderController.CallSceneLoader ("main_menu", string.Empty, true);
		}
		else if (GameState.me.tutorial == 7)
		{
			TutorialController.UpdateTutorialProgress(8);

			SceneLoaderController.CallSceneLoader ("main_menu", string.Empty, true);
		}
	}
	
	/// <summary>
	/// Builds one translated "Name: value" line per stat, skipping stats that do not apply to the
	/// item's type. Armor and Engine drop Shield and Recovery, Shield drops Armor and Resist, and
	/// any other type keeps every stat.
	/// </summary>
	private string GetStats (PlayerInventory p)
	{
		Dictionary<string, string> extra = p.GetStats(0, 0, true);
		string result = string.Empty;
		
		foreach (KeyValuePair<string, string> entry in extra)
		{
			switch (p.itemType)
			{
				case (int)Item.Type.Armor:
					if (entry.Key.Equals("Shield") || entry.Key.Equals("Recovery"))
						continue;
						
					break;
				case (int)Item.Type.Shield:
					if (entry.Key.Equals("Armor") || entry.Key.Equals("Resist"))
						continue;
						
					break;
				case (int)Item.Type.Engine:
					if (entry.Key.Equals("Shield") || entry.Key.Equals("Recovery"))
						continue;
						
					break;
			}
			
			string translatedStatName = Utils.translatedItemStatName(entry.Key);
			result += translatedStatName + ": " + entry.Value + "\n";
		}
		
		return result;
	}

	/// <summary>
	/// Power is read from the stats without bonuses, while Evasion and Speed are read from the
	/// stats with bonuses. A missing key leaves its string null, which the concatenation shows as
	/// empty.
	/// </summary>
	private void ShowEnhanceEngineStats (PlayerInventory p, int xp)
	{
		Dictionary<string, string> stats = p.GetStats (0, 0, true);
		
		Dictionary<string, string> statsNoBonus = p.GetStats(0,0,false);
		// Power, Evade, Speed
		string power = string.Empty;
		string evade = string.Empty;
		string speed = string.Empty;
		
		statsNoBonus.TryGetValue ("Power", out power);
		stats.TryGetValue ("Evasion", out evade);
		stats.TryGetValue ("Speed", out speed);
		
		itemNameLabel.text = p.item.translatedName();
		string textLabelString = string.Empty;
		
		textLabelString = Language.Get("LV", "General","Lv") + " " + p.level + " / " + Rarity.GetMaxLevel(p.rarity) + "\n";
		textLabelString += Language.Get("EXP", "General","EXP") + ": " + xp + "\n";
		textLabelString += Language.Get("POWER", "Game Terms","Power") + ": " + power + "\n";
		textLabelString += Language.Get("EVADE", "Game Terms","Evade") + ": " + evade + "\n";
		textLabelString += Language.Get("SPEED", "Game Terms","Speed") + ": " + speed + "\n";
		
		itemStatsLabel.text = textLabelString;
	}

	/// <summary>
	/// Sums frame time until the delay passes and then advances. With a delay of 0 the loop never
	/// runs, so the advance happens during the StartCoroutine call itself.
	/// </summary>
	private System.Collections.IEnumerator DelayProcessTutorial(float delay = 0)
	{
		float elapsedTime = 0;

		while (elapsedTime < delay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		updateTutorialProgress();
		
	}
	
	/// <summary>
	/// Advances the step once, on the first FixedUpdate after the call, then removes both trigger
	/// components so it cannot fire again. Each call adds a fresh ObservableVisibleTrigger, so
	/// taking only the first tick is what keeps one message from advancing the step twice.
	/// </summary>
	private void updateTutorialProgressWhenVisible(GameObject uiElement)
	{
		if (uiElement == null)
			return;
		
		var component = uiElement.AddComponent<ObservableVisibleTrigger>();
		
		component.FixedUpdateAsObservable().Take(1).Subscribe (x => 
		                                                {
			Utils.DebugLog ("it became visible");
	        var visibleTrigger = uiElement.GetComponent<ObservableVisibleTrigger>();
	        
			if (visibleTrigger != null)
				Destroy(visibleTrigger);
	        
			var fixedUpdateTrigger = uiElement.GetComponent<ObservableFixedUpdateTrigger>();
	        
			if (fixedUpdateTrigger != null)
	            Destroy(fixedUpdateTrigger);
	        
	        // Advancing 0.1 s later rather than inside the subscription lets the trigger
	        // components be destroyed before the next step runs.
	        StartCoroutine(DelayProcessTutorial (0.1f));
		});
	}
}

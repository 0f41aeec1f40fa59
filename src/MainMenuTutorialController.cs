/*
 * Drives the main-menu part of the tutorial from the saved tutorial step in GameState.me.tutorial.
 * On Awake it reads that step and either loads another scene, starts a conversation, or points a
 * tutorial arrow at one menu button, which Update keeps on its target each frame. For steps 9 and
 * 10, a Shop click starts a gacha walkthrough: a counter advances through numbered cases that
 * enable one purchase button at a time, compare the player's unobtanium with costs from the
 * "Gacha" config, and end by recording step 11 and loading explore_combined. Other public methods
 * run the story cutscene and the star map tutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UniRx.Triggers;
using UniRx;
using Svelto.Tasks;

public class MainMenuTutorialController : MonoBehaviour {

	public Button SortieButton;
	public Button HangarButton;
	public Button StorageButton;
	public Button DevelopButton;
	public Button GuildButton;
	public Button ShopButton;
	public Button SettingsButton;

	public Button ShopBackButton;
	public Button PremiumCrewUseButton;
	public Button PremiumCrewBuyButton;
	public Button StandardCrewUseButton;
	public Button PremiumItemUseButton;
	public Button PremiumItemBuyButton;
	public Button StandardItemUseButton;

	//Tutorial Arrow
	public GameObject tutorialArrowPanel;
	/// <summary>
	/// Set together with trackedObject. While both are set, Update moves the arrow onto that
	/// object's position every frame.
	/// </summary>
	private bool isArrowTrackingObject = false;
	private GameObject trackedObject;
	/// <summary>
	/// Step counter for the gacha walkthrough. updateGatchaTutorialProgress adds one before
	/// processGatchaTutorial acts on the new value, so setting it to 2 makes case 3 run next.
	/// </summary>
	private int gatchaTutorialProgress = 0;
	/// <summary>
	/// Placeholder until StartGatchaTutorial reads the prices from the "Gacha" config.
	/// </summary>
	private int premiumCrewGatchaCost = 999;
	private int premiumItemGatchaCost = 999;
	/// <summary>
	/// Either a snapshot of GameState.me.unobtanium or, after the crew purchase, that balance minus
	/// the crew cost. Case 3 compares this value with the item cost.
	/// </summary>
	private int playerUnobtainium;
	public GameObject CinematicCamera;
	public GameObject MainCameraHolder;
	public GameObject SpaceStation;
	public GameObject MainMenuMainPanel;

	private GameObject tutorialship;

	void Start () {

	}

	void Awake()
	{ 
		CheckTutorialProgress ();
	}

	void Update()
	{ 
		// Runs each frame, so the arrow follows a button even if the layout moves it.
		if (isArrowTrackingObject == true && trackedObject != null) { //other objects other than UI elements
			positionTutorialArrow (trackedObject.transform.position);
		}

	}

	public void CheckTutorialProgress()
	{ 
		if (GameState.me == null) {
			return;
		}

		// Steps not listed here fall to default, which clears any tracked target and hides the
		// arrow.
		switch (GameState.me.tutorial)
		{
		case 1:
			SceneLoaderController.CallSceneLoader ("prologue", string.Empty);
			break;
		case 6:
		case 11:
			if (SortieButton.gameObject != null) {
				trackedObject = SortieButton.gameObject;
				isArrowTrackingObject = true;
			}
			break;
		case 3:
		case 4:
		case 7:
			if (HangarButton.gameObject != null) {
				trackedObject = HangarButton.gameObject;
				isArrowTrackingObject = true;
			}
			break;
		case 8:
			TutorialController.StartConversation ("BlackMarketTutorialStart");
			break;
		case 9:
		case 10:
			Utils.DebugLog ("User tutorial set is: " + GameState.me.tutorial);
			if (ShopButton.gameObject != null) {
				trackedObject = ShopButton.gameObject;
				isArrowTrackingObject = true;
				positionTutorialArrow (trackedObject.transform.position);
				// The listener starts the gacha walkthrough on the Shop click. EndGatchaTutorial
				// removes it again.
				ShopButton.onClick.AddListener(StartGatchaTutorial);
			}
			break;
		default:
			trackedObject = null;
			isArrowTrackingObject = false;
			ShowTutorialArrow(false);
			break;
		}
	}
	public void positionTutorialArrow(Vector3 position)
	{
		if (tutorialArrowPanel == null)
			return;
		
		tutorialArrowPanel.transform.position = position;
		ShowTutorialArrow(true);
	}
	
	private void ShowTutorialArrow(bool flg)
	{
		if (tutorialArrowPanel == null)
			return;
		
		tutorialArrowPanel.gameObject.SetActive(flg);
	}
	
	//Gatcha Tutorial
	private void StartGatchaTutorial()
	{
		trackedObject = null;
		isArrowTrackingObject = false;
		ShowTutorialArrow (false);
		EnableGatchaButtons (false);

		// Config entries are found by the fixed keys 556 and 553, and their price fields are cast
		// to Item.
		System.Collections.Hashtable gachaConfig = GameState.configs ["Gacha"] as System.Collections.Hashtable;
		Item gachaItem = gachaConfig [556] as Item;
		premiumCrewGatchaCost = gachaItem.price;
		gachaItem = gachaConfig [553] as Item;
		premiumItemGatchaCost = gachaItem.price;

		Utils.DebugLog (" premiumCrewGatchaCost is " + premiumCrewGatchaCost);
		Utils.DebugLog (" premiumItemGatchaCost is " + premiumItemGatchaCost );
		// At step 10 the crew purchase is already recorded, so the walkthrough starts at the item
		// purchase. Setting the counter to 2 and advancing makes case 3 run. Any other step starts
		// the dialogue and leaves the counter where it is.
		if (GameState.me.tutorial == 10) {
			gatchaTutorialProgress = 2;
			playerUnobtainium = GameState.me.unobtanium;
			updateGatchaTutorialProgress ();
		} else {
			TutorialController.StartConversation ("BlackMarketTutorial");
		}
	}
		
	public void updateGatchaTutorialProgress()
	{
		gatchaTutorialProgress++;
		processGatchaTutorial ();
	}

	public void processGatchaTutorial()
	{
		Utils.DebugLog ("processGatchaTutorial : " + gatchaTutorialProgress);
		// Cases that only start a dialogue or show a message (1, 3, 6 and 8) do not move on by
		// themselves. The next case runs only after another call to updateGatchaTutorialProgress,
		// from a click handler, a delay coroutine or elsewhere. A value of 0, or anything above 8,
		// ends the walkthrough.
		switch (gatchaTutorialProgress) {
		case 1:
			playerUnobtainium = GameState.me.unobtanium;
			// If the player cannot afford the crew draw, the walkthrough ends instead of pointing
			// at a button that cannot be used.
			if (playerUnobtainium < premiumCrewGatchaCost) { 
				EndGatchaTutorial ();
			} else {
				EnableGatchaButtons (false);
				TutorialController.ShowTutorialMessage ("Tap \"Hire\"", 1.5f);
				//Tutorial for hire crew in gatcha, we add an arrow pointing to hire button.
				StartCoroutine(DelayUpdateGatchaTutorialProgress (2.0f));
			}
			break;

		case 2:
			// Only the crew Buy button is made interactable here, because every gacha button was
			// disabled before this step.
			addTutorialArrow(PremiumCrewBuyButton, false);
			PremiumCrewBuyButton.interactable = true;
			PremiumCrewBuyButton.onClick.AddListener(OnPremiumCrewGatchaClick);
			break;
		case 3:
			// Uses the estimate from OnPremiumCrewGatchaClick. For example, 1000 unobtanium and a
			// crew cost of 300 leave 700, which is then compared with the item cost.
			if (playerUnobtainium < premiumItemGatchaCost) { 
				EndGatchaTutorial ();
			} else {
				displayDialogueWhenVisible(PremiumItemBuyButton, "BlackMarketTutorial2");
				EnableGatchaButtons (false);
			}
			break;

		case 4:
			TutorialController.ShowTutorialMessage ("Tap \"Buy\"", 1.5f);//delay, update gatcha tutorial process method call
			StartCoroutine(DelayUpdateGatchaTutorialProgress (2.0f));
			break;
		case 5:
			addTutorialArrow (PremiumItemBuyButton, false);
			PremiumItemBuyButton.interactable = true;
			PremiumItemBuyButton.onClick.AddListener (OnPremiumItemGatchaClick);
			break;
		case 6:
			ShowTutorialArrow (false);
			displayDialogueWhenVisible (PremiumItemBuyButton, "ShowUnobtainiumNotice"); //show dialogue pointing to unobtainium plus button
			break;
		case 7:
			// ShowUnobtainiumMessage2 advances the counter itself, so case 8 runs straight after
			// it.
			ShowUnobtainiumMessage2();
			break;

		case 8:
			displayDialogueWhenVisible (PremiumItemBuyButton, "BlackMarketTutorial3");
			break;
		default: 
			EndGatchaTutorial ();
			break;
		}
		
	}

	//Call when player clicks Hire button on Premium Crew tab in Gatcha panel
	private void OnPremiumCrewGatchaClick()
	{
		Utils.DebugLog ("OnPremiumCrewGatchaClick");
		// The listener is removed first so that a second click cannot advance the counter twice.
		PremiumCrewBuyButton.onClick.RemoveListener(OnPremiumCrewGatchaClick);
		ShowTutorialArrow(false);
		// Deducts the cost from the current balance without reading it again, so case 3 can check
		// affordability right away.
		playerUnobtainium = GameState.me.unobtanium - premiumCrewGatchaCost;
		// Records step 10, so reopening the shop later resumes at the item purchase.
		TutorialController.UpdateTutorialProgress(10);
		updateGatchaTutorialProgress ();
	}
	
	//Call when player clicks Buy button on Premium Item tab in Gatcha panel
	private void OnPremiumItemGatchaClick()
	{
		Utils.DebugLog ("OnPremiumItemGatchaClick");
		PremiumItemBuyButton.onClick.RemoveListener(OnPremiumItemGatchaClick);
		ShowTutorialArrow (false);
		updateGatchaTutorialProgress ();
	}
	
	//Enable/Disable buttons in GatchaPanel
	private void EnableGatchaButtons(bool flg)
	{
		ShopBackButton.interactable = flg;
		PremiumCrewUseButton.interactable = flg;
		PremiumCrewBuyButton.interactable = flg;
		StandardCrewUseButton.interactable = flg;

		PremiumItemUseButton.interactable = flg;
		PremiumItemBuyButton.interactable = flg;
		StandardItemUseButton.interactable = flg;
	}
	
	private void EndGatchaTutorial()
	{
		// Gives back every gacha button, clears the arrow and the Shop listener, saves step 11 and
		// loads the next scene.
		EnableGatchaButtons (true);
		trackedObject = null;
		isArrowTrackingObject = false;
		ShowTutorialArrow (false);
		TutorialController.UpdateTutorialProgress (11);
		ShopButton.onClick.RemoveListener(StartGatchaTutorial);
		SceneLoaderController.CallSceneLoader ("explore_combined", string.Empty);
	}

	private void addTutorialArrow(Button uiElement, bool isTracking = false) { 
		if (uiElement == null) {
			return;
		}
		
		// The arrow is placed on the button but kept hidden until the trigger below fires.
		tutorialArrowPanel.transform.position = uiElement.gameObject.transform.position;
		tutorialArrowPanel.SetActive(false);

		var _observable = uiElement.gameObject.AddComponent<ObservableVisibleTrigger>();
		// The subscription fires on the first physics tick after it is added. The handler shows
		// the arrow, then destroys the visibility trigger and the fixed-update trigger, so it runs
		// once per call.
		_observable.FixedUpdateAsObservable().Subscribe(x =>
            {
				tutorialArrowPanel.SetActive(true);
				ObservableVisibleTrigger visibleTrigger = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
				if (visibleTrigger != null)
                {
					Destroy (visibleTrigger);
                }
				ObservableFixedUpdateTrigger fixedUpdateTrigger = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
				if (fixedUpdateTrigger != null)
				{
					Destroy (fixedUpdateTrigger);
				}
				if(isTracking)
				{
					// Update moves the arrow only while trackedObject is also set, and this method
					// does not set it.
					isArrowTrackingObject = true; // user feedback: arrow needs to track to the element, this operation is for menu items only.
				}
			});
	}
	
	private void displayDialogueWhenVisible(Button uiElement, string dialogueID) { //accepts dialogue through string
		if (uiElement == null) {
			return;
		}
		
		// Same one-shot trigger pattern as addTutorialArrow. Here the first fixed-update tick
		// starts the named conversation instead of showing the arrow.
		var _observable = uiElement.gameObject.AddComponent<ObservableVisibleTrigger>();
		_observable.FixedUpdateAsObservable().Subscribe(x =>
		                                                {
			Utils.DebugLog("it became visible");
			ObservableVisibleTrigger visibleTrigger = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
			if (visibleTrigger != null)
			{
				Destroy (visibleTrigger);
			}
			ObservableFixedUpdateTrigger fixedUpdateTrigger = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
			if (fixedUpdateTrigger != null)
			{
				Destroy (fixedUpdateTrigger);
			}
			TutorialController.StartConversation (dialogueID);
		});
	}

	public void StartStoryCutscene1()
	{
		// Hands the view to the cinematic camera, hides the main menu and stops the automatic menu
		// camera rotation before the sequence starts.
		MainCameraHolder.gameObject.SetActive (false);
		CinematicCamera.gameObject.SetActive (true);
		MainMenuMainPanel.gameObject.SetActive (false);
		if (MainMenuController.current != null) {
			MainMenuController.current.rotate_camera = false;
		}


		// Positions are offsets along the station's right, up and forward axes. Start and end
		// positions are equal, so the camera holds still, facing a point 200 units ahead of the
		// station.
		CameraSequence tempCamSeq = new CameraSequence ();
		tempCamSeq.cameraStartPosition = new Vector3 (200, 50, 280);
		tempCamSeq.cameraLookAtPosition = new Vector3 (0, 0, 200);
		tempCamSeq.alwaysLookAt = false;
		tempCamSeq.isUsingPath = false;
		tempCamSeq.cameraEndPosition = new Vector3 (200, 50, 280);
		tempCamSeq.duration = 5.0f;
		tempCamSeq.minDuration = 2.0f;
		
		
		ParallelTaskCollection tempTasks = new ParallelTaskCollection ();
		tempTasks.Add (PlayCameraSequence (SpaceStation, tempCamSeq));
		
		TaskRunner.Instance.Run (tempTasks);

		//dyanamically create a ship to "fly by" the station
		tutorialship = Utils.GetGameObject("VonHoeppnerSimple", Utils.GameObjectType.Ship);
		tutorialship.transform.localScale = new Vector3 (35, 35, 35);
		tutorialship.transform.Rotate (new Vector3(0,270,0));
		// The ship starts 375 units in front of the station and moves linearly to 100 units behind
		// it. That covers 475 units in 20 seconds, about 23.75 units per second.
		tutorialship.transform.position = SpaceStation.transform.position + SpaceStation.transform.forward * 375.0f;

		Hashtable iTweenData = new Hashtable();
		iTweenData.Add("easeType", "linear");
		iTweenData.Add("position", SpaceStation.transform.position + SpaceStation.transform.forward * (-100.0f));
		iTweenData.Add("time", 20f);
		iTween.MoveTo(tutorialship, iTweenData);

		TutorialController.StartConversation("StoryCutscene1");
	}
	
	public void EndStoryCutscene1()
	{
		if (tutorialship != null) {
			// Stops the fly-by tween before hiding the ship, in case the cutscene ends before the
			// 20-second move does.
			iTween.Stop(tutorialship);
			tutorialship.SetActive(false);
		}

		TutorialController.UpdateTutorialProgress (TutorialController.TUTORIAL_HANGAR_UNLOCK_SHIP_1);
		SceneLoaderController.CallSceneLoader ("fleet_manage", string.Empty);
	}

	private IEnumerator PlayCameraSequence(GameObject c, CameraSequence seq)
	{
		if (c == null || seq == null) {
			yield break;		
		}
		
		// Clears any camera tween that is still running, so the new MoveTo does not fight an
		// earlier one.
		iTween.Stop (CinematicCamera.gameObject);
		
		float elapsedTime = 0.0f;
		
		CinematicCamera.transform.position = ConvertCameraSequenceVector(c, seq.cameraStartPosition);
		CinematicCamera.transform.LookAt(ConvertCameraSequenceVector(c, seq.cameraLookAtPosition));
		
		Hashtable iTweenData = new Hashtable();
		iTweenData.Add("easeType", "linear");
		
		if (seq.isUsingPath == true && seq.listOfWayPoints != null && seq.listOfWayPoints.Length > 0)
		{
			int i = 0;
			// The array holds one more slot than there are waypoints, for the end position. For
			// example, two waypoints give a three-point path ending at cameraEndPosition.
			Vector3[] tempWayPoints = new Vector3[seq.listOfWayPoints.Length + 1];
			for (; i < seq.listOfWayPoints.Length; i++)
			{
				tempWayPoints[i] = ConvertCameraSequenceVector(c, seq.listOfWayPoints[i]);
			}
			
			tempWayPoints[i] = ConvertCameraSequenceVector(c, seq.cameraEndPosition);
			
			iTweenData.Add("path", tempWayPoints);
		}
		else
		{
			iTweenData.Add("position", ConvertCameraSequenceVector(c, seq.cameraEndPosition));
		}
		
		if (seq.alwaysLookAt)
		{
			iTweenData.Add("looktarget", ConvertCameraSequenceVector(c, seq.cameraLookAtPosition));
			iTweenData.Add("looktime", 0.1f);
		}
		
		iTweenData.Add("time", seq.duration);
		iTween.MoveTo(CinematicCamera.gameObject, iTweenData);
		
		// The coroutine finishes after minDuration, while the tween keeps running for the full
		// duration. For example, with 2 and 5 it finishes at 2 s and the camera moves until 5 s.
		while (elapsedTime < seq.minDuration)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
	}
	
	private Vector3 ConvertCameraSequenceVector(GameObject c, Vector3 seqVector)
	{
		// Changes a local offset into a world position. If c is at the origin and turned 90
		// degrees about y, the offset (200,50,280) becomes (280,50,-200).
		Vector3 vctResult = c.transform.position;
		
		int iFlipRight = 1;
		
		vctResult += c.transform.right * seqVector.x * iFlipRight;
		vctResult += c.transform.up * seqVector.y;
		vctResult += c.transform.forward * seqVector.z;
		
		return vctResult;
	}

	//Starmap tutorial
	public void StartStarmapTutorial()
	{
		MainMenuMainPanel.gameObject.SetActive (false);
		TutorialController.StartConversation ("StarMapTutorial");
	}

	public void EndStarmapTutorial()
	{
		// Saves step 6 before loading the scene. When the menu loads again, CheckTutorialProgress
		// points the arrow at the Sortie button.
		TutorialController.UpdateTutorialProgress (6);
		SceneLoaderController.CallSceneLoader ("explore_combined", string.Empty);
	}

	public void GetUnobtainiumForGatchaTutorial()
	{
		// Saves step 9, the first of the two steps that attach the gacha walkthrough to the Shop
		// button.
		TutorialController.UpdateTutorialProgress (9);
		TutorialController.GetUnobtainiumForGatchaTutorialCall ();
	}

	private IEnumerator DelayUpdateGatchaTutorialProgress(float delay)
	{ 
		float elapsedTime = 0.0f;
		// Counts scaled frame time, so a time scale of 0 would hold the gacha step here.
		while (elapsedTime < delay)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		updateGatchaTutorialProgress ();
	}

	//Use this when you want to process a display message task using coroutines in the normal mode, it blocks user input and auto closes
	private IEnumerator ShowUnobtainiumMessage()
	{ 
		float elapsedTime = 0.0f;
		TutorialController.ShowTutorialMessage("There are MULTIPLE ways to get more Unobtainium quickly.", 3.0f);
		while (elapsedTime < 3.0f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		TutorialController.ShowTutorialMessage("Tap the + button next to the Unobtainium counter to find out more.", 3.0f);
		elapsedTime = 0.0f;
		while (elapsedTime < 3.0f)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		TutorialController.StartConversation ("BlackMarketTutorial3");
	}

	private void ShowUnobtainiumMessage2()
	{
		string message = "There are MULTIPLE ways to get more Unobtainium quickly.\nTap the + button next to the Unobtainium counter to find out more.";
		// The message uses the Close type, but the counter advances straight away without waiting
		// for it to be closed.
		MessageControllerNew.ShowMessage(message,  MessageControllerNew.Type.Close, null);
		updateGatchaTutorialProgress ();
		

	}
}

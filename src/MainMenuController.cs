using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Text;

public class MainMenuController : MonoBehaviour {

	public static MainMenuController current; //this...

	public GameObject main_camera_parent; // the camera's parent.
	public GameObject all3DModelsHolder; //holder of all the 3D models.
	public GameObject shipHolder;
	public GameObject spaceSceneHolder;

	public bool rotate_camera;
	public GameObject[] submenu_panels;
	public GameObject mainMenuPanel;
	public GameObject ratingsPromptPanel;
	public CanvasGroup mainMenuCanvasGroup;
	public GameObject resourcesMainPanel;
	public CanvasGroup exitPanel;
	public GameObject exitPanelButtonsGroup;
	public GameObject subMenuPanel;
	//ui vars
	public Slider playerXPBar;
	public RawImage playerImage;
	public GameObject bottomMenuPanel;
	public Text playerNameText;
	public Text playerLevelText;
	public Text playerXPText;
	public Text playerInfamyText;
	public Text currencyIngameText;
	public Text currencyPremiumText;
	public Text lblTime;
	public Text gachaAmountLabel;
	public Text threatLabel;

	//fuel bar vars
	public Text fuelLabel;
	public Text labelFuelTime;
	public Image progressFuelBar;
	//pvp energy bar vars
	public Text PvpEnergyLabel;
	public Text labelPvpEnergyTime;
	public Image progressFuelBarPvp;
	
	private StringBuilder _timeString = new StringBuilder(string.Empty, 10);
	private StringBuilder _energyValueString = new StringBuilder(string.Empty, 16);
	private StringBuilder _energyString = new StringBuilder("FULL", 8);
	private StringBuilder _pvpEnergyValueString = new StringBuilder(string.Empty, 16);
	private StringBuilder _pvpEnergyString = new StringBuilder("FULL", 8);
	
	private const float MIN_COMBAT_SPEED = 1.0f;
	private const float MAX_COMBAT_SPEED = 3.0f;

	private int currentProgress = 0;
	private const int maxProgress = 5;
	
	public Animator bottomPanelAnimator;
	public Animator sidePanelAnimator;
	public Animator resourcePanelAnimator;
	public GameObject bottomPanelHidePanelButton;
	public GameObject bottomPanelShowPanelButton;
	public GameObject loadingBlocker;
	public MainMenuTutorialController mainMenuTutorialController;	

	//Language translation fields

	public Text txtForum;
	public Text txtMenu;
	public Text txtSortie;
	public Text txtHangar;
	public Text txtStorage;
	public Text txtDevelop;
	public Text txtGuild;
	public Text txtShops;
	public Text txtSettings;
	public Text txtExitDescText;
	public Text txtExitButtonText;
	public Text txtExitCancelText;
	public Text txtExitPleaseWait;
	public Text txtLoadingBlocker;

	private static Hashtable confCrew = null;

	void Awake () {
		
		current = this;
		//move the camera to another postion
		HideMainMenu();
		main_camera_parent.transform.Rotate(0.0f,260.0f,0.0f);
		Time.timeScale = 1;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		SceneLoaderController.Init(true);
		SceneLoaderController.ShowLoaderProgress(0.0f);
		StartCoroutine (loadAll3DShips());

		InitUI();
	}
	
	void InitUI(){
		bottomPanelShowPanelButton.SetActive(false);
		Utils.HideCanvasGroup(exitPanel);
	}
	
	void MainMenuAnimateIn(){
		var geanims_main_panel = mainMenuPanel.GetComponentsInChildren<GEAnim>();
		foreach (GEAnim geanims in geanims_main_panel){
			geanims.MoveIn();
		}
		var geanims_top_left = resourcesMainPanel.GetComponentsInChildren<GEAnim>();
		foreach (GEAnim geanims in geanims_top_left){
			geanims.MoveIn();
		}
	}

	public void UpdatePlayerName() {
		playerNameText.text = GameState.me.name;
	}

	private void PostPreloadInit(){
		//init battle panels
		subMenuPanel.SetActive(false);
		AudioManager.current.play_bgm("zero_gravity3",true);
	
		DisableAllSubMenu ();
		CloseSubMenu(false);

		rotate_camera = true;

		UpdateGachaAmountDisplay();

		//init panels
		UpdatePlayerName();
		if(GameState.me.level >= Level.MAX_PLAYER_LEVEL){
			playerLevelText.text = LocalizationPackage.Language.Get("MAX", "General", "max");
		}else{
			playerLevelText.text = GameState.me.level.ToString();
		}

		playerXPBar.maxValue = Level.GetPlayerXpByLevel2(GameState.me.level+1) - Level.GetPlayerXpByLevel2(GameState.me.level);
		playerXPBar.value = GameState.me.xp - Level.GetPlayerXpByLevel2(GameState.me.level);
		int xpPlayerTarget = Level.GetPlayerXpByLevel2(GameState.me.level+1);
		int xpTogoPlayer = xpPlayerTarget - GameState.me.xp;

		if(GameState.me.level >= Level.MAX_PLAYER_LEVEL){
			playerXPText.text = "-";
		}else{
			playerXPText.text = string.Format("{0:n0}", xpTogoPlayer) + " " + LocalizationPackage.Language.Get("TO_NEXT_LEVEL", "General");
		}


		playerInfamyText.text = string.Format("{0:n0}", GameState.me.pvpPoint);
		threatLabel.text = string.Format("{0:n0}",GameState.me.combatPoint);
		
		ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
		ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
		ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
		ResourcesPanel.current.UpdateGasDisplay(GameState.me.gas);
		ResourcesPanel.current.UpdateIngameCurrencyCapacityDisplay();
		ResourcesPanel.current.UpdateMineralCapacityDisplay();
		ResourcesPanel.current.UpdateGasCapacityDisplay();

		UpdateSidePanels();
		SetLeaderImage();

		bottomMenuPanel.SetActive(true);

		UpdateUITranslations(); //update UI text translations beyond this point
	}

	private void SetLeaderImage(){
		int commanderId = 0;
		if(null == confCrew){
			confCrew = GameState.configs["Crew"] as Hashtable;
		}
		commanderId = GameState.me.profile;
		if(commanderId==0){
			foreach(var p in GameState.me.inventory)
			{
				PlayerInventory inv = p.Value;
				if(inv.itemType==(int)Item.Type.Crew && inv.status!=0 && inv.itemOrder==1){
					commanderId = inv.item.id; break;
				}
			}
		}

		Crew commander = confCrew[commanderId] as Crew;

		StartCoroutine(Utils.SetTextureAssetBundle(commander.iconNameThumb, playerImage, Utils.TextureType.Crew, true,false));
	}
	
	// Update is called once per frame
	void Update () {
		if(UnityEngine.Application.loadedLevelName != "main_menu")
			return;

		if (Input.GetKeyUp(KeyCode.Escape)){
			if(loadingBlocker.activeInHierarchy){
				loadingBlocker.gameObject.SetActive(false);
			}
			if (Calbevia.Instance && Calbevia.Instance.isOpen)
			{
				Calbevia.Instance.Close();
				return;
			}
			else if(exitPanel.alpha == 1.0f){
				ExitPanelCancelButtonClick();
				return;
			}else{
				if(GachaController.current && GachaController.current.gachaResultPanel.activeInHierarchy){
					GachaController.current.GachaResultsContinue();
					return;
				}else if(StorageController.current && StorageController.current.storageMainPanel.activeInHierarchy){
					StorageController.current.CloseStoragePanelButtonClick();
					return;
				}else if (ObjectivesController.current && ObjectivesController.current.mainPanel.activeInHierarchy){
					ObjectivesController.current.HideButtonClick();
					return;
				}else if (InboxController.current && InboxController.current.mainPanel.activeInHierarchy){
					InboxController.current.CloseInboxButtonClick();
					return;
				}
				else if(MessageControllerNew.isActive || DetailsController.isActive || ShopPopupController.isActive || IAPManager.isActive || InfamyPanelController.isActive || GuildController.isActive 
					|| PhotonChatUI.ChatUI.Instance.thisCanvasGroup.alpha == 1){
					return;
				}else if(subMenuPanel.activeInHierarchy){
					CloseSubMenu();
					return;
				}else if(AchievementSystemController.current && AchievementSystemController.current.mainPanel.activeInHierarchy){
					AchievementSystemController.current.HideButtonClick();
					return;
				}else if(DailyLoginRewardController.current && DailyLoginRewardController.current.mainPanel.activeInHierarchy){
					DailyLoginRewardController.current.HideButtonClick();
					return;
				}else if(AnnouncementController.current && AnnouncementController.current.mainPanel.activeInHierarchy){
					AnnouncementController.current.HideButtonClick();
					return;
				}else if(ObjectivesSystemController.current && ObjectivesSystemController.current.mainPanel.activeInHierarchy){
					ObjectivesSystemController.current.HideButtonClick();
					return;
				}else{
					CloseSubMenu(false);
					ExitPanelShow();
				}					
			}
		}
		
		if(rotate_camera){
			main_camera_parent.transform.Rotate(0.00f,0.02f,0.00f);
		}
	}

	public void UpdateTime(){
		this._timeString.Length = 0;
		this._timeString.Append("UTC ").Append(GameState.serverTime.ToString("HH:mm:ss"));
		this.lblTime.text = this._timeString.ToString();
	}
	
	public void UpdateSidePanels(){ // Fuel progress bar in Main Menu
		UpdateEnergyBar();
		UpdateEnergyCountdown();
		UpdateEnergyBarPvp();
		UpdateEnergyCountdownPvp();
	}

	public void UpdateEnergyBar(){ // Fuel progress bar in Main Menu
		this.progressFuelBar.fillAmount = (float)GameState.me.energy / (float)GameState.me.maxEnergy;
		this._energyValueString.Length = 0;
		this._energyValueString.Append(GameState.me.energy).Append(" / ").Append(GameState.me.maxEnergy);
		this.fuelLabel.text = this._energyValueString.ToString();
	}
	
	public void UpdateEnergyCountdown(){
		if (GameState.me.regenStarted > 0 && GameState.me.energy < GameState.me.maxEnergy) { // If energy regen has been started and the player energy is not full
			if(GameState.energyCountdown > 10000)return;
			
			this._energyString.Length = 0;
			this._energyString.Append(Math.Floor(GameState.energyCountdown / 60).ToString("00"))
				.Append(':')
				.Append((GameState.energyCountdown % 60).ToString("00"));
			this.labelFuelTime.text = this._energyString.ToString();
		} else {
			this._energyString.Length = 0;
			this._energyString.Append(LocalizationPackage.Language.Get("FULL", "General"));
			this.labelFuelTime.text = this._energyString.ToString();
		}
	}
	
	public void UpdateEnergyBarPvp(){ // Fuel progress bar in Main Menu
		this.progressFuelBarPvp.fillAmount = (float)GameState.me.energyPvp / (float)GameState.me.maxEnergyPvp;
		this._pvpEnergyValueString.Length = 0;
		this._pvpEnergyValueString.Append(GameState.me.energyPvp).Append(" / ").Append(GameState.me.maxEnergyPvp);
		PvpEnergyLabel.text = this._pvpEnergyValueString.ToString();
	}
	
	public void UpdateEnergyCountdownPvp(){
		if (GameState.me.regenStartedPvp > 0 && GameState.me.energyPvp < GameState.me.maxEnergyPvp) { // If energy regen has been started and the player energy is not full
			if(GameState.energyCountdownPvp > 10000)return;
			
			this._pvpEnergyString.Length = 0;
			this._pvpEnergyString.Append(Math.Floor(GameState.energyCountdownPvp / 60).ToString("00"))
				.Append(':')
				.Append((GameState.energyCountdownPvp % 60).ToString("00"));
			this.labelPvpEnergyTime.text = this._pvpEnergyString.ToString();
		} else {
			this._pvpEnergyString.Length = 0;
			this._pvpEnergyString.Append(LocalizationPackage.Language.Get("FULL", "General"));
			this.labelPvpEnergyTime.text = this._pvpEnergyString.ToString();
		}
	}
	
	public void ShowSpaceScene(){
		spaceSceneHolder.SetActive(true);
	}

	public void ShowMainMenu(){
		mainMenuCanvasGroup.alpha = 1;
		mainMenuCanvasGroup.interactable = true;

		if(ResourcesPanel.current){
			ResourcesPanel.current.Show();
		}

		//logic for showing announcements every new day
		sidePanelAnimator.Play("PanelSlideInLeft", 0, 0.0f);
		resourcePanelAnimator.Play("PanelSlideInRight", 0, 0.0f);
		if (AnnouncementController.current != null){ //make sure the announcement script is attached to the panel
			int currentDay = GameState.serverTime.Day;
			int dailyPopupDay = PlayerPrefs.GetInt("daily_announcement_popup", 0);
			if (currentDay != dailyPopupDay){ //different day = enable announcement popup
				PlayerPrefs.SetInt("daily_announcement_popup", currentDay);
				PlayerPrefs.Save();
				// set this as a global button so that we dont break the instantiation
				if (AnnouncementController.current.announcementButton != null){
				AnnouncementController.current.announcementButton.interactable = false;
				}
				AnnouncementController.current.isDailyPopup = true;
				AnnouncementController.current.PullAnnouncements();
			}
		}
	}
	
	public void HideMainMenu(){
		mainMenuCanvasGroup.alpha = 0;
		mainMenuCanvasGroup.interactable = false;
	}
	
	public void EnableAll3DModels(){
		all3DModelsHolder.SetActive(true);
	}
	
	public void DisableAll3DModels(){
		all3DModelsHolder.SetActive(false);
	}
	
	public void ShowGachaResult (){
		mainMenuPanel.SetActive(false);
		ResourcesPanel.current.Hide();
	}
	
	public void HideGachaResult(){
		mainMenuPanel.SetActive(true);
		ResourcesPanel.current.Show();
	}


	//SHOW SUB MENUS - CALLED BY BUTTONS
	public void ShowSubMenu(GameObject target_sub_menu, string target_sub_menu_name = "", string music_track = ""){	//hide the main menu, show the ship menu.
	HideBottomPanel();
	if(target_sub_menu_name == "Fleet"){
		SceneLoaderController.CallSceneLoader("fleet_manage", "");
	}else if(target_sub_menu_name == "Sortie"){
		if(GameState.me.tutorial == 1)//new battle tutorial flow
		{
			TutorialController.StartCombatTutorial();
		}else{
			SceneLoaderController.CallSceneLoader("explore_combined", "");
		}
	}else{
		DisableAllSubMenu();
		subMenuPanel.SetActive(true);
		target_sub_menu.SetActive(true);
			
		GEAnim[] submenus = target_sub_menu.GetComponentsInChildren<GEAnim>();
		if(submenus.Length > 0 && target_sub_menu_name != "Settings"){
			foreach (Button b in target_sub_menu.GetComponentsInChildren<Button>()){
				b.transform.localScale = new Vector2(0,0.8f);
			}
			for (var i = 0; i < submenus.Length; i++) {
				submenus[i].MoveIn();
			}
		}
		if(target_sub_menu_name == "Settings"){ //tell the settings to open General settings tab
			SettingsController.current.settingsButtons[0].isOn = true;
			SettingsController.current.SelectSettingsButtonClick("General");
		}

		if(target_sub_menu_name == "Shops"){
			GachaController.current.UpdateGachaQtyDisplay();

			ResourcesPanel.current.HideAllResources();
			ResourcesPanel.current.ShowCreditsPanel();
			ResourcesPanel.current.ShowUnobtainiumPanel();
		}

		if(music_track != string.Empty){
			AudioManager.current.play_bgm(music_track,true);
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click");
	}
	}
	
	IEnumerator load3DShip(long shipId, Vector2 posit, int count){
		
		//wait for a short bit to load
		float delay = 0.01f;
		float elapsedTime = 0;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		GameObject go = Utils.GetGameObject(GameState.me.ships[shipId].ship.shipPrefabSimple, Utils.GameObjectType.Ship);
		go.transform.Rotate(new Vector3(0.0f,90.0f,0.0f));
		go.transform.localScale = new Vector3(50.0f,50.0f,50.0f);
		
		Transform holder = shipHolder.transform.Find("Ship_Grid_row" + posit.x + "_col" + posit.y);
		go.transform.position = holder.position - new Vector3(5000,0,0);
		go.transform.parent = holder;
		
		foreach (Transform child in go.transform) {
			if (child.name == "EngineHolder") {
				GameObject temp_thruster = Instantiate (Resources.Load ("FX/Engine/fx_MainMenuBlueThruster", typeof(GameObject))) as GameObject;
				temp_thruster.transform.parent = child.transform;
				temp_thruster.transform.localPosition = Vector3.zero;
			}
		}
		
		iTween.MoveTo(go,iTween.Hash("position", holder.position, "easetype", iTween.EaseType.easeOutSine, "delay", UnityEngine.Random.Range(0.2f,1.0f), "time", 0.2f));
		
		ShowInUseShipSkin(GameState.me.ships[shipId].ship, GameState.me.ships[shipId].skin, go);
		
	}

	IEnumerator loadAll3DShips() {

		//wait for a short bit to load
		float delay = 0.1f;
		float elapsedTime = 0;
		while (elapsedTime < delay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		currentProgress = 0;
		float animDelay = 0.5f;
		int count = 0;
		Dictionary<long,Vector2> formation = GetShipFormation();

		foreach(KeyValuePair<long,Vector2> ship in formation)
		{
			animDelay += 0.2f;
			currentProgress++;
			SceneLoaderController.ShowLoaderProgress((currentProgress/(float)maxProgress));
			yield return StartCoroutine(load3DShip(ship.Key,ship.Value, count));
			count +=1;
			if(count>=5)break;
		}

		//load environment spaceship
		yield return StartCoroutine(Utils.GetSpaceSceneAssetBundle("SpaceScene_MainMenu", spaceSceneHolder, new Vector3(22,145,331)));

		InitialLoadCompleted();
		
	}


	void ShowRatingsPrompt()
	{
		//Added some checks such that we dont prompt the player soon after game launch, and only prompt once
	int ratingsPromptShown = PlayerPrefs.GetInt("ratings_panel_shown", 0);
	if(ratingsPromptShown == 1)return; //should really use the saved date write logic but. meh

		//if they are in a tutorial they shouldn't get the prompt
		if(GameState.me.tutorial < TutorialController.COMPLETED_TUTORIAL_ID){ //be careful of tutorials that need to be inserted between/after the last tutorial 
			return;
		}

		//if the player doesnt have a created date yet, we shouldnt prompt either:
		if (GameState.me == null || GameState.me.createdDate == null) {
			return;
		}
		int daysSinceAccCreation = DateUtils.GetDaysDifferenceFromToday(GameState.me.createdDate);
		if(daysSinceAccCreation < 2){
			return; //2 days minimum for what seems like a valid account creation date
		}
		
		//if they haven't rated the game with our achievement system then continue to prompt
	if (GameState.me.HasAchievement(1) == false){
			PlayerPrefs.SetInt("ratings_panel_shown", 1); 
			PlayerPrefs.Save();
			// Show ratings menu on top of main menu
			ShowSubMenu(ratingsPromptPanel, "ratings");
		}
	}

	void InitialLoadCompleted() {
		SceneLoaderController.HideLoaderProgress();
		//Turn off the gacha results </3
		GachaController.current.gachaResultPanel.SetActive(false);
		GachaController.current.gachaResultBGImageCanvas.SetActive(false);
		PostPreloadInit();

		switch (GameState.me.tutorial)
		{
			case (int)TutorialController.TutorialSet.StoryCutscene1:
				mainMenuTutorialController.StartStoryCutscene1();
				break;
			case (int)TutorialController.TutorialSet.StarmapTutorial:
				mainMenuTutorialController.StartStarmapTutorial();
				break;
			case 8:
				TutorialController.StartConversation("BlackMarketTutorialStart");
				break;
		}

		ShowMainMenu();

		MainMenuAnimateIn();

		ProcessIncompletePurchases();

		//Resume battle? Battle in progress detected.
		if (CombatBackup.HasBackup())
		{
			var resumePopupMessage = "Battle in progress detected. Resume battle?"; 
			var resumePopupType = MessageControllerNew.Type.YesNo;
			
			MessageControllerNew.ShowMessage(resumePopupMessage, resumePopupType, CombatBackup.LoadBackup, CombatBackup.Clear);
		}

		ShowRatingsPrompt();
	}


	void ProcessIncompletePurchases(){
		IAPManager.ProcessIncompletePurchases();
	}
	
	//DISABLE SUB MENU
	public void DisableAllSubMenu(){
		for(int i = 0; i < submenu_panels.Length; i++){
			submenu_panels[i].SetActive(false);		
		}
	}
	
	//CLOSE BUTTON - CLOSE SUBMENU
	public void CloseSubMenu(bool playSFX = true){
		if (RatingsController.current.mainPanel.activeInHierarchy)
		{
			RatingsController.current.mainPanel.SetActive(false);
			RatingsController.current.CloseRatingsPanelButtonClick();
			return;
		}
			
		MessageControllerNew.Hide();
		DetailsController.Hide();
		ShopPopupController.Hide();
		DisableAllSubMenu();
		subMenuPanel.SetActive(false);
		//set music back ti zero_gravity3
		AudioManager.current.play_bgm("zero_gravity3",true);
		if(playSFX){
			AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		}
		if(IAPManager.isActive){
			IAPManager.Hide();
		}
		
		bottomMenuPanel.SetActive(true);
		ShowBottomPanel();
		ShowMainMenu();
		EnableAll3DModels();
	}
	
	//SPEED INCREASE/DECREASE
	public void SetCombatSpeed(float NewSpeed)
	{
		if(NewSpeed > MAX_COMBAT_SPEED)
		{	
			NewSpeed = MAX_COMBAT_SPEED;
		}
		if(NewSpeed < MIN_COMBAT_SPEED)
		{
			NewSpeed = MIN_COMBAT_SPEED;
		}

		PlayerPrefs.SetFloat("combat_speed", NewSpeed);
		CombatState.combatSpeed = NewSpeed;
	}
	
	//UPDATE QTY
	public void UpdateGachaAmountDisplay(){
		int totalGachaTickets = 0;
		totalGachaTickets += GameState.me.GetItemAmount((int)GachaController.GachaID.Crew_Regular);
		totalGachaTickets += GameState.me.GetItemAmount((int)GachaController.GachaID.Crew_Elite);
		totalGachaTickets += GameState.me.GetItemAmount((int)GachaController.GachaID.Item_Standard_Crate);
		totalGachaTickets += GameState.me.GetItemAmount((int)GachaController.GachaID.Item_Rare_Crate);
		if(totalGachaTickets > 0)
		{
			gachaAmountLabel.transform.parent.gameObject.SetActive(true);
			gachaAmountLabel.text = totalGachaTickets.ToString();
		}else{
			gachaAmountLabel.transform.parent.gameObject.SetActive(false);
		}
	}
	
	Dictionary<long,Vector2> GetDefaultShipFormation(){
		Dictionary<long, Vector2> shipFormation = new Dictionary<long,Vector2>();
		int count = 0;
		Vector2[] defaultPos =  new Vector2[]{new Vector2(0,0),new Vector2(1,1),new Vector2(0,2) , new Vector2(2,0) ,new Vector2(2,2)};
		
		foreach(KeyValuePair<long, PlayerShip> ship in GameState.me.ships)
		{	
			shipFormation.Add(ship.Key, defaultPos[count] );
			count ++;
			if(count>=5)break;
		}
		
		return shipFormation;
	}
	//PVP first, then explore
	Dictionary<long,Vector2> GetShipFormation(){
		Dictionary<long, Vector2> shipFormation = new Dictionary<long,Vector2>();
		string fleet = PlayerPrefs.GetString ("pvp_fleet", string.Empty);
		if(fleet==string.Empty){
			fleet = PlayerPrefs.GetString ("explore_fleet", string.Empty);
		}
		JSONObject ret = new JSONObject(fleet);
		if(ret==JSONObject.nullJO || fleet==string.Empty || ret == null || ret.Count <=0 )
		{
			return GetDefaultShipFormation();
		}
		
		// Index is assigned as we got from left to right, top to bottom. 
		// Lets convert it to 3x3 grid, which would be more consistent with the board.
//		0|1|2		0,0|0,1|0,2
//		3|4|5	->	1,0|1,1|1,2
//		6|7|8		2,0|2,1|2,2
		
		for(int i=0; i<9; i++){
			int row = Mathf.FloorToInt(i/3);
			int col = i%3;
			
			for(int k=0; k<ret.Count; k++){
				JSONObject ship = ret[k];
				if(int.Parse(ship["Row"].ToString()) == row 
				   && int.Parse(ship["Col"].ToString()) == col )
				{
					if( ship.HasField("ShipId") &&  ship.GetField("ShipId")!=null)
					{
						long shipId = 0;
						if(ship["ShipId"].IsString){
							string str="0";
							ship.GetField(ref str, "ShipId","0");
							shipId = long.Parse(str);
						}else{
							int id = 0;
							ship.GetField(ref id, "ShipId",0);
							shipId = id;
						}

						if(GameState.me.ships.ContainsKey(shipId))
							shipFormation.Add( shipId, new Vector2(row,col) );

					}
				}
				
			}
		}
		
		if(shipFormation.Count<=0){
			Debug.Log ("Error reading player fleet data");
			return GetDefaultShipFormation();
		}
		
		return shipFormation;
	}
	
	//BUTTON TO BUY FUEL WHEN EXPLORE IS CLICKED
	public void FuelBarClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		ShopPopupController.ShowBuyMoreExploreFuel();
	}
	
	//BUTTON TO BUY FUEL WHEN BOUNTY IS CLICKED
	public void BountyBarClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		ShopPopupController.ShowBuyMoreBountyFuel();
	}
	
	//BUTTON TO BUY FUEL WHEN CREDITS PANEL IS CLICKED
	public void CreditsPanelClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		ShopPopupController.ShowBuyMoreCredits();
	}
	
	public void ExitPanelShow(){
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		//also hide top left panel
		if(ResourcesPanel.current){
			ResourcesPanel.current.Hide();
		}
		if(exitPanel.gameObject.activeInHierarchy == false){
		exitPanel.gameObject.SetActive(true);
		}
		txtExitPleaseWait.gameObject.SetActive(false);
		Utils.ShowCanvasGroup(exitPanel);
	}
	
	public void ExitPanelCancelButtonClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		Utils.HideCanvasGroup(exitPanel);
		ResourcesPanel.current.Show();
	}
	
	public void ExitPanelExitButtonClick(){
		print("Exit CALLED");
		txtExitPleaseWait.gameObject.SetActive(true);
		exitPanelButtonsGroup.SetActive(false);
		Invoke ("QuitApplication", 1.0f);
	}
	
	void QuitApplication(){
		#if UNITY_ANDROID
		Application.Quit();
		#else
		Application.Quit();
		#endif
	}
	
	//HIDE BOTTOM PANEL
	void HideBottomPanel(){
		bottomPanelShowPanelButton.SetActive(true);
		bottomPanelHidePanelButton.SetActive(false);
		bottomPanelAnimator.Play("MainMenuBtmPanelSlideDownAnim");
	}
	
	public void HideBottomPanelButtonClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		HideBottomPanel();
	}
	
	//SHOW BOTTOM PANEL
	void ShowBottomPanel(){
		bottomPanelShowPanelButton.SetActive(false);
		bottomPanelHidePanelButton.SetActive(true);
		bottomPanelAnimator.Play("MainMenuBtmPanelSlideUpAnim");
		
	}
	
	public void ShowBottomPanelButtonClick(){
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		ShowBottomPanel();	
	}
	
	private void ShowInUseShipSkin(Ship ship, ShipSkin shipSkin, GameObject shipModel){
		if(shipSkin!=null){
			StartCoroutine(Utils.SetSimpleShipTexture(shipSkin.body, ship.textureBody,shipModel));
			StartCoroutine(Utils.SetSimpleShipTexture(shipSkin.weapon, ship.textureWeapon,shipModel));
		}
	}
	
	public void ShowLoadingBlocker(bool flag){
		if(loadingBlocker == null) return;
		loadingBlocker.gameObject.SetActive(flag);
	}

	//UPDATE UI TRANSLATIONS
	
	
	public void UpdateUITranslations()
	{
		StorageController.current.UpdateUITranslations();
		SettingsController.current.UpdateUITranslations();
		try
		{
			//top left menu
			txtForum.text = LocalizationPackage.Language.Get("FORUM", "General");
			//bottom panel
			txtMenu.text = LocalizationPackage.Language.Get("MENU", "General");
			txtSortie.text = LocalizationPackage.Language.Get("SORTIE", "General");
			txtHangar.text = LocalizationPackage.Language.Get("HANGAR", "General");
			txtStorage.text = LocalizationPackage.Language.Get("Storage", "General").ToUpper();
			txtDevelop.text = LocalizationPackage.Language.Get("DEVELOP", "General");
			txtGuild.text = LocalizationPackage.Language.Get("GUILD", "General");
			txtShops.text = LocalizationPackage.Language.Get("SHOPS", "General");
			txtSettings.text = LocalizationPackage.Language.Get("SETTINGS", "General");
			//exit panel
			txtExitDescText.text = LocalizationPackage.Language.Get("DO_YOU_WANT_TO_EXIT", "General");
			txtExitButtonText.text = LocalizationPackage.Language.Get("EXIT", "General");
			txtExitCancelText.text = LocalizationPackage.Language.Get("CANCEL", "General");
			txtExitPleaseWait.text = LocalizationPackage.Language.Get("PLEASE_WAIT", "General");
			//loading blocker
			txtLoadingBlocker.text = LocalizationPackage.Language.Get("LOADING", "General");
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
	}
}

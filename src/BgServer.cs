/*
 * Wraps HTTP calls to the game server as UniRx observables, keeps a local server clock and energy
 * countdowns, and loads the player's data from a server response into GameState. CreatePost and
 * CreateGet send a gzip accept header, apply a 30-second timeout, retry failed attempts after a
 * delay, log and swallow WWW errors, and yield the body as text, inflating it when the response is
 * gzip-encoded. SyncTime sets GameState's server timestamp from the time endpoint every five
 * minutes, while InitTime advances it by one second each second between syncs. InitEnergyTimer
 * reads that timestamp to derive energy countdowns and asks the server for new energy values when
 * one runs out. HasError screens parsed responses for maintenance and error flags, and
 * SetupPlayerData2 uses it before rebuilding the player's collections from the JSON and the loaded
 * config tables.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniRx.Diagnostics;
using SimpleJSON;
using Logger = UniRx.Diagnostics.Logger;

public class BgServer {
	/// <summary>
	/// Sent with every CreatePost and CreateGet request; asking for gzip is why both pipelines
	/// check the response's content encoding before reading the body. getServerTime does not send
	/// it.
	/// </summary>
	private static Dictionary<string, string> requestHeader = new Dictionary<string, string> { { "Accept-Encoding", "gzip" } };
	/// <summary>
	/// Prefix concatenated as-is with each relative path such as "time" or "player/energycheck";
	/// being public and static, changing it redirects every later request.
	/// </summary>
	public static string serverAddress = "https://api.game.example/";
	/// <summary>
	/// Unix epoch; server timestamps are counted in seconds from it.
	/// </summary>
	private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
	/// <summary>
	/// Guard flags so that InitTime and SyncTime each start their interval only once; nothing
	/// resets them.
	/// </summary>
	private static bool initTime = false;
	private static bool initSyncTime = false;
	
	/// <summary>
	/// Same once-only guard for InitEnergyTimer.
	/// </summary>
	private static bool initEnergyTimer = false;
	/// <summary>
	/// True while an energycheck post is in flight, so the one-second energy ticks do not send
	/// another.
	/// </summary>
	private static bool checkingEnergyTimer = false;

	/// <summary>
	/// Posts the form and emits the response body as text. On a WWW error it can show a confirm
	/// popup whose button calls retryFunc, when showRetryOnFailure is set.
	/// </summary>
	public static IObservable<string> CreatePost(string uri, WWWForm form, IProgress<float> progress = null, bool showRetryOnFailure = false, Action retryFunc = null) {

		return ObservableWWW.PostWWW(serverAddress + uri, form, requestHeader, progress)
						.Timeout(TimeSpan.FromSeconds(30))
							.OnErrorRetry((Exception ex) => {
									Debug.Log("OnErrorRetry " + uri);
								},
		              3, TimeSpan.FromSeconds(5))
			.CatchIgnore((WWWErrorException ex) => {
				if (showRetryOnFailure){
					MessageControllerNew.ShowMessage("Error connecting to server.\nPlease make sure you have internet connection\nor try again later.", MessageControllerNew.Type.Confirm, ()=> {
						if(retryFunc != null){
							retryFunc();
						}
					}, null);
				}
				Debug.Log(ex.RawErrorMessage);
				if (ex.HasResponse) {
					Debug.Log("error " + uri + " " +  ex.StatusCode );
				}
				foreach(var header in ex.ResponseHeaders){
					Debug.Log(header.Key + ":" + header.Value);
				}
			})
			.Select((www) => {
				string cEncoding = string.Empty;
				www.responseHeaders.TryGetValue("CONTENT-ENCODING", out cEncoding);
				if (cEncoding == "gzip"){
					using (MemoryStream memStream = new MemoryStream(www.bytes))
					using (Ionic.Zlib.GZipStream gz = new Ionic.Zlib.GZipStream(memStream, Ionic.Zlib.CompressionMode.Decompress))
					using (StreamReader sr = new StreamReader(gz, Encoding.UTF8)) {
						return sr.ReadToEnd();
					}
				} else {
					return www.text;
				}
			});
	}
	/// <summary>
	/// Same pipeline as CreatePost for a GET, without the popup or retry callback, so a WWW error
	/// that outlasts the retries is only logged and the stream completes empty.
	/// </summary>
	public static IObservable<string> CreateGet(string uri, IProgress<float> progress = null) {
		return ObservableWWW.GetWWW(serverAddress + uri, requestHeader, progress)
						.Timeout(TimeSpan.FromSeconds(30))
						.OnErrorRetry((Exception ex) => {
									Debug.Log("OnErrorRetry " + uri);
								},
		              3, TimeSpan.FromSeconds(5))
			.CatchIgnore((WWWErrorException ex) => { 
				Debug.Log(ex.RawErrorMessage);
				if (ex.HasResponse) {
					Debug.Log(ex.StatusCode);
				}
				foreach(var header in ex.ResponseHeaders){
					Debug.Log(header.Key + ":" + header.Value);
				}
			})
			.Select((www) => { 
				string cEncoding = string.Empty;
				www.responseHeaders.TryGetValue("CONTENT-ENCODING", out cEncoding);
				if (cEncoding == "gzip"){
					using (MemoryStream memStream = new MemoryStream(www.bytes))
					using (Ionic.Zlib.GZipStream gz = new Ionic.Zlib.GZipStream(memStream, Ionic.Zlib.CompressionMode.Decompress))
					using (StreamReader sr = new StreamReader(gz, Encoding.UTF8)) {
						return sr.ReadToEnd();
					}
				} else {
					return www.text;
				}
			});
	}

	/// <summary>
	/// Expects the raw body to be a number of seconds since the epoch; for example "1000.5" sets
	/// serverTimeStamp to 1000.5 and serverTime to 1000.5 seconds after the epoch. Both fields are
	/// overwritten, replacing whatever InitTime's ticks had added.
	/// </summary>
	private static void resSyncTime(string res) {
		GameState.serverTimeStamp = Convert.ToDouble(res);
		GameState.serverTime = epoch.AddSeconds(GameState.serverTimeStamp);
	}
	
	/// <summary>
	/// Starts a one-second ticker on the main thread that ignores Time.timeScale, so the clock
	/// keeps running when the time scale is zero. Each tick adds one second to both the numeric
	/// timestamp and the DateTime, keeping them in step, and refreshes the main menu clock when a
	/// menu exists. The subscription is never disposed.
	/// </summary>
	public static void InitTime() {
		if(initTime)return;
		initTime = true;
		var incrementTimer = Observable.Interval(TimeSpan.FromSeconds(1), Scheduler.MainThreadIgnoreTimeScale);
		incrementTimer.Subscribe(x => {
			GameState.serverTimeStamp += 1;
			GameState.serverTime = GameState.serverTime.AddSeconds(1);
			if(MainMenuController.current != null) MainMenuController.current.UpdateTime();
		});

	}
	
	/// <summary>
	/// Fetches once right away, then every 300 seconds; with InitTime running, each fetch corrects
	/// any drift the one-second ticks have built up since the last sync.
	/// </summary>
	public static void SyncTime() {
		if(initSyncTime)return;
		initSyncTime = true;
		getServerTime();
		var incrementTimer = Observable.Interval(TimeSpan.FromSeconds(300), Scheduler.MainThreadIgnoreTimeScale);
		incrementTimer.Subscribe(x => {
			getServerTime();
		});
	}

	/// <summary>
	/// Uses plain ObservableWWW.Get rather than CreateGet, so no gzip header is sent and the body
	/// is used directly as text. It allows a 5-second timeout and up to five retries three seconds
	/// apart; an error that outlasts them is only logged, because the popup flag is false.
	/// </summary>
	static void getServerTime(){
		ObservableWWW.Get(serverAddress + "time")
			.Timeout(TimeSpan.FromSeconds(5))
				.OnErrorRetry((Exception ex) => { 
					Debug.LogException(ex);
				}, 5, TimeSpan.FromSeconds(3))
			.Subscribe(x => resSyncTime(x), (Exception ex) => { 
				ErrorResponse(ex, "Error Get Server Time", false);
			});
	}
	
	public static void InitEnergyTimer() {
		if(initEnergyTimer)return;
		initEnergyTimer = true;
		// The Where filter drops ticks while neither regen start is set, so countdowns are
		// recomputed only while some energy is regenerating.
		var energyTimer = Observable.Interval(TimeSpan.FromSeconds(1), Scheduler.MainThreadIgnoreTimeScale)
							.Where(x => GameState.me.regenStarted > 0 || GameState.me.regenStartedPvp > 0);
		energyTimer.Subscribe(x => {
			bool hasEnergy = false;
			bool hasEnergyPvp = false;
			if(GameState.me.regenStarted > 0){
				hasEnergy = true;
				// Countdown is the regen interval minus the seconds elapsed since regen started;
				// for example a rate of 300, timestamp 10250 and regenStarted 10000 give 50
				// seconds left, and at 10300 it reaches 0.
				GameState.energyCountdown = GameState.fuelRegenRate - (GameState.serverTimeStamp - GameState.me.regenStarted);
				if(MainMenuController.current != null) MainMenuController.current.UpdateEnergyCountdown();
				if(CombinedExploreController.current != null) CombinedExploreController.current.UpdateExploreFuelCountdown();
			}
			if(GameState.me.regenStartedPvp > 0){
				hasEnergyPvp = true;
				// The PvP countdown uses energyRegenRate with regenStartedPvp, independently of
				// the explore countdown above.
				GameState.energyCountdownPvp = GameState.energyRegenRate - (GameState.serverTimeStamp - GameState.me.regenStartedPvp);
				if(MainMenuController.current != null) MainMenuController.current.UpdateEnergyCountdownPvp();
				if(CombinedExploreController.current != null) CombinedExploreController.current.UpdateBountyFuelCountdown();
			}
			// A countdown at or below zero stays there on every tick until the reply resets it, so
			// the in-flight flag is what keeps one tick per second from each sending its own post.
			if(!checkingEnergyTimer && ((hasEnergy && GameState.energyCountdown <= 0) || (hasEnergyPvp && GameState.energyCountdownPvp <= 0))) {
				checkingEnergyTimer = true;
				WWWForm form = new WWWForm();
				form.AddField("token", GameState.token);
					
				// With the default showRetryOnFailure, a WWW error is swallowed by CatchIgnore, so
				// the stream completes empty; the completion callback clears checkingEnergyTimer
				// so the next tick can check again.
				CreatePost("player/energycheck", form)
					.Subscribe(dx => resEnergyUpdate(dx), (Exception ex) => { 
						checkingEnergyTimer = false;
						ErrorResponse(ex, "Error Checking Energy");
					}, () => {
						checkingEnergyTimer = false;
					});
			}
		});
	}
	/// <summary>
	/// Clears the in-flight flag before anything else, so a later tick can check again even when
	/// the server reports an error. On success it replaces both energy values and both regen
	/// starts; a regen start of 0 leaves that energy out of later countdown updates.
	/// </summary>
	private static void resEnergyUpdate(string res) {
		JSONClass json = JSON.Parse(res) as JSONClass;
		checkingEnergyTimer = false;
		if(json["error"].AsInt == 1) {
			Debug.Log("Error energy update : "+ (string)json["msg"]);
		} else {
			GameState.me.SetExploreEnergy(json["NewEnergy"].AsInt);
			GameState.me.regenStarted = json["NewRegen"].AsLong;
			GameState.me.SetPVPEnergy(json["NewEnergyPvp"].AsInt);
			GameState.me.regenStartedPvp = json["NewRegenPvp"].AsLong;
			// Both countdowns get a positive value, so neither passes the <= 0 test before the
			// next tick recomputes it from the new regen start.
			GameState.energyCountdown = 10001;
			GameState.energyCountdownPvp = 10001;
			if(MainMenuController.current != null) MainMenuController.current.UpdateSidePanels();
			if(CombinedExploreController.current != null) CombinedExploreController.current.UpdateFuelPanels();
		}
	}

	/// <summary>
	/// Always logs the exception; the popup, shown by default, puts msg and the full exception text
	/// on separate lines.
	/// </summary>
	public static void ErrorResponse(Exception ex,string msg="", bool showMessagePopup=true){
		Debug.LogException(ex);
		if(showMessagePopup)MessageControllerNew.ShowMessage(msg+"\n"+ex.ToString(),MessageControllerNew.Type.Error,null);//display an error message to screen	
	}
	/// <summary>
	/// Popup-only variant: nothing is logged, and with showMessagePopup false the call does
	/// nothing.
	/// </summary>
	public static void ErrorResponse(string msg="", bool showMessagePopup=true){
		if(showMessagePopup)MessageControllerNew.ShowMessage(msg,MessageControllerNew.Type.Error,null);//display an error message to screen	
	}
	
	/// <summary>
	/// Returns the parsed node when the caller may use it and null when it should stop. Missing
	/// keys in SimpleJSON compare equal to null, so these tests check for presence. A Maintenance
	/// key always yields null and a popup that cannot be closed. An error key of any value yields
	/// null with a popup only when displayError is true; with false the node is returned with the
	/// error still in it. A null parse result is returned as is.
	/// </summary>
	public static JSONNode HasError(string res, bool displayError = true){
		JSONNode json = JSON.Parse(res);
		if(json != null){
			if(json["Maintenance"] != null){
				Debug.Log("UNDER MAINTENANCE");
				MessageControllerNew.ShowMessage("The game is under maintenance, check the forum for more details",MessageControllerNew.Type.NoClose,null);
				return null;

			}

			if(json["error"] != null){
				if(displayError){
					Debug.Log("HAS ERROR: " + (String)json["msg"]);
					MessageControllerNew.ShowMessage((string)json["msg"],MessageControllerNew.Type.Error,null);//display an error message to screen
					return null;
				}
			}
		}
		return json;
	}
	
	/// <summary>
	/// Returns false, after a log line, when HasError rejects the response or a required array is
	/// missing; otherwise rebuilds the player's collections and returns true.
	/// </summary>
	public static bool SetupPlayerData2(string res){
		JSONNode json = HasError(res);
		if(json == null){
    		Debug.Log("no jsonPlayerData");
    		return false;
    	}
    	
    	Dictionary<long, PlayerShip>  ships = GameState.me.ships;
    	Dictionary<long, PlayerShipSkin>  shipSkins = GameState.me.shipSkins;
    	Dictionary<long, PlayerAchievement>  achievements = GameState.me.achievements;
        Dictionary<long, PlayerInventory>  inventories = GameState.me.inventory;
        Dictionary<long, PlayerStage>  stages = GameState.me.stages;
        Dictionary<long, PlayerArea>  areas = GameState.me.areas;
        List<PlayerSearchEvent> searchEvents = GameState.me.searchEvents;
        Dictionary<int, PlayerResourceNode> playerResourceNodes = GameState.me.playerResourceNodes;
		// The collections are emptied before the arrays are validated, so a false return from any
		// later check leaves them empty rather than holding the previous data.
		ships.Clear();
		shipSkins.Clear();
		achievements.Clear();
		inventories.Clear();
		stages.Clear();
		areas.Clear();
		searchEvents.Clear();
		playerResourceNodes.Clear();
		
		// Config tables are keyed by int id; an id with no entry gives null, which the loops below
		// store as a null config reference instead of failing.
		Hashtable configShips = GameState.configs["Ship"] as Hashtable;
		Hashtable configShipSkins = GameState.configs["ShipSkin"] as Hashtable;
    	Hashtable configSkills = GameState.configs["Skill"] as Hashtable;
        Hashtable configAreas = GameState.configs["Area"] as Hashtable;
        Hashtable configStages = GameState.configs["Stage"] as Hashtable;
        Hashtable configSearchEvents = GameState.configs["SearchEvent"] as Hashtable;
        Hashtable configResourceNodes = GameState.configs["ResourceNode"] as Hashtable;
    	
    	//ships
    	JSONArray jsonShips = json["Ships"] as JSONArray;
    	if(jsonShips == null){
    		Debug.Log("no jsonShip" );
    		return false;
    	}
    	JSONArray jsonShipSkins = json["ShipSkins"] as JSONArray;
    	if(jsonShipSkins == null){
    		Debug.Log("no jsonShipSkin" );
    		return false;
    	}
    	JSONArray jsonAchievements = json["Achievements"] as JSONArray;
    	if(jsonAchievements == null){
    		Debug.Log("no jsonAchievement" );
    		return false;
    	}
    	JSONArray jsonInventories = json["Inventories"] as JSONArray;
    	if(jsonInventories == null){
    		Debug.Log("no jsonInventory" );
    		return false;
    	}
    	JSONArray jsonSkills = json["Skills"] as JSONArray;
    	if(jsonSkills == null){
    		Debug.Log("no jsonInventorySkill" );
    		return false;
    	}
    	
    	JSONArray jsonStages = json["Stages"] as JSONArray;
    	if(jsonStages == null){
    		Debug.Log("no jsonPlayerStages" );
    		return false;
    	}
    	
    	// SearchEvents and ResourceNodes are optional and become empty arrays when absent; Ships,
    	// ShipSkins, Achievements, Inventories, Skills, Stages, Areas and Platforms are required.
    	JSONArray jsonSearchEvents = json["SearchEvents"] as JSONArray;
    	if(jsonSearchEvents == null){
    		Debug.Log("no jsonPlayerSearchEvents" );
    		jsonSearchEvents = new JSONArray();
    	}
    	
    	JSONArray jsonResourceNodes = json["ResourceNodes"] as JSONArray;
    	if(jsonResourceNodes == null){
    		Debug.Log("no jsonPlayerResourceNodes" );
    		jsonResourceNodes = new JSONArray();
    	}

    	JSONArray jsonAreas = json["Areas"] as JSONArray;
    	if(jsonAreas == null){
    		Debug.Log("no jsonPlayerAreas" );
    		return false;
    	}
    	// Matchups is not checked and reaches CombatState.InitPvpList2 as null when absent.
    	JSONArray jsonPvpMatchups = json["Matchups"] as JSONArray;
    	JSONArray jsonPortals = json["Platforms"] as JSONArray;
    	if(jsonPortals == null){
    		Debug.Log("no jsonPlatforms" );
    		return false;
    	}
    	
    	// GuildMember is passed to init whether or not the key is present.
    	JSONNode jsonGuildMember = json["GuildMember"];
    	GameState.me.guildMember.init(jsonGuildMember);
		
		// Entries are keyed by their Id, so a repeated Id keeps the last one. A skin is attached
		// only when SkinId is present and positive, the ship config resolved, and that config's
		// skinList holds the id; otherwise skin stays unset.
		foreach (JSONNode jsonShip in jsonShips) {
			PlayerShip playerShip = new PlayerShip();
			playerShip.id = jsonShip["Id"].AsLong;
            playerShip.xp = jsonShip["Xp"].AsInt;
            playerShip.level = jsonShip["Level"].AsInt;
            playerShip.status = jsonShip["Status"].AsInt;
            playerShip.ship = configShips[jsonShip["ShipId"].AsInt] as Ship;
            if(playerShip.ship != null) playerShip.shipclass = playerShip.ship.shipClass;
            if(jsonShip["SkinId"] != null){
                playerShip.skinId = jsonShip["SkinId"].AsInt;
                if(playerShip.ship != null && playerShip.skinId>0 && playerShip.ship.skinList != null && playerShip.ship.skinList.ContainsKey(playerShip.skinId)){
                    playerShip.skin =  playerShip.ship.skinList[playerShip.skinId];
                }
            }
            ships[playerShip.id] = playerShip;
		}
		
		foreach (JSONNode jsonShipSkin in jsonShipSkins) {
			PlayerShipSkin playerShipSkin = new PlayerShipSkin();
			playerShipSkin.id = jsonShipSkin["Id"].AsLong;
            playerShipSkin.shipId = jsonShipSkin["ShipId"].AsLong;
            playerShipSkin.skinId = jsonShipSkin["SkinId"].AsInt;
            playerShipSkin.skin = configShipSkins[jsonShipSkin["SkinId"].AsInt] as ShipSkin;
            shipSkins[playerShipSkin.id] = playerShipSkin;
		}

		foreach (JSONNode jsonAchievement in jsonAchievements) {
			PlayerAchievement playerAchievement = new PlayerAchievement();
			playerAchievement.id = jsonAchievement["Id"].AsLong;
            playerAchievement.userId = jsonAchievement["UserId"].AsLong;
            playerAchievement.achievementId = jsonAchievement["AchievementId"].AsInt;
            playerAchievement.rewardClaimed = jsonAchievement["RewardClaimed"].AsBool;
            playerAchievement.progress = jsonAchievement["Progress"].AsInt;
            achievements[playerAchievement.id] = playerAchievement;
		}
		
		// Inventories must be stored before the skills loop runs, because each skill finds its
		// owning inventory by InventoryId.
		foreach (JSONNode jsonInventory in jsonInventories) {
			PlayerInventory playerInventory = new PlayerInventory();
			playerInventory.id = jsonInventory["Id"].AsLong;
			playerInventory.itemId = jsonInventory["ItemId"].AsInt;
			playerInventory.itemType = jsonInventory["ItemType"].AsInt;
			playerInventory.xp = jsonInventory["Xp"].AsInt;
			playerInventory.level = jsonInventory["Level"].AsInt;
			playerInventory.rarity = jsonInventory["ItemRarity"].AsInt;
			playerInventory.status = jsonInventory["Status"].AsInt;
			playerInventory.itemOrder = jsonInventory["ItemOrder"].AsInt;
			playerInventory.shipId = jsonInventory["ShipId"].AsLong;
			inventories[playerInventory.id] = playerInventory;
			
			playerInventory.SetItem(playerInventory.itemId, playerInventory.itemType);
		}
		
		
		foreach (JSONNode jsonSkill in jsonSkills) {
			PlayerInventorySkill pSkill = new PlayerInventorySkill();
			pSkill.id = jsonSkill["Id"].AsLong;
			pSkill.inventoryId = jsonSkill["InventoryId"].AsLong;
			pSkill.skillId = jsonSkill["SkillId"].AsInt;
			pSkill.level = jsonSkill["SkillLevel"].AsInt;
			pSkill.skill = configSkills[pSkill.skillId] as Skill;
			
			// Effects are taken for the skill's own level; a level missing from the config's
			// effects leaves effects unset.
			if(pSkill.skill != null && pSkill.skill.effects.ContainsKey(pSkill.level))pSkill.effects = pSkill.skill.effects[pSkill.level];
				
			// A skill whose inventory is not in this response is logged and dropped.
			if(inventories.ContainsKey(pSkill.inventoryId)){
				PlayerInventory pInventory = inventories[pSkill.inventoryId];
				pInventory.skills.Add(pSkill);
			} else {
				Debug.Log("No inventory " + pSkill.inventoryId + " " + pSkill.id);
			}
		}
		
		foreach (JSONNode jsonStage in jsonStages) {
			PlayerStage playerStage = new PlayerStage();
			playerStage.id = jsonStage["Id"].AsLong;
			playerStage.userId = jsonStage["UserId"].AsLong;
			playerStage.stageId = jsonStage["StageId"].AsInt;
			playerStage.score = jsonStage["Score"].AsInt;
			playerStage.attempt = jsonStage["Attempt"].AsInt;
			playerStage.dailyLimit = jsonStage["DailyLimit"].AsInt;
			playerStage.status = jsonStage["Status"].AsInt;
			playerStage.completeTime = jsonStage["CompleteTime"].AsLong;
			playerStage.visible = jsonStage["Visible"].AsBool;
			playerStage.stage = configStages[playerStage.stageId] as Stage;
			
			stages[playerStage.id] = playerStage;
		}

		foreach (JSONNode jsonSearchEvent in jsonSearchEvents) {
			PlayerSearchEvent playerSearchEvent = new PlayerSearchEvent();
			playerSearchEvent.searchEventId = jsonSearchEvent["SearchEventId"].AsInt;
			playerSearchEvent.sectorId = jsonSearchEvent["SectorId"].AsInt;
			playerSearchEvent.startTime = jsonSearchEvent["StartTime"].Value;
			playerSearchEvent.searchEvent = configSearchEvents[playerSearchEvent.searchEventId] as SearchEvent;
			
			searchEvents.Add(playerSearchEvent);
		}
		
		foreach (JSONNode jsonResourceNode in jsonResourceNodes) {
			PlayerResourceNode playerResourceNode = new PlayerResourceNode();
			playerResourceNode.resourceNodeId = jsonResourceNode["ResourceNodeId"].AsInt;
			playerResourceNode.level = jsonResourceNode["Level"].AsInt;
			playerResourceNode.collectionTime = jsonResourceNode["CollectionTime"].Value;
			playerResourceNode.invadeStageId = jsonResourceNode["InvadeStageId"].AsInt;
			playerResourceNode.invadeTime = jsonResourceNode["InvadeTime"].Value;
			playerResourceNode.resourceNode = configResourceNodes[playerResourceNode.resourceNodeId] as ResourceNode;
			playerResourceNode.invadeStage = configStages[playerResourceNode.invadeStageId] as Stage;
			
			// Unlike the other maps this uses Add, so a repeated ResourceNodeId throws
			// ArgumentException and the method exits by exception instead of returning.
			playerResourceNodes.Add(playerResourceNode.resourceNodeId, playerResourceNode);
		}

		foreach (JSONNode jsonArea in jsonAreas) {
			PlayerArea playerArea = new PlayerArea();
			playerArea.id = jsonArea["Id"].AsLong;
			playerArea.userId = jsonArea["UserId"].AsLong;
			playerArea.areaId = jsonArea["AreaId"].AsInt;
			playerArea.unlockLevel = jsonArea["UnlockLevel"].AsInt;
			playerArea.clearCount = jsonArea["ClearCount"].AsInt;
			playerArea.totalCount = jsonArea["TotalCount"].AsInt;
			playerArea.area = configAreas[playerArea.areaId] as Area;
			areas[playerArea.id] = playerArea;
		}
		
		bool hasCalbeviaToken = false;
		foreach (JSONNode jsonPortal in jsonPortals) {
			PlayerPortal playerPortal = new PlayerPortal();
			playerPortal.init(jsonPortal);
			GameState.portals.Add(playerPortal);
			
			// Only a portal whose platform is "GB" with a non-empty platformToken sets
			// calbeviaToken and saves it to PlayerPrefs; when several qualify, the last one wins.
			if(playerPortal.platform != null && playerPortal.platform == "GB"){
				if(playerPortal.platformToken != null && playerPortal.platformToken != string.Empty){
					GameState.calbeviaToken = playerPortal.platformToken;
					PlayerPrefs.SetString("calbevia_token", GameState.calbeviaToken);
					hasCalbeviaToken = true;
				}
			}
		}
		
		// When no portal supplied a token, both the saved key and the in-memory token are cleared,
		// so a token saved by an earlier load does not persist.
		if(hasCalbeviaToken == false){
			PlayerPrefs.DeleteKey("calbevia_token");
			GameState.calbeviaToken = string.Empty;
		}
    	
    	CombatState.InitPvpList2(jsonPvpMatchups);
    	
    	jsonAchievements = null;
    	json = null;
    	jsonShips = null;
    	jsonShipSkins = null;
    	jsonInventories = null;
    	jsonSkills = null;
    	jsonStages = null;
		jsonSearchEvents = null;
    	jsonResourceNodes = null;
    	jsonAreas = null;
    	jsonPvpMatchups = null;
    	jsonPortals = null;
    	res = null;
		
		return true;
	}
	
}

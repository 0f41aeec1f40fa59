/*
 * Shows the end-of-combat screen from the server's result JSON and applies that result to the
 * local player state. DisplayEndCombat stores the parsed values in private fields. It then runs
 * displayPlayerProgress, displayRating, displayCrew, displayLoot and displaySummary in that order,
 * followed by processPvp or processExplore depending on CombatState.state. These methods pass data
 * through the shared fields instead of parameters, and they change GameState.me directly: XP,
 * level, energy, credits, resources, inventory, stages, areas and resource nodes. The XP bar is
 * animated by a UniRx stream on FixedUpdate that reads and writes the same XP fields until the
 * pending amount runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using LocalizationPackage;
using UniRx;

public class CombatEndPanelUnityUI : MonoBehaviour
{
	/// <summary>
	/// Indexed directly by the rating value in displayRating, so it needs an entry for every rating
	/// the server can send; on a win only that entry is shown.
	/// </summary>
	public Image[] ratings;
	public Image sprtVictory;
	public Image sprtDefeat;
	public RawImage sprtCrew;
	
	public CanvasGroup endPanel;
	public CanvasGroup panelPlayer;
	public CanvasGroup panelSummary;
	public CanvasGroup panelLoot;
	public GameObject combatGrid;
	public LootPanelUnityUI lootPanel;
	
	/// <summary>
	/// Multiplied into the ship and crew images of units whose hpLeft is zero or less, tinting them
	/// gray.
	/// </summary>
	private Color32 deadUnitOverlay = new Color32 (80, 80, 80, 255);
	/// <summary>
	/// The same dictionary object as GameState.me.inventory, captured in Awake, so loot and crew XP
	/// written through it change the player's inventory. It stays null if GameState.me was null at
	/// Awake.
	/// </summary>
	private Dictionary<long, PlayerInventory> inventory;
	
	public Button shareResultsButton;
	public Text shareResultsButtonText;
	public Button nextButton;
	public Text nextButtonText;
	public Text labelBattleReport;
	public Text lblUnscathed;
	public Text lblNoLosses;
	public Text lblSpecialFinish;
	public Image unscathedImage;
	public Image noLossesImage;
	public Image specialFinishImage;
	public Text lblHp;
	public Text lblHp2;
	public Text lbllevelTxt;
	public Text lblXpTxt;
	public Text lblRewardTxt;
	public Text lblToNextLevelTxt;
	
	public Slider playerXpBar;
	public Text labelPlayerLvl;
	public Text labelPlayerNxtLvl;

	public Text labelPlayerXpGain;
	public Text labelCreditsGain;
	public Text labelMineralGain;
	public Text labelGasGain;
	public Text labelUnobtaniumGain;
	public Text labelCreditsGainXtra;
	public Text labelInfamyGain;

	public Image icoCredits;
	public Image icoMineral;
	public Image icoGas;
	public Image icoUnobtanium;
	public Image icoInfamy;

	public Image spriteLvlUp;
	
	public GameObject panelCrews;
	public GameObject prefabCrew;
	
	private int maxXpBar;
	private int currentXpVal;
	/// <summary>
	/// XP still to be replayed on the bar; the FixedUpdate stream acts only while this is above
	/// zero.
	/// </summary>
	private int toAddXp;

	// player summary
	public Text playerName;
	public Slider playerHpBar;
	public GameObject[] pnlPlayerShipList;
	
	// enemy summary
	public Text enemyName;
	public Slider enemyHpBar;
	public GameObject[] pnlEnemyShipList;
	
	private bool isWin;
	private int rating;
	private int xpGain;    // Deprecated
	/// <summary>
	/// Filled from PlayerXpGain and CrewXpGain, or both from the single XpGain value when either
	/// split key is missing.
	/// </summary>
	private int playerXpGain;
	private int crewXpGain;
	private int creditsGain;
	private int mineralGain;
	private int gasGain;
	private int pvpGain;
	private int unobtaniumGain;
	private bool isSpecial;
	private bool isNoDeath;
	private bool isUnscathed;
	private int newLevel;
	/// <summary>
	/// Scratch values shared by several methods; each method sets them before reading them, so they
	/// carry nothing from one method to the next.
	/// </summary>
	private int levelCap;
	private bool reachedLvlCap;
	/// <summary>
	/// Player level derived from XP. It is written on a win below the cap and on every animation
	/// tick, and it decides whether XP is clamped at the max level.
	/// </summary>
	private int newLevelPlayer;
	
	
	// Loot
	private JSONNode theLoot;
	private JSONNode resourceLoot;
	
	/// <summary>
	/// Set only in the explore branch and consumed by processExplore.
	/// </summary>
	private JSONArray newStages;
	private JSONArray newAreas;
	private JSONArray visibleStages;
	private JSONArray newResourceNodes;

	public Sprite GRADE_ON;
	public Sprite GRADE_OFF;
	public Sprite ICON_MINERAL;
	public Sprite ICON_GAS;
	public Sprite ICON_CREDITS;
	public Sprite rarityStarBronze;
	public Sprite rarityStarSilver;
	public Sprite rarityStarGold;
	
	void Awake()
	{
		if (GameState.me != null) {
			this.inventory = GameState.me.inventory;
		}
		
		// The sub-panels start hidden; DisplayEndCombat later shows endPanel and panelPlayer.
		Utils.HideCanvasGroup (this.panelPlayer);
		Utils.HideCanvasGroup (this.panelSummary);
		Utils.HideCanvasGroup (this.panelLoot);
	}
	
	/// <summary>
	/// Entry point for the result object. Common fields are read first because every display method
	/// depends on them, then mode-specific fields are read for pvp or explore.
	/// </summary>
	public void DisplayEndCombat(JSONNode endCombatData)
	{
		if (this.combatGrid != null) {
			this.combatGrid.SetActive(false);
		}

		// Stops any iTween animation still running on the main camera so the camera does not move
		// behind the result screen.
		iTween.Stop (Camera.main.gameObject);

		this.isWin = endCombatData ["IsWin"].AsBool;
		this.xpGain = 0;
		// Example: PlayerXpGain 40 with CrewXpGain 20 gives 40 and 20; with only XpGain 30 both
		// become 30; with none of these keys both become 0.
		if (endCombatData["PlayerXpGain"] != null && endCombatData["CrewXpGain"] != null) {
			this.playerXpGain = endCombatData["PlayerXpGain"].AsInt;
			this.crewXpGain = endCombatData["CrewXpGain"].AsInt;
		} else {
			if (endCombatData["XpGain"] != null) {
				this.xpGain = endCombatData ["XpGain"].AsInt;
			}
			this.playerXpGain = this.xpGain;
			this.crewXpGain = this.xpGain;
		}
		
		this.creditsGain = endCombatData["CreditsGain"].AsInt;
		this.theLoot = endCombatData["Loot"];
		this.resourceLoot = endCombatData["ResourceLoot"];
		
		this.rating = endCombatData["Rating"].AsInt;
		this.isSpecial = endCombatData["IsSpecial"].AsBool;
		this.isNoDeath = endCombatData["IsNoDeath"].AsBool;
		this.isUnscathed = endCombatData["IsUnscathed"].AsBool;
		
		// update matchup list
		if (endCombatData["Matchups"] != null)
		{
			// Refreshes the pvp opponent list only when the result includes Matchups.
			CombatState.InitPvpList2(endCombatData["Matchups"] as JSONArray);	
		}
		
		// close battlefield
		CanvasGroup battlefield = Combat2.current.optionsPanel;
		if (battlefield != null) {
			Utils.HideCanvasGroup (battlefield);
		}
		
		this.endPanel.gameObject.SetActive (true);
		Utils.ShowCanvasGroup (this.endPanel);
		Utils.ShowCanvasGroup (this.panelPlayer);

		// Order matters: displayPlayerProgress blanks labelCreditsGainXtra and hides the mineral,
		// gas and infamy rows, displayRating then writes the bonus percentage into that label, and
		// processPvp later shows again the rows that have gains.
		this.displayPlayerProgress ();
		this.displayRating ();
		this.displayCrew ();
		this.displayLoot ();
		
		this.displaySummary ();
		
		if (CombatState.state == "pvp")
		{
			if (endCombatData["CombatPoint"] != null) {
				GameState.me.combatPoint = endCombatData["CombatPoint"].AsInt;
			}
			// Missing keys default to zero, which keeps processPvp from showing those rows.
			this.mineralGain = endCombatData["MineralGain"] != null ? endCombatData["MineralGain"].AsInt : 0;
			this.gasGain = endCombatData["GasGain"] != null ? endCombatData["GasGain"].AsInt : 0;
			this.pvpGain = endCombatData["PvpPointGain"] != null ? endCombatData["PvpPointGain"].AsInt : 0;
			this.processPvp();
		}
		else if (CombatState.state == "explore")
		{
			this.newStages = endCombatData["NewStage"] as JSONArray;
			this.newAreas = endCombatData["NewArea"] as JSONArray;
			this.visibleStages = endCombatData["VisibleStages"] as JSONArray;
			this.newResourceNodes = endCombatData ["NewResourceNodes"] as JSONArray;
			
			this.isSpecial = endCombatData["IsSpecial"].AsBool;
			this.isNoDeath = endCombatData["IsNoDeath"].AsBool;
			this.isUnscathed = endCombatData["IsUnscathed"].AsBool;
			
			// update the grade that player got on selected stage
			if (this.isWin && this.rating > CombatState.selectedStage.score)
			{
				CombatState.selectedStage.score = this.rating;
			}
			
			this.processExplore();
		}

		// The share button is hidden on every call, whatever the outcome.
		this.shareResultsButton.gameObject.SetActive (false);
	}
	
	private void displaySummary()
	{
		this.playerName.text = GameState.me.name;
		this.playerHpBar.value = CombatState.avgPlayerHpLeft;

		List<string> listOfFullCrewSprite = new List<string> ();
		
		// reset the list
		for (int i = 0; i < 5; i++)
		{
			GameObject go = this.pnlPlayerShipList[i];
			go.SetActive(false);
			
			GameObject go2 = this.pnlEnemyShipList[i];
			go2.SetActive(false);
		}
		
		// display player list
		ShipCombat[] playerChars = CombatState.leftChars;
		
		int n = playerChars.Length;
		
		for (int i = 0; i < n; i++)
		{
			ShipCombat shipCombat = playerChars[i];
			
			GameObject go = this.pnlPlayerShipList[i];
			go.SetActive(true);
			
			CombatEndPlayerShipUnityUI item = go.GetComponent<CombatEndPlayerShipUnityUI>();

			item.hpBar.value = shipCombat.hpLeft;
			
			item.shipName.text = shipCombat.ship.translatedName();
			// An empty icon name skips the load and leaves the image as it was.
			if (shipCombat.Icon != string.Empty) {
				StartCoroutine(Utils.SetTextureAssetBundle(shipCombat.Icon, item.sprtShip, Utils.TextureType.Ship, true, false));
			}
			
			// set crew thumbnail picture
			for (int j = 0; j < item.sprtCrew.Length; j++)
			{
				string iconName = "Thumb/crew_none";
				for (int x = 0; x < shipCombat.shipCrews.Count; x++)
				{
					if (shipCombat.shipCrews[x].itemOrder == j + 1)
					{
						iconName = shipCombat.shipCrews[x].item.iconNameThumb;

						Crew anotherCrew = shipCombat.shipCrews[x].item as Crew;
						if (anotherCrew != null)
						{
							// Only player-side items that are Crew are collected, as candidates
							// for the large victory portrait below.
							listOfFullCrewSprite.Add(anotherCrew.iconNameFull);
						}
					}
				}
				
				StartCoroutine(Utils.SetTextureAssetBundle(iconName, item.sprtCrew[j], Utils.TextureType.Crew, true, false));
				
				// Destroyed ships, meaning hpLeft zero or below, have their crew thumbnails tinted
				// gray as well as the ship.
				if (shipCombat.hpLeft <= 0)
				{
					item.sprtCrew[j].color = deadUnitOverlay;
				}
			}
			
			if (shipCombat.hpLeft <= 0)
			{
				item.sprtShip.color = deadUnitOverlay;
			}
		}
		
		// display enemy
		if (CombatState.state == "pvp")
		{
			// Pvp shows the opponent's name; explore shows the stage's translated name.
			this.enemyName.text = CombatState.selectedMatchup.name;
		}
		else if (CombatState.state == "explore")
		{
			this.enemyName.text = CombatState.selectedStage.stage.translatedName();
		}
		
		this.enemyHpBar.value = CombatState.avgEnemyHpLeft;
		
		ShipCombat[] enemyChars = CombatState.rightChars;
		
		n = enemyChars.Length;
		
		for (int i = 0; i < n; i++)
		{
			ShipCombat shipCombat = enemyChars [i];
			
			GameObject go = this.pnlEnemyShipList [i];
			go.SetActive (true);
			
			CombatEndPlayerShipUnityUI item = go.GetComponent <CombatEndPlayerShipUnityUI> ();

			item.hpBar.value = shipCombat.hpLeft;
			item.hpBar.value = shipCombat.hpLeft;
			
			item.shipName.text = shipCombat.TranslatedName;
			if (shipCombat.Icon != string.Empty) {
				StartCoroutine (Utils.SetTextureAssetBundle (shipCombat.Icon, item.sprtShip, Utils.TextureType.Ship, true, false));
			}
			
			for (int j = 0; j < item.sprtCrew.Length; j++)
			{
				string iconName = "Thumb/crew_none";
				for (int x = 0; x < shipCombat.shipCrews.Count; x++)
				{
					if (shipCombat.shipCrews[x].itemOrder == j + 1)
					{
						iconName = shipCombat.shipCrews[x].item.iconNameThumb;
					}
				}
				
				StartCoroutine(Utils.SetTextureAssetBundle(iconName, item.sprtCrew[j], Utils.TextureType.Crew, true, false));
				
				if (shipCombat.hpLeft <= 0)
				{
					item.sprtCrew[j].color = deadUnitOverlay;
				}
			}
			
			if (shipCombat.hpLeft <= 0)
			{
				item.sprtShip.color = deadUnitOverlay;
			}
		}
		
		// player crew victory picture
		if (listOfFullCrewSprite.Count != 0)
		{
			int chosenCrew = UnityEngine.Random.Range(0, listOfFullCrewSprite.Count);
			StartCoroutine(Utils.SetTextureAssetBundle(listOfFullCrewSprite[chosenCrew], this.sprtCrew, Utils.TextureType.Crew, true, false));
		}
		else
		{
			StartCoroutine(Utils.SetTextureAssetBundle("full_crew_none", this.sprtCrew, Utils.TextureType.Crew, true, false));
		}
	}
	
	/// <summary>
	/// Bar state for the current level: xpCap is the total XP at the next level, currentXpCap the
	/// total at the current one, and the bar shows progress between the two.
	/// </summary>
	private int xpCap;
	private int xpNext;
	
	private int currentXpCap;
	private int diffXpCap;
	private int diffFromCurrent;
	
	private void displayPlayerProgress()
	{
		// hide xp gain at start
		this.labelPlayerXpGain.gameObject.SetActive(false);
		
		// display xp bar for player
		int initialXp = GameState.me.xp;
		int initialLevel = GameState.me.level;
		
		// Example: if level 3 starts at 100 XP, level 4 at 250, and the player has 160, the bar
		// runs 0 to 150, sits at 60, and the label reads 90 EXP.
		this.xpCap = Level.GetPlayerXpByLevel2(initialLevel + 1);
		this.xpNext = xpCap - initialXp;

		this.currentXpCap = Level.GetPlayerXpByLevel2(initialLevel);
		this.diffXpCap = this.xpCap - this.currentXpCap;
		this.diffFromCurrent = initialXp - this.currentXpCap;
		
		this.playerXpBar.minValue = 0;
		this.playerXpBar.maxValue = this.diffXpCap;
		this.playerXpBar.value = this.diffFromCurrent;
		this.labelPlayerLvl.text = initialLevel.ToString("00");
		this.labelPlayerNxtLvl.text = this.xpNext.ToString("N0") + " EXP";
		
		// animate xp increase to move xp bar
		if (this.isWin)
		{
			// XP is granted only on a win and only below Level.MAX_PLAYER_LEVEL.
			this.reachedLvlCap = GameState.me.level >= Level.MAX_PLAYER_LEVEL;
			
			if (!this.reachedLvlCap)
			{
				// XP and level go into GameState.me at once; the animation below only replays the
				// gain on the bar from the starting values.
				GameState.me.xp += this.playerXpGain;
				
				this.labelPlayerXpGain.gameObject.SetActive(true);
				this.labelPlayerXpGain.text = '+' + this.playerXpGain.ToString();
				
				this.newLevelPlayer = Level.GetPlayerLevelByXp2(GameState.me.xp);
				
				// On a level-up, each energy pool below its maximum is refilled to that maximum,
				// and both regen start values are set to 0.
				if (this.newLevelPlayer > GameState.me.level)
				{
					GameState.me.level = this.newLevelPlayer;
					if (GameState.me.energy < GameState.me.maxEnergy)
					{
						GameState.me.SetExploreEnergy(GameState.me.maxEnergy);
					}
					if (GameState.me.energyPvp < GameState.me.maxEnergyPvp)
					{
						GameState.me.SetPVPEnergy(GameState.me.maxEnergyPvp);
					}
					GameState.me.regenStarted = 0;
					GameState.me.regenStartedPvp = 0;
				}
			}
		}

		// At max level, the stored XP is set to that level's threshold and the animated amount is
		// cut to the distance from the starting XP to that threshold.
		if (this.newLevelPlayer >= Level.MAX_PLAYER_LEVEL)
		{
			int maxXp = Level.GetPlayerXpByLevel2(this.newLevelPlayer);
			GameState.me.xp = maxXp;
			this.toAddXp = maxXp - initialXp;
		}
		else
		{
			this.toAddXp = this.playerXpGain;
		}

		// RepeatUntilDestroy ties the stream to this component's lifetime. The Where filter passes
		// ticks only while toAddXp is positive, so the subscription goes idle once the gain is
		// spent.
		Observable.RepeatUntilDestroy(Observable
			.Where(Observable.EveryFixedUpdate(), x => toAddXp > 0), this)
			.Subscribe(x => {
				// Unity's overloaded equality treats a destroyed object as null, so this check
				// keeps a tick from touching destroyed UI.
				if (this.labelPlayerNxtLvl == null)
				{
					// game object has been destroyed
					return;
				}

				// Steps of 5 XP per fixed update: a gain of 12 takes three ticks and advances the
				// local XP by 15.
				this.toAddXp -= 5;
				initialXp += 5;

				this.newLevelPlayer = Level.GetPlayerLevelByXp2(initialXp);

				// Moves up at most one level per tick. On a level change the bar's range is
				// rebuilt for the new level, so the bar starts again from the low end.
				if (this.newLevelPlayer > initialLevel) {
					initialLevel++;

					this.currentXpCap = Level.GetPlayerXpByLevel2(initialLevel);
					this.xpCap = Level.GetPlayerXpByLevel2(initialLevel + 1);
					this.diffXpCap = this.xpCap - this.currentXpCap;
					this.playerXpBar.maxValue = this.diffXpCap;
					this.labelPlayerLvl.text = initialLevel.ToString ("00");
				}
				
				this.xpNext = xpCap - initialXp;
				this.diffFromCurrent = initialXp - this.currentXpCap;
				
				this.playerXpBar.value = this.diffFromCurrent;
				
				this.labelPlayerNxtLvl.text = this.xpNext.ToString ("N0") + " EXP";							
			});

		//credits
		if (creditsGain > 0 && this.isWin)
		{
			this.icoCredits.gameObject.SetActive(true);
			this.labelCreditsGain.gameObject.SetActive(true);
			this.labelCreditsGainXtra.gameObject.SetActive(true);
			this.labelCreditsGainXtra.text = " ";
			this.labelCreditsGain.text = this.creditsGain.ToString("N0");
			GameState.me.credits += this.creditsGain;
		}
		else
		{
			this.labelCreditsGain.gameObject.SetActive(false);
			this.labelCreditsGainXtra.gameObject.SetActive(false);
			this.icoCredits.gameObject.SetActive(false);
		}
		
		//mineral
		this.icoMineral.gameObject.SetActive(false);
		this.labelMineralGain.gameObject.SetActive(false);
		
		//gas
		this.icoGas.gameObject.SetActive(false);
		this.labelGasGain.gameObject.SetActive(false);
		this.labelUnobtaniumGain.gameObject.SetActive(false);
		this.icoUnobtanium.gameObject.SetActive(false);
		this.labelInfamyGain.gameObject.SetActive(false);
		this.icoInfamy.gameObject.SetActive(false);
	}
	
	private void displayRating()
	{
		// Each of the three bonus markers gets the on or off sprite from its flag.
		this.specialFinishImage.sprite = this.isSpecial ? GRADE_ON : GRADE_OFF;
		this.noLossesImage.sprite = this.isNoDeath ? GRADE_ON : GRADE_OFF;
		this.unscathedImage.sprite = this.isUnscathed ? GRADE_ON : GRADE_OFF;
		
		// show ratings
		for (int i = 0; i < this.ratings.Length; i++)
		{
			Image rating = this.ratings[i];
			rating.gameObject.SetActive(false);
		}
		
		if (this.isWin)
		{				
			// Requires rating to be within the bounds of ratings.
			Image rating = this.ratings [this.rating];
			rating.gameObject.SetActive (true);
			
			this.sprtVictory.gameObject.SetActive (true);
			this.sprtDefeat.gameObject.SetActive (false);
			
			AudioManager.current.stop_bgm ();
			AudioManager.current.play_sfx ("sfx_nash_fanfare",false);
			
			// Bonus text by rating outside pvp: above 3 shows +100%, 3 shows +60%, 2 shows +30%, 1
			// shows +0%, and 0 or below leaves it empty. Only the label is set; the credit amount
			// shown is the server's CreditsGain.
			if (CombatState.state != "pvp")
			{
				if (this.rating > 3)
				{
					this.labelCreditsGainXtra.text = "(+100%)";
				}
				else if (this.rating > 2)
				{
					this.labelCreditsGainXtra.text = "(+60%)";
				}
				else if (this.rating > 1)
				{
					this.labelCreditsGainXtra.text = "(+30%)";
				}
				else if (this.rating > 0)
				{
					this.labelCreditsGainXtra.text = "(+0%)";
				}
				else
				{
					this.labelCreditsGainXtra.text = string.Empty;
				}
			}
			else
			{
				this.labelCreditsGainXtra.text = string.Empty;
			}
		}
		else 
		{
			this.sprtVictory.gameObject.SetActive(false);
			this.sprtDefeat.gameObject.SetActive(true);
			
			// A loss plays the defeat music through play_bgm instead of the victory sound effect.
			AudioManager.current.play_bgm("defeat", false);
		}
	}
	
	/// <summary>
	/// Hides every stat and special-skill row, so the loot panel shows only the rows filled for the
	/// current item.
	/// </summary>
	private void ResetLootStatsPanel()
	{
		for (int i = 0; i < this.lootPanel.statsPanels.Length; i++)
		{
			GameObject panel = this.lootPanel.statsPanels[i];
			panel.gameObject.SetActive(false);
		}
		
		for (int i = 0; i < this.lootPanel.specialPanels.Length; i++)
		{
			GameObject panel = this.lootPanel.specialPanels[i];
			panel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Resource loot takes priority over item loot when both are present. With neither, and while a
	/// Combat2 exists, it only sets Combat2.combatEndState to "loot".
	/// </summary>
	private void displayLoot()
	{
		// Missing nodes fall back to id 0, an empty type and quantity 0, which pass control to the
		// later branches.
		long id = (this.theLoot != null && this.theLoot["Id"] != null) ? this.theLoot["Id"].AsLong : 0;
		string type = (this.resourceLoot != null && this.resourceLoot["Type"] != null) ? this.resourceLoot["Type"].Value : string.Empty;
		int qty = (this.resourceLoot != null && this.resourceLoot["Qty"] != null) ? this.resourceLoot["Qty"].AsInt : 0;
		
		if (type != string.Empty)
		{
			Sprite resourceSprite = null;

			switch (type) {
				case "Credit":
				resourceSprite = this.ICON_CREDITS;
				GameState.me.credits += qty;
				this.lootPanel.lootDesc.text = "Stash of credits";
				break;
				case "Mineral":
				resourceSprite = this.ICON_MINERAL;
				GameState.me.mineral += qty;
				this.lootPanel.lootDesc.text = "Stash of minerals";
				break;
				case "Gas":
				resourceSprite = this.ICON_GAS;
				GameState.me.gas += qty;
				this.lootPanel.lootDesc.text = "Stash of gas";
				break;
				// An unknown resource type returns before the panel is touched and without adding
				// anything to the player.
				default:
				return;
			}
			this.lootPanel.lootImgSpriteRaw.enabled = false;
			this.lootPanel.lootImgSprite.enabled = true;
			this.lootPanel.lootImgSprite.sprite = resourceSprite;
			// The name line joins quantity and type, for example "500 Gas".
			this.lootPanel.lootName.text = qty + " " + type;
			this.ResetLootStatsPanel();
			
			this.lootPanel.lootLevelLabel.gameObject.SetActive(false);
			this.lootPanel.UniqueHeaderPanel.gameObject.SetActive(false);
			this.lootPanel.SpecialHeaderPanel.gameObject.SetActive(false);
			this.lootPanel.lootLevel.gameObject.SetActive(false);
			this.lootPanel.rarityContainer.gameObject.SetActive(false);
			this.lootPanel.lootUnique.gameObject.SetActive(false);

			// Resources have no level, rarity or skills, so those widgets are hidden and the image
			// is moved to the centered anchor.
			this.lootPanel.lootImgBorder.gameObject.transform.position = this.lootPanel.lootImgPositionCentered.transform.position;
			this.lootPanel.lootImgSprite.gameObject.transform.position = this.lootPanel.lootImgPositionCentered.transform.position;
			this.lootPanel.lootImgSpriteRaw.gameObject.transform.position = this.lootPanel.lootImgPositionCentered.transform.position;
		}
		else if (id > 0)
		{
			
			// The looted item is parsed into a new inventory entry and stored under its id,
			// replacing any entry that has the same id.
			PlayerInventory pItem = new PlayerInventory();
			pItem.initInventory(this.theLoot);
			this.inventory[pItem.id] = pItem;
			
			// Item icons load into the RawImage, so the Image used for resource sprites is
			// disabled.
			this.lootPanel.lootImgSpriteRaw.enabled = true;
			this.lootPanel.lootImgSprite.enabled = false;
			

		StartCoroutine (Utils.SetTextureAssetBundle (pItem.item.iconNameThumb, this.lootPanel.lootImgSpriteRaw, pItem.item.textureType, true, false));
			this.lootPanel.lootName.text = pItem.item.translatedName ();
			this.lootPanel.lootDesc.text = pItem.item.translatedDescription ();
			
			this.ResetLootStatsPanel ();
			
			// Crates are laid out like resources: no level, rarity or skills, with the image
			// centered.
			if (pItem.item.type == Enums.ItemType.Crate) {
				//show crate
				this.lootPanel.lootLevelLabel.gameObject.SetActive (false);
				this.lootPanel.UniqueHeaderPanel.gameObject.SetActive (false);
				this.lootPanel.SpecialHeaderPanel.gameObject.SetActive (false);
				this.lootPanel.lootLevel.gameObject.SetActive (false);
				this.lootPanel.rarityContainer.gameObject.SetActive (false);
				this.lootPanel.lootUnique.gameObject.SetActive (false);
				
				this.lootPanel.lootImgBorder.gameObject.transform.position = this.lootPanel.lootImgPositionCentered.transform.position;
				this.lootPanel.lootImgSprite.gameObject.transform.position = this.lootPanel.lootImgPositionCentered.transform.position;
				this.lootPanel.lootImgSpriteRaw.gameObject.transform.position = this.lootPanel.lootImgPositionCentered.transform.position;
			}
			else
			{
				// Level is shown against the rarity's max level, for example 1/30 if
				// Rarity.GetMaxLevel returns 30.
				this.levelCap = Rarity.GetMaxLevel(pItem.rarity);
				this.lootPanel.lootLevel.text = pItem.level.ToString() + "/" + this.levelCap.ToString();

				Sprite currentRaritySprite = this.rarityStarBronze;
				// A rarity name that matches none of the cases keeps the bronze star.
				string rarity = Rarity.GetRaritySprite(pItem.rarity);

				switch (rarity) {
					case "bronze_star":
					currentRaritySprite = this.rarityStarBronze;
					break;
					case "silver_star":
					currentRaritySprite = this.rarityStarSilver;
					break;
					case "gold_star":
					currentRaritySprite = this.rarityStarGold;
					break;
				}

				// Shows one star per rarity point: with rarity 3 and five star images, the first
				// three are shown.
				for (int starIndex = 0; starIndex < this.lootPanel.rarities.Length; starIndex++)
				{
					Image ri = this.lootPanel.rarities [starIndex];
					ri.sprite = currentRaritySprite;
					ri.gameObject.SetActive (starIndex < pItem.rarity);
				}

				// Stats whose value is empty or "0" are skipped. Once every stat row is used, the
				// remaining stats are skipped too instead of indexing past the rows.
				int statsCounter = 0;
				Dictionary<string, string> stats = pItem.GetStats (0, 0, true);
				foreach (KeyValuePair <string, string> stat in stats) {

					if (stat.Value == string.Empty || stat.Value == "0") {
						continue;
					}

					if (statsCounter >= this.lootPanel.statsPanels.Length) {
						continue;
					}

					GameObject panel = this.lootPanel.statsPanels [statsCounter];
					panel.gameObject.SetActive (true);
					
					Text name = this.lootPanel.statsName [statsCounter];
					Text value = this.lootPanel.statsValue [statsCounter];
					
					name.text = stat.Key.ToUpper ();
					value.text = stat.Value + "";
					
					statsCounter++;
				}
				
				List<PlayerInventorySkill> skills = pItem.skills;
				PlayerInventorySkill uniqueSkill = null;

				// isSpecial 2 marks the unique skill, and if several have it the last one is kept.
				// isSpecial 1 marks a listed special skill; other values are not shown.
				List<PlayerInventorySkill> nonUniqueSkills = new List<PlayerInventorySkill>();

				for (int i = 0; i < skills.Count; i++)
				{
					PlayerInventorySkill skill = skills[i];

					if (skill.isSpecial == 2)
					{
						uniqueSkill = skill;
					}
					else if (skill.isSpecial == 1)
					{
						nonUniqueSkills.Add(skill);
					}
				}
				if (uniqueSkill != null && uniqueSkill.skill != null)
				{
					this.lootPanel.lootUnique.text = uniqueSkill.skill.translatedDescription();
				}
				else 
				{
					this.lootPanel.lootUnique.text = "-";
				}

				// Each listed skill fills the row with the same index in specialPanels,
				// specialName and specialValue, so the count must fit those arrays.
				for (int j = 0; j < nonUniqueSkills.Count; j++)
				{
					PlayerInventorySkill skill = nonUniqueSkills [j];
					
					GameObject panel = this.lootPanel.specialPanels [j];
					panel.gameObject.SetActive (true);
					
					Text name = this.lootPanel.specialName [j];
					Text value = this.lootPanel.specialValue [j];
					
					name.text = skill.skill.translatedName() + "(" + skill.level.ToString() + ")";
					value.text = skill.skill.translatedDescription();
				}
			}
		}
		else if (Combat2.current != null)
		{
			Combat2.combatEndState = "loot";
		}
	}
	
	/// <summary>
	/// On a win, gives crewXpGain to every crew on the player's ships that is in the inventory and
	/// below its rarity's max level. It adds an icon to panelCrews for each crew that levels up.
	/// </summary>
	private void displayCrew()
	{
		ShipCombat shipCombat = null;
		bool crewLeveledUp = false;
		
		foreach (ShipCombat sc in CombatState.leftChars)
		{
			// keep track of the highest level ship that we've been through
			if (shipCombat == null)
			{
				shipCombat = sc;
			}
			else if (shipCombat.level < sc.level || (shipCombat.mainCrew == null && sc.mainCrew != null))
			{
				shipCombat = sc;
			}
			
			if (this.isWin)
			{
				foreach (PlayerInventory playerInventory in sc.shipCrews)
				{
					// Crews not found in the inventory get no XP. XP and level are written to the
					// entry taken from this.inventory.
					if (this.inventory.ContainsKey(playerInventory.id))
					{
						PlayerInventory crew = this.inventory[playerInventory.id];
						this.levelCap = Rarity.GetMaxLevel(crew.rarity);
						this.reachedLvlCap = crew.level >= this.levelCap;
						
						if (!this.reachedLvlCap)
						{
							crew.xp += this.crewXpGain;
							// CheckLevelUp2 maps the crew's current level and total XP to a level;
							// only a higher result counts as a level-up.
							this.newLevel = Utils.CheckLevelUp2(crew.level, crew.xp);
							
							if (this.newLevel > crew.level)
							{
								crewLeveledUp = true;
								crew.level = this.newLevel;
								
								// Each levelled crew gets a fresh icon instance showing its new
								// level and rarity stars, with tick and highlight hidden.
								EquipmentItem equipment = new EquipmentItem().Init(crew);
								
								GameObject go = Instantiate(this.prefabCrew) as GameObject;
								EquipmentNewGUIIcon icon = go.GetComponent<EquipmentNewGUIIcon>();
								icon.equipmentItem = equipment;
								icon.SetRarityStars();
								icon.tickImage.SetActive(false);
								icon.hightlightImage.SetActive(false);
								icon.levelLabel.text = this.newLevel.ToString();

								StartCoroutine(Utils.SetTextureAssetBundle(equipment.inventory.item.iconNameThumb, icon.sprt, equipment.inventory.item.textureType, true, false));
								
								go.SetActive(true);
								go.transform.SetParent(this.panelCrews.transform, false);
								
								// The long-press trigger, when the prefab has one, is disabled so
								// pressing the icon on this screen does nothing.
								LongPressEventTrigger events = go.GetComponent<LongPressEventTrigger>();
								if (events != null)
								{
									events.enabled = false;
								}
							}
						}
					}
				}
			}
		}
		
		// The level-up badge shows when at least one crew levelled up.
		this.spriteLvlUp.gameObject.SetActive(crewLeveledUp);
	}
	
	/// <summary>
	/// On a win, adds the pvp mineral, gas and point gains to the player and shows only the rows
	/// whose gain is above zero.
	/// </summary>
	private void processPvp()
	{
		if (this.isWin)
		{
			if (this.mineralGain > 0)
			{
				this.icoMineral.gameObject.SetActive(true);
				this.labelMineralGain.gameObject.SetActive(true);
				this.labelMineralGain.text = this.mineralGain.ToString();
				GameState.me.mineral += this.mineralGain;
			}
			
			if (this.gasGain > 0)
			{
				this.icoGas.gameObject.SetActive(true);
				this.labelGasGain.gameObject.SetActive(true);
				this.labelGasGain.text = this.gasGain.ToString();
				GameState.me.gas += this.gasGain;
			}
			
			if (this.pvpGain > 0)
			{
				this.icoInfamy.gameObject.SetActive(true);
				this.labelInfamyGain.gameObject.SetActive(true);
				this.labelInfamyGain.text = this.pvpGain.ToString();
				GameState.me.pvpPoint += this.pvpGain;
			}
		}
		else
		{
			this.icoMineral.gameObject.SetActive(false);
			this.labelMineralGain.gameObject.SetActive(false);
			this.icoGas.gameObject.SetActive(false);
			this.labelGasGain.gameObject.SetActive(false);
		}

		// Clears the chosen opponent whether the battle was won or lost.
		CombatState.selectedMatchup = null;
	}
	
	private void processExplore()
	{
		// add stage attempt count
		if (CombatState.selectedStage != null)
		{
			// Counts the attempt for wins and losses alike.
			CombatState.selectedStage.attempt++;
		}
		
		// unlock next stage if victory
		if (this.isWin)
		{
			// A win moves the stage from status 0 to 1; other statuses are left unchanged.
			if (CombatState.selectedStage.status == 0)
			{
				CombatState.selectedStage.status = 1;
			}
		}

		// re-initialized player stage.visible status
		foreach (KeyValuePair<long, PlayerStage> x in GameState.me.stages)
		{
			PlayerStage ps = x.Value;
			ps.visible = false;
		}

		Dictionary<long, PlayerStage> stages = GameState.me.stages;

		foreach (JSONNode visibleStage in this.visibleStages)
		{
			long id = visibleStage != null && visibleStage["Id"] != null ? visibleStage["Id"].AsLong : 0;
			if (stages.ContainsKey(id))
			{
				stages[id].visible = true;
			}
			else
			{
				Debug.Log("No Player Stage Key found in dictionary: " + id);
			}
		}
		
		// add new stages to PlayerStages on GameState
		foreach (JSONNode newStage in this.newStages)
		{
			long stageId = newStage != null && newStage["Id"] != null ? newStage["Id"].AsLong : 0;
			
			if (stageId > 0)
			{
				// New stages start with score, attempts, status and completeTime at zero. Their
				// Stage definition is looked up in the Stage config table by stageId.
				PlayerStage playerStage = new PlayerStage();
				
				playerStage.id = stageId;
				playerStage.userId = newStage["UserId"].AsLong;
				playerStage.stageId = newStage["StageId"].AsInt;
				playerStage.score = 0;
				playerStage.attempt = 0;
				playerStage.dailyLimit = newStage["DailyLimit"].AsInt;
				playerStage.status = 0;
				playerStage.completeTime = 0;
				
				Hashtable lookup_stage = GameState.configs["Stage"] as Hashtable;
				playerStage.stage = lookup_stage[playerStage.stageId] as Stage;
				
				// Dictionary.Add throws if this id is already present.
				stages.Add(stageId, playerStage);
			}
		}

		// add new areas to PlayerAreas on GameState
		foreach (JSONNode newArea in this.newAreas)
		{
			Dictionary<long, PlayerArea> areas = GameState.me.areas;
			long areaId = newArea != null && newArea["Id"] != null ? newArea["Id"].AsLong : 0;
			
			if (areaId > 0)
			{
				PlayerArea playerArea = new PlayerArea();
				playerArea.id = areaId;
				playerArea.userId = newArea["UserId"].AsLong;
				playerArea.areaId = newArea["AreaId"].AsInt;
				playerArea.unlockLevel = 0;
				playerArea.clearCount = 0;
				playerArea.totalCount = 0;
				
				Hashtable lookup_area = GameState.configs["Area"] as Hashtable;
				playerArea.area = lookup_area[playerArea.areaId] as Area;
				
				// Areas are stored with the indexer, so an existing entry with this id is
				// replaced.
				areas[areaId] = playerArea;
			}
		}

		if (this.newResourceNodes != null) {
			foreach (JSONNode newResourceNodeJSON in this.newResourceNodes) {
				Dictionary<int, PlayerResourceNode> prnCatalog = GameState.me.playerResourceNodes;
				int resourceNodeId = newResourceNodeJSON != null && newResourceNodeJSON["ResourceNodeId"] != null ? newResourceNodeJSON["ResourceNodeId"].AsInt : 0;
				
				// Existing nodes are updated in place. New ones also get their ResourceNode and
				// invade Stage from config and are added to the catalog; an invadeStageId of 0
				// skips the Stage lookup.
				if (resourceNodeId > 0) {
						bool newPRN = false;
						PlayerResourceNode playerResourceNode = GameState.me.playerResourceNodes.ContainsKey(resourceNodeId) ? GameState.me.playerResourceNodes[resourceNodeId] : null;
						if(playerResourceNode == null){
								playerResourceNode = new PlayerResourceNode();
								newPRN = true;
						}
						playerResourceNode.resourceNodeId = newResourceNodeJSON ["ResourceNodeId"].AsInt;
						playerResourceNode.level = newResourceNodeJSON ["Level"].AsInt;
						playerResourceNode.collectionTime = newResourceNodeJSON ["CollectionTime"].Value;
						playerResourceNode.invadeStageId = newResourceNodeJSON ["InvadeStageId"].AsInt;
						playerResourceNode.invadeTime = newResourceNodeJSON ["InvadeTime"].Value;
						
						if (newPRN) {
								Hashtable lookup_stage = GameState.configs ["Stage"] as Hashtable;
								Hashtable lookup_resourceNode = GameState.configs ["ResourceNode"] as Hashtable;
								if (lookup_resourceNode.Contains (resourceNodeId)) {
										playerResourceNode.resourceNode = lookup_resourceNode [resourceNodeId] as ResourceNode;
								}
								if (playerResourceNode.invadeStageId != 0 &&
										lookup_stage.Contains (playerResourceNode.invadeStageId)) {
										playerResourceNode.invadeStage = lookup_stage [playerResourceNode.invadeStageId] as Stage;
								}
								prnCatalog.Add (playerResourceNode.resourceNodeId, playerResourceNode);
						}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the click sound and shares an image titled Combat Result through ShareController.
	/// </summary>
	public void ShareResultButtonClick ()
	{
		AudioManager.current.play_sfx ("UI/sfx_ui_click", false);
		ShareController.current.ShareImage ("Combat Result", "Combat Result");
	}

	/// <summary>
	/// Fills the static labels from the General section of Language. Nothing in this class calls
	/// it.
	/// </summary>
	public void initUITranslations()
	{
		this.labelBattleReport.text = Language.Get("BATTLE_REPORT", "General");
		this.shareResultsButtonText.text = Language.Get("SHARE_RESULTS", "General");
		this.nextButtonText.text = Language.Get("NEXT", "General");
		this.lblHp.text = Language.Get("HP", "General");
		this.lblHp2.text = Language.Get("HP", "General");
		this.lbllevelTxt.text = Language.Get("LEVEL", "General");
		this.lblXpTxt.text = Language.Get("EXP", "General");
		this.lblRewardTxt.text = Language.Get("REWARDS", "General");
		this.lblToNextLevelTxt.text = Language.Get("TO_NEXT_LEVEL", "General");
		this.lblUnscathed.text = Language.Get("UNSCATHED", "General");
		this.lblNoLosses.text = Language.Get("NO_LOSSES", "General");
		this.lblSpecialFinish.text = Language.Get("SPECIAL_FINISH", "General");
		this.lootPanel.lootLevelLabel.text = Language.Get("LV", "General");
		this.lootPanel.lootUniqueHeader.text = Language.Get("UNIQUE", "General");
		this.lootPanel.lootSpecialHeader.text = Language.Get("SPECIAL", "General");
	}
	
}

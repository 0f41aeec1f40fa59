using System;
using System.Linq;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

// The sortie map's jobs (scene explore_combined), from the start through the player and the game server
// stand-in, up to the hand-over to combat2.
public class SortieTests
{
	static CombinedExploreController C { get { return CombinedExploreController.current; } }
	static CombinedExploreFleetManagement F { get { return CombinedExploreFleetManagement.current; } }

	internal static Session Map(Action<Account> setup = null, Action<string> editData = null)
	{
		Session s = Session.Returning(a => { a.Me["Level"] = 12; if (setup != null) setup(a); }, editData);
		s.Do("click MainMenuController.ShowSubMenu null Sortie");
		Assert.Equal("explore_combined", s.Scene);
		return s;
	}

	// The ships not in the formation, as the pool lists them.
	static FleetManageShipIcon[] Pool() { return F.PlayerShipList.GetComponentsInChildren<FleetManageShipIcon>(); }

	static FleetManageShipIcon Cell(int row, int col) { return F.playerFleet[row * 3 + col].GetComponent<FleetManageShipIcon>(); }

	// Selects the marker, then attacks it.
	internal static void Attack(Session s, string marker, params int[] shipIds)
	{
		s.Do("click CombinedExploreMarker@" + marker + ".OnClick");
		Attack(s, shipIds);
	}

	// Drags the first ship into the middle cell (#4 of the nine), or the ships of those ship ids into the front row from the
	// left, and attacks the target chosen, up to the battle set up in its scene.
	static void Attack(Session s, params int[] shipIds)
	{
		if (shipIds.Length == 0) s.Do("drag FleetManageShipDrag#0 FleetManageShipDrop#4");
		FleetManageShipDrag[] drags = UnityEngine.Object.FindObjectsOfType<FleetManageShipDrag>().Where(d => d.enabled).ToArray();
		for (int i = 0; i < shipIds.Length; i++)
			s.Do("drag FleetManageShipDrag#" + Array.FindIndex(drags, d => d.GetComponent<FleetManageShipIcon>().ship.ship.id == shipIds[i]) + " FleetManageShipDrop#" + i);
		s.Do("click CombinedExploreController.ConfirmAttack");
		Assert.True(EngineLoop.RunUntil(() => s.Scene == "combat2" && Combat2.current != null && CombatState.leftChars.All(c => c.go != null), 20));
	}

	// Waits for the battle (auto-played, as the map's setting has it) to end and steps through its result screens back to the map.
	static void WinAndReturn(Session s)
	{
		Assert.True(EngineLoop.RunUntil(() => Combat2.current.GetState() == "end_display", 900));
		s.Do("wait 1");
		for (int i = 0; i < 3; i++) s.Do("click CombatEndClick.ProcessEndFlow");
		Assert.True(EngineLoop.RunUntil(() => s.Scene == "explore_combined", 10));
		s.Do("wait 2");
	}

	[Fact]
	public void EnteringTheMapShowsStagesBountiesThePlayerAndFuel()
	{
		using (Session s = Map())
		{
			Assert.Equal("Pirate Picket", C.npcMarkers[0].nameText.text);   // the furthest open stage, then the others
			Assert.Equal(new[] { "Raider Flagship", "Smuggler Convoy" }, C.npcMarkers.Skip(1).Where(m => m.gameObject.activeSelf).Select(m => m.nameText.text).OrderBy(n => n));
			Assert.Equal(C.markerFrameSpriteYellow, C.npcMarkers[0].frameImage.sprite);
			Assert.Equal(CombatState.matchups.Select(m => m.name), C.bountyMarkers.Select(m => m.nameText.text));
			Assert.Equal(3, CombatState.matchups.Count);
			Assert.Equal("THREAT_LEVEL: 40", C.bountyMarkers[0].threatLevelText.text);
			string screen = s.Do("screen");
			Assert.Contains("nameLabel: " + GameState.me.name, screen);
			Assert.Contains("fuelLabel: 50 / 61", screen);
			Assert.Contains("bountyFuelLabel: 3 / 4", screen);
		}
	}

	[Fact]
	public void PickingATargetShowsItsFleetAndTooLittleFuelOffersMore()
	{
		using (Session s = Map(a => a.Me["EnergyPvp"] = 0))
		{
			s.Do("click CombinedExploreMarker@npcMarkers0.OnClick");
			Assert.True(F.IsActive());
			Assert.Equal("Pirate Picket", C.markerNameLabel.text);
			Assert.Equal("3", C.markerActionCostLabel.text);   // the stage's FuelCost
			Assert.Equal(1, CombatState.selectedStage.stageId);
			Assert.Equal(2, C.markerShipsIcons.Count(i => i.gameObject.activeSelf));
			Assert.Equal(2, F.enemyFleet.Count(i => i.GetComponent<FleetManageShipIcon>().isEquipped));
			Assert.Equal("Threat Level: 40", F.lblEnemyThreatLevel.text);
			s.Do("click CombinedExploreFleetManagement.CancelButtonClick");
			Assert.False(F.IsActive());
			s.Do("click CombinedExploreMarker@bountyMarkers0.OnClick");   // no bounty contract left
			Assert.True(GetMoreController.current.mainPanel.activeSelf);
			Assert.False(F.IsActive());
			Assert.Contains("BOUNTY_FUEL", GetMoreController.current.messageText.text.ToUpperInvariant().Replace(' ', '_'));
		}
	}

	[Fact]
	public void TheFormationIsArrangedByDragAndDropUpToFiveShips()
	{
		using (Session s = Map(a =>
		{
			foreach (int shipId in new[] { 1, 2, 7, 62 })
				((JArray)a.Data["Ships"]).Add(new JObject { { "Id", 900 + shipId }, { "ShipId", shipId }, { "SkinId", 0 }, { "Xp", 0 }, { "Level", 1 }, { "Status", 1 } });
		}))
		{
			s.Do("click CombinedExploreMarker@npcMarkers0.OnClick");
			string threat = F.lblPlayerThreatLevel.text;
			FleetManageShipIcon first = Pool()[0], second = Pool()[1];   // ships #0 and #1
			s.Do("drag FleetManageShipDrag#0 FleetManageShipDrop#4");   // into the middle cell (row 1, col 1)
			s.Do("drag FleetManageShipDrag#1 FleetManageShipDrop#0");
			Assert.Contains("lblFleetCount: 2 / 5", s.Do("screen"));
			Assert.NotEqual(threat, F.lblPlayerThreatLevel.text);
			s.Do("drag FleetManageShipDrag#0 FleetManageShipDrop#0");   // onto an occupied cell: the two swap
			Assert.Equal(first.ship, Cell(0, 0).ship);
			Assert.Equal(second.ship, Cell(1, 1).ship);
			s.Do("drag FleetManageShipDrag#1 FleetManageShipDropRemove");   // back to the pool
			Assert.Contains("lblFleetCount: 1 / 5", s.Do("screen"));
			Assert.Contains(second, Pool());
			Assert.True(F.btnAttack.interactable);
			for (int i = 1; i <= 5; i++) s.Do("drag FleetManageShipDrag#" + i + " FleetManageShipDrop#" + i);
			Assert.Equal("6 / 5", F.lblFleetCount.text);
			Assert.False(F.btnAttack.interactable);
			s.Do("drag FleetManageShipDrag#5 FleetManageShipDropRemove");
			Assert.True(F.btnAttack.interactable);
			Assert.Contains("{\"ShipId\":\"" + first.ship.id + "\",\"Row\":0,\"Col\":0}", F.FleetDataToJSONString());
		}
	}

	[Fact]
	public void AttackingAStageSpendsFuelAndHandsTheBattleToCombat()
	{
		using (Session s = Map())
		{
			Attack(s, "npcMarkers0");
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(47, GameState.me.energy);
			Assert.Equal(47, (int)s.Account.Me["Energy"]);
			Assert.Equal("explore", CombatState.state);
			Assert.Equal("explore", PlayerPrefs.GetString("CombatBackupType"));
			Assert.Single(CombatState.leftChars);
			Assert.Equal(2, CombatState.rightChars.Length);   // stage 1's AI fleet
			Assert.True(EngineLoop.RunUntil(() => CombatState.leftChars.Concat(CombatState.rightChars).All(c => c.go != null), 10));   // both fleets in the scene
			Assert.Equal(1, CombatState.leftChars[0].row);
			Assert.Contains("\"Row\":1,\"Col\":1", PlayerPrefs.GetString("explore_fleet"));
		}
	}

	[Fact]
	public void AttackingABountyTargetSpendsAContractAndMeetsItsFleet()
	{
		using (Session s = Map())
		{
			PlayerCombatFleet target = C.bountyMarkers[1].pvpMatchUp;
			Attack(s, "bountyMarkers1");
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(2, GameState.me.energyPvp);
			Assert.Equal(2, (int)s.Account.Me["EnergyPvp"]);
			Assert.Equal("pvp", CombatState.state);
			Assert.Equal("pvp:" + target.key, CombatState.key);
			Assert.Equal(target.ships.Select(x => x.id), CombatState.rightChars.Select(x => x.id));
			Assert.Contains("\"Row\":1,\"Col\":1", PlayerPrefs.GetString("pvp_fleet"));
		}
	}

	[Fact]
	public void ResettingTheBountyTargetsCostsTheFeeAndBringsNewOnes()
	{
		using (Session s = Map())
		{
			Account rival = s.Server.NewAccount("DEV:" + Guid.NewGuid().ToString("N"));   // another player, who joins after this one signed in
			rival.Me["CombatPoint"] = 900;
			s.Do("click CombinedExploreMarker@bountyMarkers0.OnClick");
			Assert.Equal("1,200", C.resetBountyTargetsCostText.text);   // level 12 x 100
			s.Do("click CombinedExploreController.ResetBountyTargetsSubmitButtonClick");
			s.Do("press yesButton");
			Assert.Equal(3800, GameState.me.credits);
			Assert.Equal(3800, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Contains("creditsText: 3,800", s.Do("screen"));
			Assert.Equal(new[] { (string)rival.Me["Name"], "Drift Ambush", "Syndicate Stronghold" }, C.bountyMarkers.Select(m => m.nameText.text));
			Assert.Equal("THREAT_LEVEL: 900", C.bountyMarkers[0].threatLevelText.text);
			Assert.Equal(2, C.bountyMarkers[0].pvpMatchUp.ships.Count);   // the rival's ships, with their parts
		}
	}

	static ResourceNodeMarker Node(int id)
	{
		return C.resourceNodesHolder.GetComponentsInChildren<ResourceNodeMarker>().First(m => m.resourceNode.id == id);
	}

	[Fact]
	public void AResourceNodeIsCollectedInvadedDefendedOrTakenAndItsTutorialStepShowsIt()
	{
		using (Session s = Map())
		{
			Assert.True(Node(1).isReadyForCollection);   // a new player's Crystal Asteroid (mineral)
			Assert.False(Node(2).nodeButton.interactable);
			Node(1).OnClick();
			s.Do("wait 4");
			Assert.Equal(400, GameState.me.mineral);
			Assert.Equal(400, (int)s.Account.Me["Mineral"]);
			Assert.False(Node(1).isReadyForCollection);
			Assert.NotEqual("", Node(1).timerText.text);
		}
		// A day after it was taken (resourcenode.json's InvadeTime) the node's InvadeStageId fleet invades it; beaten, it
		// comes back a day later. Winning the stage the table ties to the Helium Gas Giant (StageId 2) takes that node.
		using (Session s = Map(a => { foreach (JObject o in a.Data["Ships"].Concat(a.Data["Inventories"])) o["Level"] = 25; }))
		{
			Assert.False(Node(1).isReadyForInvasion);
			s.Do("type CombinedExploreController.autoCombatToggle true");
			s.Do("click CombinedExploreController.UpdateAutoCombatSettings");
			s.Server.ClockShift = 86400;
			s.Do("wait 300");   // the game syncs its clock with the server's every 300 s
			Assert.True(Node(1).isReadyForInvasion);
			s.Do("click ResourceNodeMarker@id=1.OnClick");
			Assert.Equal("Pirate Picket", C.markerNameLabel.text);
			Attack(s);
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(1, CombatState.resourceNodeId);
			WinAndReturn(s);
			Assert.Equal((string)s.Account.Data["ResourceNodes"][0]["InvadeTime"], GameState.me.playerResourceNodes[1].invadeTime);
			Assert.True(Node(1).isUnlockedByPlayer);
			Assert.False(Node(1).isReadyForInvasion);
			Assert.False(Node(2).isUnlockedByPlayer);
			Attack(s, "npcMarkers0");   // the furthest open stage is now the Smuggler Convoy
			Assert.Equal(2, CombatState.selectedStage.stage.id);
			WinAndReturn(s);
			Assert.True(Node(2).isUnlockedByPlayer);
			Assert.Equal(2, s.Account.Data["ResourceNodes"].Count());
			Node(2).OnClick();
			s.Do("wait 4");
			Assert.Equal(160, GameState.me.gas);   // its first 60 gas
		}
		using (Session s = Map(a => a.Me["TutorialStage"] = 11))
		{
			Assert.Equal("ResourceNodeTutorial", DialogueManager.ActiveConversation);
			Assert.Equal(TutorialController.COMPLETED_TUTORIAL_ID, GameState.me.tutorial);
		}
	}

	// The main menu's campaign shortcut opens the map (explore_area) with its stage nodes: a node's marker opens the campaign
	// panel with its open stage, whose Yes leads to the fleet panel and the attack; the map's back button leaves.
	[Fact]
	public void TheCampaignShortcutLeadsToTheStageNodesAndTheirBattles()
	{
		using (Session s = Session.Returning())
		{
			s.Do("press CoverExploreCampaign");
			Assert.Equal("explore_area", s.Scene);
			s.Do("click StageNodeMarker#0.OnClick");   // Nebula Gate: its stage is in an area not yet open
			Assert.True(C.campaignLockedButton.activeSelf);
			Assert.False(C.campaignYesButton.activeSelf);
			s.Do("click CombinedExploreController.HideCampaignPanelButtonClick");
			s.Do("click CombinedExploreController.GoToMainMenu");
			Assert.Equal("main_menu", s.Scene);
			s.Do("press CoverExploreCampaign");
			s.Do("click StageNodeMarker#1.OnClick");
			string screen = s.Do("screen");
			Assert.Contains("campaignNodeTitle: Outpost Sigma", screen);
			Assert.Contains("campaignStageTitle: Relief of Outpost Sigma", screen);
			Assert.Contains("campaignPanel/campaignYesButton: USE", screen);
			Assert.Equal("3", C.campaignYesFuelValueText.text);
			s.Do("press campaignYesButton");
			Assert.False(C.campaignPanel.activeSelf);
			Assert.True(F.IsActive());
			Attack(s);
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(7, CombatState.selectedStage.stage.id);
			Assert.Equal(2, CombatState.rightChars.Length);   // stage 7's fleet
		}
	}

	[Fact]
	public void SearchingAnEventSpendsFuelGivesItsFindAndOpensTheNext()
	{
		using (Session s = Map())
		{
			Assert.Contains("searchEventMarkerButtonsList0: Derelict Freighter", s.Do("screen"));
			s.Do("click SearchEventMarker.OnClick");
			Assert.Equal("Derelict Freighter", SearchEventController.current.titleText.text);
			s.Do("click SearchEventController.StartSearchButtonClick");
			Assert.True(SearchEventController.current.resultsPanel.activeSelf);
			Assert.Equal("x 500", SearchEventController.current.resultsQuantity.text);
			Assert.Equal(5500, GameState.me.credits);
			Assert.Equal(48, GameState.me.energy);
			Assert.Equal(48, (int)s.Account.Me["Energy"]);
			Assert.Equal(2, GameState.me.searchEvents[0].searchEventId);   // the Distress Beacon, in an hour
			Assert.Equal("???", SearchEventController.current.searchEventMarkerButtonsList[0].GetComponent<SearchEventMarker>().nameText.text);
			Assert.False(SearchEventController.current.searchEventMarkerButtonsList[0].enabled);
			s.Do("click SearchEventController.CloseButtonClick");
			Assert.False(SearchEventController.current.searchEventPanel.activeSelf);
		}
	}

	[Fact]
	public void MapSettingsFuelCountdownsAndTheWaysOut()
	{
		using (Session s = Map(a => { a.Me["Energy"] = 10; a.Me["RegenStarted"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); a.Me["EnergyPvp"] = 4; }))
		{
			C.autoCombatToggle.isOn = true;
			s.Do("click CombinedExploreController.UpdateAutoCombatSettings");
			Assert.Equal(1, PlayerPrefs.GetInt("autoplay"));
			C.threatLevelWarningToggle.isOn = false;
			s.Do("click CombinedExploreController.UpdateThreatLevelWarningSettings");
			Assert.Equal(0, PlayerPrefs.GetInt("threatLevelWarning"));
			Assert.Matches("^[0-9]{2}:[0-9]{2}$", C.fuelTimeLabel.text);   // fuel is refilling
			Assert.Equal("FULL", C.bountyFuelTimeLabel.text);
			s.Do("click CombinedExploreController.RedirectToHanger");
			Assert.Equal("fleet_manage", s.Scene);
			s.Do("click MainMenuController.ShowSubMenu null Sortie");
		}
		using (Session s = Map())
		{
			s.Do("key Escape");
			Assert.Equal("main_menu", s.Scene);
		}
	}

	[Fact]
	public void AttacksAndCollectionsNeedShipsFuelAndTheirTime()
	{
		using (Session s = Map())
		{
			s.Do("click CombinedExploreMarker@npcMarkers0.OnClick");
			s.Do("click CombinedExploreController.ConfirmAttack");
			s.Do("wait 4");
			Assert.Contains("label: No ships selected.", s.Do("screen"));
			s.Do("click MessageControllerInstance.HideButtonClick");
			// Fuel spent elsewhere: the server refuses the start and nothing is taken.
			s.Account.Me["Energy"] = 1;
			s.Do("click CombinedExploreMarker@npcMarkers0.OnClick");
			s.Do("drag FleetManageShipDrag#0 FleetManageShipDrop#4");
			s.Do("click CombinedExploreController.ConfirmAttack");
			s.Do("wait 4");
			Assert.Contains("Error: Insufficient fuel. Need 3 fuel.", s.Do("screen"));
			Assert.Equal("explore_combined", s.Scene);
			Assert.Equal(50, GameState.me.energy);
			s.Do("click MessageControllerInstance.HideButtonClick");
			// A node collected elsewhere is not ready again until its CollectionTime.
			s.Account.Data["ResourceNodes"][0]["CollectionTime"] = "2099-01-01T00:00:00Z";
			Node(1).OnClick();
			s.Do("wait 4");
			Assert.Contains("Error: Not ready for collection.", s.Do("screen"));
			Assert.Equal(300, GameState.me.mineral);
		}
	}
}

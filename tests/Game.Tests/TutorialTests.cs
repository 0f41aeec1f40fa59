using System.Linq;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using PixelCrushers.DialogueSystem;
using PlayerStandIn;
using UnityEngine;
using Xunit;

// The tutorial jobs, from the prologue to the black market, through the player and the game server stand-in. The
// dialogue conversations are content that is not here: where one would call the game back, the test clicks that method.
public class TutorialTests
{
	/// <summary>
	/// Commands run in the given order, and the first one whose output names no active target fails
	/// the test there, so later steps never run against a wrong screen.
	/// </summary>
	static void Run(Session s, params string[] commands)
	{
		foreach (string c in commands) Do(s, c);
	}

	// A command that must reach its target (Session.Do already fails on game errors).
	static string Do(Session s, string command)
	{
		// The output is returned so a caller can check more of its text, as the typed-command walk
		// does for "not interactable".
		string output = s.Do(command);
		Assert.DoesNotContain("no active", output);
		return output;
	}

	/// <summary>
	/// Reads the step from the server's account record rather than GameState, so it checks what was
	/// actually saved.
	/// </summary>
	static int Stage(Session s) { return (int)s.Account.Me["TutorialStage"]; }

	/// <summary>
	/// The record's Id is 9000 plus the ship id, so ship 1 gets 9001 and ship 2 gets 9002. It must
	/// be called inside the Returning setup so the ship is owned when the player loads.
	/// </summary>
	static void Own(Account a, int shipId)
	{
		((JArray)a.Data["Ships"]).Add(new JObject { { "Id", 9000 + shipId }, { "ShipId", shipId }, { "SkinId", 0 }, { "Xp", 0 }, { "Level", 1 }, { "Status", 1 } });
	}

	[Fact]
	public void TheProloguesSortieLeadsIntoTheFirstBattleWhichSavesStepTwoAndARestartResumesAtTheCutscene()
	{
		// Step 1 with no Xp is the account state the prologue's Sortie button expects.
		using (Session s = Session.Returning(a => { a.Me["TutorialStage"] = 1; a.Me["Xp"] = 0; }))   // tap to start opened the prologue
		{
			s.Do("click TutorialController.StartCombatTutorial");   // the prologue's Sortie
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(6, CombatState.leftChars.Single().ship.id);   // the scripted team: one ship
			s.Do("wait 3");
			Assert.Equal("CombatTutorial1", DialogueManager.ActiveConversation);
			// Each Combat2.updateTutorialProgress click stands in for the conversation calling the
			// game back. Each action panel is pressed once to choose it and once to confirm it,
			// with waits so the turn can play out before the next prompt.
			Run(s, "click Combat2.updateTutorialProgress", "click Combat2.updateTutorialProgress", "press basicAtkPanel", "wait 5",
				"click Combat2.updateTutorialProgress", "press defendPanel", "wait 5", "press defendPanel", "wait 5", "click Combat2.updateTutorialProgress",
				"press ultiPanel", "wait 5", "press ultiPanel", "wait 5", "click Combat2.updateTutorialProgress");
			Assert.Equal(2, Stage(s));
			// The battle then runs on to its end and the main menu (auto-play, CombatEndClick.ProcessEndFlow twice); a
			// player who closes the game instead resumes at the saved step.
			s.Player = GamePlayer.Start(s.Server.Address, s.Prefs);
			Run(s, "wait 3", "click PreloadController.StartButtonClick");
			Assert.Equal("main_menu", s.Scene);
			Assert.Equal(2, GameState.me.tutorial);
			Assert.Equal("StoryCutscene1", DialogueManager.ActiveConversation);
			// The flagship's special (fed by its physical weapons) has something to fire, as the hangar reckons it.
			PlayerShip flagship = GameState.me.ships.Values.Single(p => p.ship.id == GameState.me.flagship);
			// The inventory stats are combined into invstats first, because the hangar calculation
			// below reads them.
			flagship.CombineInventoryStats(flagship.GetStatsVal());
			Assert.True(ShipSpecialUtil.CalculateSpecialValueForHangar(flagship.ship.special.id, flagship.GetStatsVal(), flagship.invstats) > 0);
		}
	}

	[Fact]
	public void TheOpeningCutsceneLeadsToTheHangarAtStepThreeAndTheStarMapToTheSortieMapAtStepSix()
	{
		// Each session seeds its own saved step, so the opening cutscene and the star map are
		// checked apart.
		using (Session s = Session.Returning(a => a.Me["TutorialStage"] = 2))
		{
			Assert.Equal("StoryCutscene1", DialogueManager.ActiveConversation);
			Assert.False(MainMenuController.current.mainMenuTutorialController.MainMenuMainPanel.activeSelf);
			s.Do("click MainMenuTutorialController.EndStoryCutscene1");
			Assert.Equal("fleet_manage", s.Scene);
			Assert.Equal(3, Stage(s));
		}
		using (Session s = Session.Returning(a => a.Me["TutorialStage"] = 5))
		{
			Assert.Equal("StarMapTutorial", DialogueManager.ActiveConversation);
			s.Do("click MainMenuTutorialController.EndStarmapTutorial");
			Assert.Equal("explore_combined", s.Scene);
			Assert.Equal(6, Stage(s));
		}
	}

	[Fact]
	public void TheSecondScriptedBattleSavesStepSevenAndGrantsAndUnlocksTheSecondShip()
	{
		using (Session s = Session.Returning(a => a.Me["TutorialStage"] = 6))
		{
			// Opening the Sortie sub-menu at step 6 starts the sortie map's tutorial conversation.
			s.Do("click MainMenuController.ShowSubMenu null Sortie");
			Assert.Equal("SortieMapTutorial1", DialogueManager.ActiveConversation);
			// The map's first marker opens the tutorial formation; attacking flies the flagship there and starts it.
			s.Do("click CombinedExploreMarker@npcMarkers0.OnClick");
			s.Do("click CombinedExploreController.ConfirmAttack");
			// This wait's result is not asserted; the scene is checked after the extra two seconds
			// instead.
			EngineLoop.RunUntil(() => s.Scene == "combat2", 30);
			s.Do("wait 2");
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(3, CombatState.leftChars.Length);
			s.Do("click Combat2.ToggleAutoPlay");
			// Auto-play runs the whole scripted battle, allowing up to 1500 seconds before the end
			// display must appear.
			Assert.True(EngineLoop.RunUntil(() => Combat2.current.GetState() == "end_display", 1500));
			// The end screen takes two ProcessEndFlow clicks before it leaves for the hangar.
			Run(s, "wait 1", "click CombatEndClick.ProcessEndFlow", "click CombatEndClick.ProcessEndFlow");
			Assert.Equal("fleet_manage", s.Scene);
			Assert.Equal(7, Stage(s));
			Assert.True((bool)s.Account.Data["Achievements"].Single(x => (int)x["AchievementId"] == 8)["RewardClaimed"]);
			JToken ship = s.Account.Data["Ships"].Single(x => (int)x["ShipId"] == 2);
			Assert.Equal(2, GameState.me.ships[(long)ship["Id"]].ship.id);
			Assert.Equal(5000, (int)s.Account.Me["CurrencyIngame"]);   // +1,000 from the grant, -1,000 for the ship
			Assert.Equal(5000, GameState.me.credits);
			Assert.Equal("UpgradeTutorial1", DialogueManager.ActiveConversation);   // the power-up pass begins
		}
	}

	[Fact]
	public void TheHangarEquipPassEndsAtStepFiveAndThePowerupPassAtStepEight()
	{
		// Ship 1 is owned in advance, so opening the fleet screen moves straight from step 3 to 4.
		using (Session s = Session.Returning(a => { a.Me["TutorialStage"] = 3; Own(a, 1); }))
		{
			s.Do("click MainMenuController.ShowSubMenu null Fleet");
			Assert.Equal(4, Stage(s));   // ship 1 is already unlocked
			Assert.Equal("EquipTutorial1", DialogueManager.ActiveConversation);
			Run(s, "click HangarTutorialController.updateTutorialProgress", "key Escape",
				"press clickAreaCrew", "press crewHoshizoraIconClickArea", "press inventoryPanelCloseBtn",
				"press clickAreaShip2", "press clickAreaCrew", "press Lucia/clickArea", "press inventoryPanelCloseBtn");
			Assert.True(HangarTutorialControllerDetails().crewLuciaIconEquipped.activeSelf);
			Assert.Equal("EquipTutorial2", DialogueManager.ActiveConversation);
			// Each of the four slots repeats the same pattern: advance the conversation, open the
			// slot, pick the item, close the inventory. After the last slot the conversation
			// reaches EquipTutorial10.
			foreach (string[] slot in new[] { new[] { "Weap1", "spaceTorpedo" }, new[] { "Armor", "terasteelPlating" }, new[] { "Shield", "kineticShell" }, new[] { "Engine", "fluxEngine" } })
				Run(s, "click HangarTutorialController.updateTutorialProgress", "press clickArea" + slot[0], "press " + slot[1] + "IconClickArea", "press inventoryPanelCloseBtn");
			Assert.Equal("EquipTutorial10", DialogueManager.ActiveConversation);
			s.Do("click HangarTutorialController.updateTutorialProgress");
			Assert.Equal("main_menu", s.Scene);
			Assert.Equal(5, Stage(s));
		}
		// Step 7 with ships 1 and 2 owned is where the power-up pass starts.
		using (Session s = Session.Returning(a => { a.Me["TutorialStage"] = 7; Own(a, 1); Own(a, 2); }))
		{
			s.Do("click MainMenuController.ShowSubMenu null Fleet");
			Assert.Equal("UpgradeTutorial1", DialogueManager.ActiveConversation);
			// Three fodder slots are filled before the power-up button is pressed; the four-second
			// wait lets the result panel show the new level.
			Run(s, "click HangarTutorialController.updateTutorialProgress", "press clickAreaEngine", "click HangarTutorialController.updateTutorialProgress",
				"press powerupPanelOpenBtn", "click HangarTutorialController.updateTutorialProgress",
				"press clickAreaPowerupFodder", "press clickAreaPowerupFodder2", "press clickAreaPowerupFodder3", "press clickAreaPowerupButton", "wait 4");
			Assert.Equal("Level 2", HangarTutorialControllerDetails().resultsLevelText.text);
			Run(s, "press powerupResultPanelCloseBtn", "click HangarTutorialController.updateTutorialProgress", "press powerupPanelCloseBtn", "press inventoryPanelCloseBtn");
			Assert.Equal("main_menu", s.Scene);
			Assert.Equal(8, Stage(s));
		}
	}

	static HangarTutorialController HangarTutorialControllerDetails()
	{
		return UnityEngine.Object.FindObjectOfType<HangarTutorialController>();
	}

	[Fact]
	public void TheBlackMarketWalkthroughGrantsPremiumCurrencyThenLeadsThroughAHireAndACrateToTheMap()
	{
		// The seeded 300 premium currency plus achievement 4's 300 gives the 600 checked below.
		using (Session s = Session.Returning(a => { a.Me["TutorialStage"] = 8; a.Me["CurrencyPremium"] = 300; }))
		{
			Assert.Equal("BlackMarketTutorialStart", DialogueManager.ActiveConversation);
			s.Do("click MainMenuTutorialController.GetUnobtainiumForGatchaTutorial");
			Assert.Equal(9, Stage(s));
			Assert.Equal(600, (int)s.Account.Me["CurrencyPremium"]);   // + the 300 of achievement 4
			Assert.Equal(600, GameState.me.unobtanium);
			Assert.Contains("unobtainiumText: 600", s.Do("screen"));
			s.Do("press ShopButton");
			Assert.Equal("BlackMarketTutorial", DialogueManager.ActiveConversation);
			Assert.False(MainMenuController.current.mainMenuTutorialController.ShopBackButton.interactable);
			// The inventory count is taken before the two purchases, so exactly two new items can
			// be checked.
			int items = GameState.me.inventory.Count;
			Run(s, "click MainMenuTutorialController.updateGatchaTutorialProgress", "wait 3", "press PremiumCrewBuyButton", "wait 3");
			Assert.Equal(10, Stage(s));
			Assert.Equal("BlackMarketTutorial2", DialogueManager.ActiveConversation);
			Run(s, "click MainMenuTutorialController.updateGatchaTutorialProgress", "wait 3", "press PremiumItemBuyButton", "wait 3");
			Assert.Equal("ShowUnobtainiumNotice", DialogueManager.ActiveConversation);
			Assert.Equal(0, (int)s.Account.Me["CurrencyPremium"]);   // an elite crew and a rare crate, 300 each
			Assert.Equal(items + 2, GameState.me.inventory.Count);
			Run(s, "click MainMenuTutorialController.updateGatchaTutorialProgress", "wait 1");
			Assert.Equal("BlackMarketTutorial3", DialogueManager.ActiveConversation);
			s.Do("click MainMenuTutorialController.updateGatchaTutorialProgress");
			Assert.Equal("explore_combined", s.Scene);
			Assert.True(Stage(s) >= 11);   // 11 saved; the map's resource-node step follows at once
		}
	}

	[Fact]
	public void TheTutorialGrantsArePaidOnceAndAnOwnedSecondShipIsNotUnlockedAgain()
	{
		// Ship 2 is already owned, so the claim pays the grant without buying the ship. That
		// leaves 6000, which is 1000 more than the 5000 in the second-battle test, where the ship
		// cost was charged.
		using (Session s = Session.Returning(a => { a.Me["TutorialStage"] = 7; Own(a, 2); }))
		{
			s.Do("click TutorialController.GetResourceForShip2Unlock");
			Assert.Equal("fleet_manage", s.Scene);   // already owned: no unlock request
			Assert.Equal(6000, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(6000, GameState.me.credits);
			Assert.Single(s.Account.Data["Ships"].Where(x => (int)x["ShipId"] == 2));
			s.Do("click TutorialController.GetResourceForShip2Unlock");   // a second claim is refused
			Assert.Equal(6000, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(6000, GameState.me.credits);
		}
	}

	[Fact]
	public void AWalkthroughThatCannotAffordTheCrateEndsAfterTheHireAndReachesTheMap()
	{
		// 350 covers the 300 hire, leaving the 50 checked below, but not the 300 crate.
		using (Session s = Session.Returning(a => { a.Me["TutorialStage"] = 9; a.Me["CurrencyPremium"] = 350; }))   // enough for the hire only
		{
			Run(s, "press ShopButton", "click MainMenuTutorialController.updateGatchaTutorialProgress", "wait 3", "press PremiumCrewBuyButton", "wait 3");
			Assert.Equal(50, (int)s.Account.Me["CurrencyPremium"]);
			Assert.Equal("explore_combined", s.Scene);   // the scene switch is not stopped by the purchase's messages
			Assert.True(Stage(s) >= 11);
		}
	}

	[Fact]
	public void ANewGuestWalksTheWholeTutorialFromTypedCommands()
	{
		// A fresh device logs in as a new guest, so the walk starts from the login screen with no
		// saved step.
		using (Session s = Session.NewDevice())
		{
			// The commands a player types from the login screen to the end of the tutorial (data/tutorial-walk.txt).
			foreach (string line in System.IO.File.ReadAllLines(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data", "tutorial-walk.txt")))
				Assert.DoesNotContain("not interactable", Do(s, line));
			// The completed step is checked both on the server, through the session token, and on
			// the client.
			Assert.Equal(TutorialController.COMPLETED_TUTORIAL_ID, (int)s.Server.PlayerByToken(GameState.token).Me["TutorialStage"]);
			Assert.Equal(TutorialController.COMPLETED_TUTORIAL_ID, GameState.me.tutorial);
			Assert.Equal("explore_combined", s.Scene);   // the hire and the crate bought, the map's last step
			Assert.Equal("ResourceNodeTutorial", DialogueManager.ActiveConversation);
			Assert.False(MessageControllerNew.isActive);
		}
	}
}

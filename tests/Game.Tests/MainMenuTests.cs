using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The main menu hub's jobs, run from the start through the player and the game server stand-in.
public class MainMenuTests
{
	/// <summary>
	/// Read fresh on each use, so it follows the menu controller of the scene currently loaded,
	/// including after a reload.
	/// </summary>
	static MainMenuController Menu { get { return MainMenuController.current; } }

	[Fact]
	public void EnteringTheHubFillsTheHudAndStartsTheTutorialStep()
	{
		// Tutorial stage 5 is the stage whose step starts the StarMapTutorial conversation on
		// entering the hub.
		using (Session s = Session.Returning(a => a.Me["TutorialStage"] = 5))
		{
			string screen = s.Do("screen");
			Assert.Contains("playerNameText: " + s.Account.Me["Name"], screen);
			Assert.Contains("creditsText: 5,000", screen);
			Assert.Contains("unobtainiumText: 350", screen);
			Assert.Contains("fuelLabel: 50 / 50", screen);
			Assert.Contains("gachaAmountLabel: 3", screen);   // two 296 tickets and one 555
			Assert.StartsWith("Thumb/crew_", Menu.playerImage.texture.name);   // the leader's portrait
			Assert.Contains(Menu.shipHolder.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Ship_Grid") && t.childCount > 0);   // the fleet on display
			Assert.Equal("StarMapTutorial", PixelCrushers.DialogueSystem.DialogueManager.ActiveConversation);
		}
	}

	[Fact]
	public void TheClockAndTheFuelCountdownTick()
	{
		// Fuel is below the tank's size and regeneration started ten seconds ago. So the countdown
		// to the next unit is running and under five minutes, as the pattern checks.
		using (Session s = Session.Returning(a => { a.Me["Energy"] = 10; a.Me["RegenStarted"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 10; }))
		{
			string clock = Menu.lblTime.text, countdown = Menu.labelFuelTime.text;
			Assert.Matches("^UTC \\d\\d:\\d\\d:\\d\\d$", clock);
			Assert.Matches("^0[0-4]:\\d\\d$", countdown);
			Assert.Equal("10 / 50", Menu.fuelLabel.text);
			// Three seconds of play must change both the clock and the countdown.
			s.Do("wait 3");
			Assert.NotEqual(clock, Menu.lblTime.text);
			Assert.NotEqual(countdown, Menu.labelFuelTime.text);
		}
	}

	[Fact]
	public void TheBottomBarAndCoverFlowOpenSubMenusThatClose()
	{
		using (Session s = Session.Returning())
		{
			// Opening a sub-menu fades the hub's canvas group to 0 and shows the button that
			// brings the bottom bar back.
			s.Do("press SettingsButton");
			Assert.True(SettingsController.current.generalTabPanel.activeInHierarchy);
			Assert.Equal(0f, Menu.mainMenuCanvasGroup.alpha);
			Assert.True(Menu.bottomPanelShowPanelButton.activeSelf);
			s.Do("click MainMenuController.CloseSubMenu");
			Assert.False(SettingsController.current.gameObject.activeSelf);
			Assert.Equal(1f, Menu.mainMenuCanvasGroup.alpha);
			s.Do("click MainMenuController.HideBottomPanelButtonClick");
			Assert.True(Menu.bottomPanelShowPanelButton.activeSelf);
			s.Do("click MainMenuController.ShowBottomPanelButtonClick");
			Assert.False(Menu.bottomPanelShowPanelButton.activeSelf);
			// Parts storage and the research base open panels of the same StorageController, and
			// one close call serves both.
			s.Do("press CoverStorageParts");
			Assert.True(StorageController.current.storageMainPanel.activeInHierarchy);
			s.Do("click StorageController.CloseStoragePanelButtonClick");
			s.Do("press CoverResearchBase");
			Assert.True(StorageController.current.researchPanel.activeInHierarchy);
			s.Do("click StorageController.CloseStoragePanelButtonClick");
			s.Do("press CoverShopMisc");
			Assert.True(ShopPopupController.isActive);
			s.Do("click ShopPopupInstance.HideButtonClick");
			s.Do("press CoverExploreSortie");
			Assert.Equal("explore_combined", s.Scene);
		}
	}

	[Fact]
	public void TheBackKeyClosesTheOpenPanelThenOffersToExit()
	{
		using (Session s = Session.Returning())
		{
			// On entry, the referral prompt sits above the day's notices; closing it first leaves
			// the notices on top.
			s.Do("click MainMenuController.CloseSubMenu");   // the referral code prompt
			Assert.True(AnnouncementController.current.mainPanel.activeSelf);   // the day's notices
			// Each Escape closes the topmost panel. With no panel left, Escape opens the exit
			// panel; the next Escape closes it, and the one after reopens it for the exit click.
			s.Do("key Escape");
			Assert.False(AnnouncementController.current.mainPanel.activeSelf);
			s.Do("click InboxController.OpenInboxButtonClick");
			s.Do("key Escape");
			Assert.False(InboxController.current.mainPanel.activeSelf);
			s.Do("key Escape");
			Assert.Equal(1f, Menu.exitPanel.alpha);
			s.Do("key Escape");
			Assert.Equal(0f, Menu.exitPanel.alpha);
			s.Do("key Escape");
			s.Do("click MainMenuController.ExitPanelExitButtonClick");
			Assert.True(EngineLoop.QuitRequested);
		}
	}

	[Fact]
	public void TheBuyMoreShortcutsOpenTheShopPopup()
	{
		using (Session s = Session.Returning())
		{
			// Each pair names a MainMenuController click and the ShopPopupInstance field of the
			// tab it must open, read by reflection. The popup is closed before the next pair.
			foreach (string[] shortcut in new[] { new[] { "FuelBarClick", "fuelTabPanel" }, new[] { "BountyBarClick", "bountyTabPanel" }, new[] { "CreditsPanelClick", "creditsTabPanel" } })
			{
				s.Do("click MainMenuController." + shortcut[0]);
				Assert.True(ShopPopupController.isActive);
				Assert.True(((GameObject)typeof(ShopPopupInstance).GetField(shortcut[1]).GetValue(Object.FindObjectOfType<ShopPopupInstance>())).activeSelf);
				s.Do("click ShopPopupInstance.HideButtonClick");
				Assert.False(ShopPopupController.isActive);
			}
			// The purchase panel is separate from the shop popup and is not opened by the
			// shortcuts above.
			Assert.False(IAPManager.isActive);
			s.Do("click ResourcesPanel.ShowPurchasePanel");
			Assert.True(IAPManager.isActive);
		}
	}

	[Fact]
	public void DraggingSpinsTheHangarAndTheCombatSpeedIsKeptWithinOneToThree()
	{
		using (Session s = Session.Returning())
		{
			float yaw = Menu.main_camera_parent.transform.eulerAngles.y;
			// The drag turns the camera 0.2 degrees per pixel. The expected yaw is wrapped into 0
			// to 360 because Unity returns Euler angles in that range.
			s.Do("drag MainMenuShipsCameraRotate 300 200");   // 100 px left: 20 degrees less
			Assert.Equal((yaw - 20 + 360) % 360, Menu.main_camera_parent.transform.eulerAngles.y, 0);
			// Combat speed is clamped to the range 1 to 3: 5 is stored as 3, and 0.5 gives 1 in
			// CombatState.
			s.Do("click MainMenuController.SetCombatSpeed 5");
			Assert.Equal(3f, PlayerPrefs.GetFloat("combat_speed"));
			s.Do("click MainMenuController.SetCombatSpeed 0.5");
			Assert.Equal(1f, CombatState.combatSpeed);
		}
	}

	[Fact]
	public void ASavedBattleIsResumedOnYesAndDroppedOnNo()
	{
		using (Session s = Session.Returning())
		{
			long ship = GameState.me.ships.Keys.First();
			// A minimal saved battle: one ship the account owns and one enemy. Each is at row 1,
			// column 1, level 1, with no parts.
			string fleet = "{\"Key\":\"explore:0\",\"PlayerId\":" + GameState.me.id + ",\"EnemyId\":0,\"Data\":\"1\",\"StartTime\":0,\"RegenStarted\":0,"
				+ "\"Team\":[{\"PlayerShipId\":" + ship + ",\"ShipId\":6,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[]}],"
				+ "\"Enemy\":[{\"PlayerShipId\":1,\"ShipId\":6,\"SkinId\":0,\"Row\":1,\"Col\":1,\"Level\":1,\"Parts\":[]}]}";
			CombatState.selectedStage = GameState.me.stages.Values.First();   // the stage the battle was fought on
			// The backup is written on the device before the hub loads, so reloading main_menu
			// brings up the resume prompt.
			CombatBackup.SetBackup(fleet, "explore", "combat2");
			s.Do("click SceneLoaderController.CallSceneLoader main_menu");
			s.Do("wait 2");
			Assert.Contains("Resume battle?", s.Do("screen"));
			// Declining deletes the backup, so a second prompt needs a fresh SetBackup.
			s.Do("click MessageControllerInstance.CancelButtonClick");
			Assert.False(CombatBackup.HasBackup());
			CombatBackup.SetBackup(fleet, "explore", "combat2");
			s.Do("click SceneLoaderController.CallSceneLoader main_menu");
			s.Do("wait 2");
			s.Do("press yesButton");
			EngineLoop.RunUntil(() => s.Scene == "combat2", 10);
			Assert.Equal("combat2", s.Scene);
		}
	}

	[Fact]
	public void TheDaysNoticesPopUpOnceADay()
	{
		using (Session s = Session.Returning())
		{
			Assert.Contains("Welcome, Captain", AnnouncementController.current.announcementText.text);
			// The day of the month is stored, so the popup is skipped on a later entry the same
			// day.
			Assert.Equal(GameState.serverTime.Day, PlayerPrefs.GetInt("daily_announcement_popup"));
			s.Do("click AnnouncementController.HideButtonClick");
			s.Do("click SceneLoaderController.CallSceneLoader main_menu");
			s.Do("wait 2");
			Assert.False(AnnouncementController.current.mainPanel.activeSelf);   // already seen today
			s.Do("click AnnouncementController.ShowButtonClick");
			Assert.True(AnnouncementController.current.mainPanel.activeSelf);
		}
	}

	[Fact]
	public void InboxMessagesAreListedClaimedAndDeleted()
	{
		using (Session s = Session.Returning())
		{
			Assert.True(InboxController.current.mailButtonNewMessageIcon.activeSelf);   // the welcome gift waits
			JObject note = s.Server.SendMail(s.Account, "Admiral", "Good hunting");
			string welcome = (string)s.Account.Data["Inbox"][0]["Id"];
			s.Do("click InboxController.OpenInboxButtonClick");
			Assert.Contains("Message" + welcome + "/messageLabel: Welcome aboard", s.Do("screen"));
			s.Do("click InboxMessageItemPanel@Message" + welcome + ".ClaimMessageButtonClick");
			// 5000 credits plus the 1000 of the welcome gift, updated at once on the client and on
			// the server.
			Assert.Equal(6000, GameState.me.credits);
			Assert.Equal(6000, (int)s.Account.Me["CurrencyIngame"]);
			s.Do("wait 2");   // the header counts up
			Assert.Contains("creditsText: 6,000", s.Do("screen"));
			// With the gift claimed, the new-message icon goes off even though the plain note is
			// still listed.
			Assert.False(InboxController.current.mailButtonNewMessageIcon.activeSelf);
			s.Do("click InboxMessageItemPanel@Message" + note["Id"] + ".DeleteMessageButtonClick");
			Assert.DoesNotContain("Good hunting", s.Do("screen"));
			// Deleting the note leaves only the welcome message in the server's inbox.
			Assert.Single(s.Account.Data["Inbox"]);
		}
	}

	// With no credits shown, a claimed credit gift still counts the header up.
	[Fact]
	public void AGiftClaimedWithNoCreditsShowsInTheHeader()
	{
		using (Session s = Session.Returning(a => a.Me["CurrencyIngame"] = 0))
		{
			Assert.Contains("creditsText: 0", s.Do("screen"));
			s.Do("click InboxController.OpenInboxButtonClick");
			s.Do("click InboxMessageItemPanel@Message" + s.Account.Data["Inbox"][0]["Id"] + ".ClaimMessageButtonClick");
			s.Do("wait 2");
			Assert.Contains("creditsText: 1,000", s.Do("screen"));
		}
	}

	[Fact]
	public void AMessageRewardIsClaimedOnlyOnceAndAPlainMessageHasNoClaim()
	{
		using (Session s = Session.Returning())
		{
			// This reward takes fuel from the full 50 to 55.
			JObject gift = s.Server.SendMail(s.Account, "Admiral", "Fuel for the road", "2:5");
			JObject note = s.Server.SendMail(s.Account, "Admiral", "Good hunting");
			s.Do("click InboxController.OpenInboxButtonClick");
			// A message with no reward gets no claim button at all.
			Assert.DoesNotContain("Message" + note["Id"] + "/getBtn", s.Do("screen"));
			s.Do("click InboxMessageItemPanel@Message" + gift["Id"] + ".ClaimMessageButtonClick");
			Assert.Equal(55, GameState.me.energy);   // fuel may go above the tank's size
			Assert.Contains("Message" + gift["Id"] + "/txtGetButton: CLAIMED", s.Do("screen"));
			// Claiming again through the controller, past the button that now reads CLAIMED, gives
			// the nothing-to-claim message and leaves the server's fuel at 55.
			InboxController.current.ClaimInboxMessage((string)gift["Id"]);
			s.Do("wait 1");
			Assert.Contains("There is nothing to claim.", s.Do("screen"));
			Assert.Equal(55, (int)s.Account.Me["Energy"]);
		}
	}
}

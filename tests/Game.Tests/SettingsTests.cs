/*
 * Drives the main menu's settings, account and referral screens through typed commands on a
 * returning player's session. Each test may set up the account on the server first, then checks
 * what the client shows, what it stored in PlayerPrefs and what reached the account rows. A
 * command's output is scanned for messages and labels through the "screen" command. Every click
 * goes through Session.Do, so a failed command or a logged game exception fails the test.
 */
using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

// The settings and account jobs of the main menu, run from the start through the player and the game server stand-in.
public class SettingsTests
{
	/// <summary>
	/// Read on each access, so it follows the scene's current SettingsController.
	/// </summary>
	static SettingsController Settings { get { return SettingsController.current; } }

	[Fact]
	public void TheSettingsTabsAndFaqDetailsOpenAndOnlyAnAdminHasTheTestingTools()
	{
		// Two sessions are needed: a default account gets no testing button, while an account with
		// Status 10 gets one.
		using (Session s = Session.Returning())
		{
			s.Do("press SettingsButton");
			Assert.False(Settings.testingButton.activeSelf);
		}
		using (Session s = Session.Returning(a => a.Me["Status"] = 10))
		{
			s.Do("press SettingsButton");
			Assert.True(Settings.testingButton.activeSelf);
			Assert.True(Settings.generalTabPanel.activeSelf);
			// Selecting a tab hides the others, so the general panel goes away when the FAQ opens.
			s.Do("click SettingsController.SelectSettingsButtonClick FAQ");
			Assert.False(Settings.generalTabPanel.activeSelf);
			// Only the chosen FAQ sub-panel is active; index 0 stays hidden.
			s.Do("click SettingsController.SelectFAQDetailsPanelButtonClick 1");
			Assert.True(Settings.FAQDetailsSubPanels[1].activeSelf);
			Assert.False(Settings.FAQDetailsSubPanels[0].activeSelf);
			s.Do("click SettingsController.CloseFAQDetailsPanelButtonClick");
			Assert.False(Settings.FAQDetailsPanel.activeSelf);
			s.Do("click SettingsController.SelectSettingsButtonClick ReferralCode");
			// The referral tab shows the Code that the server gave the account.
			Assert.Contains("referralCodeLabel: " + s.Account.Me["Code"], s.Do("screen"));
			s.Do("click SettingsController.SelectSettingsButtonClick Testing");
			Assert.True(Settings.testingTabPanel.activeSelf);
			Assert.False(Settings.faqTabPanel.activeSelf);
			// Zeroing fuel clears both the regular and the PvP energy.
			s.Do("click TestingController.SetZeroFuelButtonClick");
			Assert.Equal(0, GameState.me.energy);
			Assert.Equal(0, GameState.me.energyPvp);
			s.Do("click TestingController.PlayUnityVideoAdsButtonClick");
			Assert.True(UnityEngine.Advertisements.Advertisement.isInitialized);
			// Clearing prefs also removes the DeviceToken that Returning stored to sign in
			// automatically.
			s.Do("click TestingController.ClearPlayerPrefsButtonClick");
			Assert.False(PlayerPrefs.HasKey("DeviceToken"));
		}
	}

	[Fact]
	public void TheVolumeSlidersAreKept()
	{
		using (Session s = Session.Returning())
		{
			s.Do("press SettingsButton");
			// Typing into a slider sets its value; the music value reaches AudioManager, and both
			// values are saved under bgm_volume and sfx_volume.
			s.Do("type SettingsController.musicVolumeSlider 0.7");
			s.Do("type SettingsController.soundVolumeSlider 0.4");
			Assert.Equal(0.7f, AudioManager.current.bgm_volume);
			Assert.Equal(0.7f, PlayerPrefs.GetFloat("bgm_volume"));
			Assert.Equal(0.4f, PlayerPrefs.GetFloat("sfx_volume"));
		}
	}

	[Fact]
	public void AQualityChangeIsKeptWhenConfirmedAndRevertedAfterFiveSeconds()
	{
		using (Session s = Session.Returning())
		{
			s.Do("press SettingsButton");
			s.Do("click SettingsController.ChangeQualityClick High");
			// Confirming with yes keeps High and saves its enum value as an int under "quality".
			s.Do("press yesButton");
			Assert.Equal((int)GameState.GameQuality.High, PlayerPrefs.GetInt("quality"));
			// Medium takes effect at once but is not confirmed.
			s.Do("click SettingsController.ChangeQualityClick Medium");
			Assert.Equal(GameState.GameQuality.Medium, GameState.quality);
			// After the wait with no confirmation, the game restores the last confirmed quality,
			// High, and turns its toggle, index 2, back on.
			s.Do("wait 4");
			Assert.Contains("Quality reverted", s.Do("screen"));
			Assert.Equal(GameState.GameQuality.High, GameState.quality);
			Assert.True(Settings.allQualityToggles[2].isOn);
		}
	}

	[Fact]
	public void TheNotificationToggleSchedulesAndCancelsTheFuelAndBountyReminders()
	{
		// Fuel and PvP energy are set on the account so that the reminders have something to
		// schedule.
		using (Session s = Session.Returning(a => { a.Me["Energy"] = 40; a.Me["EnergyPvp"] = 1; }))
		{
			s.Do("press SettingsButton");
			// Turning notifications off clears every scheduled reminder and saves 0.
			s.Do("type SettingsController.notificationsToggle false");
			Assert.Empty(NPBinding.NotificationService.Scheduled);
			Assert.Equal(0, PlayerPrefs.GetInt("Notifications"));
			Assert.Contains("notificationsToggleText: OFF", s.Do("screen"));
			s.Do("type SettingsController.notificationsToggle true");
			// Turning them on again schedules the fuel reminder first and the bounty one second.
			Assert.Equal(new[] { "Your Fuel tanks are full.", "New Bounty Contracts have arrived." }, NPBinding.NotificationService.Scheduled.Select(n => n.AlertBody));
			// The fuel reminder fires ten regeneration periods from now, give or take 30 seconds.
			Assert.Equal(DateTime.Now.AddSeconds(10 * GameState.fuelRegenRate), NPBinding.NotificationService.Scheduled[0].FireDate, TimeSpan.FromSeconds(30));
		}
	}

	[Fact]
	public void ChangingTheLanguageRetranslatesTheMenuAndIsKept()
	{
		using (Session s = Session.Returning())
		{
			s.Do("press SettingsButton");
			s.Do("click SettingsController.SelectSettingsButtonClick Language");
			Assert.Contains("LanguageEN: on", s.Do("screen"));
			// Choosing Spanish retranslates menus that are already open, not only ones opened
			// later, and stores the language both in PlayerPrefs and on the account.
			s.Do("press LanguageES");
			Assert.Equal("AJUSTES", Settings.txtSettingsTitle.text);
			Assert.Equal("SALIDA", MainMenuController.current.txtSortie.text);
			Assert.Equal("ES", PlayerPrefs.GetString("Language"));
			Assert.Equal("ES", (string)s.Account.Me["Language"]);
		}
	}

	[Fact]
	public void TheRatingPromptRecordsTheRating()
	{
		// A creation date three days back, in this UTC format, makes the rating prompt appear when
		// the menu opens.
		using (Session s = Session.Returning(a => a.Me["CreatedDate"] = DateTime.UtcNow.AddDays(-3).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")))
		{
			Assert.True(RatingsController.current.mainPanel.activeSelf);   // an account of three days that has not rated
			s.Do("click RatingsController.EnjoyYesButtonClick");
			Assert.True(RatingsController.current.panel2Rate.activeSelf);
			s.Do("click RatingsController.RateButtonClick");
			// Rating records achievement 1 with progress 1 on both sides, closes the prompt and
			// flags new mail.
			Assert.True(GameState.me.HasAchievement(1));
			Assert.Contains(s.Account.Data["Achievements"], a => (int)a["AchievementId"] == 1 && (int)a["Progress"] == 1);
			Assert.False(RatingsController.current.mainPanel.activeSelf);
			Assert.True(InboxController.current.mailButtonNewMessageIcon.activeSelf);
		}
	}

	[Fact]
	public void AScreenshotOrALinkIsShared()
	{
		using (Session s = Session.Returning())
		{
			// The first argument is the title and the second the body text; an image share
			// attaches a screenshot.
			s.Do("click ShareController.ShareImage \"Victory\" \"I won\"");
			Assert.True(NPBinding.Sharing.Shown.ScreenShotAttached);
			Assert.Equal("I won", NPBinding.Sharing.Shown.Text);
			// Shown holds the latest share, so the URL share replaces the image one and has no
			// screenshot.
			s.Do("click ShareController.ShareURL Join \"Come along\" https://games.example/");
			Assert.Equal("https://games.example/", NPBinding.Sharing.Shown.URL);
			Assert.False(NPBinding.Sharing.Shown.ScreenShotAttached);
		}
	}

	[Fact]
	public void LinkingThePortalEndsUnlinkedWhenNobodySignsIn()
	{
		using (Session s = Session.Returning())
		{
			int portals = GameState.portals.Count;
			// With no sign-in, the link passes the player's name on, then ends closed, without a
			// token, with no new portal and with no platform rows.
			s.Do("click ClickCalbeviaLink.OnClick");
			Assert.Equal(GameState.me.name, Calbevia.Instance.gameUserName);
			Assert.False(Calbevia.Instance.isOpen);
			Assert.True(string.IsNullOrEmpty(GameState.calbeviaToken));
			Assert.Equal(portals, GameState.portals.Count);
			Assert.Empty(s.Account.Data["Platforms"]);
		}
	}

	[Fact]
	public void RenamingPaysPremiumCurrencyAndShowsTheNewNameButRefusesAnEmptyOne()
	{
		using (Session s = Session.Returning(a => a.Me["CurrencyPremium"] = 500))
		{
			s.Do("click RenameController.ShowPanelButtonClick");
			// A rename costs 100 premium; the empty name is refused by key, and the panel's
			// message is hidden before retrying.
			Assert.Contains("txtCost: COST: 100 UNOBTAINIUM", s.Do("screen"));
			s.Do("click RenameController.SendNameChangeButtonClick");
			Assert.Contains("PLEASE_ENTER_VALID_NAME", s.Do("screen"));
			s.Do("click MessageControllerInstance.HideButtonClick");
			s.Do("type RenameController.newNameInputText Zed");
			s.Do("click RenameController.SendNameChangeButtonClick");
			// A valid name is saved on the account, 100 of the 500 premium is taken, and the menu
			// shows the new name.
			Assert.Equal("Zed", (string)s.Account.Me["Name"]);
			Assert.Equal(400, (int)s.Account.Me["CurrencyPremium"]);
			Assert.Equal(400, GameState.me.unobtanium);
			Assert.Contains("playerNameText: Zed", s.Do("screen"));
		}
	}

	[Fact]
	public void AReferralCodeIsRedeemedOnceAndTheOwnCodeShowsItsProgress()
	{
		using (Session s = Session.Returning())
		{
			// The friend's account is made after sign-in, and its Code is read from the server.
			Account friend = s.Server.NewAccount("DEV:" + Guid.NewGuid().ToString("N"));
			Assert.True(ReferralController.current.referralCodeInputPanelButton.activeSelf);   // a new player may enter a code
			// Entering the menu recorded that the referral popup was shown.
			Assert.Equal(1, PlayerPrefs.GetInt("ShownReferralPopup"));
			s.Do("click ReferralController.ShowInputReferralCodePanelButtonClick");
			s.Do("type ReferralController.referralCodeInputText NOSUCHCODE");
			s.Do("click ReferralController.SendReferralCodeButtonClick");
			// An unknown code is refused, and the message is hidden before the next try.
			Assert.Contains("Error: Invalid referral code.", s.Do("screen"));
			s.Do("click MessageControllerInstance.HideButtonClick");
			s.Do("type ReferralController.referralCodeInputText " + friend.Me["Code"]);
			s.Do("click ReferralController.SendReferralCodeButtonClick");
			// Redeeming credits this player 5,000 and gives the friend premium currency.
			Assert.Contains("You have received 5,000 credits!", s.Do("screen"));
			Assert.Equal(10000, GameState.me.credits);
			Assert.Equal(400, (int)friend.Me["CurrencyPremium"]);
			Assert.False(ReferralController.current.referralCodeInputPanelButton.activeSelf);
			s.Do("press SettingsButton");
			s.Do("click SettingsController.SelectSettingsButtonClick ReferralCode");
			// This player's own code shows no referrals earned yet.
			Assert.Contains("referralProgressText: 0 / 10 EARNED", s.Do("screen"));
			s.Do("click ReferralController.ShareReferralCodeButtonClick");
			// The shared text includes the own code in brackets.
			Assert.Contains("[" + s.Account.Me["Code"] + "]", NPBinding.Sharing.Shown.Text);
		}
	}

	[Fact]
	public void ARenameWithATokenSpendsTheTokenAndATakenOrUnpaidNameIsRefused()
	{
		// The account gets 50 premium and one free item 700, the rename token.
		using (Session s = Session.Returning(a => { a.Me["CurrencyPremium"] = 50; a.Data["Inventories"].Last.AddAfterSelf(new Newtonsoft.Json.Linq.JObject {
			{ "Id", 9999 }, { "ItemId", 700 }, { "ItemType", 7 }, { "Xp", 0 }, { "Level", 1 }, { "ItemRarity", 1 }, { "Status", 1 }, { "ItemOrder", 0 }, { "ShipId", 0 } }); }))
		{
			Account other = s.Server.NewAccount("DEV:" + Guid.NewGuid().ToString("N"));
			s.Do("click RenameController.ShowPanelButtonClick");
			// With a token in hand, the panel shows the token count instead of the price.
			Assert.Contains("YOU_HAVE: x1", RenameController.current.txtCost.text);
			s.Do("type RenameController.newNameInputText " + other.Me["Name"]);
			s.Do("click RenameController.SendNameChangeButtonClick");
			// A name another account already has is refused.
			Assert.Contains("Error: This name is already taken.", s.Do("screen"));
			s.Do("click MessageControllerInstance.HideButtonClick");
			s.Do("type RenameController.newNameInputText Nova");
			s.Do("click RenameController.SendNameChangeButtonClick");
			Assert.Equal("Nova", GameState.me.name);
			// The rename used up the token and left the premium untouched.
			Assert.Equal(0, GameState.me.GetItemAmount(700));
			Assert.Equal(50, (int)s.Account.Me["CurrencyPremium"]);
			s.Do("click RenameController.ShowPanelButtonClick");   // no token left, and 50 of the 100 premium it costs
			s.Do("type RenameController.newNameInputText Vega");
			s.Do("click RenameController.SendNameChangeButtonClick");
			Assert.Contains("Error: Not enough Unobtainium.", s.Do("screen"));
			Assert.Equal("Nova", (string)s.Account.Me["Name"]);
		}
	}

	[Fact]
	public void OnlyOneReferralCodeCountsAndNeverTheOwn()
	{
		using (Session s = Session.Returning())
		{
			Account friend = s.Server.NewAccount("DEV:" + Guid.NewGuid().ToString("N"));
			s.Do("click ReferralController.ShowInputReferralCodePanelButtonClick");
			// The player's own code is refused.
			s.Do("type ReferralController.referralCodeInputText " + s.Account.Me["Code"]);
			s.Do("click ReferralController.SendReferralCodeButtonClick");
			Assert.Contains("Error: You cannot use your own referral code.", s.Do("screen"));
			s.Do("click MessageControllerInstance.HideButtonClick");
			s.Do("type ReferralController.referralCodeInputText " + friend.Me["Code"]);
			s.Do("click ReferralController.SendReferralCodeButtonClick");
			s.Do("click MessageControllerInstance.HideButtonClick");
			s.Do("click ReferralController.ShowInputReferralCodePanelButtonClick");
			// Sending again, whatever the input holds, is refused once a code has been used, and
			// the credits show a single redemption.
			s.Do("click ReferralController.SendReferralCodeButtonClick");
			Assert.Contains("Error: You have already used a referral code.", s.Do("screen"));
			Assert.Equal(10000, (int)s.Account.Me["CurrencyIngame"]);
			// Reloading main_menu and waiting shows that the Referred status was saved and the
			// input button stays hidden.
			s.Do("click SceneLoaderController.CallSceneLoader main_menu");   // the next visit of the menu
			s.Do("wait 2");
			Assert.Equal("Referred", PlayerPrefs.GetString("ReferralStatus"));
			Assert.False(ReferralController.current.referralCodeInputPanelButton.activeSelf);
		}
	}
}

using System.IO;
using System.Linq;
using PlayerStandIn;
using UnityEngine;
using Xunit;

// The boot jobs, run from the start through the player and the game server stand-in.
public class BootTests
{
	[Fact]
	public void ANewGuestSignsUpAndTapToStartOpensThePrologue()
	{
		using (Session s = Session.NewDevice())
		{
			Assert.Equal("preload", s.Scene);   // the asset check found nothing to download
			// Allows five seconds between the server's clock and the synced client time.
			Assert.Equal(s.Server.Now, GameState.serverTimeStamp, 5.0);   // the clock was synced
			Assert.True(((System.Collections.Hashtable)GameState.configs["Ship"]).Count > 0);   // the configs were synced
			s.Do("click PreloadController.GuestLoginButtonClick");
			Assert.NotNull(GameState.me);
			Assert.Equal(1, GameState.me.tutorial);
			// The guest's server login is expected to be the device token behind a four-character
			// prefix, which Substring(4) drops.
			Assert.Equal(PlayerPrefs.GetString("DeviceToken"), s.Server.PlayerByToken(GameState.token).Login.Substring(4));
			s.Do("click PreloadController.StartButtonClick");
			Assert.Equal("prologue", s.Scene);
		}
	}

	[Fact]
	public void AReturningPlayerIsSignedInWithItsStateAndReachesTheMainMenu()
	{
		using (Session s = Session.Returning())
		{
			Assert.Equal("main_menu", s.Scene);
			Assert.Equal(s.Account.Token, GameState.token);
			Assert.Equal((string)s.Account.Me["Name"], GameState.me.name);
			Assert.Equal(s.Account.Data["Ships"].Count(), GameState.me.ships.Count);
			Assert.Equal(s.Account.Data["Inventories"].Count(), GameState.me.inventory.Count);
			// The first sign-in counts as day 1.
			Assert.Equal(1, GameState.me.dailyLoginCnt);

			// Signing in again the next day (UTC) is day 2 of the daily login, and its reward (200 mineral) is credited.
			int mineral = GameState.me.mineral;
			// Moves the server a day ahead. The new player reuses the same prefs, so it signs in
			// to the same account.
			s.Server.ClockShift = 86400;
			s.Player = GamePlayer.Start(s.Server.Address, s.Prefs);
			s.Do("wait 3");
			s.Do("click PreloadController.StartButtonClick");
			// Waits for the main menu, with 10 as the limit.
			EngineLoop.RunUntil(() => s.Scene == "main_menu", 10);
			Assert.Equal(2, GameState.me.dailyLoginCnt);
			Assert.Contains("mineralText: " + string.Format("{0:n0}", mineral + 200), s.Do("screen"));
			Assert.Equal(mineral + 200, (int)s.Account.Me["Mineral"]);
		}
	}

	[Fact]
	public void TheSoundToggleOnTheFirstScreenMutesAndRestoresBothVolumes()
	{
		// No server address and a fresh temporary prefs file: the sound toggle is on the first
		// screen and needs neither.
		GamePlayer p = GamePlayer.Start(null, Path.GetTempFileName());
		try
		{
			p.Execute("click PreloadSoundToggleButton.OnClick");
			Assert.Equal(0f, AudioManager.current.bgm_volume);
			Assert.Equal(0f, AudioManager.current.sfx_volume);
			p.Execute("click PreloadSoundToggleButton.OnClick");
			// A second press is expected to restore the volumes 0.3 and 1.
			Assert.Equal(0.3f, AudioManager.current.bgm_volume);
			Assert.Equal(1f, AudioManager.current.sfx_volume);
		}
		finally { p.Stop(); }
	}

	[Fact]
	public void TheGameClockTicksOnceASecondAfterTheSync()
	{
		using (Session s = Session.NewDevice())
		{
			double synced = GameState.serverTimeStamp;
			s.Do("wait 10");
			// Ten seconds of waiting should move the clock by ten, within one second.
			Assert.Equal(synced + 10, GameState.serverTimeStamp, 1.0);
		}
	}

	[Fact]
	public void AServerVersionAboveThePackageAsksForTheDownloadAndStops()
	{
		using (Session s = Session.NewDevice(dir =>
		{
			string f = Path.Combine(dir, "properties.json");
			// Raises the server's Android version from 188 to 189. Boot is expected to stop at the
			// download prompt, before the configs are synced, so Ship stays null.
			File.WriteAllText(f, File.ReadAllText(f).Replace("\"version_android\",\"PropertyValue\":188", "\"version_android\",\"PropertyValue\":189"));
		}))
		{
			Assert.Equal(189, GameState.version);
			Assert.Contains("New Version Available", s.Do("screen"));
			Assert.Null(GameState.configs["Ship"]);
		}
	}

	[Fact]
	public void FuelRegeneratesWhenTheCountdownEnds()
	{
		using (Session s = Session.Returning(a => a.Me["Energy"] = 10))
		{
			// The regeneration start is set 290 seconds back on both server and client. The clock
			// shift and the wait carry it past the countdown, and exactly one unit of fuel is
			// expected back on both sides.
			s.Account.Me["RegenStarted"] = s.Server.Now - 290;
			GameState.me.regenStarted = s.Server.Now - 290;
			s.Server.ClockShift = 20;
			s.Do("wait 15");
			Assert.Equal(11, GameState.me.energy);
			Assert.Equal(11, (int)s.Account.Me["Energy"]);
		}
	}

	[Fact]
	public void TheLoadingScreenShowsATipBetweenScenes()
	{
		using (Session s = Session.Returning())
		{
			string tips = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Data", "tips.json"));
			SceneLoaderInstance loader = EngineLoop.AllGameObjects.Select(g => g.GetComponent<SceneLoaderInstance>()).First(c => c != null);
			// The loader shows either a picture tip, checked by its EN language object, or a text
			// tip drawn from tips.json.
			if (loader.customTipsContainerPanel.activeSelf)   // the picture tip, in the player's language
				Assert.Contains(loader.customTipsContainerPanel.GetComponentInChildren<CustomTipPanel>(true).langObj, o => o.name == "EN" && o.activeSelf);
			else
				Assert.Contains(loader.tipsText.text, tips);
		}
	}

	[Fact]
	public void AnErrorReplyShowsItsMessageInADialogThatCloses()
	{
		using (Session s = Session.NewDevice())
		{
			// HasError gives null for this error reply, whose msg appears in a dialog after a
			// frame. It gives a non-null value for a reply with no error field.
			Assert.Null(BgServer.HasError("{\"error\":1,\"msg\":\"Fleet not found\"}"));
			s.Do("wait 1");
			Assert.Contains("Fleet not found", s.Do("screen"));
			s.Do("key Escape");
			Assert.DoesNotContain("Fleet not found", s.Do("screen"));
			Assert.NotNull(BgServer.HasError("{\"Status\":1}"));
		}
	}

	[Fact]
	public void PortalAndFacebookSignInEndWithNobodySignedInAndTheGuestLoginStillWorks()
	{
		using (Session s = Session.NewDevice())
		{
			// Neither sign-in leaves a token, and the guest login must still succeed after them.
			s.Do("click PreloadController.FacebookLoginButtonClick");
			s.Do("click PreloadController.CalbeviaLoginButtonClick");
			Assert.True(string.IsNullOrEmpty(GameState.token));
			s.Do("click PreloadController.GuestLoginButtonClick");
			Assert.False(string.IsNullOrEmpty(GameState.token));
		}
	}
}

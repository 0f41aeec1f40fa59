using System.Linq;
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
			s.Do("click PreloadController.GuestLoginButtonClick");
			Assert.NotNull(GameState.me);
			Assert.Equal(1, GameState.me.tutorial);
			Assert.NotNull(s.Server.PlayerByToken(GameState.token));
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
		}
	}
}

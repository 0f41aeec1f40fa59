/*
 * Drives buying fuel, premium currency packs and storage slots through typed commands on returning
 * players whose accounts are set up first. Each purchase is checked on the client's GameState, the
 * account rows and the labels on screen. When the premium balance falls short, the path leads to
 * the IAP store, and the store credits a pack only when a purchase is reported as paid.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The shop jobs, run from the start through the player and the game server stand-in.
public class ShopTests
{
	[Fact]
	public void FuelIsBoughtWithPremiumCurrencyAndTooLittleLeadsToTheBuyMorePath()
	{
		// 90 premium covers one 50-fuel purchase but not a second.
		using (Session s = Session.Returning(a => a.Me["CurrencyPremium"] = 90))
		{
			int fuel = GameState.me.energy;
			s.Do("click MainMenuController.FuelBarClick");
			Assert.True(ShopPopupController.isActive);
			s.Do("click ShopItemPanel@fuelTabPanel.OnPointerClick null");
			Assert.Contains("Purchase 50 Fuel with 50 Unobtainium?", s.Do("screen"));
			Assert.Equal(90, GameState.me.unobtanium);   // nothing changes before the server's reply
			s.Do("press yesButton");
			// The server's reply moves 50 premium into 50 fuel, and the account row and the
			// resources label agree.
			Assert.Equal(40, GameState.me.unobtanium);
			Assert.Equal(fuel + 50, GameState.me.energy);
			Assert.Equal(40, (int)s.Account.Me["CurrencyPremium"]);
			Assert.Equal(fuel + 50, (int)s.Account.Me["Energy"]);
			Assert.Contains("ResourcesPanel/unobtainiumText: 40", s.Do("screen"));

			s.Do("click MessageControllerInstance.HideButtonClick");
			s.Do("click ShopItemPanel@fuelTabPanel.OnPointerClick null");   // 50 again, with 40 left
			s.Do("press yesButton");
			// With only 40 premium, yes opens the IAP store instead of charging, and the balance
			// is unchanged.
			Assert.True(IAPManager.isActive);
			Assert.Equal(40, GameState.me.unobtanium);
		}
	}

	[Fact]
	public void TheStoreShowsItsPacksEveryPurchaseEndsUnpaidAndOnlyAPaidOneIsCredited()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click ResourcesPanel.ShowPurchasePanel");
			Assert.True(IAPManager.isActive);
			Assert.Contains("550 UNOBTAINIUM", s.Do("screen").ToUpperInvariant());
			int premium = GameState.me.unobtanium;
			s.Do("click IAPManagerInstance.BuyConsumable unobtainium_550");
			// Purchasing is unavailable, so the purchase fails and nothing is credited.
			Assert.Contains("Purchase failed: PurchasingUnavailable", s.Do("screen"));
			Assert.Equal(premium, GameState.me.unobtanium);
			// Player.Execute is called directly here because Session.Do throws on output that
			// starts with "no public".
			Assert.StartsWith("no public", s.Player.Execute("click UnityPurchasing.StandInReportPaid unobtainium_550"));   // a typed command pays nothing
			Assert.Equal(premium, GameState.me.unobtanium);

			// Reporting a paid purchase from code returns Complete; the wait lets the credit
			// arrive, and the label shows it with thousands separators.
			Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.StandInReportPaid("unobtainium_550"));
			s.Do("wait 2");
			Assert.Equal(premium + 550, GameState.me.unobtanium);
			Assert.Equal(550, GameState.me.currencyPremiumPurchased);
			Assert.Contains("unobtainiumText: " + string.Format("{0:n0}", premium + 550), s.Do("screen"));
		}
	}

	[Fact]
	public void CrewStorageIsExpandedByOneLevelForFiftyPremium()
	{
		using (Session s = Session.Returning(a => a.Me["CurrencyPremium"] = 120))
		{
			s.Do("click StorageController.OpenStoragePanel Crew");
			s.Do("press crewInventoryScrollContainer/Expand Storage Button");
			s.Do("press yesButton");
			// One expansion raises the crew storage level by 1 for 50 premium and adds 5 slots,
			// giving a capacity of 25.
			Assert.Equal(1, GameState.me.crewsInventoryLevel);
			Assert.Equal(70, GameState.me.unobtanium);
			Assert.Equal(1, (int)s.Account.Me["CrewsInventoryLevel"]);
			Assert.Equal(70, (int)s.Account.Me["CurrencyPremium"]);
			Assert.Contains("Slots expanded by 5.", s.Do("screen"));
			Assert.Contains(" / 25", s.Do("screen"));
		}
	}

	[Fact]
	public void StorageIsNotExpandedPastTwoHundredSlotsNorWithoutFiftyPremium()
	{
		using (Session s = Session.Returning(a => { a.Me["CrewsInventoryLevel"] = 36; a.Me["CurrencyPremium"] = 40; }))   // 200 crew slots
		{
			// Calls the submit directly, without the menu: crew storage is refused at its slot
			// limit.
			UtilityShopController.current.ExpandSlotSubmit(StorageController.StorageType.Crew);
			Assert.Contains("You have reached the storage slot limit.", s.Do("screen"));
			UtilityShopController.current.ExpandSlotSubmit(StorageController.StorageType.Parts);   // parts storage has its own limit
			// Parts storage at level 0 is refused because 40 premium is under the 50 it costs, and
			// the account keeps its level and balance.
			Assert.Contains("You have insufficient unobtainium.", s.Do("screen"));
			Assert.Equal(0, (int)s.Account.Me["PartsInventoryLevel"]);
			Assert.Equal(40, (int)s.Account.Me["CurrencyPremium"]);
		}
	}
}

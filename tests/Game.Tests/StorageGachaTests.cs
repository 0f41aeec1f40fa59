using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The storage, base research and gacha jobs, run from the start through the player and the server stand-in.
public class StorageGachaTests
{
	/// <summary>
	/// Returns only the active icons that have an inventory bound, so the length equals the items
	/// the open panel lists. With no using System, Object here is UnityEngine.Object.
	/// </summary>
	static EquipmentNewGUIIcon[] ListedIcons()
	{
		return Object.FindObjectsOfType<EquipmentNewGUIIcon>().Where(i => i.gameObject.activeInHierarchy && i.inventory != null).ToArray();
	}

	/// <summary>
	/// Opens the storage sub menu first, then the panel for the given type, "Parts" or "Crew".
	/// </summary>
	static void OpenStorage(Session s, string type)
	{
		s.Do("click MainMenuController.ShowSubMenu StorageController Storage");
		s.Do("click StorageController.OpenStoragePanel " + type);
	}

	[Fact]
	public void StorageListsTheUnequippedPartsAndTheCrewReserves()
	{
		using (Session s = Session.Returning())
		{
			OpenStorage(s, "Parts");
			// Parts are item types 1 to 4 with status 1, since status 2 marks equipped parts. The
			// 4 found here give the "4 / 20" slot text.
			int parts = GameState.me.inventory.Values.Count(i => i.itemType >= 1 && i.itemType <= 4 && i.status == 1);
			Assert.Equal(4, parts);
			Assert.Equal(parts, ListedIcons().Length);
			Assert.All(ListedIcons(), i => Assert.InRange(i.inventory.itemType, 1, 4));
			Assert.Contains("storageSlotsText: 4 / 20", s.Do("screen"));

			OpenStorage(s, "Crew");
			// Crew are item type 5, and the two in reserve give "2 / 20".
			Assert.Equal(2, ListedIcons().Length);
			Assert.All(ListedIcons(), i => Assert.Equal(5, i.inventory.itemType));
			string screen = s.Do("screen");
			Assert.Contains("headerText: CREW_RESERVES", screen);
			Assert.Contains("storageSlotsText: 2 / 20", screen);
		}
	}

	[Fact]
	public void SellingPartsRemovesThemAndPaysTheirPriceWhileEquippedOnesAreNotOffered()
	{
		using (Session s = Session.Returning())
		{
			OpenStorage(s, "Parts");
			Assert.DoesNotContain(ListedIcons(), i => i.inventory.status == 2);   // equipped parts cannot be chosen
			EquipmentNewGUIIcon[] chosen = ListedIcons().Where(i => i.inventory.itemId == 158).ToArray();   // two rarity-1 blasters
			// Selects each icon as a tap would. Two chosen out of a limit of 10 gives "2 / 10".
			foreach (EquipmentNewGUIIcon icon in chosen) icon.OnPointerClick(null);
			Assert.Contains("sellQuantityText: 2 / 10", s.Do("screen"));
			s.Do("click StorageController.SellButtonClick");
			Assert.Contains("SELL_A_B_FOR_C_CREDITS", s.Do("screen"));
			s.Do("press yesButton");

			// From 5,000 credits, as the upgrade test's 5,000 - 2,000 = 3,000 shows, two blasters
			// sold for 100 each give 5,200.
			Assert.Equal(5200, GameState.me.credits);
			Assert.Equal(5200, (int)s.Account.Me["CurrencyIngame"]);
			foreach (EquipmentNewGUIIcon icon in chosen)
			{
				// Each sold part must be gone from both the client's inventory and the server's
				// Inventories array.
				Assert.False(GameState.me.inventory.ContainsKey(icon.inventoryId));
				Assert.DoesNotContain(s.Account.Data["Inventories"], i => (long)i["Id"] == icon.inventoryId);
			}
			Assert.Equal(2, ListedIcons().Length);
			Assert.Contains("creditsText: 5,200", s.Do("screen"));
		}
	}

	[Fact]
	public void TheResearchPanelShowsTheBaseLevelsAndCapacities()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click MainMenuController.ShowSubMenu StorageController Storage");
			s.Do("click StorageController.OpenResearchPanelButtonClick");
			string screen = s.Do("screen");
			// At level 0 the capacity text reads current + increase = next; every resource gains
			// half again, e.g. 10,000 + 5,000 = 15,000.
			Assert.Contains("upgradeCreditsTitleLevelText: LEVEL_TITLE_CASE 0", screen);
			Assert.Contains("upgradeCreditsCostValueText: 2,000", screen);
			Assert.Contains("upgradeCreditsCapacityText: 100,000 + 50,000 = 150,000", screen);
			Assert.Contains("upgradeMineralCapacityText: 10,000 + 5,000 = 15,000", screen);
			Assert.Contains("upgradeGasCapacityText: 5,000 + 2,500 = 7,500", screen);
		}
	}

	[Fact]
	public void UpgradingCreditStorageRaisesTheCapacityAndPaysTheCostUntilCreditsRunShort()
	{
		using (Session s = Session.Returning())
		{
			// Opens the research panel directly, without going through the sub menu.
			s.Do("click StorageController.OpenResearchPanel");
			s.Do("click StorageController.UpgradeCreditsCapacityButtonClick");
			s.Do("press yesButton");
			// The first upgrade costs 2,000 (5,000 - 2,000 = 3,000) and raises capacity to the
			// 150,000 the panel showed.
			Assert.Equal(150000, GameState.me.creditsCapacity);
			Assert.Equal(3000, GameState.me.credits);
			Assert.Equal(150000, (int)s.Account.Me["CurrencyIngameCapacity"]);
			Assert.Equal(3000, (int)s.Account.Me["CurrencyIngame"]);
			string screen = s.Do("screen");
			Assert.Contains("Credit Capacity increased to 150,000", screen);
			Assert.Contains("upgradeCreditsTitleLevelText: LEVEL_TITLE_CASE 1", screen);

			s.Do("click StorageController.UpgradeCreditsCapacityButtonClick");   // level 2 costs 4,000
			// 4,000 is more than the 3,000 left, so the upgrade is refused and neither side
			// changes.
			Assert.Contains("INSUFFICIENT Credits", s.Do("screen"));
			Assert.Equal(3000, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(150000, GameState.me.creditsCapacity);
		}
	}

	[Fact]
	public void TheGachaShopShowsPricesTicketsAndStorageCounts()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click MainMenuController.ShowSubMenu GachaController Shops");
			string screen = s.Do("screen");
			Assert.Contains("buyCrewPanel1CostText: 300", screen);
			Assert.Contains("buyCrewPanel3CostText: 5,000", screen);
			Assert.Contains("buyItemPanel3CostText: 2,000", screen);
			// These amounts count the crate tickets held; the item ticket, 296, drops from 2 to 1
			// when a standard crate is opened.
			Assert.Contains("buyCrewPanel3AmountText: YOU_HAVE 1", screen);
			Assert.Contains("buyItemPanel3AmountText: YOU_HAVE 2", screen);
			Assert.Contains("crewReservesText: 2 / 20", screen);
			Assert.Contains("itemStorageText: 4 / 20", screen);
		}
	}

	[Fact]
	public void OpeningAStandardCrateUsesATicketAndCreditsAndAddsAPartFromItsPool()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click MainMenuController.ShowSubMenu GachaController Shops");
			// The ids held before opening let the single new item be found; Single fails if the
			// crate added none or more than one.
			long[] before = GameState.me.inventory.Keys.ToArray();
			s.Do("click GachaController.OpenGacha Item Item_Standard_Crate 1");
			Assert.Contains("IT_WILL_COST_X", s.Do("screen"));
			s.Do("press yesButton");

			PlayerInventory got = GameState.me.inventory.Values.Single(i => !before.Contains(i.id));
			// Reads the gacha table from the data folder beside the test binaries; crate 296's
			// Pool lists the item ids it may give.
			JToken crate = JArray.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "gacha.json"))).First(g => (int)g["Id"] == 296);
			Assert.Contains(got.itemId, crate["Pool"].Select(p => (int)p));
			Assert.Contains(s.Account.Data["Inventories"], i => (long)i["Id"] == got.id);
			Assert.Equal(3000, GameState.me.credits);
			Assert.Equal(3000, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(1, GameState.me.GetItemAmount(296));
			Assert.Equal(1, s.Account.Data["Inventories"].Count(i => (int)i["ItemId"] == 296));
			Assert.True(GachaController.current.gachaResultPanel.activeSelf);
			Assert.Contains("gachaResultNameLabel: " + got.item.name, s.Do("screen"));
			// The result panel shows the first stat at the rarity's maximum level, not at the
			// item's own level.
			Assert.Equal(got.GetStats(Rarity.GetMaxLevel(got.rarity)).Values.First(), GachaController.current.stat1ValueText.text);   // at its level cap
		}
	}

	[Fact]
	public void HiringEliteCrewSpendsPremiumCurrencyAndTooLittleOpensThePurchasePath()
	{
		// With 400 premium currency, one elite hire costing 300 leaves 100. A second hire then
		// falls short, so confirming opens the purchase path and the balance stays at 100.
		using (Session s = Session.Returning(a => a.Me["CurrencyPremium"] = 400))
		{
			s.Do("click MainMenuController.ShowSubMenu GachaController Shops");
			long[] before = GameState.me.inventory.Keys.ToArray();
			s.Do("click GachaController.OpenGacha Crew Crew_Elite_Buy 1");
			Assert.Equal(100, GameState.me.unobtanium);
			Assert.Equal(100, (int)s.Account.Me["CurrencyPremium"]);
			// The hire raises the crew in reserve from 2 to 3.
			Assert.Equal(3, GameState.me.inventory.Values.Count(i => i.itemType == 5 && i.status == 1));
			Assert.True(GachaController.current.crewGachaAvatarSpriteHolder.gameObject.activeSelf);
			PlayerInventory hired = GameState.me.inventory.Values.Single(i => !before.Contains(i.id));
			Assert.Equal(hired.GetStats(Rarity.GetMaxLevel(hired.rarity))["HP"], GachaController.current.stat1ValueText.text);   // at the crew's level cap

			s.Do("key Escape");   // continue: the result closes
			Assert.False(GachaController.current.gachaResultPanel.activeSelf);
			s.Do("click GachaController.OpenGacha Crew Crew_Elite_Buy 1");
			Assert.Contains("YOU_DO_NOT_HAVE_ENOUGH_X", s.Do("screen"));
			s.Do("press yesButton");
			Assert.True(IAPManager.isActive);
			Assert.Equal(100, (int)s.Account.Me["CurrencyPremium"]);
		}
	}

	[Fact]
	public void ContinuingTheCrewResultThenLeavingReturnsToTheMainMenu()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click MainMenuController.ShowSubMenu GachaController Shops");
			s.Do("click GachaController.OpenGacha Crew Crew_Regular 1");
			s.Do("press yesButton");
			// Continuing closes the result and returns to the buy panel; HideMainPanel then closes
			// the sub menu and shows the main menu.
			s.Do("click GachaController.GachaResultsContinue");
			Assert.False(GachaController.current.gachaResultPanel.activeSelf);
			Assert.True(GachaController.current.buyPanel.activeSelf);
			s.Do("click GachaController.HideMainPanel");
			Assert.False(MainMenuController.current.subMenuPanel.activeSelf);
			Assert.True(MainMenuController.current.mainMenuPanel.activeSelf);
		}
	}
}

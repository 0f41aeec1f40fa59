using System;
using System.Linq;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The hangar jobs, run from the start through the player and the game server stand-in.
public class HangarTests
{
	/// <summary>A returning player who took the main menu's Fleet button into the hangar (its one listed ship is the
	/// Raider, player ship "Raider").</summary>
	internal static Session Hangar(Action<Account> setup = null)
	{
		// The setup action is handed to Session.Returning; tests use it to add ships, items or
		// currency to the Account.
		Session s = Session.Returning(setup);
		// Checked right after the click, so a Fleet button that leads anywhere else fails here
		// rather than later in the test.
		s.Do("click MainMenuController.ShowSubMenu null Fleet");
		Assert.Equal("fleet_manage", s.Scene);
		return s;
	}

	/// <summary>The inventory id of the player's first item of that config id, on a ship or in storage.</summary>
	internal static long Inv(int itemId, bool onShip)
	{
		// A match needs status STATUS_EQUIPED when onShip is true, and any other status when it is
		// false. First throws when nothing matches, so a missing item fails the test here. The
		// result depends on the current client status, which is why callers read ids before the
		// clicks that change it.
		return GameState.me.inventory.Values.First(i => i.itemId == itemId && (i.status == PlayerInventory.STATUS_EQUIPED) == onShip).id;
	}

	/// <summary>
	/// This is the PlayerShip id, not the config id 20, and it is read from GameState.me on every
	/// use.
	/// </summary>
	internal static long Raider { get { return GameState.me.ships.Values.First(p => p.ship.id == 20).id; } }

	/// <summary>
	/// FirstOrDefault gives null when no row has that Id, as happens once a row has been removed
	/// from its list.
	/// </summary>
	internal static JObject Row(Session s, string list, long id) { return s.Account.Data[list].Children<JObject>().FirstOrDefault(o => (long)o["Id"] == id); }

	/// <summary>Puts the Rail Gun from storage into the Raider's second weapon slot (not saved yet); its inventory id.</summary>
	static long EquipTheRailGunInWeaponSlot2(Session s)
	{
		// Read while the Rail Gun is still unequipped. The slot then opens its inventory, and the
		// icon for that id is clicked in it.
		long railGun = Inv(76, false);
		s.Do("click EquipmentIconEquippedHolder@equipContainers1.OnPointerClick null");
		s.Do("click EquipmentNewGUIIcon@inventoryId=" + railGun + ".OnPointerClick null");
		return railGun;
	}

	/// <summary>
	/// Adds a bare level-1 ship row with no items; the caller picks an Id that the Account does not
	/// already use.
	/// </summary>
	static void AddShip(Account a, long id, int shipId)
	{
		((JArray)a.Data["Ships"]).Add(new JObject { { "Id", id }, { "ShipId", shipId }, { "SkinId", 0 }, { "Xp", 0 }, { "Level", 1 }, { "Status", 1 } });
	}

	[Fact]
	public void EnteringTheHangarListsTheOwnedShipsWithStatsThreatAndEquippedSlots()
	{
		using (Session s = Hangar())
		{
			EquipmentController ec = EquipmentController.current;
			string screen = s.Do("screen");
			Assert.Contains("shipNameText: Raider", screen);
			Assert.Contains("shipTypeText: Corvette Lv. 1 / 50", screen);
			// The expected text adds five times the item-level multiplier to the helper's value,
			// then rounds with Mathf.RoundToInt to match the whole number on screen.
			Assert.Contains("shipThreatText: Threat Level: " + Mathf.RoundToInt(Utils.CalculateHangarShipThreatLevel(GameState.me.ships[Raider], null) + 5 * Constants.THREAT_LEVEL_ITEM_LEVEL_MULTIPLIER), screen);
			Assert.Contains("icon0/levelText: 1", screen);   // the Vanguard is not for sale, so only the Raider is listed
			Assert.DoesNotContain("icon1", screen);
			// Vertex 4 of the stats polygon carries HP, scaled by ShipStatsHexUtil.GetHP from the
			// ship's base HP.
			Assert.Equal(ShipStatsHexUtil.GetHP(GameState.me.ships[Raider].ship.baseHp), ec.statsPolygon.VerticesDistances[4]);
			// Weapon 1, armor, shield, engine and crew 1 hold the Raider's five items; weapons 2-3 and crew 2 are empty.
			bool[] filled = ec.equipContainers.Select(c => c.GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.gameObject.activeSelf).ToArray();
			// Container order, as these tests use it: 0–2 weapons, 3 armor, 4 shield, 5 engine,
			// 6–7 crew.
			Assert.Equal(new[] { true, false, false, true, true, true, true, false }, filled);
			// Slot 0 shows the fitted weapon of config id 3.
			Assert.Equal(Inv(3, true), ec.equipContainers[0].GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.equipmentItem.inventory.id);
		}
	}

	[Fact]
	public void SelectingAnotherOwnedShipShowsItsStatsWithItsItems()
	{
		using (Session s = Hangar(a =>
		{
			AddShip(a, 9001, 1);   // a Stinger, listed first (cheaper), carrying a Composite Plating
			JObject plate = a.Data["Inventories"].Children<JObject>().First(i => (int)i["ItemId"] == 10);
			// Status 2 in an Account row is the equipped state; the save test checks it alongside
			// STATUS_EQUIPED.
			plate["Status"] = 2; plate["ShipId"] = 9001; plate["ItemOrder"] = 1;
		}))
		{
			// With no click yet, the first listed ship is the selected one.
			Assert.Equal(9001, EquipmentController.current.selectedPlayerShipId);   // the first ship of the list
			s.Do("click HangarShipIcon@shipIndex=1.OnPointerClick null");
			Assert.Equal(Raider, EquipmentController.current.selectedPlayerShipId);
			Assert.Contains("shipNameText: Raider", s.Do("screen"));
			s.Do("click HangarShipIcon@shipIndex=0.OnPointerClick null");
			// Inv(10, true) finds the plating only because the setup marked its row as fitted.
			float plateHp = GameState.me.inventory[Inv(10, true)].GetStatsVal()["HP"];
			float hp = 900 + 40 + plateHp;   // Stinger: BaseHp + level 1 · LevelHp, and the plating
			Assert.Contains("shipNameText: Stinger", s.Do("screen"));
			// For example, a plating of 120 HP gives 940 + 120 = 1060, which {0:n0} formats as
			// "1,060 (+120)" in the current culture.
			Assert.Equal(string.Format("{0:n0}", hp) + " (+" + string.Format("{0:n0}", plateHp) + ")", EquipmentController.current.hpText.text);
		}
	}

	[Fact]
	public void ASlotOpensItsInventoryWhichSortsAndCloses()
	{
		using (Session s = Hangar())
		{
			EquipmentController ec = EquipmentController.current;
			s.Do("click EquipmentIconEquippedHolder@equipContainers0.OnPointerClick null");
			// Alpha 1 means the panel is shown; alpha 0 (checked below) means it is hidden.
			Assert.Equal(1f, ec.inventoryPanelCanvasGroup.alpha);
			Assert.Equal("Weapon", ec.inventoryHeaderText.text);
			// A Func, so each call reads the icons again, including after the sort.
			Func<PlayerInventory[]> listed = () => ec.iconsScrollPanel.GetComponentsInChildren<EquipmentNewGUIIcon>().Select(i => i.inventory).ToArray();
			// The slot's own weapon and the three in storage (a Rail Gun and two Light Blasters).
			Assert.Equal(new[] { 3, 76, 158, 158 }, listed().Select(i => i.itemId).OrderBy(i => i));
			s.Do("click SortButton@sortRarityButton.OnClick");
			Assert.Equal(76, listed()[0].itemId);   // the one of rarity 2 first
			s.Do("click EquipmentController.CloseInventoryPanelButtonClick");
			Assert.Equal(0f, ec.inventoryPanelCanvasGroup.alpha);
			Assert.True(ec.equipmentPanel.activeSelf);
		}
	}

	[Fact]
	public void EquippingAndUnequippingIsSavedWhenLeavingWithBack()
	{
		using (Session s = Hangar())
		{
			// All three ids are read before any click, while their client statuses still match the
			// onShip filter.
			long railGun = EquipTheRailGunInWeaponSlot2(s), oldCrew = Inv(705, true), newCrew = Inv(14, false);
			s.Do("click EquipmentIconEquippedHolder@equipContainers6.OnPointerClick null");   // crew slot 1
			s.Do("click EquipmentNewGUIIcon@inventoryId=" + oldCrew + ".OnPointerClick null");
			s.Do("click EquipmentNewGUIIcon@inventoryId=" + newCrew + ".OnPointerClick null");
			// The client keeps shipId 0 for the Rail Gun until the save.
			Assert.Equal(0, GameState.me.inventory[railGun].shipId);   // nothing is kept before the save
			s.Do("click EquipmentController.BackToMainMenuButtonClick");
			Assert.Equal("main_menu", s.Scene);
			foreach (long id in new[] { railGun, newCrew })
			{
				PlayerInventory i = GameState.me.inventory[id];
				// Object arrays are compared element by element with Equals, and a boxed int never
				// equals a boxed long, so each expected value takes the type of its actual value
				// (hence the long casts). ItemOrder is 2 for the Rail Gun in weapon slot 2 and 1
				// for the crew in crew slot 1.
				Assert.Equal(new object[] { PlayerInventory.STATUS_EQUIPED, Raider, i.itemId == 76 ? 2 : 1 }, new object[] { i.status, i.shipId, i.itemOrder });
				Assert.Equal(new object[] { 2, Raider, (long)i.itemOrder }, new object[] { (int)Row(s, "Inventories", id)["Status"], (long)Row(s, "Inventories", id)["ShipId"], (long)Row(s, "Inventories", id)["ItemOrder"] });
			}
			// The crew taken off is free, with shipId 0, in both stores.
			Assert.Equal(new object[] { PlayerInventory.STATUS_FREE, 0L }, new object[] { GameState.me.inventory[oldCrew].status, GameState.me.inventory[oldCrew].shipId });
			Assert.Equal(0L, (long)Row(s, "Inventories", oldCrew)["ShipId"]);
			// Five items were fitted. The Rail Gun adds one, and the crew swap takes one off and
			// puts one on: 5 + 1 − 1 + 1 = 6.
			Assert.Equal(6, s.Account.Data["Inventories"].Count(i => (long)i["ShipId"] == Raider));
		}
	}

	[Fact]
	public void EscapeSavesTheLayoutAsBackDoes()
	{
		using (Session s = Hangar())
		{
			long railGun = EquipTheRailGunInWeaponSlot2(s);
			// The first Escape only closes the inventory that the equip left open; the second one
			// leaves and saves.
			s.Do("key Escape");   // closes the inventory
			s.Do("key Escape");
			Assert.Equal("main_menu", s.Scene);
			// Status 2 in the Account shows that the save went through.
			Assert.Equal(2, (int)Row(s, "Inventories", railGun)["Status"]);
		}
	}

	[Fact]
	public void ARefusedSaveKeepsTheChangesSoTheNextBackSavesThem()
	{
		using (Session s = Hangar())
		{
			long railGun = EquipTheRailGunInWeaponSlot2(s);
			// The server refuses the first save: the Rail Gun's row is away from the account until it is put back.
			JObject row = Row(s, "Inventories", railGun);
			// Remove detaches the JObject from the list, but row still holds it. The same object
			// can therefore be added back and its Status read after the retry.
			row.Remove();
			s.Do("click EquipmentController.BackToMainMenuButtonClick");
			// The refusal is shown as a message, and the scene stays fleet_manage.
			Assert.Contains("Item not found", s.Do("screen"));
			((JArray)s.Account.Data["Inventories"]).Add(row);
			s.Do("click MessageControllerInstance.HideButtonClick");
			// Once the message is hidden, the retry sends the pending layout again, now with the
			// row present.
			s.Do("click EquipmentController.BackToMainMenuButtonClick");
			Assert.Equal("main_menu", s.Scene);
			Assert.Equal(2, (int)row["Status"]);
		}
	}

	[Fact]
	public void TheHangarShowsCrewAndItemDetails()
	{
		using (Session s = Hangar())
		{
			EquipmentController ec = EquipmentController.current;
			// Crew slot 1 opens the crew details; slot 3 below, the armor, opens the item details.
			s.Do("click EquipmentIconEquippedHolder@equipContainers6.OnPointerClick null");
			Assert.True(ec.crewDetailsPanel.activeSelf);
			Assert.Equal("Nova Reyes", ec.crewDetailsHeaderText.text);
			Assert.Equal("1/20", ec.crewDetailsLevelText.text);
			Assert.Contains("HP: ", ec.crewDetailsStatsText.text);
			Assert.Equal("POWER UP", ec.inventoryPanelPowerUpButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
			s.Do("click EquipmentIconEquippedHolder@equipContainers3.OnPointerClick null");
			Assert.True(ec.itemDetailsPanel.activeSelf);
			Assert.Equal("Ablative Plating", ec.itemDetailsHeaderText.text);
			Assert.Contains("HP: ", ec.itemDetailsStatsText.text);
			// The long press on the fitted plating's icon opens the DetailsController view, which
			// the screen dump then shows.
			s.Do("click EquipmentNewGUIIcon@inventoryId=" + Inv(11, true) + ".ShowItemDetailsButtonLongPress");
			Assert.True(DetailsController.isActive);
			Assert.Contains("Ablative Plating", s.Do("screen"));
		}
	}

	[Fact]
	public void ACrewMemberBecomesTheProfilePictureAndTheShipTheFlagship()
	{
		using (Session s = Hangar())
		{
			s.Do("click EquipmentIconEquippedHolder@equipContainers6.OnPointerClick null");
			s.Do("click SetAsLeaderButton.ButtonClick");
			// Profile takes the crew's config id 705, not its inventory id.
			Assert.Equal(705, GameState.me.profile);
			Assert.Equal(705, (int)s.Account.Me["Profile"]);
			Assert.Equal("PROFILE IMAGE", EquipmentController.current.inventoryPanelSetAsLeaderButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
			s.Do("click EquipmentController.CloseInventoryPanelButtonClick");
			s.Do("click EquipmentController.UpdateFlagship");
			// Flagship likewise stores the ship's config id 20, not the PlayerShip id.
			Assert.Equal(20, GameState.me.flagship);
			Assert.Equal(20, (int)s.Account.Me["Flagship"]);
			Assert.True(EquipmentController.current.currentFlagshipButton.activeSelf);
			Assert.False(EquipmentController.current.setFlagshipButton.gameObject.activeSelf);
		}
	}

	[Fact]
	public void AShipStyleIsBoughtAndAppliedAndOneBeyondTheCreditsOffersToBuyMore()
	{
		// 2,000 minerals pay for the 1,500 style and leave the 500 checked below.
		using (Session s = Hangar(a => a.Me["Mineral"] = 2000))
		{
			EquipmentController ec = EquipmentController.current;
			// The label counts skinList keys from position 2, since Default is position 1; a key
			// at index 0 shows as "Style: 2/3".
			int[] styles = GameState.me.ships[Raider].ship.skinList.Keys.ToArray();
			s.Do("click EquipmentController.ShowShipSkinPanelButtonClick");
			Assert.Equal("Style: 1/3 : Default", ec.shipSkinNumberText.text);
			while (ec.displayedShipSkin.id != 3) s.Do("click EquipmentController.SelectNextShipSkinButtonClick");
			Assert.Equal("Style: " + (Array.IndexOf(styles, 3) + 2) + "/3 : Nightfall Raider", ec.shipSkinNumberText.text);
			Assert.Equal("1,500", ec.shipSkinCostMineralText.text);
			s.Do("click EquipmentController.UnlockShipSkinButtonClick");
			s.Do("press yesButton");
			Assert.Equal(500, GameState.me.mineral);
			Assert.Equal(500, (int)s.Account.Me["Mineral"]);
			// Single also proves that exactly one style was bought.
			Assert.Equal(3, GameState.me.shipSkins.Values.Single().skinId);
			s.Do("click EquipmentController.UseShipSkinButtonClick");
			Assert.Equal(3, GameState.me.ships[Raider].skinId);
			Assert.Equal(3, (int)Row(s, "Ships", Raider)["SkinId"]);
			Assert.Equal("In Use", ec.shipSkinCostText.text);

			while (ec.displayedShipSkin.id != 4) s.Do("click EquipmentController.SelectNextShipSkinButtonClick");
			s.Do("click EquipmentController.UnlockShipSkinButtonClick");   // 8,000 credits of 5,000
			Assert.Contains("button MessageCanvas/yesButton", s.Do("screen"));   // "not enough credits, buy more now?"
			// Static flags on ShopPopupController record the failed purchase and, after yes, the
			// open shop.
			Assert.True(ShopPopupController.didPlayerAttemptPurchaseWithInsufficientCredits);
			s.Do("press yesButton");
			Assert.True(ShopPopupController.isActive);
			// No second style row exists and credits stay 5,000, so nothing was charged.
			Assert.Single(s.Account.Data["ShipSkins"]);
			Assert.Equal(5000, GameState.me.credits);
		}
	}

	[Fact]
	public void TheShipyardSellsANewShipToTheHangar()
	{
		using (Session s = Hangar())
		{
			s.Do("click ShipyardController.ShowButtonClick");
			// Icons are addressed by their index in ShipyardController.current.ships, found with
			// FindIndex because that list has its own order.
			s.Do("click ShipyardShipIcon@shipIndex=" + ShipyardController.current.ships.FindIndex(y => y.ship.id == 20) + ".OnPointerClick null");
			Assert.Equal("Owned", ShipyardController.current.shipPriceText.text);   // the Raider the player has
			int stinger = ShipyardController.current.ships.FindIndex(y => y.ship.id == 1);
			s.Do("click ShipyardShipIcon@shipIndex=" + stinger + ".OnPointerClick null");
			Assert.Equal("1,000", ShipyardController.current.shipPriceText.text);
			s.Do("click ShipyardController.UnlockShipButtonClick");
			s.Do("press yesButton");
			PlayerShip bought = GameState.me.ships.Values.Single(p => p.ship.id == 1);
			// 5,000 − 1,000 = 4,000 credits, the same in the client and in the Account.
			Assert.Equal(4000, GameState.me.credits);
			Assert.Equal(4000, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(1, (int)Row(s, "Ships", bought.id)["ShipId"]);
			Assert.Equal("Owned", ShipyardController.current.shipPriceText.text);
			s.Do("click ShipyardController.HideButtonClick");
			// After the purchase, icon 1 of the hangar list is the new ship, as the
			// selectedPlayerShipId check confirms.
			s.Do("click HangarShipIcon@shipIndex=1.OnPointerClick null");
			Assert.Equal(bought.id, EquipmentController.current.selectedPlayerShipId);
			Assert.Contains("shipNameText: Stinger", s.Do("screen"));
			// It came with its starting parts (the ship table's Items): weapon 1, armor, shield and engine are fitted.
			bool[] filled = EquipmentController.current.equipContainers.Select(c => c.GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.gameObject.activeSelf).ToArray();
			Assert.Equal(new[] { true, false, false, true, true, true, false, false }, filled);
			// Four Account rows are fitted to the new ship, one for each filled slot.
			Assert.Equal(4, s.Account.Data["Inventories"].Count(i => (long)i["ShipId"] == bought.id && (int)i["Status"] == 2));
		}
	}

	[Fact]
	public void TheShipyardRefusesAShipBeyondTheCreditsOrBehindAPremiumUnlock()
	{
		// 500 credits is below the Stinger's 1,000.
		using (Session s = Hangar(a => a.Me["CurrencyIngame"] = 500))
		{
			s.Do("click ShipyardController.ShowButtonClick");
			foreach (int ship in new[] { 1, 7 })   // the Stinger costs 1,000 credits; the Tempest has a premium unlock price
			{
				s.Do("click ShipyardShipIcon@shipIndex=" + ShipyardController.current.ships.FindIndex(y => y.ship.id == ship) + ".OnPointerClick null");
				s.Do("click ShipyardController.UnlockShipButtonClick");
				// Each attempt's message is hidden before the next ship is picked.
				Assert.Contains(ship == 1 ? "button MessageCanvas/yesButton" : "ErrorCode(11)", s.Do("screen"));   // "buy more credits?"
				s.Do("click MessageControllerInstance.HideButtonClick");
			}
			// Neither store gained a ship; both still hold the two the account started with.
			Assert.Equal(2, s.Account.Data["Ships"].Count());
			Assert.Equal(2, GameState.me.ships.Count);
		}
	}

	[Fact]
	public void TheHangarHandsOnToThePowerUpScreenAndBackToTheMainMenu()
	{
		using (Session s = Hangar())
		{
			s.Do("click OpenPowerupPanelClick@upgradeShipButton.ButtonClick");
			Assert.True(PowerupController.current.powerupPanel.activeSelf);
			// The power-up screen opens on the selected ship, matched by PlayerShip id.
			Assert.Equal(Raider, PowerupController.current.selectedEnhanceObject.id);
			s.Do("click PowerupController.ClosePowerupPanelButtonClick");
			Assert.False(PowerupController.current.powerupPanel.activeSelf);
			Assert.True(EquipmentController.current.equipmentPanel.activeSelf);
			// Escape on the equipment panel leaves the hangar the way Back does.
			s.Do("key Escape");
			Assert.Equal("main_menu", s.Scene);
		}
	}

	[Fact]
	public void ACrewMemberTwiceOnAShipIsBlockedAndALoadoutOverThePowerIsNotSaved()
	{
		using (Session s = Hangar(a =>
		{
			JObject crew = a.Data["Inventories"].Children<JObject>().First(i => (int)i["ItemId"] == 14);
			// Turning the stored crew of config 14 into 705 gives a free copy of the crew fitted
			// in slot 1.
			crew["ItemId"] = 705;   // a second Nova Reyes in storage
		}))
		{
			EquipmentController ec = EquipmentController.current;
			s.Do("click EquipmentIconEquippedHolder@equipContainers7.OnPointerClick null");   // crew slot 2
			long twin = GameState.me.inventory.Values.First(i => i.itemId == 705 && i.status == PlayerInventory.STATUS_FREE).id;
			// The icon is already marked crewLimited before any click.
			Assert.True(ec.iconsScrollPanel.GetComponentsInChildren<EquipmentNewGUIIcon>().Single(i => i.inventoryId == twin).crewLimited);
			// Do's output and the screen dump are joined, so the text is found in either one.
			Assert.Contains("You cannot assign a copy of the same crew", s.Do("click EquipmentNewGUIIcon@inventoryId=" + twin + ".OnPointerClick null") + s.Do("screen"));
			s.Do("click MessageControllerInstance.HideButtonClick");

			// Two more weapons (the Rail Gun draws 11 power) without the engine's +26 capacity: 27 used of 21.
			s.Do("click EquipmentIconEquippedHolder@equipContainers1.OnPointerClick null");
			s.Do("click EquipmentNewGUIIcon@inventoryId=" + Inv(76, false) + ".OnPointerClick null");
			s.Do("click EquipmentIconEquippedHolder@equipContainers2.OnPointerClick null");
			// A Light Blaster (config 158) goes into weapon slot 3.
			s.Do("click EquipmentNewGUIIcon@inventoryId=" + Inv(158, false) + ".OnPointerClick null");
			s.Do("click EquipmentIconEquippedHolder@equipContainers5.OnPointerClick null");
			// Picking the engine slot's fitted engine leaves the slot empty, which drops the
			// engine's +26 capacity.
			s.Do("click EquipmentNewGUIIcon@inventoryId=" + Inv(9, true) + ".OnPointerClick null");
			// The text reads used / capacity (+bonus).
			Assert.Equal("27 / 21 (+0)", ec.powerText.text);
			s.Do("click EquipmentController.BackToMainMenuButtonClick");
			Assert.True(MessageControllerNew.isActive);
			// Inv(9, true) still finds the engine as fitted on the client, and its Account row
			// keeps Status 2.
			Assert.Equal(2, (int)Row(s, "Inventories", Inv(9, true))["Status"]);   // nothing was sent
			// The refused loadout keeps the player in the hangar.
			Assert.Equal("fleet_manage", s.Scene);
		}
	}
}

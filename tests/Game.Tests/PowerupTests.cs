/*
 * Drives the power-up screen through typed player commands, opening it from the hangar for a ship,
 * a part or a crew member, picking sacrifices and submitting. The helpers here open the screen,
 * pick an icon and read which inventory ids are listed, and the tests compare that list with the
 * player's free items. After a submit, each test checks that the client's GameState and the stored
 * Inventories, Ships or account rows agree. Each test starts a fresh hangar session, and the using
 * block disposes of it.
 */
using System;
using System.Linq;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The power-up jobs, run from the hangar through the player and the game server stand-in.
public class PowerupTests
{
	/// <summary>
	/// Reads PowerupController.current on every access, so asserts see whichever controller the
	/// scene holds at that moment, not one captured earlier.
	/// </summary>
	static PowerupController PC { get { return PowerupController.current; } }

	/// <summary>The power-up screen for what the hangar's slot (an equipContainers index) holds.</summary>
	static void OpenFromSlot(Session s, int slot)
	{
		// Session.Do throws when the command fails or the game logs an exception, so this helper
		// also checks that both clicks ran. The slot click must come first, because it brings up
		// the inventory panel that carries the power-up button.
		s.Do("click EquipmentIconEquippedHolder@equipContainers" + slot + ".OnPointerClick null");
		s.Do("click OpenPowerupPanelClick@inventoryPanelPowerUpButton.ButtonClick");
		Assert.True(PC.powerupPanel.activeSelf);
	}

	/// <summary>
	/// Returns the ids in the holder's child order, which is the order on screen; the sorting test
	/// relies on this, and the other tests sort before comparing.
	/// </summary>
	static long[] Listed()
	{
		return PC.inventoryPanelItemsHolder.GetComponentsInChildren<PowerupInventoryItemIcon>().Select(i => i.inventoryId).ToArray();
	}

	/// <summary>
	/// Addresses the icon whose inventoryId field equals the given id, so it picks one item even
	/// when several show the same part.
	/// </summary>
	static void Pick(Session s, long inventoryId) { s.Do("click PowerupInventoryItemIcon@inventoryId=" + inventoryId + ".OnPointerClick null"); }

	/// <summary>
	/// Sorted ascending so it can be compared with Listed().OrderBy regardless of display order;
	/// only STATUS_FREE items count, so equipped ones are left out of the expected list.
	/// </summary>
	static long[] InStorage(params int[] types)
	{
		return GameState.me.inventory.Values.Where(i => types.Contains(i.itemType) && i.status == PlayerInventory.STATUS_FREE).Select(i => i.id).OrderBy(i => i).ToArray();
	}

	[Fact]
	public void ThePowerUpScreenOpensForAShipAPartAndACrewMember()
	{
		using (Session s = HangarTests.Hangar())
		{
			// A ship is opened from the hangar's upgrade button rather than from an equipment
			// slot.
			s.Do("click OpenPowerupPanelClick@upgradeShipButton.ButtonClick");
			Assert.Equal(HangarTests.Raider, PC.selectedEnhanceObject.id);
			Assert.Equal("Raider", PC.itemNameLabel.text);
			Assert.Equal(InStorage(1, 2, 3, 4), Listed().OrderBy(i => i));   // the parts in storage feed it
			s.Do("click PowerupController.ClosePowerupPanelButtonClick");

			OpenFromSlot(s, 0);
			// Putting both values in one object array lets a single failure report the mode and
			// the id together.
			Assert.Equal(new object[] { PowerupController.EnhanceType.Item, HangarTests.Inv(3, true) }, new object[] { PC.enhanceType, PC.selectedEnhanceObject.id });
			Assert.Equal("Autocannon", PC.itemNameLabel.text);
			Assert.Contains("Accuracy: ", PC.itemStatsLabel.text);   // a stat shown as a percentage
			Assert.Equal("POWER UP", PC.enhanceButtonText.text);
			s.Do("click PowerupController.ClosePowerupPanelButtonClick");

			// Slot 6 holds a crew member, and for crew only type 5 items are offered as
			// sacrifices.
			OpenFromSlot(s, 6);
			Assert.Equal(new object[] { PowerupController.EnhanceType.Crew, HangarTests.Inv(705, true) }, new object[] { PC.enhanceType, PC.selectedEnhanceObject.id });
			Assert.Equal(InStorage(5), Listed().OrderBy(i => i));
			Assert.Contains("HP: ", PC.itemStatsLabel.text);
		}
	}

	[Fact]
	public void PickingAndUnpickingSacrificesPreviewsTheXpLevelAndFee()
	{
		using (Session s = HangarTests.Hangar())
		{
			OpenFromSlot(s, 0);
			long blaster = HangarTests.Inv(158, false), railGun = HangarTests.Inv(76, false);
			Pick(s, blaster);   // rarity 1, level 1: 500·0.25 = 125 XP
			Assert.Equal("\n+ 125\n", PC.itemBuffedStatsLabel.text.Substring(0, 7));
			Assert.Equal("30", PC.itemCreditsFeeLabel.text);   // round(1^1.5·10 + 20·1²) a sacrifice
			Pick(s, railGun);   // rarity 2: 2000·1.1·0.25 = 550 XP, to 675: level 2
			Assert.StartsWith("+ 1\n+ 675\n", PC.itemBuffedStatsLabel.text);
			Assert.Equal("60", PC.itemCreditsFeeLabel.text);
			// Picks fill the selected holder's children in order, so the second pick lands in
			// Item2.
			Assert.Equal(railGun, PC.selectedComponentsHolder.transform.Find("Item2").GetComponent<SelectPowerupIngredientsClick>().item.inventoryId);
			Assert.True(PC.enhanceButton.gameObject.activeSelf);
			s.Do("click SelectPowerupIngredientsClick@Item1.OnPointerClick null");   // takes the Light Blaster out
			// Only the Rail Gun is left selected.
			Assert.Equal(new[] { railGun }, PC.selectedIngredients.Keys);
			// The preview is recomputed from what remains, not reduced step by step: 550 XP alone,
			// with the fee back to one sacrifice's 30.
			Assert.StartsWith("+ 1\n+ 550\n", PC.itemBuffedStatsLabel.text);
			Assert.Equal("30", PC.itemCreditsFeeLabel.text);
		}
	}

	[Fact]
	public void PoweringUpAPartRaisesItsXpAndLevelUsesUpTheSacrificesAndTakesTheFee()
	{
		using (Session s = HangarTests.Hangar())
		{
			OpenFromSlot(s, 0);
			// The target's id is read before the submit, and the part keeps that id after it.
			long target = PC.selectedEnhanceObject.id, blaster = HangarTests.Inv(158, false), railGun = HangarTests.Inv(76, false);
			Pick(s, blaster);
			Pick(s, railGun);
			s.Do("click PowerupController.TriggerEnhanceSubmit");
			PlayerInventory part = GameState.me.inventory[target];
			Assert.Equal(new[] { 675, 2 }, new[] { part.xp, part.level });
			// The part's new XP and level must also be in its stored row, not only in the client's
			// state.
			Assert.Equal(new[] { 675, 2 }, new[] { (int)HangarTests.Row(s, "Inventories", target)["Xp"], (int)HangarTests.Row(s, "Inventories", target)["Level"] });
			// The sacrifices are used up and leave the client's inventory; the Rail Gun's row is
			// gone as well.
			Assert.False(GameState.me.inventory.ContainsKey(blaster) || GameState.me.inventory.ContainsKey(railGun));
			Assert.Null(HangarTests.Row(s, "Inventories", railGun));
			// The 60 credits previewed for two sacrifices are taken, and the account row matches
			// the client's balance.
			Assert.Equal(4940, GameState.me.credits);
			Assert.Equal(4940, (int)s.Account.Me["CurrencyIngame"]);
			Assert.True(PC.resultsPanel.activeSelf);
			// Closing the results returns to the main power-up panel and leaves the screen open
			// for another round.
			s.Do("click PowerupController.ClosePowerupResultButtonClick");
			Assert.False(PC.resultsPanel.activeSelf);
			Assert.True(PC.powerupMainPanel.activeSelf);
		}
	}

	[Fact]
	public void AShipIsUpgradedBySacrificingParts()
	{
		using (Session s = HangarTests.Hangar())
		{
			s.Do("click OpenPowerupPanelClick@upgradeShipButton.ButtonClick");
			long blaster = HangarTests.Inv(158, false), plating = HangarTests.Inv(10, false);
			Pick(s, blaster);
			Pick(s, plating);
			Assert.Equal("200", PC.itemCreditsFeeLabel.text);   // level 1 · 2 parts · 100
			s.Do("click PowerupController.TriggerEnhanceSubmit");
			PlayerShip raider = GameState.me.ships[HangarTests.Raider];
			// Ship XP from these two sacrifices also reaches 675 and level 2.
			Assert.Equal(new[] { 675, 2 }, new[] { raider.xp, raider.level });
			Assert.Equal(2, (int)HangarTests.Row(s, "Ships", raider.id)["Level"]);
			// The 200-credit ship fee previewed above is taken on both sides.
			Assert.Equal(4800, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(4800, GameState.me.credits);
			Assert.Null(HangarTests.Row(s, "Inventories", plating));
		}
	}

	[Fact]
	public void APartAtItsLevelCapEvolvesToTheNextRarityWithAMaterial()
	{
		// The setup edits the account before the game starts: the Raider's weapon becomes item 158
		// at level 20 with 39900 XP, and item 9100 of type 7 is added as a free material.
		using (Session s = HangarTests.Hangar(a =>
		{
			JObject gun = a.Data["Inventories"].Children<JObject>().First(i => (int)i["ItemId"] == 3);   // the Raider's weapon
			gun["ItemId"] = 158; gun["Level"] = 20; gun["Xp"] = 39900;
			((JArray)a.Data["Inventories"]).Add(new JObject { { "Id", 9100 }, { "ItemId", 702 }, { "ItemType", 7 }, { "ItemRarity", 2 }, { "Level", 1 }, { "Xp", 0 }, { "Status", 1 }, { "ItemOrder", 0 }, { "ShipId", 0 } });
		}))
		{
			s.Do("click EquipmentIconEquippedHolder@equipContainers0.OnPointerClick null");
			// A part at its level cap offers AUGMENT instead of POWER UP.
			Assert.Equal("AUGMENT", EquipmentController.current.inventoryPanelPowerUpButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
			s.Do("click OpenPowerupPanelClick@inventoryPanelPowerUpButton.ButtonClick");
			long target = PC.selectedEnhanceObject.id;
			Assert.Equal(PowerupController.EnhanceMode.Evolve, PC.enhanceMode);
			Assert.Equal(new[] { 9100L }, Listed());   // the one Refined Alloy (set 701, rarity 2)
			Pick(s, 9100);
			Assert.Equal(new[] { "1,600", "40" }, new[] { PC.itemCreditsFeeLabel.text, PC.itemMineralFeeLabel.text });   // (1+1)³·200, ·5
			s.Do("click PowerupController.TriggerEnhanceSubmit");
			PlayerInventory part = GameState.me.inventory[target];
			// Evolving raises the rarity and resets level and XP to 1 and 0.
			Assert.Equal(new[] { 2, 1, 0 }, new[] { part.rarity, part.level, part.xp });
			JObject row = HangarTests.Row(s, "Inventories", target);
			Assert.Equal(new[] { 2, 1, 0 }, new[] { (int)row["ItemRarity"], (int)row["Level"], (int)row["Xp"] });
			Assert.Null(HangarTests.Row(s, "Inventories", 9100));
			Assert.False(GameState.me.inventory.ContainsKey(9100));
			// Both previewed fees are taken, 1,600 credits and 40 mineral.
			Assert.Equal(new[] { 3400, 260 }, new[] { GameState.me.credits, GameState.me.mineral });
			Assert.Equal(new[] { 3400, 260 }, new[] { (int)s.Account.Me["CurrencyIngame"], (int)s.Account.Me["Mineral"] });
			Assert.Equal(PowerupController.EnhanceMode.Upgrade, PC.enhanceMode);   // on to powering it up
		}
	}

	[Fact]
	public void ThePowerUpListSortsShowsDetailsOnALongPressAndIsLeft()
	{
		using (Session s = HangarTests.Hangar())
		{
			OpenFromSlot(s, 0);
			// Sorting by rarity puts the highest rarity first: Item0 has rarity 2, and the last
			// listed item has rarity 1.
			s.Do("click PowerupController.SortInventoryByRarityButtonClick");
			PowerupInventoryItemIcon first = PC.inventoryPanelItemsHolder.transform.Find("Item0").GetComponent<PowerupInventoryItemIcon>();
			Assert.Equal(2, GameState.me.inventory[first.inventoryId].rarity);
			Assert.Equal(1, GameState.me.inventory[Listed().Last()].rarity);
			// A long press shows details without picking the item.
			s.Do("click PowerupInventoryItemIcon@inventoryId=" + HangarTests.Inv(76, false) + ".ShowItemDetailsButtonLongPress");
			Assert.True(DetailsController.isActive);
			Assert.Contains("Rail Gun", s.Do("screen"));
			s.Do("click DetailsControllerInstance.HideButtonClick");
			Assert.False(DetailsController.isActive);
			s.Do("click PowerupController.ClosePowerupPanelButtonClick");
			Assert.False(PC.powerupPanel.activeSelf);
			Assert.Equal(1f, EquipmentController.current.inventoryPanelCanvasGroup.alpha);   // back on the slot's inventory
		}
	}

	[Fact]
	public void APowerUpBeyondTheCreditsOrPastTheLevelCapIsNotOffered()
	{
		using (Session s = HangarTests.Hangar(a =>
		{
			// 20 credits are less than the 848 fee this pick costs.
			a.Me["CurrencyIngame"] = 20;
			JObject gun = a.Data["Inventories"].Children<JObject>().First(i => (int)i["ItemId"] == 3);
			gun["Level"] = 19; gun["Xp"] = 39800;   // 100 XP short of the rarity's cap, level 20
		}))
		{
			OpenFromSlot(s, 0);
			Pick(s, HangarTests.Inv(158, false));
			Assert.Equal("848", PC.itemCreditsFeeLabel.text);   // round(19^1.5·10 + 20)
			// When credits fall short, the fee is shown in red and the power-up button is hidden.
			Assert.Equal(Color.red, PC.itemCreditsFeeLabel.color);
			Assert.False(PC.enhanceButton.gameObject.activeSelf);
			// The first pick already reaches the cap, so the second one is refused with a message
			// and only one ingredient stays selected.
			Pick(s, HangarTests.Inv(76, false));
			Assert.Contains("No additional powerup needed.", s.Do("screen"));
			Assert.Single(PC.selectedIngredients);
		}
	}
}

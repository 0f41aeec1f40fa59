using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The achievement, objective, collection and item-details jobs, run from the start through the player and
// the game server stand-in.
public class AchievementTests
{
	/// <summary>
	/// Returns the account's achievement record with this AchievementId; First throws if the
	/// account has none. The tests use it to set Progress before signing in.
	/// </summary>
	static JObject Achievement(GameServerStandIn.Account a, int achievementId)
	{
		return a.Data["Achievements"].Children<JObject>().First(x => (int)x["AchievementId"] == achievementId);
	}

	[Fact]
	public void TheObjectivesScreenShowsTheDailyBountyAndTheMissionsAndGoesToSortie()
	{
		// The DailyTasks record is dated today in UTC, so its DailyPVP count of 2 is expected to
		// show as the bounty's progress.
		using (Session s = Session.Returning(a => a.Data["DailyTasks"] = new JObject { { "Day", DateTime.UtcNow.ToString("yyyy-MM-dd") }, { "DailyPVP", 2 } }))
		{
			s.Do("click ObjectivesController.ShowButtonClick");
			Assert.Contains("progressText: PROGRESS: 2 / 3", s.Do("screen"));
			s.Do("click ObjectivesController.ShowTab Missions");
			// Takes the first stage whose fleet has ships; the Missions tab is expected to list it
			// by its translated name.
			PlayerStage stage = GameState.me.stages.Values.First(p => p.stage.fleet.list.Count > 0);
			Assert.Contains("nameText: " + stage.stage.translatedName(), s.Do("screen"));
			s.Do("click ObjectivesController.GotoSortieButtonClick");
			Assert.Equal("explore_combined", s.Scene);
		}
	}

	[Fact]
	public void TheAchievementsAreShownByTab()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click AchievementSystemController.ShowButtonClick");
			// The client is expected to hold one achievement for each record on the server.
			Assert.Equal(s.Account.Data["Achievements"].Count(), GameState.me.achievements.Count);
			string screen = s.Do("screen");
			Assert.Contains("dailyTab/", screen);
			Assert.Contains("achievementTitleLabel: Daily Patrol", screen);
			Assert.Contains("Defeat enemy ships (0 / 5)", screen);
			// Fleet Builder belongs to the LongTerm tab, so the Daily tab must not show it.
			Assert.DoesNotContain("Fleet Builder", screen);
			s.Do("click AchievementSystemController.ShowTab LongTerm");
			screen = s.Do("screen");
			Assert.DoesNotContain("dailyTab/", screen);
			Assert.Contains("achievementTitleLabel: Fleet Builder", screen);
		}
	}

	/// <summary>
	/// Reads the table's JSON file as an array, appends the row and writes the file back. The file
	/// must already exist and hold an array, or the parse throws.
	/// </summary>
	static void AddRow(string data, string table, JObject row)
	{
		string file = System.IO.Path.Combine(data, table + ".json");
		JArray rows = JArray.Parse(System.IO.File.ReadAllText(file));
		rows.Add(row);
		System.IO.File.WriteAllText(file, rows.ToString());
	}

	// Opening the panel again redraws its rows, a social one too, each once.
	[Fact]
	public void ReopeningThePanelShowsEachRowOnce()
	{
		// Adds social achievement 168 to the account, with matching rows in the achievement and
		// achievementrequirement tables, so the Social tab has a row to draw.
		using (Session s = Session.Returning(
			a => ((JArray)a.Data["Achievements"]).Add(new JObject { { "Id", 9168 }, { "AchievementId", 168 }, { "RewardClaimed", false }, { "Progress", 0 } }),
			d =>
			{
				AddRow(d, "achievement", new JObject { { "Id", 168 }, { "Title", "Share a Victory" }, { "Description", "" }, { "Achtype", "SOCIAL" }, { "RewardParam", "1:100" }, { "Ordering", 0 } });
				AddRow(d, "achievementrequirement", new JObject { { "Id", 99 }, { "AchievementId", 168 }, { "RequirementDescription", "Share a battle" }, { "RequirementType", "SHARE" }, { "RequirementParam", "" }, { "RequirementCount", "1" } });
			}))
		{
			// Two open-and-close rounds come before the final open, so the panel is drawn three
			// times in all.
			for (int i = 0; i < 2; i++)
			{
				s.Do("click AchievementSystemController.ShowButtonClick");
				s.Do("click AchievementSystemController.HideButtonClick");
			}
			s.Do("click AchievementSystemController.ShowButtonClick");
			// Assert.Single fails if a row left over from an earlier draw is still present beside
			// the new one.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementItemPanel>(), p => p.achievementId == 10);
			s.Do("click AchievementSystemController.ShowTab LongTerm");
			Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementItemPanel>(), p => p.achievementId == 20);
			s.Do("click AchievementSystemController.ShowTab Social");
			Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementItemPanel>(), p => p.achievementId == 168);
		}
	}

	[Fact]
	public void AClaimedRewardLandsInTheHeaderAndCannotBeClaimedTwice()
	{
		using (Session s = Session.Returning(a => Achievement(a, 10)["Progress"] = 5))   // Daily Patrol: 500 credits
		{
			int credits = GameState.me.credits;
			s.Do("click AchievementSystemController.ShowButtonClick");
			AchievementItemPanel row = UnityEngine.Object.FindObjectsOfType<AchievementItemPanel>().First(p => p.achievementId == 10);
			Assert.True(row.claimBtn.interactable);
			// The claim handler is called on the panel itself; the two-second wait lets the
			// server's reply come back.
			row.ClaimAchievementRewardButtonClick();
			s.Do("wait 2");
			Assert.Equal(credits + 500, GameState.me.credits);
			// The credit must also land in the server account, not only in the client's balance.
			Assert.Equal(credits + 500, (int)s.Account.Me["CurrencyIngame"]);
			Assert.True(GameState.me.achievements.Values.First(p => p.achievementId == 10).rewardClaimed);
			Assert.Contains("creditsText: " + string.Format("{0:n0}", credits + 500), s.Do("screen"));
			row = UnityEngine.Object.FindObjectsOfType<AchievementItemPanel>().First(p => p.achievementId == 10);
			Assert.False(row.claimBtn.interactable);
			Assert.Equal("COMPLETED", row.txtClaimButton.text);

			// A second claim goes through the controller, and both balances must stay at credits +
			// 500.
			s.Do("click AchievementSystemController.ClaimAchievementReward 10");   // the server refuses it
			Assert.Equal(credits + 500, GameState.me.credits);
			Assert.Equal(credits + 500, (int)s.Account.Me["CurrencyIngame"]);
		}
	}

	[Fact]
	public void WithoutThePlatformGameServiceItsButtonIsHiddenAndSignInFails()
	{
		using (Session s = Session.Returning())
		{
			Assert.False(UnityEngine.Object.FindObjectOfType<GoogleAchievementController>().GooglePlayButton.activeSelf);
			s.Do("click GoogleAchievementController.ShowGoogleAchievementsButtonClick");
			// The default of -1 tells an unset preference apart from the 0 that the failed sign-in
			// stores.
			Assert.Equal(0, PlayerPrefs.GetInt("google_play_service", -1));   // no automatic sign-in next time
		}
	}

	[Fact]
	public void TheCollectionShowsTheItemsObtainedEvenWhenSoldAndOpensTheirDetails()
	{
		using (Session s = Session.Returning())
		{
			// Counts the distinct item ids of types 1 to 4 before the sale. The collection title
			// expects this same count afterwards, so a sold part still counts as collected.
			int held = GameState.me.inventory.Values.Where(i => i.itemType >= 1 && i.itemType <= 4).Select(i => i.itemId).Distinct().Count();
			s.Do("click StorageController.OpenStoragePanel Parts");   // sell the only one of a part
			// Picks an unequipped part (shipId 0) whose item id appears only once, so that after
			// the sale none of that item is left in the inventory.
			EquipmentNewGUIIcon icon = UnityEngine.Object.FindObjectsOfType<EquipmentNewGUIIcon>().First(i => i.inventoryId > 0
				&& GameState.me.inventory[i.inventoryId].shipId == 0 && GameState.me.inventory.Values.Count(v => v.itemId == GameState.me.inventory[i.inventoryId].itemId) == 1);
			icon.ShowItemDetailsButtonLongPress();
			s.Do("wait 1");
			s.Do("click DetailsControllerInstance.SellButtonClick");
			s.Do("press yesButton");
			Assert.False(GameState.me.inventory.ContainsKey(icon.inventoryId));
			s.Do("click ObjectivesController.ShowButtonClick");
			s.Do("click CollectionsController.ShowTab Item");
			Assert.Contains("titleText: COLLECTED: " + held + " / ", s.Do("screen"));
			// Takes the first frame that has an itemUnlock. Its click is sent to the object by
			// name, and the item's details are expected to open.
			CollectionFrame frame = UnityEngine.Object.FindObjectsOfType<CollectionFrame>().First(f => f.itemUnlock != null);
			s.Do("click CollectionFrame@" + frame.name + ".OnPointerClick null");
			Assert.True(DetailsController.isActive);
			Assert.Contains("titleLabel: " + frame.item.translatedName(), s.Do("screen"));
		}
	}

	[Fact]
	public void AnItemSoldFromItsDetailsLeavesTheInventoryForTheServersPrice()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click StorageController.OpenStoragePanel Parts");
			EquipmentNewGUIIcon icon = UnityEngine.Object.FindObjectsOfType<EquipmentNewGUIIcon>().First(i => i.inventoryId > 0 && GameState.me.inventory[i.inventoryId].shipId == 0);
			long id = icon.inventoryId;
			// The price is read from GetSellPrice before the sale, and the server is expected to
			// credit exactly that amount.
			int credits = GameState.me.credits, price = GameState.me.inventory[id].GetSellPrice();
			icon.ShowItemDetailsButtonLongPress();
			s.Do("wait 1");
			Assert.Contains("sellButtonText: SELL", s.Do("screen"));
			s.Do("click DetailsControllerInstance.SellButtonClick");
			s.Do("press yesButton");
			Assert.False(GameState.me.inventory.ContainsKey(id));
			Assert.Equal(credits + price, GameState.me.credits);
			Assert.Equal(credits + price, (int)s.Account.Me["CurrencyIngame"]);
			// The item must also be gone from the server's inventory records.
			Assert.DoesNotContain(s.Account.Data["Inventories"], i => (long)i["Id"] == id);
		}
	}
}

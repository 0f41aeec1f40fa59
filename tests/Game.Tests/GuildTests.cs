using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The guild screen's jobs, run from the start through the player and the game server stand-in.
public class GuildTests
{
	/// <summary>
	/// Read fresh on each use, so it always follows whichever GuildController is current.
	/// </summary>
	static GuildController G { get { return GuildController.current; } }

	// Another player acting through the same endpoints the game posts to.
	static JObject Post(Session s, Account a, string path, params string[] fields)
	{
		// Every request carries the account's token; the remaining arguments are name and value
		// pairs.
		var form = new Dictionary<string, string> { { "token", a.Token } };
		// Pairs are read two at a time. A trailing name without a value is skipped, because i + 1
		// must stay inside the array. A repeated name keeps its last value.
		for (int i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
		// The call blocks on Result, so the server has applied the request before the test goes
		// on. The reply body must be a JSON object, or Parse throws.
		using (var http = new HttpClient())
			return JObject.Parse(http.PostAsync(s.Server.Address + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);
	}

	// A second player who leads a new guild of that name.
	static Account Founder(Session s, string guild, int infamy = 0)
	{
		Account a = Someone(s);
		// 50000 credits is exactly the creation cost that the Leader test checks.
		a.Me["CurrencyIngame"] = 50000;
		// Infamy is set before the guild exists. The rankings test shows that it counts toward
		// total infamy but not toward the current week.
		a.Me["PvpPoint"] = infamy;
		// A failed creation fails the test here, so no test goes on with a founder who leads
		// nothing.
		Assert.Equal("1", (string)Post(s, a, "guild/create", "name", guild)["Status"]);
		return a;
	}

	// A player of level 10 (guild_create_min_level; guild_join_min_level is 5).
	static Account Someone(Session s)
	{
		// A fresh GUID on each call keeps every extra account distinct, so one test can add
		// several players.
		Account a = s.Server.NewAccount("DEV:" + System.Guid.NewGuid().ToString("N"));
		a.Me["Level"] = 10;
		return a;
	}

	/// <summary>
	/// Reads the server's membership record. It throws if the account has no guild, so call it only
	/// after a create or a join.
	/// </summary>
	static int GuildId(Account a) { return (int)a.Data["GuildMember"]["GuildId"]; }

	/// <summary>
	/// Names come in the on-screen order of the list rows, which the ranking asserts depend on. An
	/// empty search shows as a single row reading NO_GUILD_FOUND.
	/// </summary>
	static string[] Rows() { return G.searchGuildPanelsHolder.GetComponentsInChildren<GuildSearchPanel>().Select(p => p.nameText.text).ToArray(); }

	static Session Leader()
	{
		// Level 12 clears the creation minimum of 10. The 60000 credits cover the 50000 cost and
		// leave the 10000 that the creation test checks.
		Session s = Session.Returning(a => { a.Me["Level"] = 12; a.Me["CurrencyIngame"] = 60000; });
		s.Do("click GuildController.ShowMainGuildPanelButtonClick");
		s.Do("click GuildController.ShowCreateGuildPanelButtonClick");
		s.Do("type GuildController.createGuildText Nova");
		// Unlike Founder, this goes through the client, so GameState.me and the own-guild view
		// reflect the new guild.
		s.Do("click GuildController.CreateGuildButtonClick");
		return s;
	}

	[Fact]
	public void OpeningTheScreenWithoutAGuildShowsTheSearchList()
	{
		using (Session s = Session.Returning())
		{
			// The founder is made before the screen opens, so the first list already holds the
			// guild, with one member out of 20.
			Founder(s, "Star Wolves");
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			Assert.True(GuildController.isActive);
			Assert.Equal(1f, G.searchGuildCanvasGroup.alpha);
			Assert.Equal(new[] { "Star Wolves" }, Rows());
			Assert.Contains("memberText: 1/20", s.Do("screen"));
			s.Do("click GuildController.CloseMainGuildPanelButtonClick");
			Assert.False(GuildController.isActive);
		}
	}

	[Fact]
	public void SearchingByNameListsTheMatchingGuilds()
	{
		using (Session s = Session.Returning())
		{
			Founder(s, "Star Wolves");
			Founder(s, "Iron Moon");
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			Assert.Equal(2, Rows().Length);
			// Matching ignores case: "moon" finds Iron Moon.
			s.Do("type GuildController.searchGuildText moon");
			s.Do("click GuildController.SearchGuildNameButtonClick");
			Assert.Equal(new[] { "Iron Moon" }, Rows());
			s.Do("type GuildController.searchGuildText comet");
			s.Do("click GuildController.SearchGuildNameButtonClick");
			Assert.Equal(new[] { "NO_GUILD_FOUND" }, Rows());
		}
	}

	[Fact]
	public void TheThreeRankingsOrderTheGuildsByInfamy()
	{
		using (Session s = Session.Returning())
		{
			Founder(s, "Star Wolves", 120);   // earned before the guild began: not this week's
			Account moon = Founder(s, "Iron Moon");
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			s.Do("click GuildController.RankingInfamyButtonClick");
			Assert.Equal(new[] { "Star Wolves", "Iron Moon" }, Rows());
			Assert.Contains("totalInfamyText: TOTAL_INFAMY: 120", s.Do("screen"));
			// Points earned after the guild exists count toward the current week. This puts Iron
			// Moon first, and its row shows rank 1.
			moon.Me["PvpPoint"] = 30;
			s.Do("click GuildController.RankingCurrentWeekPvpPointButtonClick");
			Assert.Equal(new[] { "Iron Moon", "Star Wolves" }, Rows());
			Assert.Equal("1", G.searchGuildPanelsHolder.GetComponentInChildren<GuildSearchPanel>().rankText.text);
			// Moving the server clock on by a week turns the current week into last week. The
			// last-week ranking then shows the same order and Iron Moon's 30.
			s.Server.ClockShift = 7 * 86400;
			s.Do("click GuildController.RankingLastWeekPvpPointButtonClick");
			Assert.Equal(new[] { "Iron Moon", "Star Wolves" }, Rows());
			Assert.Contains("INFAMY: 30", s.Do("screen"));
		}
	}

	[Fact]
	public void ViewingAnotherGuildShowsItsDetails()
	{
		// Level 6 is above the guild minimum of 1 set below, so the join button is enabled.
		using (Session s = Session.Returning(a => a.Me["Level"] = 6))
		{
			Account wolf = Founder(s, "Star Wolves");
			Post(s, wolf, "guild/update", "description", "Hunters of the rim", "min_player_level", "1");
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			s.Do("click GuildSearchPanel.ViewButtonClick");
			Assert.Equal(1f, G.otherGuildCanvasGroup.alpha);
			Assert.Equal("Hunters of the rim", G.otherGuildDescriptionText.text);
			Assert.Equal((string)wolf.Me["Name"], G.otherGuildLeaderText.text);
			Assert.True(G.joinGuildButton.interactable);
		}
	}

	// Creating ends on the own guild's view (guild/details with the player's membership).
	[Fact]
	public void CreatingAGuildCostsTheCreditsTheTableSetsAndShowsIt()
	{
		using (Session s = Leader())
		{
			Assert.Equal(50000, Guild.GUILD_CREATE_COST);   // "guild_create_cost" of the properties table
			Assert.Equal(10000, GameState.me.credits);
			Assert.Equal(10000, (int)s.Account.Me["CurrencyIngame"]);
			Assert.Equal(GuildId(s.Account), GameState.me.guildMember.guild_id);
			Assert.Equal(Guild.GUILD_MEMBER_RANK_LEADER, GameState.me.guildMember.rank);
			Assert.Equal("Nova", G.myGuildTitleText.text);
			Assert.Equal(GameState.me.name, G.myGuildLeaderText.text);
			Assert.True(G.myGuildUpdateMinMemberLevelButton.interactable);
			Assert.Contains("creditsText: 10,000", s.Do("screen"));
		}
	}

	[Fact]
	public void JoiningAGuildMakesThePlayerAMember()
	{
		using (Session s = Session.Returning(a => a.Me["Level"] = 6))
		{
			Account wolf = Founder(s, "Star Wolves");
			// A minimum of 5 is below the player's level 6, so the join goes through.
			Post(s, wolf, "guild/update", "description", "", "min_player_level", "5");
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			s.Do("click GuildSearchPanel.ViewButtonClick");
			s.Do("click GuildController.JoinGuildButtonClick");
			// Joining asks for confirmation; membership changes only after the yes press.
			s.Do("press yesButton");
			Assert.Equal(GuildId(wolf), GameState.me.guildMember.guild_id);
			Assert.Equal(Guild.GUILD_MEMBER_RANK_MEMBER, GameState.me.guildMember.rank);
			Assert.Equal(Guild.GUILD_MEMBER_RANK_MEMBER, (int)s.Account.Data["GuildMember"]["Rank"]);
			Assert.Equal("Star Wolves", G.myGuildTitleText.text);
		}
	}

	[Fact]
	public void LeavingAGuildReturnsToTheSearch()
	{
		using (Session s = Leader())
		{
			Account wolf = Someone(s);
			// A second member joins first. When the leader leaves, the guild passes to that
			// member, as the last assert checks.
			Post(s, wolf, "guild/join", "guild_id", GuildId(s.Account).ToString());
			s.Do("click GuildController.LeaveGuildButtonClick");
			s.Do("press yesButton");
			// On the client, guild_id 0 means no guild, which matches the null membership on the
			// server.
			Assert.Equal(0, GameState.me.guildMember.guild_id);
			Assert.Null(s.Account.Data["GuildMember"]);
			Assert.Equal(1f, G.searchGuildCanvasGroup.alpha);
			Assert.Equal(Guild.GUILD_MEMBER_RANK_LEADER, (int)wolf.Data["GuildMember"]["Rank"]);   // the guild passes on
		}
	}

	[Fact]
	public void TheLeaderListsMembersPromotesDemotesAndKicks()
	{
		using (Session s = Leader())
		{
			Account wolf = Someone(s);
			Post(s, wolf, "guild/join", "guild_id", GuildId(s.Account).ToString());
			s.Do("click GuildController.ShowMembersButtonClick");
			// Rows list the leader first, then the member who joined.
			GuildMemberPanel[] rows = G.membersPanelsHolder.GetComponentsInChildren<GuildMemberPanel>();
			Assert.Equal(new[] { GameState.me.name, (string)wolf.Me["Name"] }, rows.Select(r => r.nameText.text));
			GuildMemberPanel row = rows[1];
			// A plain member can be promoted or kicked, but not demoted.
			Assert.True(row.promoteButton.gameObject.activeSelf && row.kickButton.gameObject.activeSelf && !row.demoteButton.gameObject.activeSelf);
			Assert.False(rows[0].kickButton.gameObject.activeSelf);   // not on oneself
			row.PromoteButtonClick();
			// Promote and demote act on the row directly. The one-second wait lets the reply
			// arrive and the row redraw before its rank text and buttons are read.
			s.Do("wait 1");
			Assert.Equal(Guild.GUILD_MEMBER_RANK_OFFICER, (int)wolf.Data["GuildMember"]["Rank"]);
			Assert.Equal("GUILD_MEMBER_RANK2", row.rankText.text);
			Assert.True(row.demoteButton.gameObject.activeSelf);
			row.DemoteButtonClick();
			s.Do("wait 1");
			Assert.Equal(Guild.GUILD_MEMBER_RANK_MEMBER, (int)wolf.Data["GuildMember"]["Rank"]);
			// Kicking asks for confirmation; afterwards only the leader's row remains.
			row.KickButtonClick();
			s.Do("press yesButton");
			Assert.Null(wolf.Data["GuildMember"]);
			Assert.Single(G.membersPanelsHolder.GetComponentsInChildren<GuildMemberPanel>());
		}
	}

	[Fact]
	public void TheLeaderEditsTheDescriptionAndTheMinimumLevel()
	{
		using (Session s = Leader())
		{
			// The argument names the field to edit; the same input box and update button serve
			// both fields.
			s.Do("click GuildController.ShowMyGuildUpdatePanelButtonClick description");
			s.Do("type GuildController.myGuildUpdateInputText We fly at dawn");
			s.Do("click GuildController.UpdateGuildSettingsButtonClick");
			Assert.Equal("We fly at dawn", G.myGuildDescriptionText.text);
			s.Do("click GuildController.ShowMyGuildUpdatePanelButtonClick min_member_level");
			s.Do("type GuildController.myGuildUpdateInputText 15");
			s.Do("click GuildController.UpdateGuildSettingsButtonClick");
			Assert.Equal("15", G.myGuildMinPlayerLevelText.text);
			// Updating the minimum level must not clear the description set before it.
			Assert.Equal("We fly at dawn", G.myGuildDescriptionText.text);
		}
	}

	[Fact]
	public void TheRulesPanelStatesTheTableLimits()
	{
		using (Session s = Session.Returning())
		{
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			s.Do("click GuildController.ShowInformationPanelButtonClick");
			Assert.Equal(1f, G.guildInformationCanvasGroup.alpha);
			// The limits go in through the translations' {0} (no translation table here: the keys show).
			Assert.Contains("2) CREATING_GUILD_WILL_COST", G.txtGuildInformation.text);
			// The keys show here. 3 is the officer limit, since GUILD_MEMBER_RANK2 is the text
			// shown for a promoted member's rank.
			Assert.Contains("AT_MOST: 3 GUILD_MEMBER_RANK2", G.txtGuildInformation.text);
			s.Do("click GuildController.CloseInformationPanelButtonClick");
			Assert.Equal(0f, G.guildInformationCanvasGroup.alpha);
		}
	}

	[Fact]
	public void LevelsRanksAndLimitsAreEnforced()
	{
		// Level 9 is one below the creation minimum and the credits are enough, so only the level
		// can block the create.
		using (Session s = Session.Returning(a => { a.Me["Level"] = 9; a.Me["CurrencyIngame"] = 60000; }))
		{
			// Creating below guild_create_min_level is refused before any request.
			s.Do("click GuildController.ShowMainGuildPanelButtonClick");
			s.Do("type GuildController.createGuildText Nova");
			s.Do("click GuildController.CreateGuildButtonClick");
			Assert.Contains("AT_LEAST_LEVEL_CREATE_GUILD", s.Do("screen"));
			Assert.Equal(0, GameState.me.guildMember.guild_id);
			// Closes the refusal message before the join steps begin.
			s.Do("click MessageControllerInstance.HideButtonClick");
			// Joining a guild whose minimum level is above the player's is refused.
			Account wolf = Founder(s, "Star Wolves");
			// A minimum of 10 is above the player's 9, so the join is refused with a level
			// message.
			Post(s, wolf, "guild/update", "description", "", "min_player_level", "10");
			// Running the search again lists the guild founded after the screen opened, which
			// gives the view button a row to act on.
			s.Do("click GuildController.SearchGuildNameButtonClick");
			s.Do("click GuildSearchPanel.ViewButtonClick");
			s.Do("click GuildController.JoinGuildButtonClick");
			Assert.Contains("AT_LEAST_LEVEL_JOIN_THIS_GUILD", s.Do("screen"));
			Assert.Equal(0, GameState.me.guildMember.guild_id);
		}
		// Promoting an officer to leader (after a confirmation) makes the player an officer, who may not act on the leader.
		using (Session s = Leader())
		{
			Account wolf = Someone(s);
			Post(s, wolf, "guild/join", "guild_id", GuildId(s.Account).ToString());
			s.Do("click GuildController.ShowMembersButtonClick");
			GuildMemberPanel row = G.membersPanelsHolder.GetComponentsInChildren<GuildMemberPanel>()[1];
			row.PromoteButtonClick();
			s.Do("wait 1");
			// The first promote made the member an officer. Promoting an officer again hands over
			// the leadership and asks for confirmation.
			row.PromoteButtonClick();
			s.Do("press yesButton");
			Assert.Equal(Guild.GUILD_MEMBER_RANK_OFFICER, GameState.me.guildMember.rank);
			Assert.Equal(Guild.GUILD_MEMBER_RANK_LEADER, (int)wolf.Data["GuildMember"]["Rank"]);
			// The leader's row is found by user id rather than by its position.
			GuildMemberPanel leader = G.membersPanelsHolder.GetComponentsInChildren<GuildMemberPanel>().First(r => r.userId == (long)wolf.Me["Id"]);
			Assert.False(leader.kickButton.gameObject.activeSelf || leader.promoteButton.gameObject.activeSelf || leader.demoteButton.gameObject.activeSelf);
		}
	}
}

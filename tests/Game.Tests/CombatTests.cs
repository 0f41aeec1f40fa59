using System;
using System.Linq;
using GameServerStandIn;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The combat2 battle jobs, from the sortie's hand-over to the result screens.
public class CombatTests
{
	// Ships of the stage's AI fleet and the player's, placed on both grids with status panels, full gauges of hp and shield.
	[Fact]
	public void ABattleIsBuiltFromCombatState()
	{
		using (Session s = Sortie(1))
		{
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(new long[] { 2001, 2002 }, CombatState.rightChars.Select(c => c.id));
			Assert.Equal(s.Account.Data["Ships"].Select(x => (long)x["Id"]), CombatState.leftChars.Select(c => c.id));
			Assert.All(CombatState.chars, c => { Assert.NotNull(c.go); Assert.NotNull(c.shipStatusScript); Assert.Equal(c.hpMax, c.hp); });
			Assert.Same(CombatState.rightChars[1], CombatState.rightFormationGrid[1, 1]);
			Assert.Equal(4, Combat2.current.shipStatusPanel.transform.childCount);
		}
	}

	// Gauges fill by speed until a ship's turn; the AI acts for the enemies and, with auto-play on, for the player.
	[Fact]
	public void TheLoopFillsGaugesBySpeedAndTheAiActs()
	{
		using (Session s = Sortie(1))
		{
			ShipCombat fast = CombatState.chars.OrderByDescending(c => c.speed).First(), slow = CombatState.chars.OrderBy(c => c.speed).First();
			s.Do("wait 1.5");
			Assert.True(fast.action > slow.action);
			Assert.True(EngineLoop.RunUntil(() => Flag<bool>("isAwaitingPlayerCommand"), 60));   // a player ship's turn
			s.Do("click Combat2.ToggleAutoPlay");
			Assert.False(Flag<bool>("isAwaitingPlayerCommand"));
			s.Do("wait 30");
			Assert.Contains(CombatState.leftChars, c => c.hp + c.shieldHp < c.hpMax + c.shieldHpMax);   // the enemies fired
			Assert.Contains(CombatState.rightChars, c => c.hp < c.hpMax);   // and so did the player's ships
		}
	}

	// On its turn the active ship's action is chosen with the action panels; weapons toggle; a tap on another column retargets.
	[Fact]
	public void ThePlayerChoosesTheActionWeaponsAndTarget()
	{
		using (Session s = Sortie(2))
		{
			PlayerTurn();
			ShipCombat c = Active();
			Assert.Equal(1, c.currentQueuedActionType);   // basic attack is preselected
			s.Do("press weaponPanels0");
			Assert.False(c.shipEquips[0].isSelectedForActivation);
			s.Do("press weaponPanels0");
			Assert.True(c.shipEquips[0].isSelectedForActivation);
			ShipCombat right = CombatState.rightFormationGrid[0, 2];
			s.Do("click Combat2.OnGridSelect rightFormation2");
			Assert.Same(right, c.target);
			s.Do("press defendPanel");
			Assert.Equal(4, c.currentQueuedActionType);
			Assert.Equal("Defend", Combat2.current.actionNameLabel.text);
			s.Do("press defendPanel");   // the chosen action again: the ship defends, the battle goes on
			Assert.Equal(0.2f, c.defendEvasionBonus);
			for (int turn = 0; turn < 5 && Active() == c; turn++) PlayerTurn();
			for (int turn = 0; turn < 5 && Active() != c; turn++)   // the other ship attacks; then c is commanded again
			{
				s.Do("press basicAtkPanel");
				PlayerTurn();
			}
			Assert.Same(c, Active());
		}
	}

	// A confirmed basic attack hits the target's shield, then its hull, and pops up the damage.
	[Fact]
	public void ABasicAttackDamagesTheTargetAndShowsPopups()
	{
		using (Session s = Sortie(1))
		{
			PlayerTurn();
			ShipCombat c = Active(), t = c.target;
			float before = t.hp + t.shieldHp;
			s.Do("press basicAtkPanel");
			Assert.True(EngineLoop.RunUntil(() => t.hp + t.shieldHp < before, 20));
			EngineLoop.RunUntil(() => Combat2.current.popupTextPanel.GetComponentsInChildren<PopupTextUnityScript>().Any(), 10);
			Assert.Contains(Combat2.current.popupTextPanel.GetComponentsInChildren<PopupTextUnityScript>(), p => p.popupMainLabel.text != "");
		}
	}

	// The action panel describes the chosen action; a tap on a ship that cannot be targeted lists the skill effects on it.
	[Fact]
	public void InfoPanelsDescribeActionsAndSkillEffects()
	{
		using (Session s = Sortie(1))
		{
			PlayerTurn();
			Assert.Equal("Attack", Combat2.current.actionNameLabel.text);
			s.Do("click Combat2.OnGridSelect leftFormation0");   // an own ship: not a target
			Assert.True(Combat2.current.SkillEffectPanel.activeSelf);
			Assert.NotEqual("", Combat2.current.SkillEffectText.text);
			s.Do("click Combat2.CloseSkillEffectUI");
			Assert.False(Combat2.current.SkillEffectPanel.activeSelf);
		}
	}

	// Speed, cutscenes and the action timer are kept in PlayerPrefs; pause stops time; quitting leaves to the return scene.
	[Fact]
	public void BattleOptionsAndQuitting()
	{
		using (Session s = Sortie(1))
		{
			s.Do("wait 3");   // the loading screen fades
			s.Do("click Combat2.ToggleCombatSpeed");
			Assert.Equal(Time.timeScale, PlayerPrefs.GetFloat("combat_speed"));
			Assert.Equal("x" + Time.timeScale, Combat2.current.combatSpeedLabel.text);
			s.Do("click Combat2.ToggleCutsceneSettings");
			Assert.Equal("OPTION_CUTSCENE_REDUCED", Combat2.current.toggleCutsceneBtnLabel.text);
			s.Do("click Combat2.ToggleActionTimerSettings");
			Assert.Equal(0, PlayerPrefs.GetInt("action_timer_settings"));
			s.Do("click Combat2.PauseCombat");
			Assert.Equal(0, Time.timeScale);
			s.Do("click Combat2.ResumeCombat");
			s.Do("click Combat2.ConfirmExitCombat");
			Assert.Equal(0, Time.timeScale);
			s.Do("press yesButton");
			EngineLoop.RunUntil(() => s.Scene == "explore_combined", 10);
			Assert.Equal("explore_combined", s.Scene);
			Assert.False(CombatBackup.HasBackup());
		}
	}

	// Won with auto-play: explore/end2 applies xp, credits, stage score and the first-clear loot, and the panel shows them.
	[Fact]
	public void AWonSortieIsReportedAndApplied()
	{
		using (Session s = SortieTests.Map(AtLevel(25)))
		{
			int xp = GameState.me.xp, credits = GameState.me.credits, items = s.Account.Data["Inventories"].Count();
			SortieTests.Attack(s, "npcMarkers0");
			AutoPlayToEnd(s);
			JObject stage = s.Account.Data["Stages"].Children<JObject>().First(x => (int)x["StageId"] == 1);
			Assert.Equal(1, (int)stage["Status"]);
			Assert.Equal(CombatState.selectedStage.score, (int)stage["Score"]);
			Assert.Equal(xp + 40, GameState.me.xp);
			Assert.Equal(xp + 40, (int)s.Account.Me["Xp"]);
			Assert.Equal((int)s.Account.Me["CurrencyIngame"], GameState.me.credits);
			Assert.True(GameState.me.credits > credits);
			Assert.Equal(items + 1, s.Account.Data["Inventories"].Count());
			Assert.Contains("labelPlayerXpGain: +40", s.Do("screen"));
			Assert.Contains("lootName: Light Blaster", s.Do("screen"));
		}
	}

	// The player's ships and parts at that level (at 25 one ship wins).
	internal static Action<Account> AtLevel(int level)
	{
		return a => { foreach (JObject o in a.Data["Ships"].Concat(a.Data["Inventories"])) o["Level"] = level; };
	}

	// A bounty battle won: pvp/end3 applies the pvp points, shown on the result panel.
	[Fact]
	public void AWonBountyIsReportedAndApplied()
	{
		using (Session s = SortieTests.Map(AtLevel(25)))
		{
			int points = GameState.me.pvpPoint;
			SortieTests.Attack(s, "bountyMarkers1");
			AutoPlayToEnd(s);
			Assert.Equal(points + 10, GameState.me.pvpPoint);
			Assert.Equal(points + 10, (int)s.Account.Me["PvpPoint"]);
			Assert.Equal(1, (int)s.Account.Data["DailyTasks"]["DailyPVP"]);   // the day's bounty task counts it
			Assert.Contains("labelInfamyGain: 10", s.Do("screen"));
			Assert.Null(CombatState.selectedMatchup);
		}
	}

	// A lost battle gives nothing but counts the attempt.
	[Fact]
	public void ALostBattleGivesNothingButCountsTheAttempt()
	{
		using (Session s = Sortie(3))
		{
			AutoPlayToEnd(s);
			Assert.True(Combat2.current.cep.sprtDefeat.gameObject.activeSelf);
			JObject stage = s.Account.Data["Stages"].Children<JObject>().First(x => (int)x["StageId"] == 3);
			Assert.Equal(1, (int)stage["Attempt"]);
			Assert.Equal(0, (int)stage["Status"]);
			Assert.Equal(2000, (int)s.Account.Me["Xp"]);
		}
	}

	// The end panel's Next steps through loot and summary, then leaves to the scene the sortie set.
	[Fact]
	public void TheResultScreensLeadBackToTheMap()
	{
		using (Session s = Sortie(1, AtLevel(25)))
		{
			AutoPlayToEnd(s);
			s.Do("click CombatEndClick.ProcessEndFlow");
			Assert.Equal(1f, Combat2.current.cep.panelLoot.alpha);
			s.Do("click CombatEndClick.ProcessEndFlow");
			Assert.Equal("summary", Combat2.combatEndState);
			Assert.Equal(1f, Combat2.current.cep.panelSummary.alpha);
			s.Do("click CombatEndClick.ProcessEndFlow");
			EngineLoop.RunUntil(() => s.Scene == "explore_combined", 10);
			Assert.Equal("explore_combined", s.Scene);
		}
	}

	// A battle interrupted on the device is offered again in the main menu and resumes from its backup.
	[Fact]
	public void AnInterruptedBattleResumesFromTheBackup()
	{
		using (Session s = Sortie(1))
		{
			string key = CombatState.key;
			s.Player = PlayerStandIn.GamePlayer.Start(s.Server.Address, s.Prefs);   // the game closed mid-battle and started again
			s.Do("wait 3");
			s.Do("click PreloadController.StartButtonClick");
			EngineLoop.RunUntil(() => s.Scene == "main_menu", 10);
			s.Do("wait 3");   // the loading screen fades
			Assert.Contains("Resume battle?", s.Do("screen"));
			s.Do("press yesButton");
			EngineLoop.RunUntil(() => s.Scene == "combat2" && CombatState.leftChars.All(c => c.go != null), 10);
			Assert.Equal("combat2", s.Scene);
			Assert.Equal(key, CombatState.key);
			Assert.Equal(2, CombatState.rightChars.Length);
		}
	}

	// A weapon attack lists each weapon's name with its hit (HIT, MISS, CRITICAL or GLANCING) and damage on the damage-info panel.
	[Fact]
	public void AnAttackShowsItsDamageInfoLines()
	{
		using (Session s = SortieTests.Map())
		{
			SortieTests.Attack(s, "npcMarkers0");
			s.Do("click Combat2.ToggleAutoPlay");
			DamageInfoUnityUIScript[] lines = Combat2.current.allDamageInfoArray.Select(o => o.GetComponent<DamageInfoUnityUIScript>()).ToArray();
			Assert.True(EngineLoop.RunUntil(() => lines[0].nameLabel.text != "" && lines[0].extraInfoLabel.text != "", 60));
			Assert.Equal(1f, Combat2.current.damageInfoPanel.alpha);
			Assert.Contains(lines[0].nameLabel.text, ((System.Collections.Hashtable)GameState.configs["Weapon"]).Values.Cast<Weapon>().Select(w => w.translatedName()));
			Assert.Contains(lines[0].extraInfoLabel.text, new[] { "HIT", "MISS", "CRITICAL", "GLANCING" }.Select(k => LocalizationPackage.Language.Get(k, "General")));
			Assert.Matches("^[0-9,]+$", lines[0].damageLabel.text);
			Assert.Contains("allDamageInfoArray0/nameLabel: " + lines[0].nameLabel.text, s.Do("screen"));
		}
	}

	// A battle started as the player does: on the sortie map the stage's marker, the player's ships 6 and 20 (or the
	// ships of the given ids) in the front row from the left, ConfirmAttack; the server stand-in answers with the
	// stage's AI fleet.
	internal static Session Sortie(int stageId, Action<Account> setup = null, Action<string> editData = null, params int[] shipIds)
	{
		Session s = SortieTests.Map(setup, editData);
		int marker = Array.FindIndex(CombinedExploreController.current.npcMarkers, m => m.gameObject.activeSelf && m.stage.id == stageId);
		SortieTests.Attack(s, "npcMarkers" + marker, shipIds.Length > 0 ? shipIds : new[] { 6, 20 });
		return s;
	}

	public static T Flag<T>(string field)
	{
		return (T)typeof(Combat2).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(Combat2.current);
	}

	/// <summary>The ship whose turn it is.</summary>
	public static ShipCombat Active() { return CombatState.chars[Flag<int>("char_active")]; }

	/// <summary>Runs the battle until a player ship awaits its command.</summary>
	public static void PlayerTurn()
	{
		Assert.True(EngineLoop.RunUntil(() => Flag<bool>("isAwaitingPlayerCommand"), 60));
	}

	/// <summary>Auto-play at the highest speed with reduced cutscenes, until the result is shown.</summary>
	public static void AutoPlayToEnd(Session s)
	{
		s.Do("click Combat2.ToggleAutoPlay");
		s.Do("click Combat2.ToggleCutsceneSettings");
		Assert.True(EngineLoop.RunUntil(() => Combat2.current.GetState() == "end_display", 900));
		s.Do("wait 1");
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The ship specials, each cast by the player's ship in a battle started from the sortie map, grouped by
// the kind of effect. Each cast's cinematic (camera, fighters, projectiles) must play to its end for the battle to go on.
public class SpecialsTests
{
	// Stage 3's fleet stands at (row 0, col 0), (0, 2) and (1, 1); stage 1's at (0, 1) and (1, 1): one column.
	static IEnumerable<ShipCombat> Hit(Special.Result r) { return r.Enemies.Where(c => r.Hull(c) + r.Shield(c) < 0); }

	[Fact]
	public void DamageToOneTarget()
	{
		foreach (int id in new[] { 88, 94, 112, 113, 119, 149, 185 })
			using (Session s = Special.Sortie(id))
			{
				Special.Result r = Special.Cast(s);
				Assert.Single(Hit(r));
				Assert.Equal(0, r.Allies.Sum(c => r.Hull(c)));
				Assert.Equal(string.Format(r.Caster.ship.special.translatedDescription(), ShipSpecialUtil.CalculateSpecialValueForCombat(id, r.Caster).ToString("N0")), r.Description);
				Assert.Equal(CombatTests.Flag<Dictionary<int, float>>("HARDCODED_SHIP_SPECIAL_REQ_CAST_TIME")[id], r.Caster.ulti1.baseCastTime);
			}
		// The lowest-HP enemy for Meteor Drive; a ship left standing after Super Mass Cannon stops its shot, Spectral Cannon
		// bounces to a neighbour; Juggernaut Ram and Barrier Rush hurt the caster too.
		foreach (int id in new[] { 132, 191, 89, 120 })
			using (Session s = Special.Sortie(id))
			{
				Special.Result r = Special.Cast(s);
				Assert.NotEmpty(Hit(r));
				if (id == 89 || id == 120) Assert.True(r.Hull(r.Caster) + r.Shield(r.Caster) < 0 || r.Caster.shieldHp == 0);
			}
	}

	[Fact]
	public void DamageToARowOrColumn()
	{
		// Full Auto: the target's row (both row-0 ships). The barrages, Devastator Cannons and Ray Storm: the first ship of
		// each lane ([col, row] read as lane by lane, so front ships only), i.e. all three here.
		var cases = new[] { new[] { 93, 3, 2 }, new[] { 92, 3, 3 }, new[] { 152, 3, 3 }, new[] { 189, 3, 3 }, new[] { 190, 3, 3 },
			new[] { 87, 1, 2 }, new[] { 187, 1, 2 } };   // Ruby Ray and Bombing Run: down the target's column
		foreach (int[] c in cases)
			using (Session s = Special.Sortie(c[0], 10, c[1], c[0] == 92 || c[0] == 93 || c[0] == 189 ? 20 : 6))   // physical-weapon caster
			{
				Special.Result r = Special.Cast(s);
				Assert.Equal(c[2], Hit(r).Count());
			}
	}

	[Fact]
	public void DamageToAll()
	{
		foreach (int id in new[] { 91, 153, 186 })
			using (Session s = Special.Sortie(id))
			{
				Special.Result r = Special.Cast(s);
				Assert.Equal(r.Enemies.Count(c => r.Before[c][0] > 0), Hit(r).Count());
			}
	}

	[Fact]
	public void HealsAndShields()
	{
		foreach (int id in new[] { 90, 147, 150, 133, 148 })
			using (Session s = Special.Sortie(id, 1))
			{
				bool shield = id == 133 || id == 148;
				Special.Result r = Special.Cast(s, () => CombatState.leftChars.Any(c => c.hp > 0 && (shield ? c.shieldHp < c.shieldHpMax : c.hp < c.hpMax)));
				Assert.Contains(r.Allies, c => shield ? r.Shield(c) > 0 : r.Hull(c) > 0);
				Assert.Empty(Hit(r));
				if (id == 148) Assert.Equal(r.Caster.shieldHpMax, r.Caster.shieldHp);
			}
	}

	[Fact]
	public void BuffsAndDebuffs()
	{
		// EMP drains every enemy's shield and gauge; Stinger and Juggernaut Ram halve the target's gauge; Abduct takes it.
		foreach (int id in new[] { 114, 115, 89, 139 })
			using (Session s = Special.Sortie(id))
			{
				Special.Result r = Special.Cast(s);
				var slowed = r.Enemies.Where(c => c.action < r.Before[c][2]).ToList();
				Assert.Equal(id == 114 ? r.Enemies.Count() : 1, slowed.Count);
				if (id == 114) Assert.Contains(r.Enemies, c => r.Shield(c) < 0);
				if (id == 139) Assert.InRange(r.Caster.action - r.Before[slowed[0]][2], -1, 1);   // within a frame's gauge
			}
	}

	[Fact]
	public void SummonedBombersStrikeAndLeave()
	{
		foreach (int id in new[] { 153, 187 })
			using (Session s = Special.Sortie(id))
			{
				Special.Result r = Special.Cast(s);
				Assert.True(r.Bombers >= 4);   // a wave of four at least
				Assert.NotEmpty(Hit(r));
				s.Do("wait 6");   // each bomber goes back to its pool when its flight time is over
				Assert.DoesNotContain(EngineLoop.AllGameObjects, g => g.name.StartsWith("MolochHeavyBomber") && g.activeInHierarchy);
			}
	}
}

/// <summary>A special cast by the player: the caster's ship (a ship of the player's fleet) is given that special in the
/// server's ship table, the battle is started from the sortie map, and on the caster's turn the special panel is chosen
/// and confirmed.</summary>
public static class Special
{
	public class Result
	{
		public ShipCombat Caster;
		public Dictionary<ShipCombat, float[]> Before = new Dictionary<ShipCombat, float[]>();   // hp, shield, action
		public IEnumerable<ShipCombat> Enemies { get { return CombatState.rightChars; } }
		public IEnumerable<ShipCombat> Allies { get { return CombatState.leftChars; } }
		public float Hull(ShipCombat c) { return c.hp - Before[c][0]; }
		public float Shield(ShipCombat c) { return c.shieldHp - Before[c][1]; }
		public string Description;   // the action panel's text for the special
		public int Bombers;          // the most summoned bombers flying at once
	}

	/// <summary>The battle against the stage's fleet, the player's ships and parts at teamLevel, the caster (ship shipId,
	/// given the special in the data) in the left lane and the other ship beside it.</summary>
	public static Session Sortie(int specialId, int teamLevel = 10, int stageId = 3, int shipId = 6)
	{
		return CombatTests.Sortie(stageId, CombatTests.AtLevel(teamLevel), data =>
		{
			string file = Path.Combine(data, "ship.json");
			JArray ships = JArray.Parse(File.ReadAllText(file));
			ships.Children<JObject>().First(x => (int)x["Id"] == shipId)["SkillUlti"] = specialId;
			File.WriteAllText(file, ships.ToString());
		}, shipId, shipId == 6 ? 20 : 6);
	}

	/// <summary>Casts on the first turn of the caster when ready() (e.g. once allies are hurt), passing other turns by defending.</summary>
	public static Result Cast(Session s, Func<bool> ready = null)
	{
		ShipCombat caster = CombatState.leftChars.First(c => c.col == 0);
		Result r = new Result();
		for (int turn = 0; ; turn++)
		{
			CombatTests.PlayerTurn();
			if (CombatTests.Active() == caster && (ready == null || ready())) break;
			Assert.True(turn < 30, "the caster never got a turn");
			s.Do("press defendPanel");
			s.Do("press defendPanel");
		}
		r.Caster = CombatTests.Active();
		IList queued = CombatTests.Flag<IList>("queuedSpecialAtkList");
		float settle = PlayerStandIn.GamePlayer.SettleSeconds;
		PlayerStandIn.GamePlayer.SettleSeconds = 0;
		s.Do("press ultiPanel");
		r.Description = Combat2.current.actionDescriptionLabel.text;
		s.Do("press ultiPanel");
		PlayerStandIn.GamePlayer.SettleSeconds = settle;
		// The special's effect is computed the frame it is queued: the ships as they stood the frame before.
		// Other player ships that get a turn meanwhile defend.
		for (int turn = 0; r.Caster.ulti1.currentCooldownTime <= 0; turn++)
		{
			Assert.True(turn < 15 && EngineLoop.RunUntil(() =>
			{
				if (r.Caster.ulti1.currentCooldownTime > 0 || CombatTests.Flag<bool>("isAwaitingPlayerCommand")) return true;
				foreach (ShipCombat c in CombatState.chars) r.Before[c] = new[] { (float)c.hp, c.shieldHp, c.action };
				return false;
			}, 60));
			if (r.Caster.ulti1.currentCooldownTime > 0) break;
			s.Do("press defendPanel");
			s.Do("press defendPanel");
		}
		Assert.True(EngineLoop.RunUntil(() =>   // its cinematic played to its end
		{
			r.Bombers = Math.Max(r.Bombers, EngineLoop.AllGameObjects.Count(g => g.name.StartsWith("MolochHeavyBomber") && g.activeInHierarchy));
			return queued.Count == 0;
		}, 60));
		Assert.Empty(EngineLoop.Errors);
		return r;
	}
}

// The developers' test scenes for the effect and camera scripts, each loaded and played from the player.
public class EffectTestScenesTests
{
	[Fact]
	public void EachTestSceneRunsFromThePlayer()
	{
		using (Session s = Session.Returning())
		{
			Open(s, "TestScene");   // a laser every second, each gone after two
			s.Do("wait 1.5");
			Assert.Contains(EngineLoop.AllGameObjects, g => g.name.StartsWith("fx_SingleRedLaser"));

			foreach (string scene in new[] { "ShipSpecialTest", "ShipSpecialTurretTest" })
			{
				Open(s, scene);
				ShipCameraTestScript cam = UnityEngine.Object.FindObjectOfType<ShipCameraTestScript>();
				Assert.Contains("pressed on-screen Play", s.Do("press Play"));   // flies the camera and fires one shot
				s.Do("wait 3");
				Assert.Equal(cam.cameraEndPosition.transform.position, Camera.main.transform.position);
			}

			Open(s, "TestShipExplode");
			s.Do("key R");
			s.Do("key D");
			Assert.Contains(EngineLoop.AllGameObjects, g => g.name.StartsWith("Death_Explosion"));

			Open(s, "ShipExplosionTest");
			s.Do("key X");
			Assert.All(UnityEngine.Object.FindObjectOfType<ShipExplosionTest>().shipArray, ship => Assert.True(ship.GetComponentInChildren<FracturedObject>().exploded));

			Open(s, "CombatTest");
			s.Do("click CombatTest.FireMissile");
			Assert.Equal(CombatTest.current.target.transform.position.x, CombatTest.current.particle_missile_parent.transform.position.x);

			Open(s, "TestUniRx");
			s.Do("key Q");   // the cube's triggers come and go on the next fixed update
			Assert.Null(UnityEngine.Object.FindObjectOfType<TestUniRx>().cube.GetComponent<UniRx.Triggers.ObservableVisibleTrigger>());

			Open(s, "DialogueTest");
			s.Do("key Q");
			Assert.Equal("CombatTutorial2", PixelCrushers.DialogueSystem.DialogueManager.ActiveConversation);
		}
	}

	static void Open(Session s, string scene)
	{
		s.Do("click SceneLoaderController.CallSceneLoader " + scene);
		Assert.True(EngineLoop.RunUntil(() => s.Scene == scene, 10));
		s.Do("wait 1");
	}
}

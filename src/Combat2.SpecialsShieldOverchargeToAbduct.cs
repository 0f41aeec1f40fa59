/*
 * Queues the visuals and applies the stat changes for several ship special skills: shield
 * overcharge, defensive matrix, super mass cannon, spectral cannon and abduct. Each Process method
 * resolves its targets and changes game state at once (shield heals, hull damage, action
 * transfer). It then adds coroutines to the ActionSeqData's start-turn, action and post-action
 * collections, so the animations play later using numbers computed when they were queued. The
 * Hardcoded coroutines spawn effect objects through CombatUIUtil, move them with iTween and wait
 * on Time.deltaTime. The two formation grids are the shared state the cannon skills read to find
 * ships near or behind the chosen target.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Svelto.Tasks;

public partial class Combat2 : MonoBehaviour {


	/// <summary>
	/// Left-side ships indexed [row, col], with null for an empty cell. The cannon skills read the
	/// grid on the side opposite the attacker, and their loops are bounded by MAX_ROW and MAX_COL,
	/// which must not exceed 3 for these arrays.
	/// </summary>
	private ShipCombat[,]	leftFormationGrid  = new ShipCombat[3,3] {{null, null, null}, {null, null, null}, {null, null, null}};
	private ShipCombat[,]	rightFormationGrid = new ShipCombat[3,3] {{null, null, null}, {null, null, null}, {null, null, null}};

	/// <summary>
	/// Spawns the start effect half a unit ahead of the ship and slightly below its origin, then
	/// waits 1.3 s for the charge. Next it spawns the lance at the same point and tweens it
	/// linearly WEAPON_TRAVEL_DISTANCE forward in 0.1 s. The coroutine ends as soon as the tween
	/// starts and does not wait for the flight.
	/// </summary>
	private IEnumerator HardcodedFireballCannonFire(ShipCombat c, ActionSeqData seqData) {
		if(c == null) yield break;
		if(seqData == null) yield break;

		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 0.5f;
		spawnPosition += c.go.transform.up * -0.068f;
		GameObject onShoot = CombatUIUtil.current.GetFxObject("fx_FireLance_start", spawnPosition, c.go.transform.rotation, 3.0f);
		onShoot.SetActive(true);
		AudioManager.current.play_sfx("sfx_ship_skill_inferno");
		float elapsedTime = 0.0f;
		while(elapsedTime < 1.3f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_FireLance", spawnPosition, c.go.transform.rotation, 3.0f);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			// Resets the projectile's state before flagging it as aimed at one ship, so nothing
			// from an earlier shot carries over.
			projectileScript.ResetProjectile();
			projectileScript.IsTargetingSpecificShip = true;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
		tweenArgs.Add("time", 0.1f);
		iTween.MoveTo(weaponPrefab, tweenArgs);
	}

	#region Custom Hardcoded Implementation per ship here
	/// <summary>
	/// Heals every valid ship in leftChars when the caster isTeam, and in rightChars otherwise,
	/// splitting one pool of 500 + power × 20 evenly. For example, power 25 gives 1000, and four
	/// valid ships get 250 each. With no valid ships the loop does nothing, but the skill name is
	/// still queued.
	/// </summary>
	private void ProcessShieldOvercharge(ActionSeqData seqData) {
		if(seqData == null) return;
		if(seqData.activeShip == null) return;

		ShipCombat s = seqData.activeShip;
		ShipCombat t = null;

		bool bTeam = s.isTeam();
		List<ShipCombat> targets = new List<ShipCombat>();

		ShipCombat[] targetCombatants = bTeam ? leftChars : rightChars;
		// A null array returns before anything is queued, so no skill name or panel refresh
		// follows.
		if(targetCombatants == null) return;
		for(int i=0; i<targetCombatants.Length; i++) {
			if(!IsValidTarget(targetCombatants[i])) continue;
			targets.Add(targetCombatants[i]);
		}

		ParallelTaskCollection all = new ParallelTaskCollection();
		// specific attack and visuals per ship if any
		float totalShieldHeal = 500f + s.power * 20;
		float shieldHealValue = totalShieldHeal;
		// One target keeps the whole pool. With zero targets the division is skipped, and so is
		// the loop.
		if(targets.Count > 1) {
			shieldHealValue = totalShieldHeal / targets.Count;
		}
		for(int i=0; i<targets.Count; i++) {
			t = targets[i];
			// The shield value is read before the heal, so the amount passed to the bar is before
			// minus after. When HealShield raises the shield, that amount is negative.
			float shieldValueBeforeHealed = t.shieldHp;
			t.HealShield(shieldHealValue);
			// shield bar update
			all.Add(UpdateShieldBar(t, shieldValueBeforeHealed - t.shieldHp, "combat/ship_specials/sfx_shield_charge"));
			all.Add(HardcodedShieldEffect(t, "ShieldOverCharge"));
		}
		// Display / Append "Skill Name" text on damage panel
		all.Add(DisplayDamageInfoCoroutine(s.ShipSpecialName, s.ShipSpecialIconName, Utils.TextureType.Skill));

		// All heals, shield effects and the skill name run together as one parallel step of the
		// action sequence.
		seqData.GetSeqAction().Add(all);
		// The HP panel is shown again once the start-turn sequence completes.
		seqData.GetSeqStartTurn().onComplete += delegate {
			ShowHpPanel(true);
		};
	}

	/// <summary>
	/// An empty prefab name makes this a no-op. Otherwise it spawns "Shield/&lt;name&gt;" at the
	/// ship, scales it to shieldScale and attaches it to shipGo so it follows the ship. It then
	/// waits for the same duration given to GetFxObject, so the surrounding collection lasts as
	/// long as the effect.
	/// </summary>
	private IEnumerator HardcodedShieldEffect(ShipCombat c, string shieldPrefabName = "", float duration = 1f) {
		if(c == null || shieldPrefabName == string.Empty) yield break;

		GameObject shield = CombatUIUtil.current.GetFxObject("Shield/" + shieldPrefabName, c.go.transform.position, c.go.transform.rotation, duration);
		shield.transform.localScale = c.shieldScale;
		// Assigning transform.parent keeps the world position, rotation and scale. The scale set
		// just above therefore remains the world scale instead of being multiplied by the ship's
		// scale.
		shield.transform.parent = c.shipGo.transform;
		float elapsedTime = 0.0f;
		while(elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Refills the caster's own shield with a heal request of shieldPercent × shieldHpMax, which is
	/// the full maximum at 1. For example, with a maximum of 800 it asks HealShield for 800
	/// whatever the current value is. The queuing matches shield overcharge, but with one ship and
	/// the "Defensive Matrix" effect.
	/// </summary>
	private void ProcessDefensiveMatrix(ActionSeqData seqData) {
		if(seqData == null) return;
		if(seqData.activeShip == null) return;

		ShipCombat s = seqData.activeShip;
		ParallelTaskCollection all = new ParallelTaskCollection();
		// specific attack and visuals per ship if any
		float shieldPercent = 1f;
		float shieldHealValue = s.shieldHpMax * shieldPercent;
		float shieldValueBeforeHealed = s.shieldHp;
		s.HealShield(shieldHealValue);
		// shield bar update
		all.Add(UpdateShieldBar(s, shieldValueBeforeHealed - s.shieldHp, "combat/ship_specials/sfx_shield_charge"));
		all.Add(HardcodedShieldEffect(s, "Defensive Matrix"));
		// Display / Append "Defensive Matrix" text on damage panel
		all.Add(DisplayDamageInfoCoroutine(s.ShipSpecialName, s.ShipSpecialIconName, Utils.TextureType.Skill));

		seqData.GetSeqAction().Add(all);
		seqData.GetSeqStartTurn().onComplete += delegate {
			ShowHpPanel(true);
		};
	}



	/// <summary>
	/// A piercing shot down one column of the opposing grid. The chosen target only fixes the
	/// column: ships are hit in row order from row 0, so the first ship hit may not be the target
	/// itself. Damage of 3000 + power × 40 carries to the next ship only if the previous one was
	/// destroyed with damage left over. The attacker's fire, camera and skill name run in parallel,
	/// followed by each hit in turn.
	/// </summary>
	private void ProcessSuperMassCannonAttack(ActionSeqData seqData) {
		if(seqData == null) return;
		if(seqData.activeShip == null) return;

		ShipCombat sAttacker = seqData.activeShip;
		ShipCombat t = null;
		// A still-valid current target is kept. Otherwise the code first retargets within that
		// target's column, then falls back to a general single-target pick for the attacker.
		if(!IsValidTarget(sAttacker.target)) {
			if(sAttacker.target != null) {
				t = GetSingleTarget(sAttacker.target.col);
			}
			if(t == null) {
				t = GetSingleTarget(sAttacker);
			}
		} else {
			t = sAttacker.target;
		}
		if(t == null) return;

		// get the target first 
		bool bAttackerIsTeam = sAttacker.isTeam();
		ShipCombat[,] tFormationGrid;
		List<ShipCombat> targets = new List<ShipCombat>();
		ShipCombat sT = null;
		if(bAttackerIsTeam) {
			tFormationGrid = rightFormationGrid;
		} else {
			tFormationGrid = leftFormationGrid;
		}
		// Collects active ships in the target's column in row order. Deactivated and empty cells
		// are skipped, so the list can be shorter than MAX_ROW.
		for(int i = 0; i < MAX_ROW; i++) {
			sT = tFormationGrid[i, t.col];
			if(sT != null && !sT.deactivated) {				
				targets.Add(sT);
			}
		}

		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(sAttacker, t, 0.8f));
		// SHIP MOVE 
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(sAttacker));

		ParallelTaskCollection allTaskCollection = new ParallelTaskCollection();
		SerialTaskCollection coordinatedAttackTaskCollection = new SerialTaskCollection();

		// camera sequence taken by attacker
		CameraSequence cameraPath1 = new CameraSequence();
		cameraPath1.cameraStartPosition = new Vector3(0.5f, 0.0f, 3.6f);
		cameraPath1.cameraLookAtPosition = new Vector3(0f, 0.1f, -0.1f);
		cameraPath1.alwaysLookAt = true;
		cameraPath1.isUsingPath = false;
		cameraPath1.cameraEndPosition = new Vector3(1.2f, 0f, 11.6f);
		cameraPath1.duration = 3.0f;
		cameraPath1.minDuration = 2.0f;
		allTaskCollection.Add(PlayCameraSequence(sAttacker, cameraPath1));
		allTaskCollection.Add(HardcodedSuperMassCannonFire(sAttacker, seqData));
		// Display / Append "Skill Name" text on damage panel
		allTaskCollection.Add(DisplayDamageInfoCoroutine(sAttacker.ShipSpecialName, sAttacker.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

		// For example, power 50 gives 3000 + 2000 = 5000 damage entering the first ship.
		float dmg = 3000f + sAttacker.power * 40;
		float dmgDealt = 0.0f;// dmg according to bonus effectiveness
		int effectiveness = 1;
		int targetPrevShieldHp = 0;
		int targetPrevHp = 0;
		int dmgAbsorbedByShield = 0;
		bool bGoThroughAll = false;
		for(int i = 0; i < targets.Count; i++) {
			// Only the first ship is hit unconditionally. Every later ship needs the flag left set
			// by the ship before it.
			if(i != 0 && !bGoThroughAll) break;
			t = targets[i];
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
			if(t == null) continue;
			dmgAbsorbedByShield = 0;
			targetPrevShieldHp = (int)t.shieldHp;
			targetPrevHp = (int)t.hp;
			// check if there's shield
			if(t.shieldHp > 0f) {
				dmgDealt = CombatUtil.CalculateDmgAfterShield(dmg, effectiveness, t);
				dmgAbsorbedByShield = targetPrevShieldHp - (int)t.shieldHp;
			} else {
				dmgDealt = dmg;
			}
			// A result of zero means the shield took everything and the hull is untouched. Any
			// other result is scaled, then rounded up to at least 1.
			if(dmgDealt != 0f) {
				dmgDealt = CombatUtil.CalculateDmg(dmgDealt, effectiveness, sAttacker, t);
				dmgDealt = Mathf.Max(1, Mathf.CeilToInt(dmgDealt)); // dealt damage is always at minimum 1.				
				t.receiveDamage((int)dmgDealt);
			}

			// The damage carried forward is reduced by what the shield absorbed plus the ship's
			// hull from before the hit divided by its armor multiplier. For example, dmg 5000,
			// absorbed 1000, previous hp 2000 and multiplier 0.5 give 5000 − (1000 + 4000) = 0, so
			// the shot stops.
			float hullDmgDiffFromArmor = (float)targetPrevHp * (1 / CombatUtil.CalculateDmgAfterArmorMultiplier(t.armor));
			dmg = dmg - (dmgAbsorbedByShield + hullDmgDiffFromArmor);
			if(dmg > 0) {
				bGoThroughAll = true;
			}

			ParallelTaskCollection cameraTaskCollection = new ParallelTaskCollection();
			SerialTaskCollection tTaskCollection = new SerialTaskCollection();
			Color32 txtColorToUse = GetDamageEffectivenessColor(effectiveness, t);
			// The floating number shows shield and hull damage combined.
			tTaskCollection.Add(UpdateDisplayDamageCoroutine(0, dmgAbsorbedByShield + (int)dmgDealt, string.Empty, txtColorToUse, txtColorToUse));
			// specific attack and visuals per ship if any
			tTaskCollection.Add(HardcodedSuperMassCannonHitTarget(t, seqData));
			// Shield up
			tTaskCollection.Add(UpdateShieldBar(t, dmgAbsorbedByShield));
			// ship hit (deactivate / explode if hp = 0
			tTaskCollection.Add(UpdateHPBar(t, (int)dmgDealt));
			// A surviving ship clears the flag and ends the pierce. A destroyed ship leaves the
			// flag as it was set above.
			if(t.hp <= 0) {
				// The ship is flagged now, and its explosion plays when the queued coroutine runs.
				t.IsScheduledToExplode = true;
				tTaskCollection.Add(ExplodeShip(t));
				if(dmg > 0) {
					bGoThroughAll = true;
				}
			} else {
				tTaskCollection.Add(DelayCoroutine(0.5f)); // this one is to give a delay for SFX to trigger ahaha
				bGoThroughAll = false;
			}

			// on receive damage camera move
			cameraTaskCollection.Add(CameraOnReceiveDamage(t, !bAttackerIsTeam));
			cameraTaskCollection.Add(tTaskCollection);

			coordinatedAttackTaskCollection.Add(cameraTaskCollection);

			// for post action purpose afterwards
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, dmgAbsorbedByShield, (int)dmgDealt, 0.4f);
		}

		// Playback order is the attacker's fire group, then the hits, then a 1 s pause. After
		// that, ship positions and the camera are reset.
		seqData.GetSeqAction().Add(allTaskCollection);
		seqData.GetSeqAction().Add(coordinatedAttackTaskCollection);
		seqData.GetSeqAction().Add(DelayCoroutine(1.0f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}

	/// <summary>
	/// Waits 0.5 s, then spawns the muzzle flash and a shield-ignoring projectile one unit ahead of
	/// the attacker. The projectile is tweened WEAPON_TRAVEL_DISTANCE forward in 0.4 s while the
	/// railgun sound plays, and the coroutine ends without waiting for the tween.
	/// </summary>
	private IEnumerator HardcodedSuperMassCannonFire(ShipCombat c, ActionSeqData seqData) {
		if(c == null) yield break;
		if(seqData == null) yield break;

		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 1.0f;
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;
		float elapsedTime = 0.0f;
		while(elapsedTime < 0.5f) {
			elapsedTime += Time.deltaTime;
			yield return null;

		}

		GameObject weaponOnShoot = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_shoot", spawnPosition, c.go.transform.rotation, 3.0f);
		weaponOnShoot.SetActive(true);

		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_Projectile", spawnPosition, c.go.transform.rotation, 3.0f);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			projectileScript.ignoreShield = true;
			projectileScript.IsTargetingSpecificShip = true;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
		tweenArgs.Add("time", 0.4f);
		iTween.MoveTo(weaponPrefab, tweenArgs);
		AudioManager.current.play_sfx("sfx_railgun");
	}

	/// <summary>
	/// Spawns a projectile halfway along WEAPON_TRAVEL_DISTANCE in front of the target, facing it.
	/// The projectile is tweened to a point that far behind the target, so it passes through. After
	/// 0.2 s an explosion is spawned at the target, using the projectile's rotation at that moment.
	/// </summary>
	private IEnumerator HardcodedSuperMassCannonHitTarget(ShipCombat c, ActionSeqData seqData) {
		if(c == null) yield break;
		if(seqData == null) yield break;

		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE * 0.5f;
		// A temporary object used only to get a rotation that faces the target through LookAt. It
		// is destroyed at the end of the coroutine.
		GameObject spawnObject = new GameObject();
		spawnObject.transform.position = spawnPosition;
		spawnObject.transform.LookAt(c.go.transform);
		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_Projectile", spawnPosition, spawnObject.transform.rotation, 3.0f);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			projectileScript.ignoreShield = true;
			projectileScript.IsTargetingSpecificShip = true;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", c.go.transform.position - c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
		tweenArgs.Add("time", 0.6f);
		iTween.MoveTo(weaponPrefab, tweenArgs);
		float elapsedTime = 0.0f;
		while(elapsedTime < 0.2f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject explosion = CombatUIUtil.current.GetFxObject("fx_SuperMassCannon_explosion", c.go.transform.position, weaponPrefab.transform.rotation, 3.0f);
		explosion.SetActive(true);
		AudioManager.current.play_sfx("explosion");
		Destroy(spawnObject);
	}

	/// <summary>
	/// Hits the resolved target, then may hit one random active neighbour in the opposing grid.
	/// Damage is 3000 + power × 40 with effectiveness 2. The neighbour is hit only if the primary
	/// is destroyed with damage left over. Each hit also plays a second camera path next to the
	/// damage camera.
	/// </summary>
	private void ProcessSpectralCannon(ActionSeqData seqData) {
		if(seqData == null) return;
		if(seqData.activeShip == null) return;

		ShipCombat sAttacker = seqData.activeShip;
		ShipCombat t = null;
		if(!IsValidTarget(sAttacker.target)) {
			if(sAttacker.target != null) {
				t = GetSingleTarget(sAttacker.target.col);
			}
			if(t == null) {
				t = GetSingleTarget(sAttacker);
			}
		} else {
			t = sAttacker.target;
		}
		if(t == null) return;

		// get the target first 
		bool bAttackerIsTeam = sAttacker.isTeam();
		ShipCombat[,] tFormationGrid;
		List<ShipCombat> targets = new List<ShipCombat>();
		List<ShipCombat> secondaryTargets = new List<ShipCombat>();
		ShipCombat sT = null;
		targets.Add(t);
		if(bAttackerIsTeam) {
			tFormationGrid = rightFormationGrid;
		} else {
			tFormationGrid = leftFormationGrid;
		}
		// Scans the 3 × 3 block around the target, diagonals included, and drops cells outside the
		// grid. For example, a target at row 0, col 2 only checks rows 0–1 and cols 1–2.
		for(int i = -1; i <= 1; i++) {
			for(int j = -1; j <= 1; j++) {
				int rowValue = t.row + i;
				int colValue = t.col + j;
				if(rowValue >= 0 && rowValue < MAX_ROW && colValue >= 0 && colValue < MAX_COL) {
					sT = tFormationGrid[rowValue, colValue];
					// sT will be a random ship within 1 row or 1 column of the original target, different from target
					if((sT != null && sT != t) && !sT.deactivated) {				
						secondaryTargets.Add(sT);
					}
				}
			}
		}	

		GameObject secondaryTargetSpawnObject = null;
		if(secondaryTargets.Count > 0) {
			// Random.Range with int arguments excludes the upper bound, giving an index from 0 to
			// Count − 1.
			int randomIndex = UnityEngine.Random.Range(0, secondaryTargets.Count);
			Utils.DebugLog(" randomIndex is " + randomIndex);
			targets.Add(secondaryTargets[randomIndex]);
			// A helper placed at the primary and turned toward the chosen neighbour. Its rotation
			// aims the bounce effect, and the hit coroutine destroys it.
			secondaryTargetSpawnObject = new GameObject();
			secondaryTargetSpawnObject.transform.position = t.go.transform.position;
			secondaryTargetSpawnObject.transform.LookAt(secondaryTargets[randomIndex].go.transform);
		}			

		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(sAttacker, t, 0.8f));
		// SHIP MOVE 
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(sAttacker));

		ParallelTaskCollection allTaskCollection = new ParallelTaskCollection();
		SerialTaskCollection coordinatedAttackTaskCollection = new SerialTaskCollection();

		// camera sequence taken by attacker
		CameraSequence cameraPath1 = new CameraSequence();
		cameraPath1.cameraStartPosition = new Vector3(0.5f, 0.0f, 3.6f);
		cameraPath1.cameraLookAtPosition = new Vector3(0f, 0.1f, -0.1f);
		cameraPath1.alwaysLookAt = true;
		cameraPath1.isUsingPath = false;
		cameraPath1.cameraEndPosition = new Vector3(1.2f, 0f, 11.6f);
		cameraPath1.duration = 3.0f;
		cameraPath1.minDuration = 2.0f;
		allTaskCollection.Add(PlayCameraSequence(sAttacker, cameraPath1));
		allTaskCollection.Add(HardcodedSpectralCannonFire(sAttacker, seqData));
		// Display / Append "Skill Name" text on damage panel
		allTaskCollection.Add(DisplayDamageInfoCoroutine(sAttacker.ShipSpecialName, sAttacker.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

		CameraSequence cameraPath2 = new CameraSequence();
		cameraPath2.cameraStartPosition = new Vector3(0.6f, 0.2f, 3.2f);
		cameraPath2.cameraLookAtPosition = new Vector3(0f, 0.0f, 0.1f);
		cameraPath2.alwaysLookAt = true;
		cameraPath2.isUsingPath = false;
		cameraPath2.cameraEndPosition = new Vector3(0.8f, 0.2f, 2.0f);
		cameraPath2.duration = 3.0f;
		cameraPath2.minDuration = 2.0f;

		float dmg = 3000f + sAttacker.power * 40;
		float dmgDealt = 0.0f;// dmg according to bonus effectiveness
		int effectiveness = 2;
		int targetPrevShieldHp = 0;
		int targetPrevHp = 0;
		int dmgAbsorbedByShield = 0;
		bool bGoThroughAll = false;
		for(int i = 0; i < targets.Count; i++) {
			// The list holds at most two ships, so this only decides whether the secondary is hit.
			if(i != 0 && !bGoThroughAll) break;
			t = targets[i];
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
			if(t == null) continue;
			dmgAbsorbedByShield = 0;
			targetPrevShieldHp = (int)t.shieldHp;
			targetPrevHp = (int)t.hp;
			// check if there's shield
			if(t.shieldHp > 0f) {
				dmgDealt = CombatUtil.CalculateDmgAfterShield(dmg, effectiveness, t);
				dmgAbsorbedByShield = targetPrevShieldHp - (int)t.shieldHp;
			} else {
				dmgDealt = dmg;
			}
			if(dmgDealt != 0f) {
				dmgDealt = CombatUtil.CalculateDmg(dmgDealt, effectiveness, sAttacker, t);
				dmgDealt = Mathf.Max(1, Mathf.CeilToInt(dmgDealt)); // dealt damage is always at minimum 1.
				t.receiveDamage((int)dmgDealt);
			}
			// check for armor
			float hullDmgDiffFromArmor = (float)targetPrevHp * (1 / CombatUtil.CalculateDmgAfterArmorMultiplier(t.armor));
			dmg = dmg - (dmgAbsorbedByShield + hullDmgDiffFromArmor);
			// Only the primary (i == 0) can set the flag, by being destroyed with damage left
			// over. A surviving ship clears it.
			if(t.hp <= 0f) {
				t.IsScheduledToExplode = true;
				if(dmg > 0 && i == 0) {
					bGoThroughAll = true;
				}
			} else {
				bGoThroughAll = false;
			}
			ParallelTaskCollection cameraTaskCollection = new ParallelTaskCollection();
			SerialTaskCollection tTaskCollection = new SerialTaskCollection();
			Color32 txtColorToUse = GetDamageEffectivenessColor(effectiveness, t);
			tTaskCollection.Add(UpdateDisplayDamageCoroutine(0, dmgAbsorbedByShield + (int)dmgDealt, string.Empty, txtColorToUse, txtColorToUse));
			// specific attack and visuals per ship if any
			if(bGoThroughAll) {
				tTaskCollection.Add(HardcodedSpectralCannonHitTarget(t, seqData, secondaryTargetSpawnObject));
			} else {
				tTaskCollection.Add(HardcodedSpectralCannonHitTarget(t, seqData, null));
			}
			// Shield up
			tTaskCollection.Add(UpdateShieldBar(t, dmgAbsorbedByShield));
			// ship hit (deactivate / explode if hp = 0
			tTaskCollection.Add(UpdateHPBar(t, (int)dmgDealt));
			// Reads the flag set above rather than checking hp again.
			if(t.IsScheduledToExplode) {
				tTaskCollection.Add(ExplodeShip(t));
			} else {
				tTaskCollection.Add(DelayCoroutine(0.5f)); // this one is to give a delay for SFX to trigger ahaha
			}

			// on receive damage camera move
			cameraTaskCollection.Add(CameraOnReceiveDamage(t, !bAttackerIsTeam));
			cameraTaskCollection.Add(PlayCameraSequence(t, cameraPath2));
			cameraTaskCollection.Add(tTaskCollection);

			coordinatedAttackTaskCollection.Add(cameraTaskCollection);

			// for post action purpose afterwards
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, dmgAbsorbedByShield, (int)dmgDealt, 0.4f);
		}

		seqData.GetSeqAction().Add(allTaskCollection);
		seqData.GetSeqAction().Add(coordinatedAttackTaskCollection);
		seqData.GetSeqAction().Add(DelayCoroutine(1.0f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}

	/// <summary>
	/// Waits 0.5 s, then spawns the muzzle flash and a shield-ignoring projectile 0.7 ahead of the
	/// attacker. The projectile is tweened WEAPON_TRAVEL_DISTANCE forward in 0.1 s while the laser
	/// sound plays.
	/// </summary>
	private IEnumerator HardcodedSpectralCannonFire(ShipCombat c, ActionSeqData seqData) {
		if(c == null) yield break;
		if(seqData == null) yield break;

		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 0.7f;
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;
		float elapsedTime = 0.0f;
		while(elapsedTime < 0.5f) {
			elapsedTime += Time.deltaTime;
			yield return null;

		}

		GameObject weaponOnShoot = CombatUIUtil.current.GetFxObject("fx_OrangeLaserFire2", spawnPosition, c.go.transform.rotation, 3.0f);
		weaponOnShoot.SetActive(true);

		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_SpectralCannon", spawnPosition, c.go.transform.rotation, 3.0f);
		weaponPrefab.SetActive(true);
		// Shifts the projectile 0.01 along world x, not along the ship's local axes.
		weaponPrefab.transform.position = new Vector3(weaponPrefab.transform.position.x + 0.01f, weaponPrefab.transform.position.y, weaponPrefab.transform.position.z);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			projectileScript.ignoreShield = true;
			projectileScript.IsTargetingSpecificShip = true;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
		tweenArgs.Add("time", 0.1f);
		iTween.MoveTo(weaponPrefab, tweenArgs);
		AudioManager.current.play_sfx("sfx_laser");
	}

	/// <summary>
	/// Fires a projectile from WEAPON_TRAVEL_DISTANCE in front of the target into it and waits the
	/// full 0.6 s flight. If a bounce helper is given, it then launches a second projectile from
	/// the target along the helper's facing. Finally it spawns the explosion and destroys both
	/// helpers, so each helper can only be used once.
	/// </summary>
	private IEnumerator HardcodedSpectralCannonHitTarget(ShipCombat c, ActionSeqData seqData, GameObject bounceSpawnObject) {
		if(c == null) yield break;
		if(seqData == null) yield break;

		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;
		GameObject spawnObject = new GameObject();
		spawnObject.transform.position = spawnPosition;
		spawnObject.transform.LookAt(c.go.transform);
		GameObject weaponPrefab = CombatUIUtil.current.GetFxObject("fx_SpectralCannon", spawnPosition, spawnObject.transform.rotation, 3.0f);
		weaponPrefab.SetActive(true);
		ProjectilePrefabScript projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
		if(projectileScript != null) {
			projectileScript.ignoreShield = true;
			projectileScript.IsTargetingSpecificShip = true;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", c.go.transform.position);
		tweenArgs.Add("time", 0.6f);
		iTween.MoveTo(weaponPrefab, tweenArgs);
		// done with hit effect first
		float elapsedTime = 0.0f;
		while(elapsedTime < 0.6f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		// then bounce back effect if any secondary targets
		if(bounceSpawnObject != null) {
			// Moves the helper to the target's position at hit time, since it was placed when the
			// attack was queued. Its rotation still points at the neighbour.
			bounceSpawnObject.transform.position = c.go.transform.position;
			GameObject weaponBouncePrefab = CombatUIUtil.current.GetFxObject("fx_SpectralCannon", bounceSpawnObject.transform.position, bounceSpawnObject.transform.rotation, 3.0f);
			weaponBouncePrefab.SetActive(true);
			tweenArgs = new Hashtable();
			tweenArgs.Add("easeType", "linear");
			Vector3 bounceTargetPosition = bounceSpawnObject.transform.position + bounceSpawnObject.transform.forward * WEAPON_TRAVEL_DISTANCE;
			tweenArgs.Add("position", bounceTargetPosition);
			tweenArgs.Add("time", 0.6f);
			iTween.MoveTo(weaponBouncePrefab, tweenArgs);
		}
		GameObject explosion = CombatUIUtil.current.GetFxObject("fx_RedSparksExplosion", c.go.transform.position, weaponPrefab.transform.rotation, 3.0f);
		explosion.SetActive(true);
		AudioManager.current.play_sfx("explosion");
		Destroy(spawnObject);
		if(bounceSpawnObject != null) {
			Destroy(bounceSpawnObject);
		}
	}

	/// <summary>
	/// Moves action points from the target to the caster at once. The amount is t.currentMaxAction
	/// × t.GetShipActionPercent(); for example, 100 × 0.4 moves 40. Unlike the other skills here,
	/// this one wires the end of the turn into its own post-action sequence.
	/// </summary>
	private void ProcessAbduct(ActionSeqData seqData) {
		if(seqData == null) return;
		if(seqData.activeShip == null) return;

		ShipCombat s = seqData.activeShip;
		ShipCombat t = IsValidTarget(s.target) ? s.target : GetSingleTarget(s);
		if(t == null) return;

		// animate target thing to show which target will be attack by which front lines
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(s, t, 0.8f));
		// SHIP MOVE 
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(s));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));

		ParallelTaskCollection allTaskCollection = new ParallelTaskCollection();

		// The value is worked out before either ship changes, so the target's loss and the
		// caster's gain are equal.
		float abductPercent = t.GetShipActionPercent();
		float abductValue = t.currentMaxAction * abductPercent;
		t.AddShipAction(-abductValue, false);
		s.AddShipAction(abductValue, false);

		// camera sequence taken by attacker
		CameraSequence cameraPath1 = new CameraSequence();
		cameraPath1.cameraStartPosition = new Vector3(-1.6f, -0.7f, 1.9f);
		cameraPath1.cameraLookAtPosition = new Vector3(0f, 0.3f, 0f);
		cameraPath1.alwaysLookAt = true;
		cameraPath1.isUsingPath = false;
		cameraPath1.cameraEndPosition = new Vector3(-0.6f, -0.1f, 2.0f);
		cameraPath1.duration = 5.0f;
		cameraPath1.minDuration = 4.0f;
		allTaskCollection.Add(PlayCameraSequence(t, cameraPath1));
		allTaskCollection.Add(HardcodedUFOFire(s, t, seqData));
		// Display / Append "Skill Name" text on damage panel
		allTaskCollection.Add(DisplayDamageInfoCoroutine(s.ShipSpecialName, s.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));

		seqData.GetSeqAction().Add(allTaskCollection);
		seqData.GetSeqAction().Add(DelayCoroutine(1.0f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		seqData.GetSeqAction().onComplete += delegate {
			ShowHpPanel(true);
		};

		// for post action purpose afterwards
		seqData.GetSeqPostAction().Add(UpdateActionBar(s));
		seqData.GetSeqPostAction().Add(UpdateActionBar(t));
		seqData.GetSeqPostAction().Add(DelayCoroutine(0.01f));
		// Handlers run in subscription order, so the turn ends before the damage info panel is
		// reset.
		seqData.GetSeqPostAction().onComplete += ProcessTurnEnd;
		seqData.GetSeqPostAction().onComplete += ResetDamageInfoPanel;
	}

	/// <summary>
	/// Converts three points relative to the target, snaps the attacker to the first point and
	/// flies it along the curve in 2.6 s, easing and facing along the path. It then spawns the beam
	/// 0.23 below the attacker along its up axis. The attacker stays at the end of the path, and
	/// the action sequence's completion handlers include ResetAllShipPositions.
	/// </summary>
	private IEnumerator HardcodedUFOFire(ShipCombat c, ShipCombat t, ActionSeqData seqData) {
		if(c == null || t == null) yield break;
		if(seqData == null) yield break;

		float duration = 2.6f;
		Vector3[] path = new Vector3[]{
			ConvertCameraSequenceVector(t, new Vector3(-7.574796f, 2.656111f, -4.542941f)),
			ConvertCameraSequenceVector(t, new Vector3(-2.403818f, 0.6190351f, -1.430122f)),
			ConvertCameraSequenceVector(t, new Vector3(0.07766515f, 0.6898007f, 0.06241226f)),
		};
		c.go.transform.position = path[0];

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", iTween.EaseType.easeInOutSine);
		tweenArgs.Add("time", duration);
		tweenArgs.Add("path", path);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(c.go, tweenArgs);
		AudioManager.current.play_sfx("combat/ship_specials/sfx_ufo_drone");

		float elapsedTime = 0.0f;
		// Waits 2.8 s, 0.2 s longer than the flight, so the attacker has arrived before the beam
		// appears.
		while(elapsedTime < 2.8f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		GameObject beam = CombatUIUtil.current.GetFxObject("fx_UfoSpecial", c.go.transform.position + c.go.transform.up * -0.23f, c.go.transform.rotation, 3.0f);
		beam.SetActive(true);
	}

	#endregion //end of HARDCODED (character specific) action functions here
}

/*
 * Scripts four special attacks (ruby ray, inferno bomb, rocket typhoon and juggernaut ram) as
 * parts of the partial Combat2 class. Each Process method picks its targets and applies shield and
 * hull damage to the ShipCombat objects right away. It then queues coroutines into the
 * ActionSeqData's start-turn, action and post-action collections, so bars, popups and explosions
 * later replay numbers that were already settled. The Hardcoded coroutines spawn effects through
 * CombatUIUtil.current.GetFxObject, start iTween moves, and count Time.deltaTime so the parallel
 * and serial task collections know how long each visual lasts. Ruby ray, inferno bomb and
 * juggernaut ram hook the action sequence's onComplete to restore ship and camera positions;
 * rocket typhoon does not.
 */
using UnityEngine;
using System.Collections;
using Svelto.Tasks;
using System.Collections.Generic;
using System;

public partial class Combat2 : MonoBehaviour {
	
	#region Ruby Ray
	
	/// <summary>
	/// Process ruby ray attack.
	/// </summary>
	/// <param name="seqData"> Action sequence data. </param>
	private void ProcessRubyRayAttack(ActionSeqData seqData) {
		// Without a sequence or an active ship nothing is queued and no damage is dealt.
		if (seqData == null || seqData.activeShip == null) { return; }
		
		ShipCombat c = seqData.activeShip;
		ShipCombat t = null;
		
		// Find a valid target
		if (!IsValidTarget(c.target)) {
			// Fallback order when the selected target is not valid: first GetSingleTarget with
			// that target's col value, then any target for c, and if both give null the attack is
			// dropped at the check below.
			if (c.target != null) {
				t = GetSingleTarget(c.target.col); // Get any ship on the same row as the selected target
			}
			
			if (t == null) {
				t = GetSingleTarget(c); // Get any target
			}
		}
		else {
			t = c.target;
		}
		
		if (t == null) { return; }
		
		// The attacker's side picks the grid that gets hit: ships for which isTeam() is true
		// strike rightFormationGrid, all others strike leftFormationGrid.
		bool isTeam = c.isTeam();
		ShipCombat[,] grid;
		List<ShipCombat> targets = new List<ShipCombat>();
		ShipCombat target = null;
		
		if (isTeam) {
			grid = rightFormationGrid;
		} else {
			grid = leftFormationGrid;
		}
		
		// The ruby ray damages the target and any ship in the same column
		for (int i = 0; i < MAX_ROW; i++) {
			// The grid is indexed [row, column]. Every row of t's column is scanned, so t itself
			// is included when it sits in that grid, and empty or deactivated slots are skipped.
			// With ships in two of the column's rows, targets holds two entries.
			target = grid[i, t.col];
			if (target != null && !target.deactivated) {
				targets.Add(target);
			}
		}
		
		// The indicator animates from the attacker to t, and the attacker is placed for the
		// cinematic before any of the fire or hit tasks that are added further down.
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(c));
		
		// parallelSeq holds the shot, the camera move and the skill banner, which play together.
		// serialSeq gets one hit sub-sequence per column target, so the hits play one after
		// another.
		ParallelTaskCollection parallelSeq = new ParallelTaskCollection();
		SerialTaskCollection serialSeq = new SerialTaskCollection();
		
		parallelSeq.Add(HardcodedRubyRayFire(c, seqData));
		parallelSeq.Add(HardcodedRubyRayCamera(c, isTeam));
		parallelSeq.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
		// Calculate damage (damage based on power)
		
		float damage = 1000 + (c.power * 35.0f);
		// Raw damage is 1000 plus 35 per point of power, so power 20 gives 1700. Every ship in the
		// column starts from this same value before its own shield and CalculateDmg are applied.
		float totalDamage = 0;
		int shieldDamage = 0;
		// The Energy type is used for every shield, damage and colour lookup in this attack.
		int type = (int)Weapon.DamageType.Energy;
		
		// Apply damage to the targets
		for (int i = 0; i < targets.Count; i++) {
			target = targets[i];
			// Each column ship is also queued for cinematic placement. These placements sit ahead
			// of parallelSeq in the action sequence.
			seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(target, false));
			
			if (target == null) { continue; }
			// Reset so a shielded target's value does not carry over to an unshielded one.
			shieldDamage = 0;
			
			// Apply damage after shield
			int targetShieldHp = (int)target.shieldHp;
			// targetShieldHp is read before CalculateDmgAfterShield, which lowers target.shieldHp
			// and returns what is left for the hull. The drop is the shield damage: a shield going
			// from 300 to 0 gives shieldDamage 300.
			if (target.shieldHp > 0) {
				totalDamage = CombatUtil.CalculateDmgAfterShield(damage, type, target);
				shieldDamage = targetShieldHp - (int)target.shieldHp;
			}
			else {
				totalDamage = damage;
			}
			
			// No damage to shield, apply all damage to hull
			if (totalDamage != 0) {
				// Leftover damage goes through CalculateDmg with attacker and target, is rounded
				// up, and is raised to at least 1, so 0.2 becomes 1. When the shield took
				// everything, totalDamage stays 0 and the hull, the HP bar and the hull popup all
				// get 0.
				totalDamage = CombatUtil.CalculateDmg (totalDamage, type, c, target);
				totalDamage = Mathf.Max(1, Mathf.CeilToInt(totalDamage));
				// HP changes here, while the sequence is being built. Everything queued below only
				// shows this change, so the hp check further down already sees the result of this
				// hit.
				target.receiveDamage((int)totalDamage);
			}
			
			// Per target, the camera reaction runs beside a serial chain. The chain shows the
			// damage number, plays the impact effects, updates the shield bar and then the HP bar,
			// and ends with an explosion or a half-second pause.
			ParallelTaskCollection parallelSubSeq = new ParallelTaskCollection();
			SerialTaskCollection serialSubSeq = new SerialTaskCollection();
			
			Color32 color = GetDamageEffectivenessColor(type, target);
			// Update display damage. This executes after the ruby ray has hit its target as dictated by the SerialTaskCollection
			serialSubSeq.Add(UpdateDisplayDamageCoroutine(0, (shieldDamage) + (int)totalDamage, string.Empty, color, color));
			serialSubSeq.Add(HardcodedRubyRayHitTarget(target, seqData));
			serialSubSeq.Add(UpdateShieldBar(target, shieldDamage));
			serialSubSeq.Add(UpdateHPBar(target, (int)totalDamage));
			
			// IsScheduledToExplode is set now, during setup, while ExplodeShip only plays when the
			// chain reaches it.
			if (target.hp <= 0) {
				target.IsScheduledToExplode = true;
				serialSubSeq.Add(ExplodeShip(target));
			}
			else {
				serialSubSeq.Add(DelayCoroutine(0.5f));
			}
			
			// The !isTeam value is passed because this call concerns the target's side, the
			// opposite of the attacker's.
			parallelSubSeq.Add(CameraOnReceiveDamage(target, !isTeam));
			parallelSubSeq.Add(serialSubSeq);
			
			serialSeq.Add(parallelSubSeq);
			
			// Popups go into the post-action sequence with a 0.4 value, not into this hit chain.
			CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), target, shieldDamage, (int)totalDamage, 0.4f);
		}
		
		// Queued in this order: the shot group, the per-target hit chain, then a one-second delay.
		seqData.GetSeqAction().Add(parallelSeq);
		seqData.GetSeqAction().Add(serialSeq);
		seqData.GetSeqAction().Add(DelayCoroutine(1.0f));
		
		// The onComplete handlers undo the cinematic placement and the camera moves once the
		// action sequence ends.
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}
	
	/// <summary>
	/// Sets up visual elements for ruby ray attack.
	/// </summary>
	/// <returns> Coroutine Enumerator. </returns>
	/// <param name="c"> This ship. </param>
	/// <param name="seqData"> Action Seqeunce Data. </param>
	private IEnumerator HardcodedRubyRayFire(ShipCombat c, ActionSeqData seqData) {
		// Steps: a charging effect appears 0.9 in front of the ship and 0.07 below it, about 1.3 s
		// pass, the orb and the ray appear, 0.1 s more pass, a light effect is added, one frame is
		// skipped, and the ray is tweened forward. The coroutine ends as soon as that last tween
		// starts, not when the ray arrives.
		if (c == null) { yield break; }
		if (seqData == null) { yield break; }
		
		Vector3 spawnPosition = c.go.transform.position;
		spawnPosition += c.go.transform.forward * 0.9f;
		spawnPosition += c.go.transform.up * -0.07f;
		
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * WEAPON_TRAVEL_DISTANCE;
		
		// Effects take the ship's rotation, so the charge and the ray point along the ship's
		// forward axis.
		GameObject rubyrayCharging = CombatUIUtil.current.GetFxObject("fx_LaserChargingRed", spawnPosition, c.go.transform.rotation, 3.0f);
		rubyrayCharging.SetActive(true);
		AudioManager.current.play_sfx("sfx_big_laser");
		
		// Wait while charging takes place
		float elapsedTime = 0;
		// Time.deltaTime is summed until it reaches 1.3. The loop exits on the first frame at or
		// past that total, so the real wait is slightly longer than 1.3 s.
		while (elapsedTime < 1.3) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		GameObject rubyrayFireOrb = CombatUIUtil.current.GetFxObject("fx_RedLaserFire2", spawnPosition, c.go.transform.rotation, 3.0f);
		rubyrayFireOrb.SetActive(true);
		
		GameObject rubyray = CombatUIUtil.current.GetFxObject("fx_RubyRay", spawnPosition, c.go.transform.rotation, 3.0f);
		rubyray.SetActive(true);

		rubyray.transform.position = new Vector3(rubyray.transform.position.x + 0.01f, rubyray.transform.position.y, rubyray.transform.position.z);
		
		// Wait for ruby ray to appear before moving it
		elapsedTime = 0;
		while (elapsedTime < 0.1) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		// The sign is +1 for team ships and -1 otherwise, so the light sits 0.1 to the ship's
		// right for team ships and to its left for the others.
		int directionModifier = !c.isTeam() ? -1 : 1;
		GameObject rubyraylight = CombatUIUtil.current.GetFxObject("fx_RubyRayLight", spawnPosition, c.go.transform.rotation, 3.0f);
		rubyraylight.transform.position += c.go.transform.right * 0.1f * directionModifier;
		rubyraylight.SetActive(true);
		
		// HACK: Unknown bug... iTween will behave strangely if all the attributes are set at the same time
		yield return null;
		
		// The ray moves in a straight line from spawnPosition to spawnPosition plus forward times
		// WEAPON_TRAVEL_DISTANCE.
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", spawnPosition + c.go.transform.forward * WEAPON_TRAVEL_DISTANCE);
		tweenArgs.Add("time", 0.1f); // Travel distance is 10 meters
		iTween.MoveTo(rubyray, tweenArgs);
	}
	/// <summary>
	/// Hardcoded ruby ray camera.
	/// </summary>
	/// <returns> Coroutine Enumerator. </returns>
	/// <param name="c"> C. </param>
	/// <param name="isTeam"> If set to <c>true</c> is team. </param>
	private IEnumerator HardcodedRubyRayCamera(ShipCombat c, bool isTeam = true) {
		// The camera starts 2 ahead of the ship, 0.25 below it and 0.75 to the side (the side
		// flips with isTeam), facing a point 1 ahead. It then slides to 1.75 ahead over 2 s, a
		// push of 0.25 along the ship's forward axis.
		if (c == null) { yield break; }
		
		float elapsedTime = 0;
		float duration = 2.0f;
		
		int directionModifier = 1;
		if (!isTeam) {
			directionModifier = -1;
		}
			
		Vector3 initialPosition = c.go.transform.position;
		initialPosition += c.go.transform.forward * 2.0f;
		initialPosition += c.go.transform.up * -0.25f;
		initialPosition += c.go.transform.right * 0.75f * directionModifier;
		
		Vector3 lookAtPosition = c.go.transform.position;
		lookAtPosition += c.go.transform.forward * 1.0f;

		Camera.main.transform.position = initialPosition;
		Camera.main.transform.LookAt(lookAtPosition);
		
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * 1.75f;
		targetPosition += c.go.transform.up * -0.25f;
		targetPosition += c.go.transform.right * 0.75f * directionModifier;
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", targetPosition);
		tweenArgs.Add("time", duration);
		
		// Any tween still running on the camera is stopped so it cannot compete with the new
		// MoveTo.
		iTween.Stop(Camera.main.gameObject);
		iTween.MoveTo(Camera.main.gameObject, tweenArgs);
		
		// The coroutine waits the full 2 s, which keeps the parallel group alive at least that
		// long. LookAt is not repeated, so the camera keeps its first orientation while it moves.
		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// c must be non-null and have a go. The ruby ray loop skips null targets before it queues this
	/// call. The flare is raised 0.5 along the target's up axis, the fire effect sits at the
	/// target's centre, and the coroutine then lasts about 0.2 s.
	/// </summary>
	private IEnumerator HardcodedRubyRayHitTarget(ShipCombat c, ActionSeqData seqData) {
		Vector3 rubyrayImpactPosition = c.go.transform.position;
		
		GameObject rubyimpactflare = CombatUIUtil.current.GetFxObject("fx_RedLaserFire6", rubyrayImpactPosition, c.go.transform.rotation, 3.0f);
		rubyimpactflare.transform.position += c.go.transform.up * 0.5f;
		rubyimpactflare.SetActive(true);
		
		GameObject impactFire = CombatUIUtil.current.GetFxObject("fx_RedLaserFire5", rubyrayImpactPosition, c.go.transform.rotation, 3.0f);
		impactFire.SetActive(true);
		
		float elapsedTime = 0;
		while (elapsedTime < 0.2f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
	#endregion
	#region Inferno Bomb
	
	/// <summary>
	/// Process inferno bomb attack.
	/// </summary>
	/// <param name="seqData"> Action sequence data. </param>
	private void ProcessInfernoBombAttack(ActionSeqData seqData) {
		// Without a sequence or an active ship nothing is queued and no damage is dealt.
		if (seqData == null || seqData.activeShip == null) { return; }
		
		ShipCombat c = seqData.activeShip;
		// The selected target is used if valid. Otherwise GetSingleTargetLeastHp picks one for c's
		// side, and the attack is dropped if that pick is not valid either.
		ShipCombat t = c.target;
		
		// Find a valid target
		if (!IsValidTarget(t)) {
			// Find target with least hp
			t = GetSingleTargetLeastHp(c.isTeam());
		}
		
		if (!IsValidTarget(t)) { return; }
		
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t));
		// When the start-turn sequence completes, both ships are placed and the inferno sound
		// plays at once. These are plain calls in the handler, not queued coroutines as in the
		// ruby ray.
		seqData.GetSeqStartTurn().onComplete += () => {
			PositionShipForCinematic(c);
			PositionShipForCinematic(t, false);

			AudioManager.current.play_sfx("sfx_ship_skill_inferno");
		};
		
		ParallelTaskCollection parallelSeq = new ParallelTaskCollection();
		SerialTaskCollection serialSeq = new SerialTaskCollection();
		CameraSequence cameraSequence;
		
		// Code handles many things simultaneously (camera, fireball orbiting around the target)
		cameraSequence = new CameraSequence();
		// The first camera sequence is given to PlayCameraSequence with the attacker. With
		// isUsingPath set, it passes through the two waypoints between its start and end points,
		// and it runs beside the fireball coroutine and the banner.
		cameraSequence.cameraStartPosition = new Vector3(0.0f, 0.3f, 5.0f);
		cameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.0f, 0.5f);
		cameraSequence.alwaysLookAt = true;
		cameraSequence.isUsingPath = true;
		cameraSequence.listOfWayPoints = new Vector3[] {
			new Vector3(1.0f, 0.5f, 2.0f),
			new Vector3(1.0f, 0.5f, -3.0f) // Orbit around
		};
		cameraSequence.cameraEndPosition = new Vector3(0.0f, 0.5f, -5.0f);
		cameraSequence.duration = 4.0f;
		cameraSequence.minDuration = 2.1f;
		
		parallelSeq.Add(PlayCameraSequence(c, cameraSequence));
		parallelSeq.Add(HardcodedInfernoBombFire(c));
		parallelSeq.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
		
		// Calculate damage (damage based on power)
		float damage = 500 + (c.power * 30.0f);
		// Raw damage is 500 plus 30 per point of power, so power 20 gives 1100.
		float totalDamage = 0;
		// displayedDamage collects the shield loss and then the hull loss, so at the end it equals
		// shieldDamage plus totalDamage.
		int displayedDamage = 0;
		int type = (int)Weapon.DamageType.Explosive;
		int shieldDamage = 0;
		
		// Apply damage after shield
		int shieldHp = (int)t.shieldHp;
		if (t.shieldHp > 0) {
			totalDamage = CombatUtil.CalculateDmgAfterShield(damage, type, t);
			shieldDamage = shieldHp - (int)t.shieldHp;
			displayedDamage += shieldDamage;
		}
		else {
			totalDamage = damage;
		}
		
		// No damage to shield, apply all damage to hull
		if (totalDamage != 0) {
			totalDamage = CombatUtil.CalculateDmg (totalDamage, type, c, t);
			// The hull value is rounded with CombatUtil.toNearestInt, not with the ceiling and
			// minimum of 1 used by the ruby ray.
			totalDamage = CombatUtil.toNearestInt(totalDamage);
			t.receiveDamage((int)totalDamage);
			displayedDamage += ((int)totalDamage);
		}
		
		// The colour reflects Explosive damage against t. The damage number is updated right away
		// during setup rather than queued as a coroutine.
		Color32 color = GetDamageEffectivenessColor(type, t);
		// Update display damage
		UpdateDisplayDamage(0, displayedDamage, string.Empty, color, color);
		
		ParallelTaskCollection parallelSubSeq = new ParallelTaskCollection();
		SerialTaskCollection serialSubSeq = new SerialTaskCollection();
		
		// Code handles many things simultaneously (camera, fireball hitting)
		cameraSequence = new CameraSequence();
		// The second camera sequence follows the target with a direct move (no path). The shield
		// bar, the HP bar and any explosion come after it in the serial chain.
		cameraSequence.cameraStartPosition = new Vector3(1.0f, 0.5f, 2.0f);
		cameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.0f, 0.5f);
		cameraSequence.alwaysLookAt = true;
		cameraSequence.isUsingPath = false;
		cameraSequence.cameraEndPosition = new Vector3(2.0f, 1.0f, 1.5f);
		cameraSequence.duration = 5.0f;
		cameraSequence.minDuration = 3.0f;
		
		serialSubSeq.Add(PlayCameraSequence(t, cameraSequence));
		serialSubSeq.Add(UpdateShieldBar(t, shieldDamage));
		serialSubSeq.Add(UpdateHPBar(t, (int)totalDamage));
		
		// Unlike the ruby ray, a target that survives gets no closing pause.
		if (t.hp <= 0) {
			t.IsScheduledToExplode = true;
			serialSubSeq.Add(ExplodeShip(t));
		}
		
		parallelSubSeq.Add(HardcodedInfernoBombFireHit(t));
		parallelSubSeq.Add(serialSubSeq);
		
		serialSeq.Add(parallelSubSeq);
		
		// Queued in this order: the launch group, then the hit group. The shield and hull popups
		// go into the post-action sequence.
		seqData.GetSeqAction().Add(parallelSeq);
		seqData.GetSeqAction().Add(serialSeq);
		
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, shieldDamage, (int)totalDamage, 0.4f);
	}
	/// <summary>
	/// Sets up visual elements for inferno bomb attack.
	/// </summary>
	/// <returns> Coroutine Enumerator. </returns>
	/// <param name="c"> This ship. </param>
	private IEnumerator HardcodedInfernoBombFire(ShipCombat c) {
		// Two fireballs appear 2 ahead of the given ship and 1 to either side. Their projectile
		// scripts are pointed at that same ship. Each fireball follows a two-point path out to 1.5
		// on its side and back into the ship's centre over 2 s, and the coroutine lasts about 3.2
		// s in all.
		Hashtable tweenArgs = new Hashtable();
		
		GameObject ship = c.go;
		ProjectilePrefabScript projectileScript = null;
		if (ship == null) { yield break; }
		
		GameObject fireball1 = CombatUIUtil.current.GetFxObject("fx_Fireball2", ship.transform.position + ship.transform.right * 1.0f + ship.transform.forward * 2.0f, ship.transform.rotation, 3.0f);
		projectileScript = fireball1.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			// ResetProjectile runs before the fields are set, so the values assigned after it are
			// the ones that stay in effect.
			projectileScript.ResetProjectile();
			projectileScript.fxExplosionName = "fx_ChainExplosion";
			projectileScript.sfxExplosionName = "explosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = fireball1;

			projectileScript.targetShip = c;
			projectileScript.IsTargetingSpecificShip = true;
		}
		
		GameObject fireball2 = CombatUIUtil.current.GetFxObject("fx_Fireball2", ship.transform.position + ship.transform.right * -1.0f + ship.transform.forward * 2.0f, ship.transform.rotation, 3.0f);
		projectileScript = fireball2.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			projectileScript.ResetProjectile();
			projectileScript.fxExplosionName = "fx_ChainExplosion";
			projectileScript.sfxExplosionName = "explosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = fireball2;

			projectileScript.targetShip = c;
			projectileScript.IsTargetingSpecificShip = true;
		}
		
		// Each path bends outward from the ±1 spawn offset to ±1.5 and then closes on the ship's
		// position, so the two fireballs meet at the centre.
		Vector3[] path1 = new Vector3[] {
			ship.transform.position + ship.transform.right * 1.5f + ship.transform.forward * 1.0f,
			ship.transform.position
		};
		
		Vector3[] path2 = new Vector3[] {
			ship.transform.position + ship.transform.right * -1.5f + ship.transform.forward * 1.0f,
			ship.transform.position
		};
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("path", path1);
		tweenArgs.Add("time", 2.0f);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktarget", ship.transform.position);
		
		iTween.MoveTo(fireball1, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("path", path2);
		tweenArgs.Add("time", 2.0f);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktarget", ship.transform.position);

		iTween.MoveTo(fireball2, tweenArgs);
		
		float elapsedTime = 0;
		// The 3.2 s wait outlasts the 2 s tweens, so the group holds for about 1.2 s after the
		// fireballs arrive.
		while (elapsedTime < 3.2f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
	/// <summary>
	/// Executes after inferno bomb has hit the target.
	/// </summary>
	/// <returns> Coroutine Enumerator. </returns>
	/// <param name="c"> Target ship. </param>
	private IEnumerator HardcodedInfernoBombFireHit(ShipCombat c) {
		// Repeats the steps of HardcodedInfernoBombFire around whatever ship is passed in.
		// ProcessInfernoBombAttack passes the target, so this second pair of fireballs closes on t
		// while t's camera sequence plays.
		Hashtable tweenArgs = new Hashtable();
		
		GameObject ship = c.go;
		ProjectilePrefabScript projectileScript = null;
		if (ship == null) { yield break; }
		
		GameObject fireball1 = CombatUIUtil.current.GetFxObject("fx_Fireball2", ship.transform.position + ship.transform.right * 1.0f + ship.transform.forward * 2.0f, ship.transform.rotation, 3.0f);
		projectileScript = fireball1.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			projectileScript.ResetProjectile();
			projectileScript.fxExplosionName = "fx_ChainExplosion";
			projectileScript.sfxExplosionName = "explosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = fireball1;

			projectileScript.targetShip = c;
			projectileScript.IsTargetingSpecificShip = true;
		}
		
		GameObject fireball2 = CombatUIUtil.current.GetFxObject("fx_Fireball2", ship.transform.position + ship.transform.right * -1.0f + ship.transform.forward * 2.0f, ship.transform.rotation, 3.0f);
		projectileScript = fireball2.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			projectileScript.ResetProjectile();
			projectileScript.fxExplosionName = "fx_ChainExplosion";
			projectileScript.sfxExplosionName = "explosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = fireball2;

			projectileScript.targetShip = c;
			projectileScript.IsTargetingSpecificShip = true;
		}
		
		Vector3[] path1 = new Vector3[] {
			ship.transform.position + ship.transform.right * 1.5f + ship.transform.forward * 1.0f,
			ship.transform.position
		};
		
		Vector3[] path2 = new Vector3[] {
			ship.transform.position + ship.transform.right * -1.5f + ship.transform.forward * 1.0f,
			ship.transform.position
		};
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("path", path1);
		tweenArgs.Add("time", 2.0f);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktarget", ship.transform.position);
		
		iTween.MoveTo(fireball1, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("path", path2);
		tweenArgs.Add("time", 2.0f);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktarget", ship.transform.position);

		iTween.MoveTo(fireball2, tweenArgs);
		
		float elapsedTime = 0;
		// This wait decides how long the hit group's parallel branch lasts, next to the serial
		// chain of the camera sequence and the bars.
		while (elapsedTime < 3.2f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
	
	#endregion
	#region Rocket Typhoon
	
	/// <summary>
	/// Process rocket typhoon attack.
	/// </summary>
	/// <param name="seqData"> Action sequence data. </param>
	private void ProcessRocketTyphoon(ActionSeqData seqData) {
		// Without a sequence or an active ship nothing is queued and no damage is dealt.
		if (seqData == null || seqData.activeShip == null) { return; }
		
		ShipCombat c = seqData.activeShip;
		bool isTeam = c.isTeam();
		List<ShipCombat> affectedTargets = new List<ShipCombat>();
		ShipCombat target = null;
		// There is no single target: team ships hit every valid ship in rightChars, the others hit
		// leftChars. A null array ends the attack before anything is queued.
		ShipCombat[] chars = !isTeam ? leftChars : rightChars;
		if (chars == null) { return; }
		
		for (int i = 0; i < chars.Length; i++) { 
			// affectedTargets keeps the array order, and that order later sets each rocket's
			// launch delay.
			if (!IsValidTarget(chars[i])) { continue; }
			affectedTargets.Add(chars[i]);
		}
		
		ParallelTaskCollection parallelSeq = new ParallelTaskCollection();
		
		// Setup damage
		int totalDamage = 0;
		float damage  = 0;
		int type = (int)Weapon.DamageType.Explosive;
		
		// Calculate damage based on attack
		damage = 1500 + CombatUtil.GetTotalWeaponDamage(c, type) * 1.25f;
		
		// Raw damage is 1500 plus 1.25 times CombatUtil.GetTotalWeaponDamage(c, type), so a total
		// of 800 gives 2500. Every target starts from that same value.
		float shieldHpBefore = 0;
		float hpBefore = 0;
		
		int individualTotalDamage = 0; // Sum of shield damage + hull damage
		int hullDamageTaken = 0;
		int shieldDamageTaken = 0;
		
		SerialTaskCollection serialSeq;
		
		// Apply damage to targets
		for (int i = 0; i < affectedTargets.Count; i++) {
			target = affectedTargets[i];
			
			{ // Track current shield hp and hull hp
				// ProcessShipDamage applies the damage itself, so the values before and after it
				// show what each pool lost. A shield going from 400 to 0 with hp going from 5000
				// to 3300 gives shieldDamageTaken 400 and hullDamageTaken 1700.
				shieldHpBefore = target.shieldHp;
				hpBefore = target.hp;
			}
			
			// Damage target
			individualTotalDamage = (int)ProcessShipDamage(damage, type, c, target);
			
			{ // Difference in shield hp and hull hp (which is the shield and hull damage the ship received)
				shieldDamageTaken = (int)(shieldHpBefore - target.shieldHp);
				hullDamageTaken = (int)(hpBefore - target.hp);
			}
			
			// Each target gets its own serial chain in the post-action sequence: popup, shield
			// bar, HP bar, then explosion if destroyed. The chains are added in target order.
			serialSeq = new SerialTaskCollection();
			// The popup's hull figure is ProcessShipDamage's return value minus the shield loss,
			// while the HP bar below uses the measured drop in hp.
			CreatePopupTextShieldAndHull(serialSeq, target, shieldDamageTaken, individualTotalDamage - shieldDamageTaken, 0.4f);
			
			serialSeq.Add(UpdateShieldBar(target, shieldDamageTaken));
			serialSeq.Add(UpdateHPBar(target, hullDamageTaken));
			
			// Destroy target if hp is below zero
			if (target.hp <= 0) {
				target.IsScheduledToExplode = true;
				serialSeq.Add(ExplodeShip(target));
			}
			
			seqData.GetSeqPostAction().Add(serialSeq);
			
			// totalDamage sums the return values over all targets and is shown once as the
			// attack's damage number.
			totalDamage += individualTotalDamage;
		}
		
		parallelSeq.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, Utils.TextureType.Skill, 0.0f));
		parallelSeq.Add(HardcodedRocketTyphoonFire(c, affectedTargets));
		
		// After the loop, target is the last affected ship, so the colour reflects that ship. With
		// no valid targets it is still null here and totalDamage is 0.
		Color32 color = GetDamageEffectivenessColor(type, target);
		UpdateDisplayDamage(0, totalDamage, string.Empty, color, color);
		
		// This is the attack's only action-sequence entry: no indicator, no cinematic placement
		// and no position or camera reset handlers are added.
		seqData.GetSeqAction().Add(parallelSeq);
	}
	/// <summary>
	/// Sets up visual elements for rocket typhoon attack.
	/// </summary>
	/// <returns> Coroutine Enumerator. </returns>
	/// <param name="c">This ship. </param>
	/// <param name="affectedTargets"> List of targets to hit. </param>
	private IEnumerator HardcodedRocketTyphoonFire(ShipCombat c, List<ShipCombat> affectedTargets) {
		// A missing attacker or an empty target list launches no rockets and ends the coroutine at
		// once.
		if (c == null || affectedTargets == null || affectedTargets.Count == 0) { yield break; }
		
		ShipCombat target = null;
		float distance = 1.0f;
		float travelTime = 0;
		float delay = 0;
		// duration starts at 0 and grows to the delay plus travel time of the rocket that lands
		// last.
		float duration = travelTime;
		
		Vector3 midPosition = c.go.transform.position;
		midPosition += c.go.transform.up * 0.5f;
		
		for (int i = 0; i < affectedTargets.Count; i++) {
			target = affectedTargets[i];
			if (target == null) { continue; }
			
			distance = Vector3.Distance(c.go.transform.position, target.go.transform.position);
			
			// Travel time is the distance times 0.1, so a target 15 units away takes 1.5 s. The
			// first rockets for targets 0, 1 and 2 leave at 0, 0.2 and 0.4 s.
			travelTime = distance * 0.1f * 1.0f; // The multiplier affects how fast the rocket will travel
			delay = (i * 0.2f);
			
			// Two missile effects are spawned per target, both at the attacker's position.
			GameObject typhoon1 = CombatUIUtil.current.GetFxObject("fx_Missile2", c.go.transform.position, c.go.transform.rotation, 3.0f);
			GameObject typhoon2 = CombatUIUtil.current.GetFxObject("fx_Missile2", c.go.transform.position, c.go.transform.rotation, 3.0f);
			
			typhoon1.SetActive(true);
			typhoon2.SetActive(true);
			
			ProjectilePrefabScript s = typhoon1.GetComponentInChildren<ProjectilePrefabScript>();
			if (s != null) { 
				s.ignoreShield = true;
				s.targetShip = target;
				s.IsTargetingSpecificShip = true;
			}
			
			s = typhoon2.GetComponentInChildren<ProjectilePrefabScript>();
			if (s != null) { 
				s.ignoreShield = true;
				s.targetShip = target;
				s.IsTargetingSpecificShip = true;
			}
			
			// Pass in position so rocket doesn't collide with the target's plane/collider
			Vector3[] path = new Vector3[2] {
				midPosition,
				target.go.transform.position,
			};
			
			// Each path runs from a point 0.5 above the attacker to the target's position. iTween
			// calls the onstart and oncomplete methods by name on this gameObject, so playSfx and
			// HardcodedRocketTyphoonHitTarget must keep those exact names. The hit method receives
			// the rocket object.
			Hashtable tweenArgs = new Hashtable();
			tweenArgs.Add("easeType", "linear");
			tweenArgs.Add("time", travelTime);
			tweenArgs.Add("delay", delay);
			tweenArgs.Add("path", path);
			tweenArgs.Add("orientToPath", true);
			tweenArgs.Add("onstart", "playSfx");
			tweenArgs.Add("onstarttarget", gameObject);
			tweenArgs.Add("onstartparams", "sfx_missile");
			tweenArgs.Add("oncomplete", "HardcodedRocketTyphoonHitTarget");
			tweenArgs.Add("oncompletetarget", gameObject);
			tweenArgs.Add("oncompleteparams", typhoon1);
			iTween.MoveTo(typhoon1, tweenArgs);
			
			// The second volley uses the same table with a new delay and its own rocket. With 3
			// targets the second rockets leave at 0.6, 0.8 and 1.0 s, after every first rocket.
			delay = ((i + affectedTargets.Count) * 0.2f); // Fire second set of rockets based on # of targets
			tweenArgs["delay"] = delay;
			tweenArgs["oncompleteparams"] = typhoon2;
			iTween.MoveTo(typhoon2, tweenArgs);
			
			// The second rocket's delay is the larger one, so it sets the finish time. With 3
			// targets and equal 1.5 s travel, duration ends at 1.0 + 1.5 = 2.5 s.
			if (duration < travelTime + delay) {
				duration = travelTime + delay;
			}
		}
		
		float elapsedTime = 0;
		// Waiting the whole duration keeps parallelSeq running until the last rocket lands.
		while (elapsedTime < duration) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Plays sfx.
	/// </summary>
	/// <param name="name"> Name of the sfx. </param>
	private void playSfx(string name) {
		// iTween reaches this method by name through the rockets' onstart callback, passing
		// "sfx_missile".
		AudioManager.current.play_sfx(name);
	}

	/// <summary>
	/// Executes within each rocket if its target is hit.
	/// </summary>
	/// <param name="go"> Rocket. </param>
	private void HardcodedRocketTyphoonHitTarget(GameObject go) {
		// iTween's oncomplete callback passes in the rocket. The explosion appears at the point
		// where that rocket finished its path.
		GameObject explosion = CombatUIUtil.current.GetFxObject("fx_Explosion1", go.transform.position, go.transform.rotation, 3.0f);
		explosion.SetActive(true);
		
		AudioManager.current.play_sfx("explosion");
	}
	#endregion
	#region Juggernaut Ram

	/// <summary>
	/// Process juggernaut ram attack.
	/// </summary>
	/// <param name="seqData"> Action sequence data. </param>
	private void ProcessJuggernautRam(ActionSeqData seqData) {
		// Without a sequence or an active ship nothing is queued and no damage is dealt.
		if (seqData == null || seqData.activeShip == null) { return; }
		
		ShipCombat c = seqData.activeShip;
		// The selected target is used if valid, otherwise GetSingleTarget(c). There is no column
		// fallback here, unlike the ruby ray.
		ShipCombat t = IsValidTarget(c.target) ? c.target : GetSingleTarget(c);
		
		if (t == null) { return; }
		
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(c, t));
		
		// The sign is +1 for team ships and -1 otherwise, and it sets which side of the attacker
		// the target is placed on.
		int directionModifier = !c.isTeam() ? -1 : 1;
		
		// After the start-turn sequence, the attacker is lifted 50 units, and the target is placed
		// 6 ahead of it and 3 to one side of it, measured from the lifted position.
		seqData.GetSeqStartTurn().onComplete += () => {
			c.go.transform.position += new Vector3(0, 50.0f, 0);
			t.go.transform.position = c.go.transform.position + c.go.transform.forward * 6.0f + c.go.transform.right * 3.0f * directionModifier;
		};
		
		ParallelTaskCollection parallelSeq = new ParallelTaskCollection();
		SerialTaskCollection serialSeq = new SerialTaskCollection();
		
		// The camera follows the attacker from 1.5 behind it and rises from 0.3 to 0.4 over 3 s.
		CameraSequence cameraSequence = new CameraSequence();
		cameraSequence.cameraStartPosition = new Vector3(0.0f, 0.3f, -1.5f);
		cameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.0f, 0.0f);
		cameraSequence.alwaysLookAt = true;
		cameraSequence.isUsingPath = false;
		cameraSequence.cameraEndPosition = new Vector3(0.0f, 0.4f, -1.5f); // Slightly modify zoom-in effect
		cameraSequence.duration = 3.0f;
		cameraSequence.minDuration = 3.0f;
		
		parallelSeq.Add(PlayCameraSequence(c, cameraSequence));
		parallelSeq.Add(HardcodedJuggernautRamFire(c, t));
		parallelSeq.Add(DisplayDamageInfoCoroutine(c.ShipSpecialName, c.ShipSpecialIconName, Utils.TextureType.Skill, 0.5f));
		
		// The target loses half of its currentMaxAction, clamped at 0. With action 30 and max 40
		// the result is 10. With action 15 the result is 0, not -5.
		t.action -= t.currentMaxAction * 0.5f;
		t.action = Mathf.Max(t.action, 0.0f);
		
		// Calculate damage (damage based on max hp)
		float damage = c.hpMax * 0.35f;
		// Raw damage is 35% of the attacker's hpMax, so hpMax 8000 gives 2800. The same raw value
		// is applied to the attacker and then to the target.
		float totalDamage = 0;
		int shieldDamage = 0;
		int type = (int)Weapon.DamageType.Physical;
		
		// Apply damage after shield
		int shieldHp = (int)c.shieldHp;
		// This first pass damages the attacker itself. c is both source and receiver in the shield
		// and CalculateDmg calls.
		if (c.shieldHp > 0) {
			totalDamage = CombatUtil.CalculateDmgAfterShield(damage, type, c);
			shieldDamage = shieldHp - (int)c.shieldHp;
		}
		else {
			totalDamage = damage;
		}
		
		// No damage to shield, apply all damage to hull
		if (totalDamage != 0) {
			totalDamage = CombatUtil.CalculateDmg (totalDamage, type, c, c);
			totalDamage = CombatUtil.toNearestInt(totalDamage);
			c.receiveDamage((int)totalDamage);
		}
		
		// The attacker's post-action chain: a 0.8 s delay, then the popup and both bars together,
		// then an explosion if the attacker is destroyed.
		SerialTaskCollection serialSubSeq = new SerialTaskCollection();
		ParallelTaskCollection parallelSubSeq = new ParallelTaskCollection();
		
		serialSubSeq.Add(DelayCoroutine(0.8f));

		// The popups are added to parallelSubSeq here, so they appear together with the attacker's
		// bars.
		CreatePopupTextShieldAndHull(parallelSubSeq, c, shieldDamage, (int)totalDamage, 0.4f);
		
		parallelSubSeq.Add(UpdateShieldBar(c, shieldDamage));
		parallelSubSeq.Add(UpdateHPBar(c, (int)totalDamage));
		serialSubSeq.Add(parallelSubSeq);
		
		if (c.hp <= 0) {
			c.IsScheduledToExplode = true;
			serialSubSeq.Add(ExplodeShip(c));
		}
		
		seqData.GetSeqPostAction().Add(serialSubSeq);
		
		// Both values are reset so the attacker's results do not carry into the target's
		// calculation. The raw damage value itself is reused unchanged.
		totalDamage = 0;
		shieldDamage = 0;
		
		// Apply damage after shield
		shieldHp = (int)t.shieldHp;
		if (t.shieldHp > 0) {
			totalDamage = CombatUtil.CalculateDmgAfterShield(damage, type, t);
			shieldDamage = shieldHp - (int)t.shieldHp;
		}
		else {
			totalDamage = damage;
		}
		
		// No damage to shield, apply all damage to hull
		if (totalDamage != 0) {
			totalDamage = CombatUtil.CalculateDmg (totalDamage, type, c, t);
			totalDamage = CombatUtil.toNearestInt(totalDamage);
			t.receiveDamage((int)totalDamage);
		}
		
		// The target's chain matches the attacker's and is added to the post-action sequence after
		// it.
		SerialTaskCollection serialSeq2 = new SerialTaskCollection();
		ParallelTaskCollection parallelSeq2 = new ParallelTaskCollection();
		
		serialSeq2.Add(DelayCoroutine(0.8f));
		CreatePopupTextShieldAndHull(parallelSeq2, t, shieldDamage, (int)totalDamage, 0.4f);
		parallelSeq2.Add(UpdateShieldBar(t, shieldDamage));
		parallelSeq2.Add(UpdateHPBar(t, (int)totalDamage));
		serialSeq2.Add(parallelSeq2);
		
		if (t.hp <= 0) {
			t.IsScheduledToExplode = true;
			serialSeq2.Add(ExplodeShip(t));
		}
		
		seqData.GetSeqPostAction().Add(serialSeq2);
		
		ParallelTaskCollection parallelSubSeq2 = new ParallelTaskCollection();
		SerialTaskCollection serialSubSeq2 = new SerialTaskCollection();
		
		// The second camera sequence follows the target, moving from 1.0, 0.5, 3.0 to 1.5, 0.5,
		// 2.0 over 3 s.
		cameraSequence = new CameraSequence();
		cameraSequence.cameraStartPosition = new Vector3(1.0f, 0.5f, 3.0f);
		cameraSequence.cameraLookAtPosition = new Vector3(0.0f, 0.0f, 0.0f);
		cameraSequence.alwaysLookAt = true;
		cameraSequence.isUsingPath = false;
		cameraSequence.cameraEndPosition = new Vector3(1.5f, 0.5f, 2.0f); // Slightly modify zoom-in effect
		cameraSequence.duration = 3.0f;
		cameraSequence.minDuration = 2.0f;
		
		Color32 color = GetDamageEffectivenessColor(type, t);
		// The damage number shows only the target's shield plus hull loss. The attacker's
		// self-damage appears only in its popups and bars.
		serialSubSeq2.Add(UpdateDisplayDamageCoroutine(0, shieldDamage + (int)totalDamage, string.Empty, color, color));
		serialSubSeq2.Add(PlayCameraSequence(t, cameraSequence));
		
		// The impact effects, a 2.2 fade to white, and the damage number followed by the target
		// camera all run together as the only entry of serialSeq.
		parallelSubSeq2.Add(HardcodedJuggernautRamFireHit(c, t));
		parallelSubSeq2.Add(FadeToWhite(2.2f));
		parallelSubSeq2.Add(serialSubSeq2);
		
		serialSeq.Add(parallelSubSeq2);
		
		// Queued in this order: the ram group, the impact group, then a one-second delay. The
		// onComplete handlers then restore ship positions and the camera after the lift and the
		// target placement.
		seqData.GetSeqAction().Add(parallelSeq);
		seqData.GetSeqAction().Add(serialSeq);
		seqData.GetSeqAction().Add(DelayCoroutine(1.0f));
		
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
	}
	
	/// <summary>
	/// Sets up visual elements for juggernaut ram attack.
	/// </summary>
	/// <returns> Coroutine enumerator. </returns>
	/// <param name="c"> This ship. </param>
	/// <param name="t"> Target ship. </param>
	private IEnumerator HardcodedJuggernautRamFire(ShipCombat c, ShipCombat t) {
		// HACK: Juggernaut fire bug - ship will crash into it's target instead of stopping as intended
		// Solution: If the target is also on the left team, push both ships up by 50. If the target is
		// right team, then launch the ram towards the target's firing direction which is flipped (left is right)
		if (c == null || t == null) { yield break; }
		
		// The target is turned 90° (direction by side) and drifts 3 units along its new forward
		// axis over 6 s. After about 1 s, thrusters are attached and the rammer eases 1 unit
		// forward over 3 s. The coroutine ends once that tween starts, about 1 s in.
		AudioManager.current.play_sfx("sfx_thrusters2");
		
		GameObject rammer = c.go;
		GameObject ramTarget = t.go;
		
		// Tweens already running on either ship are stopped first, so they cannot add to these
		// moves.
		iTween.Stop(rammer);
		iTween.Stop(ramTarget);
		
		if (!c.isTeam()) {
			ramTarget.transform.Rotate(0, -90, 0);
		} else {
			ramTarget.transform.Rotate(0, 90, 0);
		}
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", ramTarget.transform.position + ramTarget.transform.forward * 3.0f);
		tweenArgs.Add("time", 6.0f);
		iTween.MoveTo(ramTarget, tweenArgs);
		
		float elapsedTime = 0;
		while (elapsedTime < 1.0f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		// foreach over a Transform visits only direct children. Parenting each thruster to its
		// EnginePosition child makes it travel with the ship.
		foreach (Transform child in c.shipGo.transform) {
			if (child.name == "EnginePosition") {
				GameObject thruster = CombatUIUtil.current.GetFxObject("Engine/fx_BlueThruster", child.transform.position, child.transform.rotation, 5.0f);
				thruster.transform.parent = child.transform;
			}
		}
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "easeInCubic");
		// The end point is taken from the rammer's position at this moment, 1 unit along its
		// forward axis.
		tweenArgs.Add("position", rammer.transform.position + rammer.transform.forward * 1.0f);
		tweenArgs.Add("time", 3.0f);
		iTween.MoveTo(rammer, tweenArgs);
	}
	/// <summary>
	/// Sets up visual elements for juggernaut ram attack.
	/// </summary>
	/// <returns> Coroutine enumerator. </returns>
	/// <param name="c"> This ship. </param>
	/// <param name="t"> Target ship. </param>
	private IEnumerator HardcodedJuggernautRamFireHit(ShipCombat c, ShipCombat t) {
		// Three effects are spawned at the origin and then placed relative to t: a glow 2 ahead of
		// it scaled ×6, a blast 3 ahead, and an explosion at the blast's spot. The coroutine then
		// lasts about 3 s.
		float elapsedTime = 0;
		
		GameObject glow = CombatUIUtil.current.GetFxObject("fx_Blast", Vector3.zero, Quaternion.identity, 4.0f);
		glow.transform.position = t.go.transform.position + t.go.transform.forward * 2.0f;
		glow.transform.localScale *= 6;
		
		GameObject blast = CombatUIUtil.current.GetFxObject("fx_TwinLeft", Vector3.zero, Quaternion.identity, 4.0f);
		blast.transform.position = t.go.transform.position + t.go.transform.forward * 3.0f;
		
		GameObject explode = CombatUIUtil.current.GetFxObject("fx_Explosion4", Vector3.zero, Quaternion.identity, 3.0f);
		explode.transform.position = blast.transform.position;
		// Parenting the explosion to the blast makes it follow the blast's transform.
		explode.transform.parent = blast.transform;
		
		while (elapsedTime < 3.0f) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}
	
	#endregion
}

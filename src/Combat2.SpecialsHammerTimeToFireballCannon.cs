/*
 * Builds the cinematic action sequences for several ship specials in combat and supplies the
 * coroutines that animate them. Each Process method picks a target and applies the damage or state
 * change to the ships at once while it builds the sequence. It then queues camera, turret,
 * projectile, damage-number, bar and explosion coroutines into the start-turn, action and
 * post-action collections of the given ActionSeqData, so playback only shows results that are
 * already computed. Serial collections run their coroutines one after another and parallel ones
 * run them together. The fire coroutines take effects from CombatUIUtil.current, move them with
 * iTween and wait by summing Time.deltaTime each frame.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using static Utils;
using Svelto.Tasks;

public partial class Combat2 : MonoBehaviour 
{
	/// <summary>
	/// Fires three volleys of red laser effects from the first six energy weapon spawn points, at
	/// most, of c's ship prefab after waiting shootDelay seconds. Each laser flies straight ahead
	/// for 15 units over 1.5 seconds (15 * 0.1 * 1). No damage is applied here. The coroutine
	/// returns at once if either ship is null or the prefab has no ShipPrefabScript.
	/// </summary>
	private System.Collections.IEnumerator GenerateFighterFireSpecial2(ShipCombat c, ShipCombat t, float shootDelay = 1) 
	{
		if (c == null || t == null) yield break;

		float elapsedTime = 0;
		
		// Counts frame time until shootDelay has passed, so the first volley can start up to one
		// frame later than the delay itself.
		while (elapsedTime < shootDelay)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
		
		var script = c.go.GetComponentInChildren<ShipPrefabScript>();
		if (script == null)  yield break;
		GameObject[] spawnList = script.EnergyWeaponSpawnLocation;

		// Caps how many spawn points fire per volley: a prefab with more than six points fires
		// only from the first six, and one with fewer fires from all of them.
		int maxFiringPosition = 6;
		var loopLimit = maxFiringPosition;
		
		var totalShot = 3;
		var distance = 15;
		// Gives 1.5 seconds, so each laser moves at 10 units per second.
		var travelTime = distance * 0.1f * 1f;
		var delayBetweenShots = 0.15f;
		#region Repeat this part if add able weapon restriction. ex. fighter can't use mining / battering weapon
		var prefabWeaponName = "fx_SingleRedLaser";
		var prefabSoundName = "sfx_laser";
		var delay = 0f;
		// Each pass is one volley; elapsedTime is cleared first so the gap timer below starts from
		// zero.
		for (int j = 0; j < totalShot; j++) {
			elapsedTime = 0;
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			loopLimit = Mathf.Min(spawnList.Length, maxFiringPosition);
			for (var i = 0; i < loopLimit; i ++)
			{
				var spawn = spawnList[i];
				// Null entries are skipped but still count toward the cap of six.
				if (spawn == null) continue;
				if (prefabWeaponName != string.Empty) 
				{
					try 
					{
						// If getting the named effect throws, the warning and the exception are
						// logged and a cannon projectile loaded from Resources is instantiated in
						// its place, so the volley still shows a shot from this point.
						prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3);
					}
					catch (Exception e) 
					{
						Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
						if (e != null) Debug.LogError(e.ToString());
						prefabWeapon = GameObject.Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
					}
					prefabWeapon.SetActive(true);
					tweenArgs = new Hashtable();
					tweenArgs.Add("easeType","linear");
					tweenArgs.Add("time", travelTime);
					tweenArgs.Add("orientToPath", true);
					// The end point lies distance units along the spawn point's forward axis, so
					// shots fly where the turret faces rather than toward t; linear easing keeps
					// the speed constant and orientToPath turns the effect along its path.
					tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward* distance);
					iTween.MoveTo(prefabWeapon,tweenArgs);
					
					var projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
					if (projectileScript != null)
					{
						//by pass damage calculation
						projectileScript.ResetProjectile();
						projectileScript.ignoreShield = true;
						projectileScript.fxExplosionName = "fx_RedSparksExplosionShort";
						projectileScript.sfxExplosionName = string.Empty;

						// movingGameObject points at the tweened object itself, and targetShip
						// together with IsTargetingSpecificShip ties the shot to t.
						projectileScript.movingGameObject = prefabWeapon;
						projectileScript.targetShip = t;//by pass homing
						projectileScript.IsTargetingSpecificShip = true;
					}
				}
			}
			// The sound plays once per volley, not once per spawn point.
			if ( prefabSoundName != string.Empty)
			{
				AudioManager.current.play_sfx( prefabSoundName);
			}

			// Waits delayBetweenShots after every volley except the last: three volleys at 0.15
			// seconds give two gaps, about 0.3 seconds in all. The coroutine ends right after the
			// final volley without waiting for the shots to land.
			if (totalShot > 1) {
				delay = delayBetweenShots;
				if (delay > 0 && j < totalShot -1) {
					while (elapsedTime < delay) {
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Uses the same volley pattern as the fixed laser version, but the caller picks the ship
	/// object, the effect and sound names, the speed, the volley count and both delays. Hits use
	/// fx_Explosion3 with the explosion sound. An empty prefabWeaponName skips spawning while still
	/// playing the sound and keeping the timing, and an empty prefabSoundName stays silent.
	/// </summary>
	private System.Collections.IEnumerator GenerateFighterFireSpecial3(GameObject go, ShipCombat t, string prefabWeaponName, string prefabSoundName, float weaponSpeed = 10, int totalShot = 3, float shootDelay = 1, float delayBetweenShots = 0.15f) 
	{
		if (go == null || t == null) yield break;

		float elapsedTime = 0;
		
		while (elapsedTime < shootDelay)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
		
		var script = go.GetComponentInChildren<ShipPrefabScript>();
		if (script == null)  yield break;
		GameObject[] spawnList = script.EnergyWeaponSpawnLocation;

		int maxFiringPosition = 6;
		var loopLimit = maxFiringPosition;
		
		var distance = WEAPON_TRAVEL_DISTANCE;
		// Travel time is the fixed travel distance divided by weaponSpeed, so a faster weapon
		// covers the same distance sooner; were the distance 20, the default speed of 10 would
		// take 2 seconds.
		var travelTime = distance / weaponSpeed ;
		var delay = 0f;
		// A totalShot of zero or less fires nothing, and a totalShot of 1 skips the gap logic
		// below entirely.
		for (int j = 0; j < totalShot; j++) {
			elapsedTime = 0;
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			loopLimit = Mathf.Min(spawnList.Length, maxFiringPosition);
			for (var i = 0; i < loopLimit; i ++)
			{
				var spawn = spawnList[i];
				if (spawn == null) continue;
				if (prefabWeaponName != string.Empty) 
				{
					try 
					{
						prefabWeapon = CombatUIUtil.current.GetFxObject(prefabWeaponName, spawn.transform.position, spawn.transform.rotation, 3);
					}
					catch (Exception e) 
					{
						Debug.LogWarning("Unable to Instantiate " + prefabWeaponName);
						if (e != null) Debug.LogError(e.ToString());
						prefabWeapon = GameObject.Instantiate(Resources.Load("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject;
					}
					prefabWeapon.SetActive(true);
					tweenArgs = new Hashtable();
					tweenArgs.Add("easeType","linear");
					tweenArgs.Add("time", travelTime);
					tweenArgs.Add("orientToPath", true);
					tweenArgs.Add("position", spawn.transform.position + spawn.transform.forward* distance);
					iTween.MoveTo(prefabWeapon,tweenArgs);
					
					var projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript>();
					if (projectileScript != null)
					{
						//by pass damage calculation
						projectileScript.ResetProjectile();
						projectileScript.ignoreShield = true;
						projectileScript.fxExplosionName = "fx_Explosion3";
						projectileScript.sfxExplosionName = "explosion";

						projectileScript.movingGameObject = prefabWeapon;
						projectileScript.targetShip = t;//by pass homing
						projectileScript.IsTargetingSpecificShip = true;
					}
				}
			}
			if ( prefabSoundName != string.Empty)
			{
				AudioManager.current.play_sfx( prefabSoundName);
			}

			// No gap follows the last volley. A delayBetweenShots of zero or less never yields
			// here, so every volley fires in the same frame.
			if (totalShot > 1) {
				delay = delayBetweenShots;
				if (delay > 0 && j < totalShot -1) {
					while (elapsedTime < delay) {
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the hammer time special. The active ship turns its turrets and launches physical
	/// firebolts, then the camera follows a second firebolt striking the target while damage
	/// numbers, bars and a possible explosion play in order. Damage is resolved immediately during
	/// this call.
	/// </summary>
	private void ProcessHammerTime(ActionSeqData seqData)
	{
		if (seqData == null 
		    || seqData.activeShip == null
		    )
		{
			return;
		}

		var activeShip =  seqData.activeShip;
		var t = activeShip.target;
		var isTeam = activeShip.isTeam();
		// A missing or invalid current target is replaced by the lowest-HP target
		// GetSingleTargetLeastHp returns for this ship's side; if that is not valid either,
		// nothing is queued.
		if (!IsValidTarget(t))t = GetSingleTargetLeastHp(activeShip.isTeam());
		if (!IsValidTarget(t))
		{
			return;
		}
		// The attack indicator goes into the start-turn collection, and both ships are positioned
		// for the cinematic as the first action tasks, before the tasks added below.
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, t, 0.8f));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
		
		ParallelTaskCollection tasks1 = new ParallelTaskCollection();
		SerialTaskCollection serial1 = new SerialTaskCollection();
		SerialTaskCollection serial2 = new SerialTaskCollection();
		
		//initial Action
		
		ShipPrefabScript scriptAS = activeShip.go.GetComponentInChildren<ShipPrefabScript>();
		// Non-team ships aim their turrets diagonally left and team ships diagonally right;
		// HardcodedThorsHammerFire makes the same choice again for its spawn points.
		Vector3 attackAngle = !isTeam ? scriptAS.TurretDirectionDiagonalLeft : scriptAS.TurretDirectionDiagonalRight;
		// The turrets finish rotating before the fire coroutine starts, while the turret camera
		// and the skill name display run alongside this pair.
		serial2.Add(AnimateShipTurrets(activeShip, attackAngle, true, false));
		serial2.Add(HardcodedThorsHammerFire(activeShip));
		
		tasks1.Add(CameraOnShipTurrets(activeShip, isTeam));
		tasks1.Add(serial2);
		
		tasks1.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, TextureType.Skill, 0.5f));
		seqData.GetSeqAction().Add(tasks1);

		SerialTaskCollection ppseqDamageHull = new SerialTaskCollection();
		
		var weaponType = (int)Weapon.DamageType.Physical;
		// Example: if the ship's total physical weapon damage is 200, the raw damage is 1500 + 1.5
		// * 200 = 1800 before ProcessShipDamage applies it.
		var damage = 1500 + 1.5f * CombatUtil.GetTotalWeaponDamage(activeShip, weaponType);
		
		// Shield and hull are recorded before ProcessShipDamage changes them, so value and valueHp
		// are the amounts removed; the int cast drops fractions, so 120.7 shield lost shows as
		// 120.
		float initialValueShield = t.shieldHp;
		float initialValueHp = t.hp;
		var totalDamage = ProcessShipDamage(damage, weaponType, activeShip, t);
		
		int value = (int) (initialValueShield - t.shieldHp);
		int valueHp = (int) (initialValueHp - t.hp);
		
		ParallelTaskCollection p = new ParallelTaskCollection();
		var colorEffectiveness = GetDamageEffectivenessColor(weaponType, t);
		// This chain plays in order: the damage number, the strike effect on the target, the
		// shield bar, the hull bar, then the explosion if the hull reached zero.
		ppseqDamageHull.Add(UpdateDisplayDamageCoroutine(0, totalDamage, string.Empty, colorEffectiveness, colorEffectiveness));
		
		ppseqDamageHull.Add(HardcodedThorsHammerFireHit(t));
		
		ppseqDamageHull.Add(UpdateShieldBar(t, value, string.Empty));
		ppseqDamageHull.Add(UpdateHPBar(t, valueHp)); 
		
		// The explosion decision uses the hull already reduced above, and IsScheduledToExplode is
		// set now, while the sequence is built, not when the animation plays.
		if (t.hp <= 0)
		{
			t.IsScheduledToExplode = true;
			ppseqDamageHull.Add(ExplodeShip(t));
		}
		// The camera is given the flag opposite the attacker's and runs alongside the damage
		// chain.
		p.Add(HardcodedHammerTimeCamera(t, ! isTeam));
		p.Add(ppseqDamageHull); 
		
		//combine state
		serial1.Add(p);
		
		seqData.GetSeqAction().Add(serial1);
		
		// A half-second pause follows the hit; once the action collection completes, ship
		// positions and the camera are reset from their cinematic poses.
		seqData.GetSeqAction().Add(DelayCoroutine(0.5f));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		
		//post data
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, value, (int) totalDamage - value, 0.4f); //use hull cuz displayed value 0
	}	
	
	/// <summary>
	/// Snaps the main camera next to ship c and dollies it backward while keeping it aimed just
	/// beside the ship. It starts 1 unit behind, 1 unit to the side and 0.3 up, and ends 1.5 units
	/// behind at the same side and height, so it pulls back 0.5 units over 4.5 seconds. An isTeam
	/// of false moves the side offset to the other side.
	/// </summary>
	IEnumerator HardcodedHammerTimeCamera(ShipCombat c, bool isTeam = true)
	{
		if (c == null) yield break;
		
		float elapsedTime = 0;
		
		var duration = 4.5f;
		int directionModifier = 1; //isLeft
		if (!isTeam) directionModifier = - 1;
		
		//left
		Vector3 initialPosition = c.go.transform.position;
		initialPosition += c.go.transform.forward * ( - 1);
		initialPosition += c.go.transform.right * ( 1 * directionModifier);
		initialPosition += c.go.transform.up * (0.3f);
		Vector3 targetPosition = c.go.transform.position;
		targetPosition += c.go.transform.forward * ( - 1.5f);
		targetPosition += c.go.transform.right * ( 1 * directionModifier);
		targetPosition += c.go.transform.up * (0.3f);
		Vector3 lookAtPosition = c.go.transform.position;
		lookAtPosition += c.go.transform.forward * (0.1f);
		lookAtPosition +=  c.go.transform.right * ( 0.5f * directionModifier);	
		
		Camera.main.transform.position = initialPosition;
		Camera.main.transform.LookAt(lookAtPosition);
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType","linear");
		tweenArgs.Add("position",targetPosition);
		tweenArgs.Add("time",duration);
		tweenArgs.Add("looktarget", lookAtPosition);
		tweenArgs.Add("looktime", 0.5f);
		
		// Any running camera tween is stopped first so it does not fight this move. The coroutine
		// returns after 2 seconds while the 4.5 second tween keeps going, so the next tasks start
		// mid-move.
		iTween.Stop(Camera.main.gameObject);
		iTween.MoveTo(Camera.main.gameObject,tweenArgs);	
		
		while (elapsedTime < 2)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Plays the charge and launch of c's physical weapons. Charging effects appear at every valid
	/// spawn point for the diagonal angle, then after 0.5 seconds one firebolt per point flies
	/// straight ahead for the fixed travel distance over 5 seconds, followed by a one-second hold.
	/// These bolts get no target ship; the visible hit is a separate bolt from
	/// HardcodedThorsHammerFireHit.
	/// </summary>
	IEnumerator HardcodedThorsHammerFire(ShipCombat c)
	{
		if (c == null) yield break;
		
		var script = c.go.GetComponentInChildren<ShipPrefabScript>();
		if (script == null) yield break;
		float elapsedTime = 0;
		
		Vector3 attackAngle = !c.isTeam() ? script.TurretDirectionDiagonalLeft : script.TurretDirectionDiagonalRight;
		// Only the spawn points the prefab reports as valid for physical damage at this angle are
		// used; if there are none, no effect plays at all.
		var spawnList = script.GetValidWeaponSpawnLocation(Weapon.DamageType.Physical, attackAngle);
		if (spawnList == null || spawnList.Count == 0) yield break;
		
		GameObject weaponCharging = null;
		
		for (int i = 0; i < spawnList.Count; i++)
		{
			weaponCharging = CombatUIUtil.current.GetFxObject("fx_OrangeParticlesCharging",spawnList[i].transform.position, spawnList[i].transform.rotation, 3f);
			weaponCharging.SetActive(true);
		}
		
		while (elapsedTime < 0.5)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
		
		GameObject weaponPrefab = null;
		ProjectilePrefabScript projectileScript = null;
		Hashtable tweenArgs = null;
		//Show wepoan firing
		
		for (int i = 0; i < spawnList.Count; i++) 
		{
			weaponPrefab = CombatUIUtil.current.GetFxObject("fx_Firebolt",spawnList[i].transform.position, spawnList[i].transform.rotation, 3f);
			weaponPrefab.SetActive(true);
			projectileScript= weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
			if (projectileScript != null)
			{
				projectileScript.ResetProjectile();
				projectileScript.IsTargetingSpecificShip = true;
			}
			tweenArgs = new Hashtable();
			tweenArgs.Add("easeType","linear");
			tweenArgs.Add("position", spawnList[i].transform.position + spawnList[i].transform.forward *(WEAPON_TRAVEL_DISTANCE));
			tweenArgs.Add("time", 5f);
			iTween.MoveTo(weaponPrefab , tweenArgs);
			// The cannon sound plays once per spawn point, so several sounds start together.
			AudioManager.current.play_sfx("sfx_cannonfire3");
		}
		
		//Laser elapsedTime
		elapsedTime = 0;
		// The coroutine ends after one second, long before the 5 second bolts arrive, so the next
		// queued task starts while they are still in flight.
		while (elapsedTime < 1)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Spawns a firebolt 3.5 units from ship c along the ship's own right axis, to the right for
	/// team ships and to the left otherwise, and drives it into the ship's centre over 1.8 seconds.
	/// It then waits the same 1.8 seconds, so the next task starts as the bolt arrives. The bolt
	/// ignores shields and has fx_Explosion1 and the explosion sound set as its explosion effect
	/// and sound.
	/// </summary>
	IEnumerator HardcodedThorsHammerFireHit(ShipCombat c)
	{
		Hashtable tweenArgs = new Hashtable();
		GameObject ship = c.go;
		ProjectilePrefabScript projectileScript = null;
		if (ship == null) yield break;
		int directionModifier = ! c.isTeam() ? - 1 : 1;
		
		GameObject weapon = CombatUIUtil.current.GetFxObject("fx_Firebolt",ship.transform.position + ship.transform.right * 3.5f * directionModifier, ship.transform.rotation, 2.5f);
		weapon.SetActive(true);
		
		projectileScript= weapon.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null)
		{
			projectileScript.ResetProjectile();
			projectileScript.fxExplosionName = "fx_Explosion1";
			projectileScript.sfxExplosionName = "explosion";
			projectileScript.ignoreShield = true;
			
			projectileScript.movingGameObject = weapon;
			projectileScript.targetShip = c ;
			projectileScript.IsTargetingSpecificShip = true;
		}
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType","linear");//must be linear / or use test
		tweenArgs.Add("position", ship.transform.position);
		tweenArgs.Add("time", 1.8f);
		tweenArgs.Add("looktarget", ship.transform.position);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktime", 0.1f);
		iTween.MoveTo(weapon , tweenArgs);
		
		float elapsedTime = 0;
		while (elapsedTime < 1.8f)
		{
			elapsedTime+=Time.deltaTime;
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Builds the EMP shockwave special, which hits every valid ship on the other side: team ships
	/// hit rightChars and the others hit leftChars. Shields and action points are cut right away
	/// while the sequence is built. The action collection then shows the skill name and one burst
	/// effect, and the post-action collection updates each hit ship's bars.
	/// </summary>
	private void ProcessEMPShockwave(ActionSeqData seqData)
	{
		if (seqData == null 
		    || seqData.activeShip == null
		    )
		{
			return;
		}
		
		var activeShip = seqData.activeShip;
		var isTeam = activeShip.isTeam();
		
		List<ShipCombat> listData = new List<ShipCombat>();
		ShipCombat[] listData2 =  isTeam ? rightChars : leftChars;
		if(listData2 == null) return;
		for (int i = 0; i < listData2.Length; i++)
		{
			if (! IsValidTarget(listData2[i])) continue;
			listData.Add(listData2[i]);
		}
		#region SeqAction
		
		#region StartTurn
		//sound
		SerialTaskCollection startTurnTask = seqData.GetSeqStartTurn();
		// The burst sound plays when the start-turn collection completes, not as one of its tasks.
		startTurnTask.onComplete += ()
		                => {
			AudioManager.current.play_sfx("combat/ship_specials/sfx_shipspecial_electricburst");
		};
		#endregion
		
		#region Action
		
		float reductionActionModifier = 0.35f;
		float actionReduction = 0;
		
		float reductionShieldModifier = 0.75f;
		float shieldReduction = 0;
		
		for (int i = 0; i < listData.Count; i++)	
		{
			ShipCombat t = listData[i];
			
			float initialVal = t.shieldHp;
			
			//Shield State
			if (t.shieldHpMax > 0) shieldReduction = CombatUtil.toNearestInt(t.shieldHpMax * reductionShieldModifier);
			
			if (shieldReduction > 0)
			{
				if (t.shieldHp - shieldReduction > 0)
				{
					t.shieldHp -= shieldReduction;
				}
				else
				{
					t.shieldHp = 0;
				}
			}
			
			//Ship State
			actionReduction =  t.currentMaxAction * reductionActionModifier;
			if ((t.action - actionReduction) > 0)
			{
				t.action -= actionReduction;
			}
			else
			{
				t.action = 0;
			}
			
			// A shield bar update is queued only if the shield actually fell, while every hit ship
			// gets an action bar update.
			if (initialVal > t.shieldHp)
			{
				seqData.GetSeqPostAction().Add(UpdateShieldBar(t,initialVal - t.shieldHp));
			}
			
			seqData.GetSeqPostAction().Add(UpdateActionBar(t));
			
		}
		#endregion
		
		ParallelTaskCollection actionTask = new ParallelTaskCollection();
		actionTask.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, TextureType.Skill, 0));
		actionTask.Add(HardcodedEMPShockwave(activeShip));
		seqData.GetSeqAction().Add(actionTask);
		
		#endregion	
	}
	
	/// <summary>
	/// Plays one EMP explosion at slot 4 of the formation on the other side from c (rightFormation
	/// for team ships, leftFormation otherwise) and then holds for one second.
	/// </summary>
	IEnumerator HardcodedEMPShockwave(ShipCombat c)
	{
		if (c == null) yield break;
		
		GameObject spawn  = null;
		if (c.isTeam())
		{
			spawn = rightFormation[4];
		}
		else
		{
			spawn = leftFormation[4];
		}
		GameObject empExplosion = CombatUIUtil.current.GetFxObject("fx_EmpExplosion2", spawn.transform.position, spawn.transform.rotation, 3);
		empExplosion.SetActive(true);
		
		//End Delay
		float elapsedTime = 0;
		while (elapsedTime < 1)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
	}	
	
	/// <summary>
	/// Builds the dark matter cannon special. The active ship turns its turrets and charges under a
	/// scripted camera move, then the target takes energy damage shown with a fireball weapon
	/// effect, bar updates and a possible explosion. Damage is resolved during this call.
	/// </summary>
	private void ProcessDarkMatterCannon(ActionSeqData seqData)
	{		if (seqData == null 
		    || seqData.activeShip == null
		    )
		{
			return;
		}
		
		var activeShip =  seqData.activeShip;
		// Keeps the current target if it is valid and otherwise asks GetSingleTarget; only a null
		// result stops the special.
		var t = IsValidTarget (activeShip.target) ? activeShip.target : GetSingleTarget(activeShip);
		if (t == null) return;
		var isTeam = activeShip.isTeam();
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, t, 0.8f));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
		
		ShipPrefabScript scriptAT = t.go.GetComponentInChildren<ShipPrefabScript>();
		ParallelTaskCollection tasks1 = new ParallelTaskCollection();
		SerialTaskCollection serial1 = new SerialTaskCollection();
		SerialTaskCollection serial2 = new SerialTaskCollection();
		
		//initial Action
		
		Vector3 attackAngle = ! isTeam ? scriptAT.TurretDirectionDiagonalLeft : scriptAT.TurretDirectionDiagonalRight;
		serial2.Add(AnimateShipTurrets(activeShip, attackAngle, true, false));
		serial2.Add(HardcodedDarkMatterCannonFire(activeShip));
		CameraSequence cameraSequence;
		cameraSequence = new CameraSequence();
		// The camera moves straight from start to end without a path and keeps facing the look-at
		// point; these offsets are handed to PlayCameraSequence together with the active ship.
		cameraSequence.cameraStartPosition = new Vector3(-0.8f, 0.9f, 0.7f);
		cameraSequence.cameraLookAtPosition = new Vector3(0, 0.1f, -0.1f);
		cameraSequence.alwaysLookAt = true;		
		cameraSequence.isUsingPath = false;			
		cameraSequence.cameraEndPosition = new Vector3(-0.8f, 0.9f, -1.8f);
		cameraSequence.duration = 4;
		cameraSequence.minDuration = 3.5f;
		
		tasks1.Add(PlayCameraSequence(activeShip, cameraSequence));
		
		tasks1.Add(serial2);
		
		tasks1.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, TextureType.Skill, 0.5f));
		seqData.GetSeqAction().Add(tasks1);
		
		SerialTaskCollection ppseqDamageHull = new SerialTaskCollection();
		
		var weaponType = 3; //energy
		// Example: power 10 gives 1000 + 350 = 1350, which becomes 2700 when the target has no
		// shield left at this moment.
		var damage = 1000 + (activeShip.power * 35);
		if (t.shieldHp <= 0) damage *= 2; //Counter bonus
		
		
		float initialValueShield = t.shieldHp;
		float initialValueHp = t.hp;
		var totalDamage = ProcessShipDamage(damage, weaponType, activeShip, t);
		
		int value = (int) (initialValueShield - t.shieldHp);
		int valueHp = (int) (initialValueHp - t.hp);
		
		ParallelTaskCollection p = new ParallelTaskCollection();
		// The inline JSON builds a Weapon for the GenerateWeaponFireDef visual; the damage type
		// used for ProcessShipDamage and for the colour is weaponType, not this JSON's field.
		var weaponJson = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":1,\"DelayTime\":0,\"TravelTime\":0.9,\"PrefabWeapon\":\"fx_RedFireball\",\"PrefabExplosion\":\"fx_RedFireballExplosion\",\"SfxExplosion\":\"explosion\"}";
		var weaponNode = SimpleJSON.JSON.Parse(weaponJson);
		Weapon weapon = new Weapon();
		weapon.init(weaponNode);
		var colorEffectiveness = GetDamageEffectivenessColor(weaponType, t);
		ppseqDamageHull.Add(UpdateDisplayDamageCoroutine(0,totalDamage, string.Empty, colorEffectiveness, colorEffectiveness, null, null));
		
		// Within the chain the camera turns to the target, the weapon effect plays, and then the
		// bars update, so the bars move after the shot is shown.
		ppseqDamageHull.Add(CameraOnReceiveDamage(t, ! isTeam));
		
		
		//weapon prefab
		ppseqDamageHull.Add(GenerateWeaponFireDef(activeShip, t, weapon, attackAngle, isTeam, true));
		
		ppseqDamageHull.Add(UpdateShieldBar(t, value, string.Empty));
		ppseqDamageHull.Add(UpdateHPBar(t, valueHp));
		
		if (t.hp <= 0)
		{
			t.IsScheduledToExplode = true;
			ppseqDamageHull.Add(ExplodeShip(t));
		}
		p.Add(ppseqDamageHull);
		 
		//combine state
		serial1.Add(p);
		
		
		//Sequence assembly
		seqData.GetSeqAction().Add(serial1);
		
		// A one-second pause comes before the resets hooked to the action collection's completion.
		seqData.GetSeqAction().Add(DelayCoroutine(1));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		
		//post data
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, value, (int) totalDamage - value, 0.4f); //use hull cuz displayed value 0
	}
	
	/// <summary>
	/// Shows the charge-up effect at each valid physical spawn point of c for 0.9 seconds, then
	/// launches a red fireball from each point straight ahead over 0.9 seconds with one cannon
	/// sound per point, and holds one more second. The fireballs ignore shields and are flagged as
	/// targeting a specific ship, but no target ship is assigned here.
	/// </summary>
	IEnumerator HardcodedDarkMatterCannonFire(ShipCombat c)
	{
		if (c == null) yield break;
		
		var script = c.go.GetComponentInChildren<ShipPrefabScript>();
		if (script == null)  yield break;
		
		float elapsedTime = 0;
		
		Vector3 attackAngle = !c.isTeam() ? script.TurretDirectionDiagonalLeft : script.TurretDirectionDiagonalRight;
		var spawnList = script.GetValidWeaponSpawnLocation(Weapon.DamageType.Physical, attackAngle);
		if (spawnList == null || spawnList.Count == 0) yield break;
		
		//Show wepoan charging
		GameObject weaponCharging = null;
		
		for (int i = 0; i < spawnList.Count; i++)
		{
			weaponCharging = CombatUIUtil.current.GetFxObject("fx_Chargeup",spawnList[i].transform.position, spawnList[i].transform.rotation, 3);
			weaponCharging.SetActive(true);
		}
		
		while (elapsedTime < 0.9)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}	
		
		GameObject weaponPrefab = null;
		Hashtable tweenArgs = null;
		
		for (int i = 0; i < spawnList.Count; i++) 
		{
			weaponPrefab = CombatUIUtil.current.GetFxObject("fx_RedFireball",spawnList[i].transform.position, spawnList[i].transform.rotation, 3);
			weaponPrefab.SetActive(true);
			
			var projectileScript = weaponPrefab.GetComponentInChildren<ProjectilePrefabScript>();
			if (projectileScript != null)
			{
				//by pass damage calculation
				projectileScript.ResetProjectile();
				projectileScript.ignoreShield = true;
				
				projectileScript.IsTargetingSpecificShip = true;
			}
			
			tweenArgs = new Hashtable();
			tweenArgs.Add("easeType","linear");
			
			tweenArgs.Add("position", spawnList[i].transform.position + spawnList[i].transform.forward * WEAPON_TRAVEL_DISTANCE);
			tweenArgs.Add("time", 0.9f);
			iTween.MoveTo(weaponPrefab , tweenArgs);
			AudioManager.current.play_sfx("sfx_cannonfire3");
		}
		
		//End Delay
		elapsedTime = 0;
		while (elapsedTime < 1)
		{
			elapsedTime+=Time.deltaTime;
			yield return null;
		}
	}	
	
	/// <summary>
	/// Builds the fireball cannon special in the same shape as the dark matter cannon, but with
	/// magic damage, a fire lance weapon effect, a shorter camera move and
	/// HardcodedFireballCannonFire for the launch, which also receives seqData. No shield-based
	/// bonus applies here.
	/// </summary>
	private void ProcessFireballCannon(ActionSeqData seqData)
	{
		if (seqData == null 
		    || seqData.activeShip == null
		    )
		{
			return;
		}
		
		var activeShip =  seqData.activeShip;
		var t = IsValidTarget (activeShip.target) ? activeShip.target : GetSingleTarget(activeShip);
		if (t == null) return;
		var isTeam = activeShip.isTeam();
		seqData.GetSeqStartTurn().Add(AnimateAttackIndicatorCoroutine(activeShip, t, 0.8f));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(activeShip, true));
		seqData.GetSeqAction().Add(PositionShipForCinematicCoroutine(t, false));
		
		ShipPrefabScript scriptAT = t.go.GetComponentInChildren<ShipPrefabScript>();
		ParallelTaskCollection tasks1 = new ParallelTaskCollection();
		SerialTaskCollection serial1 = new SerialTaskCollection();
		
		Vector3 attackAngle = ! isTeam ? scriptAT.TurretDirectionDiagonalLeft : scriptAT.TurretDirectionDiagonalRight;
		
		CameraSequence cameraSequence;
		
		cameraSequence = new CameraSequence();
		cameraSequence.cameraStartPosition = new Vector3(1.4f, -0.9f, 2.1f);
		cameraSequence.cameraLookAtPosition = new Vector3(0.1f, 0.0f , 1.1f );
		cameraSequence.alwaysLookAt = true;		
		cameraSequence.isUsingPath = false;			
		cameraSequence.cameraEndPosition = new Vector3(0, 0 , 2.2f);
		
		cameraSequence.duration = 3;
		cameraSequence.minDuration = 2.5f;
		
		// The camera move, the launch and the skill name run together; no turret turn comes first
		// in this special.
		tasks1.Add(PlayCameraSequence(activeShip, cameraSequence));
		
		tasks1.Add(HardcodedFireballCannonFire(activeShip, seqData));
		tasks1.Add(DisplayDamageInfoCoroutine(activeShip.ShipSpecialName, activeShip.ShipSpecialIconName, TextureType.Skill, 0.5f));
		
		seqData.GetSeqAction().Add(tasks1);
		
		SerialTaskCollection ppseqDamageHull = new SerialTaskCollection();
		
		var weaponType = 2; //magic
		// Example: power 10 gives 2000 + 200 = 2200 raw damage.
		var damage = 2000 + (activeShip.power * 20);		
		
		float initialValueShield = t.shieldHp;
		float initialValueHp = t.hp;
		var totalDamage = ProcessShipDamage(damage, weaponType, activeShip, t);
		
		int value = (int) (initialValueShield - t.shieldHp);
		int valueHp = (int) (initialValueHp - t.hp);
		
		ParallelTaskCollection p = new ParallelTaskCollection();
		var weaponJson = "{\"DamageType\":1,\"Density\":2,\"TotalShot\":1,\"DelayTime\":0,\"TravelTime\":2.0,\"PrefabWeapon\":\"fx_FireLance\",\"PrefabExplosion\":\"fx_Firelance_Explosion\",\"SfxExplosion\":\"explosion\"}";
		var weaponNode = SimpleJSON.JSON.Parse(weaponJson);
		Weapon weapon = new Weapon();
		weapon.init(weaponNode);
		var colorEffectiveness = GetDamageEffectivenessColor(weaponType, t);
		ppseqDamageHull.Add(UpdateDisplayDamageCoroutine(0,totalDamage, string.Empty, colorEffectiveness, colorEffectiveness, null, null));
		
		ppseqDamageHull.Add(CameraOnReceiveDamage(t, ! isTeam));
		
		
		//weapon prefab
		ppseqDamageHull.Add(GenerateWeaponFireDef(activeShip, t, weapon, attackAngle, isTeam, true));
		
		ppseqDamageHull.Add(UpdateShieldBar(t, value, string.Empty));
		ppseqDamageHull.Add(UpdateHPBar(t, valueHp));
		
		// As in the other specials, the explosion is decided from the hull already reduced above.
		if (t.hp <= 0)
		{
			t.IsScheduledToExplode = true;
			ppseqDamageHull.Add(ExplodeShip(t));
		}
		p.Add(ppseqDamageHull);
		
		//combine state
		serial1.Add(p);
		
		
		//Sequence assembly
		seqData.GetSeqAction().Add(serial1);
		
		seqData.GetSeqAction().Add(DelayCoroutine(1));
		seqData.GetSeqAction().onComplete += ResetAllShipPositions;
		
		seqData.GetSeqAction().onComplete += ResetCameraPosition;
		
		//post data
		CreatePopupTextShieldAndHull(seqData.GetSeqPostAction(), t, value, (int) totalDamage - value, 0.4f); //use hull cuz displayed value 0
	}
}

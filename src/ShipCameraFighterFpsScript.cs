/*
 * Plays a fighter demo when Play is pressed. The object named "Ship" is snapped to the first node
 * of "path2" and fires six cannon volleys while it rolls about its forward axis. Firing runs as a
 * coroutine that is started by name, so a restart stops the old run first. Projectiles fly along
 * iTween tweens and are destroyed after five seconds. StartCamera does not call the base camera
 * start, and this ship is not moved along the path here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipCameraFighterFpsScript : ShipCameraTestScript {
	/// <summary>
	/// Seconds the firing coroutines wait before the first shot.
	/// </summary>
	private float firingDelay = 0.9f;

	// Use this for initialization
	void Start () {
		
	}

	protected override void StartCamera() {

		GameObject ship = GameObject.Find ("Ship");
		
		if (ship == null) {
			return;
		}
	
		// Stops any running tween on the ship before its position is reset, so an earlier tween
		// cannot move it off the path start.
		iTween.Stop (ship);
		ship.transform.position = iTweenPath.GetPath ("path2") [0];
		StartFiringCannon ();

		// The roll runs alongside cannon fire, and both start in the same frame.
		StartCoroutine( BarrelRoll(ship) );
	}

	// Update is called once per frame
	void Update () {
		
	}
	
	void OnGUI() {
		if (GUI.Button (new Rect (10, 70, 100, 30), "Play")) {
			StartCamera();
		}
	}

	/// <summary>
	/// Waits firingDelay, then launches one missile from the ship's pose that travels 15 units
	/// forward in 2 seconds and is removed after 5.
	/// </summary>
	IEnumerator GenerateMissiles() {
		
		float elapsedTime = 0.0f;
		
		while (elapsedTime < firingDelay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		GameObject ship = GameObject.Find ("Ship");

		if (ship == null) {
			yield break;
		}
		
		GameObject missile = Instantiate(Resources.Load("FX/fx_Missile"), ship.transform.position, ship.transform.rotation) as GameObject;
		missile.SetActive(true);
		
		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("time", 2f);
		tweenArgs.Add("position", ship.transform.position + ship.transform.forward*15);
		tweenArgs.Add("orientToPath", true);
		iTween.MoveTo(missile, tweenArgs);
		
		ProjectilePrefabScript projectileScript = missile.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			projectileScript.ResetProjectile();
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = missile;
		}
		
		Destroy(missile, 5.0f);
		
	}

	/// <summary>
	/// Stopping by name before starting keeps repeated calls from stacking several firing runs.
	/// </summary>
	private void StartFiringMissiles() {

		StopCoroutine ("GenerateMissiles");
		StartCoroutine ("GenerateMissiles");
	}

	/// <summary>
	/// Waits firingDelay, then fires totalShot volleys with one projectile per spawn point. With
	/// the values below, 6 volleys are 0.2 s apart, so the last volley fires about 0.9 + 5 × 0.2 =
	/// 1.9 s after the start.
	/// </summary>
	IEnumerator GenerateCannonFire() {

		float elapsedTime = 0.0f;
		
		while (elapsedTime < firingDelay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		GameObject ship = GameObject.Find ("Ship");
		
		if (ship == null) {
			yield break;
		}

		ShipPrefabScript shipPrefabScript = ship.GetComponentInChildren<ShipPrefabScript>();
		if (shipPrefabScript == null) {
			yield break;
		}

		GameObject[] spawnList = shipPrefabScript.EnergyWeaponSpawnLocation;
		
		int maxFiringPosition = 6;
		int loopLimit = maxFiringPosition;
		int totalShot = 6;
		float distance = 15;
		// 15 × 0.1 × 1 = 1.5 seconds of flight over 15 units.
		float travelTime = distance * 0.1f * 1; // time for the projectile to travel to destination
		float delayBetweenShots  = 0.2f;
		string prefabWeaponName = "FX/fx_CannonProjectile";
		// While this is empty, the sound step after each volley is skipped.
		string prefabSoundName = string.Empty;
		
		float delay = 0.0f;
		
		for (int i = 0; i < totalShot; i++) {
			
			elapsedTime = 0.0f;
			GameObject prefabWeapon = null;
			Hashtable tweenArgs = null;
			
			// Caps the spawn points used per volley. With 8 spawn points, only the first 6 fire;
			// with 3, all 3 fire.
			loopLimit = Mathf.Min( spawnList.Length, maxFiringPosition );
			for (int a = 0; a < loopLimit; a++) {
				
				GameObject spawn = spawnList [a];
				
				if (spawn == null) {
					continue;
				}
				
				if (prefabWeaponName != string.Empty) {
				
					// If Instantiate throws, for example because the load returned null, the error
					// is logged and the cannon projectile path is loaded again.
					try {
						prefabWeapon = Instantiate (Resources.Load (prefabWeaponName), spawn.transform.position, spawn.transform.rotation) as GameObject;
					} catch (System.Exception ex) {
						Debug.LogWarning ("Unable to Instantiate " + prefabWeaponName);
						Debug.LogError (ex.ToString ());
						prefabWeapon = Instantiate (Resources.Load ("FX/fx_CannonProjectile"), spawn.transform.position, spawn.transform.rotation) as GameObject; 
					}
					
					prefabWeapon.SetActive (true);
					
					tweenArgs = new Hashtable ();
					tweenArgs.Add ("easeType", "linear");
					tweenArgs.Add ("time", travelTime);
					tweenArgs.Add ("orientToPath", true);
					tweenArgs.Add ("position", spawn.transform.position + (spawn.transform.forward * distance));
					
					iTween.MoveTo (prefabWeapon, tweenArgs);
					
					ProjectilePrefabScript projectileScript = prefabWeapon.GetComponentInChildren<ProjectilePrefabScript> ();
					if (projectileScript != null) {
						projectileScript.ResetProjectile ();
						projectileScript.ignoreShield = true;
						projectileScript.movingGameObject = prefabWeapon;	
					}
					
					Destroy (prefabWeapon, 5);
				}
			}
			
			if (prefabSoundName != string.Empty) {
				AudioManager.current.play_sfx (prefabSoundName, false); 
			}
			
			// There is no wait after the last volley (i = totalShot - 1), so the coroutine ends
			// right after it. elapsedTime was reset at the top of each volley, so every gap lasts
			// the full delay.
			if (totalShot > 1) {
				
				delay = delayBetweenShots;
				if (delay > 0.0f && (i < totalShot - 1)) {
					while (elapsedTime < delay) {
						elapsedTime += Time.deltaTime;
						yield return null;
					}
				}
			}
		}
	}

	private void StartFiringCannon() {
		StopCoroutine ("GenerateCannonFire");
		StartCoroutine ("GenerateCannonFire");
	}

	/// <summary>
	/// Each frame rotates the ship about its own forward axis in world space by elapsedTime
	/// degrees, since Lerp(0, 1, t) equals t for t in 0..1. The step grows from near 0 to 1 degree,
	/// so at 60 fps the total is about 30 degrees.
	/// </summary>
	IEnumerator BarrelRoll(GameObject ship) {
		if (ship == null) {
			yield break;
		}

		Utils.DebugLog ("Original rotation is " + ship.transform.rotation);
		
		float elapsedTime = 0.0f;
		float angle = 0.0f;
		
		while (elapsedTime < 1f) {
			
			elapsedTime += Time.deltaTime;
			// Clamping to 1 makes the last step exactly 1 degree and ends the loop.
			if (elapsedTime > 1f) {
				elapsedTime =  1f;
			}
			
			angle = Mathf.Lerp(0f, 1f, elapsedTime);
			ship.transform.Rotate(ship.transform.forward, angle, Space.World);
			yield return null;
		}

		Utils.DebugLog ("ship rotation is now " + ship.transform.rotation);
	}
}

/*
 * The Play button runs the base camera start and fires one shot from projectileSpawn once "Ship"
 * and its ShipPrefabScript are found. A muzzle effect appears at once. The projectile flies 10
 * units forward of the spawn point and is removed after 5 s.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipCameraRubyRay : ShipCameraTestScript {
	
	/// <summary>
	/// Transform that sets the position and facing of both the muzzle effect and the projectile.
	/// </summary>
	public GameObject projectileSpawn;
	
	public GameObject projectile;
	
	public GameObject projectileOnShoot;
	
	/// <summary>
	/// Seconds to wait before anything is spawned.
	/// </summary>
	public float projectileOnShootDelay = 0f;

	/// <summary>
	/// iTween delay before the spawned projectile starts moving.
	/// </summary>
	public float projectileFiringDelay = 0f;

	/// <summary>
	/// Flight time of the projectile. If this plus projectileFiringDelay is more than 5 s, the
	/// projectile is destroyed mid-flight.
	/// </summary>
	public float projectileTime = 2.0f;

	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {

		base.StartCamera();

		GameObject ship = GameObject.Find ("Ship");
		
		if (ship == null) {
			return;
		}

		iTween.Stop (ship);

		ShipPrefabScript shipPrefabScript = ship.GetComponentInChildren<ShipPrefabScript>();
		if (shipPrefabScript == null) {
			return;
		}
		
		// One shot with no gap, so the wait between shots in the loop never runs.
		StartCoroutine( GenerateSpecialFire(1, projectileTime, 0.0f) );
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
	/// Ends early when "Ship", its ShipPrefabScript or projectileSpawn is missing. Otherwise it
	/// waits projectileOnShootDelay and then spawns totalShot shots from the same spawn point.
	/// </summary>
	IEnumerator GenerateSpecialFire (int totalShot, float travelTime, float delayBetweenShots) {
		
		GameObject ship = GameObject.Find ("Ship");
		
		if (ship == null) {
			yield break;
		}

		ShipPrefabScript script = ship.GetComponentInChildren<ShipPrefabScript>();
		if (script == null) {
			yield break;
		}

		if (projectileSpawn == null) {
			yield break;
		}
		float elapsedTime = 0.0f;
		float delay = 0.0f;
		
		while (elapsedTime < projectileOnShootDelay) {
			
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		elapsedTime = 0.0f;
		GameObject spawn = projectileSpawn;
			
		for (int i = 0; i < totalShot; i++) {
				
				elapsedTime = 0.0f;
				GameObject prefabOnShoot = null;
				GameObject prefabWeapon = null;
				Hashtable tweenArgs = null;
			
				// Either prefab may be null; each one is spawned only when it is set.
				if (projectileOnShoot != null) {
					prefabOnShoot = (GameObject) Instantiate(projectileOnShoot, spawn.transform.position, spawn.transform.rotation);
					prefabOnShoot.SetActive(true);
					Destroy(prefabOnShoot, 5.0f);
				}
			
				if (projectile != null) {
					
					prefabWeapon = (GameObject) Instantiate(projectile, spawn.transform.position, spawn.transform.rotation);
					
					tweenArgs = new Hashtable();
					tweenArgs.Add("easeType", "linear");
					tweenArgs.Add("time", travelTime);
					tweenArgs.Add("delay", projectileFiringDelay);
					tweenArgs.Add("position", spawn.transform.position + (spawn.transform.forward*10));
					tweenArgs.Add("orientToPath", true);
					
					iTween.MoveTo(prefabWeapon, tweenArgs);
					
					prefabWeapon.SetActive(true);
					
					Destroy(prefabWeapon, 5.0f);
				}
			
				// It waits only between shots, never after the last one. A single shot or a zero
				// delay never yields here.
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
}

/*
 * The Play button runs the base camera start and spawns two fireballs 5 units to either side of
 * "ShipTarget" along its right axis. Both fly to the target's centre over 2 seconds with linear
 * easing. The second one starts 0.1 s later, which staggers the two hits. If "ShipTarget" is
 * missing, nothing is spawned.
 */
using UnityEngine;
using System.Collections;

public class ShipCameraInfernoBombHitScript : ShipCameraTestScript {
	
	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {

		base.StartCamera();

		Hashtable tweenArgs = new Hashtable();
		
		GameObject target = GameObject.Find ("ShipTarget");
		ProjectilePrefabScript projectileScript;

		if (target == null) {
			return;
		}
		
		GameObject prefabOnShoot;
		// The spawn point is the target position plus right × 5; the second fireball uses right ×
		// -5 for the opposite side.
		prefabOnShoot = Instantiate(Resources.Load("FX/fx_Fireball2"), target.transform.position + target.transform.right*5, target.transform.rotation) as GameObject;
		projectileScript = prefabOnShoot.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			// The chain explosion effect and the "explosion" sound are set on each projectile, and
			// it ignores shields. Each one moves its own root object.
			projectileScript.fxExplosionName = "fx_ChainExplosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = prefabOnShoot;
			projectileScript.sfxExplosionName = "explosion";
		}
		
		GameObject prefabOnShoot2;
		prefabOnShoot2 = Instantiate(Resources.Load("FX/fx_Fireball2"), target.transform.position + target.transform.right*-5, target.transform.rotation) as GameObject;
		projectileScript = prefabOnShoot2.GetComponentInChildren<ProjectilePrefabScript>();
		if (projectileScript != null) {
			projectileScript.fxExplosionName = "fx_ChainExplosion";
			projectileScript.ignoreShield = true;
			projectileScript.movingGameObject = prefabOnShoot2;
			projectileScript.sfxExplosionName = "explosion";
		}

		tweenArgs = new Hashtable();
		
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", target.transform.position);
		tweenArgs.Add("time", 2.0f);
		// Looking at the target keeps each fireball facing the point it travels to.
		tweenArgs.Add("looktarget", target.transform.position);

		iTween.MoveTo(prefabOnShoot, tweenArgs);

		tweenArgs = new Hashtable();
		
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", target.transform.position);
		tweenArgs.Add("time", 2.0f);
		tweenArgs.Add("looktarget", target.transform.position);
		tweenArgs.Add("delay", 0.1f);

		iTween.MoveTo(prefabOnShoot2, tweenArgs);
		
		// Both are removed after 5 s, which leaves 3 s after a 2 s flight for the explosion to
		// play.
		Destroy(prefabOnShoot, 5.0f);
		Destroy(prefabOnShoot2, 5.0f);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnGUI() {
		if (GUI.Button (new Rect (10, 70, 100, 30), "Play")) {
			StartCamera();
		}
	}
}

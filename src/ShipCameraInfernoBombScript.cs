/*
 * The Play button runs the base camera start and spins "Fireball" about z with iTween. It spawns
 * two fireballs as its children at x = ±0.25. After 1 s each child moves 5 units along its forward
 * axis over 3 s.
 */
using UnityEngine;
using System.Collections;

public class ShipCameraInfernoBombScript : ShipCameraTestScript {

	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {
		base.StartCamera();
		
		Hashtable tweenArgs = new Hashtable();
		
		GameObject fireball = GameObject.Find ("Fireball");

		if (fireball == null) {
			return;
		}

		// Stopping earlier tweens keeps a second Play press from stacking rotations.
		iTween.Stop (fireball);

		tweenArgs = new Hashtable ();
		tweenArgs.Add ("easeType", "easeInOutSine");
		// RotateBy treats amounts as full turns, so z = 2 is two turns over 2 s, starting after
		// 0.5 s.
		tweenArgs.Add ("z", 2f);
		tweenArgs.Add ("time", 2f);
		tweenArgs.Add ("delay", 0.5f);
		iTween.RotateBy (fireball, tweenArgs);
		
		GameObject prefabOnShoot;
		// The position is given in world space. Setting transform.parent below keeps that world
		// position, so the children then follow the parent's spin.
		prefabOnShoot = Instantiate(Resources.Load("FX/fx_Fireball2"), new Vector3(0.25f,0f,0.3f), fireball.transform.rotation) as GameObject;
		
		GameObject prefabOnShoot2;
		prefabOnShoot2 = Instantiate(Resources.Load("FX/fx_Fireball2"), new Vector3(-0.25f,0f,0.3f), fireball.transform.rotation) as GameObject;
		
		prefabOnShoot.transform.parent = fireball.transform;
		prefabOnShoot2.transform.parent = fireball.transform;
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("amount", prefabOnShoot.transform.forward*5);
		tweenArgs.Add("time", 3f);
		tweenArgs.Add("delay", 1f);
		iTween.MoveBy(prefabOnShoot, tweenArgs);
		
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("amount", prefabOnShoot2.transform.forward*5);
		tweenArgs.Add("time", 3f);
		tweenArgs.Add("delay", 1f);
		iTween.MoveBy(prefabOnShoot2, tweenArgs);
		
		// Removal at 4 s matches the 1 s delay plus the 3 s move, so each fireball disappears as
		// its move ends.
		Destroy(prefabOnShoot, 4.0f);
		Destroy(prefabOnShoot2, 4.0f);	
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

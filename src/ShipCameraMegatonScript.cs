/*
 * The Play button spawns a Megaton missile as a child of "Ship". After 1 s the missile rises 5
 * units along the ship's up axis over 3 s, turning to face its path. The missile is destroyed at 5
 * s.
 */
using UnityEngine;
using System.Collections;

public class ShipCameraMegatonScript : ShipCameraTestScript {

	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {
		Hashtable tweenArgs = new Hashtable();
		
		GameObject ship = GameObject.Find ("Ship");

		if (ship == null) {
			return;
		}
	
		GameObject prefabOnShoot;
		// The spawn point is set in world space, and parenting on the next line keeps that world
		// position.
		prefabOnShoot = Instantiate(Resources.Load("FX/fx_MissileMegaton"), new Vector3(0f,0f,-0.3f), ship.transform.rotation) as GameObject;
		prefabOnShoot.transform.parent = ship.transform;
		prefabOnShoot.SetActive(true);
	
		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "easeInCubic");
		tweenArgs.Add("amount", ship.transform.up * 5f);
		tweenArgs.Add("time", 3f);
		tweenArgs.Add("delay", 1f);
		tweenArgs.Add("orientToPath", true);
		tweenArgs.Add("looktime", 0.1f);
		
		iTween.MoveBy(prefabOnShoot, tweenArgs);
		
		Destroy(prefabOnShoot, 5.0f);

		// This is set before base.StartCamera is called, so the look target already points at the
		// missile when the base start runs.
		if (alwaysLookAt) {
			cameraLookAtPosition = prefabOnShoot;
		}

		base.StartCamera();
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

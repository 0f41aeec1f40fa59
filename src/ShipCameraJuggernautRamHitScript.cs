/*
 * The Play button runs the base camera start and calls StartRam on the first ShipRammingScript
 * under the object named "Rammer", if both exist.
 */
using UnityEngine;

public class ShipCameraJuggernautRamHitScript : ShipCameraTestScript {

	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {
		base.StartCamera();
		
		GameObject ship = GameObject.Find ("Rammer");
		
		if (ship == null) {
			return;
		}

		ShipRammingScript rammingScript = ship.GetComponentInChildren<ShipRammingScript>();

		if (rammingScript != null) {
			rammingScript.StartRam();
		}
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

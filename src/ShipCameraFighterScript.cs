/*
 * The Play button runs the base camera start. It then calls StartFlight on the first
 * ShipFighterScript under each entry of allFighters.
 */
using UnityEngine;

public class ShipCameraFighterScript : ShipCameraTestScript {
	
	public GameObject[] allFighters;

	// Use this for initialization
	void Start () {
		
	}

	protected override void StartCamera() {
		base.StartCamera();
		
		if (allFighters == null) {
			return;
		}
		
		GameObject fighter = null;
		ShipFighterScript fighterScript;
		
		// Null entries and fighters without the script are skipped, so one bad entry does not stop
		// the others.
		for (int i = 0; i < allFighters.Length; i++) {
		
			fighter = allFighters[i];
			
			if (fighter == null) {
				continue;
			}
			
			fighterScript = fighter.GetComponentInChildren<ShipFighterScript>();
			if (fighterScript == null) {
				continue;
			}
			
			fighterScript.StartFlight();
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

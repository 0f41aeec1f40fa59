/*
 * The Play button runs the base camera start and then tells the first MechaSpecialScript under
 * mecha to start its attack. It does nothing more when mecha or that component is missing.
 */
using UnityEngine;

public class MechaHitTargetScript : ShipCameraTestScript {
	public GameObject mecha;

	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {
		base.StartCamera();

		if (mecha == null) {
			return;
		}
		
		MechaSpecialScript mechaScript = mecha.GetComponentInChildren<MechaSpecialScript> ();
		
		if (mechaScript != null) {
			mechaScript.StartAttack ();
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

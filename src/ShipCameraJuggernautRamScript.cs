/*
 * The Play button runs the base camera start. It pushes "Rammer" one unit along its forward axis
 * with easeInCubic over 3 s, after a 1 s delay. It also slides "RamTarget" 3 units along its own
 * forward axis over 6 s. Thruster effects are attached after one second by a coroutine, in time
 * with the ship's move.
 */
using UnityEngine;
using System.Collections;

public class ShipCameraJuggernautRamScript : ShipCameraTestScript {

	// Use this for initialization
	void Start () {
	
	}

	protected override void StartCamera() {
		base.StartCamera();
		
		GameObject ship = GameObject.Find ("Rammer");
		
		if (ship == null) {
			return;
		}

		// Started before the tweens; its 1 s wait matches the ship tween's 1 s delay.
		StartCoroutine(CreateThrusters());

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "easeInCubic");
		tweenArgs.Add("position", ship.transform.position + ship.transform.forward);
		tweenArgs.Add("time", 3f);
		tweenArgs.Add("delay", 1f);

		iTween.MoveTo(ship, tweenArgs);

		// If "RamTarget" is missing, the ship still moves and only the target tween is skipped.
		GameObject target = GameObject.Find ("RamTarget");
		if (target == null) {
			return;
		}

		tweenArgs = new Hashtable();
		tweenArgs.Add("easeType", "linear");
		tweenArgs.Add("position", target.transform.position + (target.transform.forward*3));
		tweenArgs.Add("time", 6f);
		
		iTween.MoveTo(target, tweenArgs);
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
	/// Attaches a blue thruster effect to each direct child of "Rammer" named "EnginePosition".
	/// Deeper descendants are not searched.
	/// </summary>
	IEnumerator CreateThrusters() {
		
		GameObject ship = GameObject.Find ("Rammer");
		
		if (ship == null) {
			yield break;
		}

		yield return new WaitForSeconds(1);

		foreach (Transform child in ship.transform) {
			if (child.name == "EnginePosition") {
				GameObject fx = Instantiate (Resources.Load ("FX/Engine/fx_BlueThruster"), child.transform.position, child.transform.rotation) as GameObject;
				fx.transform.parent = child.transform;
			}
		}
	}
}

/*
 * The Play button runs the base camera start. It snaps "Ship" to the first node of "path2" and
 * flies it along that path over ufoTravelTime with easeInOutSine easing. After firingDelay, a beam
 * appears at "BeamSpawn", moves down its own up axis and is removed after 5 s.
 */
using UnityEngine;
using System.Collections;

public class ShipCameraUfoScript : ShipCameraTestScript {

	public GameObject beamPrefab;

	/// <summary>
	/// Seconds from Play until the beam is spawned.
	/// </summary>
	public float firingDelay = 0.9f;

	public float ufoTravelTime = 3f;

	/// <summary>
	/// World units the beam moves in the negative direction of its up axis.
	/// </summary>
	public float beamTravelDistance = 1f;

	public float beamTravelTime = 1f;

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
		ship.transform.position = iTweenPath.GetPath ("path2") [0];
		// orientToPath with looktime 0.1 turns the ship toward its heading quickly along the path.
		iTween.MoveTo (ship, iTween.Hash ("path", iTweenPath.GetPath ("path2"), "time", ufoTravelTime, "orientToPath", true, "looktime", 0.1f, "easetype", iTween.EaseType.easeInOutSine));
		StartFiringUfoBeam ();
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
	/// Waits firingDelay, then ends early if "Ship", "BeamSpawn" or beamPrefab is missing.
	/// </summary>
	IEnumerator GenerateUfoBeam() {
		
		float elapsedTime = 0.0f;
		
		while (elapsedTime < firingDelay) {
			elapsedTime += Time.deltaTime;
			yield return null;
		}
		
		GameObject ship = GameObject.Find ("Ship");
		
		if (ship == null) {
			yield break;
		}
		
		GameObject spawn = GameObject.Find ("BeamSpawn");

		if (spawn == null) {
			yield break;
		}

		if (beamPrefab == null) {
			yield break;
		}
		
		GameObject beam = Instantiate(beamPrefab, spawn.transform.position, spawn.transform.rotation) as GameObject;
		beam.SetActive(true);
		// Parenting to the spawn point ties the beam to that transform.
		beam.transform.SetParent (spawn.transform);
		// The goal is beamTravelDistance below the beam's start, measured along its own up axis.
		// With the defaults of 1 and 1, it moves 1 unit in 1 second.
		iTween.MoveTo (beam, iTween.Hash ("position", beam.transform.position + beam.transform.up*-beamTravelDistance, "time", beamTravelTime, "easetype", iTween.EaseType.linear));
		Destroy (beam, 5.0f);
	}

	private void StartFiringUfoBeam() {
		
		// Stopping by name first means each Play press leaves only one pending beam.
		StopCoroutine ("GenerateUfoBeam");
		StartCoroutine ("GenerateUfoBeam");
	}
}

/*
 * Test harness for a camera move. The Play button snaps the main camera to cameraStartPosition,
 * then tweens it linearly over duration seconds to cameraEndPosition, either directly or through
 * listOfWayPoints. It can keep the camera aimed at cameraLookAtPosition, and it logs the settings
 * it used.
 */
using UnityEngine;
using System.Collections;

public class ShipCameraTestScript : MonoBehaviour {

	public GameObject cameraStartPosition;
	public GameObject cameraEndPosition;
	public GameObject cameraLookAtPosition;

	public bool alwaysLookAt =true;
	public float duration = 3f;

	public bool isUsingPath;
	public GameObject[] listOfWayPoints;

	protected virtual void StartCamera()
	{
		iTween.Stop (Camera.main.gameObject);
		// The start, end and look-at objects must all be assigned, because the method reads them
		// without a null check.
		Camera.main.transform.position = cameraStartPosition.transform.position;
		Camera.main.transform.LookAt (cameraLookAtPosition.transform);

		string debugMsg = "[Camera sequence info]";
		debugMsg += "\n>> Starting camera position: " + cameraStartPosition.transform.position;
		debugMsg += "\n>> Camera look at: " + cameraLookAtPosition.transform.position;
		debugMsg += "\n>> Always look at: " + alwaysLookAt;
		debugMsg += "\n>> Using waypoints: " + isUsingPath;

		Hashtable hash = new Hashtable ();
		hash.Add ("easeType", "linear");
		if (isUsingPath && listOfWayPoints != null && listOfWayPoints.Length > 0)
		{
			int count = 0;
			// One extra slot holds the end position, so with 2 waypoints the path has 3 entries
			// and the end sits at index 2.
			Transform[] newPath = new Transform[listOfWayPoints.Length + 1];

			for (count = 0; count < listOfWayPoints.Length; count++)
			{
				newPath[count] = (listOfWayPoints[count].transform);
				debugMsg += "\n>> Waypoint["+count+"]: " + listOfWayPoints[count].transform.position;
			}
			newPath[count] = cameraEndPosition.transform;

			hash.Add ("path", newPath);
		}
		else
		{
			hash.Add ("position", cameraEndPosition.transform);
		}

		debugMsg += "\n>> Ending camera position: " + cameraEndPosition.transform.position;

		if (alwaysLookAt)
		{
			// The look target is applied throughout the move, with a 0.1 s looktime for turning
			// toward it.
			hash.Add ("looktarget", cameraLookAtPosition.transform);
			hash.Add ("looktime", 0.1f);
		}

		hash.Add ("time", duration);
		debugMsg += "\n>> Duration: " + duration;

		iTween.MoveTo  (Camera.main.gameObject, hash);

		Debug.Log (debugMsg);
	}

	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI()
	{
		if (GUI.Button (new Rect (10, 70, 100, 30), "Play")) {
			StartCamera ();
		}
	}
}

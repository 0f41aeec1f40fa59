/*
 * Spins rotateObject around its Y axis at a constant rate whenever the G key is released, starting
 * each time from its rest orientation; StartRotate can also be called directly.
 */
using UnityEngine;
using System.Collections;

public class RayStormOnHitHelper : MonoBehaviour {

	public GameObject rotateObject;
	public float numOfRevolution;
	public float spinDuration;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKeyUp(KeyCode.G))
        {
            StartRotate();
        }
    }

    public void StartRotate()
    {
		if (rotateObject == null)
		{
			return;
		}

		// Stopping first keeps a new spin from stacking on one that is still running.
		iTween.Stop (rotateObject);

		rotateObject.transform.localRotation = Quaternion.identity;

		// iTween's RotateBy reads each axis as whole turns, so a numOfRevolution of 2 spins the
		// object 720 degrees.
		Vector3 rotationTarget = new Vector3 (0f, numOfRevolution, 0);

		Hashtable hash = new Hashtable ();
		hash.Add ("amount", rotationTarget);
		hash.Add ("easeType", "linear");
		hash.Add ("time", spinDuration);
		iTween.RotateBy (rotateObject, hash);
	}
}

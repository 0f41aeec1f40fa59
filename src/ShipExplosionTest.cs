/*
 * Test hook: when X is released, it waits 1.5 seconds and then shatters the FracturedObject found
 * under each entry of shipArray, using that ship's position and a force of 2.5.
 */
using UnityEngine;
using System.Collections;

public class ShipExplosionTest : MonoBehaviour {

	public GameObject[] shipArray;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		if (Input.GetKeyUp (KeyCode.X))
		{
			// Each press starts its own coroutine, so repeated presses queue repeated explosions.
			StartCoroutine (TriggerExplosions ());
		}
	}

	IEnumerator TriggerExplosions()
	{
		if (shipArray == null)
		{
			yield break;
		}

		yield return new WaitForSeconds(1.5f);
			
		for (int count = 0; count < shipArray.Length; count++)
		{
			if (shipArray[count] == null)
			{
				continue;
			}

			FracturedObject script = shipArray[count].GetComponentInChildren<FracturedObject>();
			
			if (script != null)
			{
				script.Explode (shipArray [count].transform.position, 2.5f);
				Debug.Log ("Ship [" + count + "] Explode!");
			}
		}
	}
}

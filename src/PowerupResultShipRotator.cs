using UnityEngine;

public class PowerupResultShipRotator : MonoBehaviour {

	public PowerupResultShipRotator()
	{
	}

	// Update is called once per frame
	void Update () {
		// Fixed 0.3 degrees per frame, so the turn speed follows the frame rate.
		transform.Rotate(0f,0.3f,0f);
	}
}

/*
 * Spins the object about its local Y axis at 90 degrees per second times speed.
 */
using UnityEngine;

public class SimpleRotateScript : MonoBehaviour
{
	Transform tr;
	public float speed = 1.0f;

	void Start ()
	{
		this.tr = transform;
	}
	
	void Update ()
	{
		// Scaling by deltaTime keeps speed frame-rate independent: speed 2 gives 180 degrees each
		// second.
		tr.Rotate(new Vector3(0, 90f * Time.deltaTime * speed, 0));
	}
}

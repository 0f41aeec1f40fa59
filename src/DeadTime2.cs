/*
 * Destroys this object or its root object deadTime seconds after Awake.
 */
using UnityEngine;

public class DeadTime2: MonoBehaviour {
	public bool destroyRoot;
	public float deadTime = 1.5f;

	void Awake() {
		Destroy( destroyRoot ? transform.root.gameObject : gameObject, deadTime );
	}
}

using UnityEngine;

public class CallPreload : MonoBehaviour {
	public bool loadPreload = true;

	void Awake () {
	}
}

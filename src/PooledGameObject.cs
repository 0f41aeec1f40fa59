using UnityEngine;

/**
 * Template for pooling game objects
 */
public class PooledGameObject : MonoBehaviour {

	// Use this for setup
	public GameObject pooledGameObject = null;

	/// <summary>
	/// Both the holder and the pooled object outlive scene loads. Init repeats this for objects
	/// made at runtime.
	/// </summary>
	void Awake () {
		DontDestroyOnLoad(this.transform.gameObject);
		DontDestroyOnLoad(pooledGameObject);
	}

	// Use init to do a runtime init
	public void Init () {
		DontDestroyOnLoad(this.transform.gameObject);
		DontDestroyOnLoad(pooledGameObject);
	}
}

using UnityEngine;

public class CallPreload : MonoBehaviour {
	public bool loadPreload = true;

	void Awake () {
		// A scene started directly goes through the preload first; the preload then loads GameState.nextScene.
		if (loadPreload && !GameState.callPreload) { GameState.nextScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; UnityEngine.SceneManagement.SceneManager.LoadScene(0); }
	}
}

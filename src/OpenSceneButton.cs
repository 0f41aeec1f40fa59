/*
 * When clicked, passes the scene field to SceneLoaderController.CallSceneLoader.
 */
using UnityEngine;

public class OpenSceneButton : MonoBehaviour {

	public string scene;

	void OnClick() {
		SceneLoaderController.CallSceneLoader(scene, "OpenSceneButton");
	}
}

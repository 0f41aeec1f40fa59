/*
 * On click, plays a click sound if an AudioManager exists, then opens the url field through
 * Application.OpenURL.
 */
using UnityEngine;

public class OpenURLClick : MonoBehaviour {

	public string url;
	
	public void OnClick() {
		if (AudioManager.current) {
			AudioManager.current.play_sfx("UI/sfx_ui_click");
		}
		OpenURL(url);
	}

	private void OpenURL(string targeturl) {
		Application.OpenURL(targeturl);
	}
}

/*
 * When clicked, plays the sound effect named in sfx through AudioManager.
 */
using UnityEngine;

public class PlayButtonClickSound : MonoBehaviour {
	
	public string sfx;

	void OnClick () {
		AudioManager.current.play_sfx(sfx);
	}
}

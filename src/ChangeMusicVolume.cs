/*
 * Passes the slider value to the audio manager as music volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeMusicVolume : MonoBehaviour {

	public Slider thisSlider;

	public void OnValueChanged()
	{
		AudioManager.current.set_bgm_volume(thisSlider.value);
	}
}

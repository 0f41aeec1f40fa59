/*
 * Passes the slider value to the audio manager as sound-effect volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeSoundVolume : MonoBehaviour
{

	public Slider thisSlider;

	public void OnValueChanged()
	{
		AudioManager.current.set_sfx_volume(thisSlider.value);
	}
}

/*
 * Clicking a marker plays a sound and opens the panel through the controller's static current.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchEventMarker : MonoBehaviour
{
	public Text nameText;
	public Text timerText;

    public void OnClick ()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_select_marker");

		SearchEventController.current.ShowSearchEventPanel();
	}
}

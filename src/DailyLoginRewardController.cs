using UnityEngine;

/// <summary>
/// Main-menu daily login panel; back closes it.
/// </summary>
public class DailyLoginRewardController : MonoBehaviour {
	public static DailyLoginRewardController current;
	public GameObject mainPanel;

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}
}

using UnityEngine;

/// <summary>
/// Main-menu panel of the objectives system (opened by its menu button, closed by back).
/// </summary>
public class ObjectivesSystemController : MonoBehaviour {
	public static ObjectivesSystemController current;
	public GameObject mainPanel;

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
	}

	public void ShowButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}
}

using UnityEngine;

/// <summary>
/// Main-menu panel of the objectives system (closed by back).
/// </summary>
public class ObjectivesSystemController : MonoBehaviour {
	public static ObjectivesSystemController current;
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

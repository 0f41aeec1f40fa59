using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Main-menu news panel. No announcement source exists on the server, so the list stays empty:
/// the daily popup then shows nothing, and the button opens the panel with a "no news" line.
/// </summary>
public class AnnouncementController : MonoBehaviour {
	public static AnnouncementController current;
	public GameObject mainPanel;
	public Button announcementButton;
	public Text announcementText;
	/// <summary>
	/// Set by the main menu for the once-a-day popup, which opens only when there is news.
	/// </summary>
	public bool isDailyPopup = false;
	public List<string> announcements = new List<string>();

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
	}

	public void ShowButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		isDailyPopup = false;
		PullAnnouncements();
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}

	/// <summary>
	/// Shows what announcements there are; the button is usable again afterwards.
	/// </summary>
	public void PullAnnouncements()
	{
		if (announcementButton != null)
		{
			announcementButton.interactable = true;
		}

		if (isDailyPopup)
		{
			isDailyPopup = false;
			if (announcements.Count == 0) return;
		}

		announcementText.text = announcements.Count == 0
			? LocalizationPackage.Language.Get("NO_ANNOUNCEMENTS", "General", "No announcements.")
			: string.Join("\n\n", announcements.ToArray());
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}
}

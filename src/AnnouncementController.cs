using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;

/// <summary>
/// Main-menu news panel: the notices of announcement/get ([{"Id","Title","Message","Date"}]), shown
/// by the announcement button, and once a day by the main menu (isDailyPopup), then only when there is news.
/// </summary>
public class AnnouncementController : MonoBehaviour {
	public static AnnouncementController current;
	public GameObject mainPanel;
	public Button announcementButton;
	public Text announcementText;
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

	public void PullAnnouncements()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		BgServer.CreatePost("announcement/get", form).Subscribe(ShowAnnouncements, ex => {
			announcementButton.interactable = true;
			BgServer.ErrorResponse(ex, "Error PullAnnouncements", false);
		});
	}

	/// <summary>
	/// The button is usable again once the notices have arrived.
	/// </summary>
	void ShowAnnouncements(string result)
	{
		if (this == null) return;
		announcementButton.interactable = true;
		JSONArray notices = BgServer.HasError(result, !isDailyPopup) as JSONArray;
		announcements.Clear();
		if (notices != null)
		{
			foreach (JSONNode n in notices) announcements.Add(n["Date"].Value + " " + n["Title"].Value + "\n" + n["Message"].Value);
		}
		bool daily = isDailyPopup;
		isDailyPopup = false;
		if (daily && announcements.Count == 0) return;

		announcementText.text = announcements.Count == 0
			? LocalizationPackage.Language.Get("NO_ANNOUNCEMENTS", "General", "No announcements.")
			: string.Join("\n\n", announcements.ToArray());
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}
}

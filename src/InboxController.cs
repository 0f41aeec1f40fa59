/*
 * Awake hides the panel, the row template and the mail icon, then fetches at once, so the icon is
 * set before the inbox is first opened; opening it fetches again. Each fetch rebuilds every row
 * from the reply, and delete and claim both end with a new fetch, so rows are never edited in
 * place.
 */
using UnityEngine;
using SimpleJSON;
using UniRx;

/// <summary>
/// Main-menu inbox: the player's messages (player/inbox/get) as InboxMessageItemPanel rows under
/// messagesHolder, made from messageItemTemplate. A row is deleted (player/inbox/delete) or its reward
/// claimed (player/inbox/claim, gains as an achievement reward gives them). The new-mail icon shows
/// while a reward waits to be claimed.
/// </summary>
public class InboxController : MonoBehaviour {
	public static InboxController current;
	public GameObject mainPanel;
	public GameObject mailButtonNewMessageIcon;
	public GameObject messagesHolder;
	public InboxMessageItemPanel messageItemTemplate;

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
		messageItemTemplate.gameObject.SetActive(false);
		mailButtonNewMessageIcon.SetActive(false);
		PullMessages();
	}

	public void OpenInboxButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
		PullMessages();
	}

	public void CloseInboxButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}

	void PullMessages()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		BgServer.CreatePost("player/inbox/get", form).Subscribe(ShowMessages, ex => BgServer.ErrorResponse(ex, "Error PullMessages", false));
	}

	void ShowMessages(string result)
	{
		JSONArray messages = BgServer.HasError(result) as JSONArray;
		// If the reply is not an array the old rows stay; the this == null check drops a reply
		// that arrives after the controller was destroyed.
		if (messages == null || this == null) return;
		// Destroy takes effect at the end of the frame, so old and new rows share the holder for
		// that one frame.
		foreach (Transform row in messagesHolder.transform) Destroy(row.gameObject);
		bool unclaimed = false;
		foreach (JSONNode msg in messages)
		{
			InboxMessageItemPanel row = Instantiate(messageItemTemplate.gameObject).GetComponent<InboxMessageItemPanel>();
			row.transform.SetParent(messagesHolder.transform, false);
			row.name = "Message" + msg["Id"].Value;
			row.gameObject.SetActive(true);
			row.msgId = msg["Id"].Value;
			row.msgObj = msg;
			row.senderNameLabel.text = msg["Sender"].Value;
			row.messageLabel.text = msg["Message"].Value;
			// The time text only has its T separator turned into a space and its Z dropped; no
			// time zone conversion is done.
			row.timeLabel.text = msg["Time"].Value.Replace("T", " ").Replace("Z", "");
			// A reward exists when Reward is non-empty, and is claimable only while Claimed is
			// false; for example Reward set and Claimed true gives a disabled button labelled
			// CLAIMED and no new-message sprite.
			bool reward = msg["Reward"].Value != string.Empty;
			bool claimable = reward && !msg["Claimed"].AsBool;
			// One claimable row is enough to light the mail icon after the loop.
			unclaimed |= claimable;
			row.iconPanel.SetActive(reward);
			row.newMessageSprite.SetActive(claimable);
			row.getBtn.gameObject.SetActive(reward);
			row.getBtn.interactable = claimable;
			row.txtGetButton.text = LocalizationPackage.Language.Get(claimable ? "CLAIM" : "CLAIMED", "General");
		}
		mailButtonNewMessageIcon.SetActive(unclaimed);
	}

	public void DeleteInboxMessage(string msgId)
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("msgId", msgId);
		BgServer.CreatePost("player/inbox/delete", form).Subscribe(x => {
			// The delete reply is only checked for an error; the list is fetched again either way.
			BgServer.HasError(x);
			PullMessages();
		}, ex => BgServer.ErrorResponse(ex, "Error DeleteInboxMessage"));
	}

	/// <summary>
	/// The reward lands in the player's balances and the header; the list is then fetched again.
	/// </summary>
	public void ClaimInboxMessage(string msgId)
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("msgId", msgId);
		BgServer.CreatePost("player/inbox/claim", form).Subscribe(x => {
			JSONNode data = BgServer.HasError(x);
			if (data != null)
			{
				GameState.me.credits += data["CreditsGain"].AsInt;
				GameState.me.mineral += data["MineralGain"].AsInt;
				GameState.me.gas += data["GasGain"].AsInt;
				GameState.me.unobtanium += data["UnobtainiumGain"].AsInt;
				// Fuel gains are applied only when the reply holds those keys, and go through the
				// Add methods rather than plain addition.
				if (data["FuelGain"] != null) GameState.me.AddExploreEnergy(data["FuelGain"].AsInt);
				if (data["FuelPvpGain"] != null) GameState.me.AddPVPEnergy(data["FuelPvpGain"].AsInt);
				ResourcesPanel.current.UpdateAllDisplay();
				MainMenuController.current.UpdateSidePanels();
			}
			PullMessages();
		}, ex => BgServer.ErrorResponse(ex, "Error ClaimInboxMessage"));
	}
}

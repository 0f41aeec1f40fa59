using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Main-menu inbox: message rows (InboxMessageItemPanel) under messagesHolder and the new-mail
/// icon. The server has no inbox call, so no row arrives from it; deleting removes a row here,
/// and a claim, which needs the server, is refused and the row made usable again.
/// </summary>
public class InboxController : MonoBehaviour {
	public static InboxController current;
	public GameObject mainPanel;
	public GameObject mailButtonNewMessageIcon;
	public GameObject messagesHolder;

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
		mailButtonNewMessageIcon.SetActive(false);
	}

	public void OpenInboxButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
		// Opening the inbox counts as having seen the new mail.
		mailButtonNewMessageIcon.SetActive(false);
	}

	public void CloseInboxButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}

	public void DeleteInboxMessage(string msgId)
	{
		InboxMessageItemPanel row = FindRow(msgId);
		if (row != null)
		{
			Destroy(row.gameObject);
		}
	}

	public void ClaimInboxMessage(string msgId)
	{
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("CLAIM_NOT_AVAILABLE", "General", "This reward cannot be claimed now."), MessageControllerNew.Type.Close);
		InboxMessageItemPanel row = FindRow(msgId);
		if (row != null)
		{
			row.deleteBtn.interactable = true;
			row.getBtn.interactable = true;
			row.canvasGroup.alpha = 1f;
		}
	}

	private InboxMessageItemPanel FindRow(string msgId)
	{
		foreach (InboxMessageItemPanel row in messagesHolder.GetComponentsInChildren<InboxMessageItemPanel>(true))
		{
			if (row.msgId == msgId) return row;
		}
		return null;
	}
}

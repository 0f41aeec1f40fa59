/*
 * Inbox list row that keeps one message's id and UI references; each button handler dims the row,
 * plays a click sound and hands the id to InboxController to delete or claim the message.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class InboxMessageItemPanel : MonoBehaviour {
    /// <summary>
    /// Id that both handlers pass to InboxController, so set it before any click.
    /// </summary>
    public string msgId;
    public JSONNode msgObj;
    public CanvasGroup canvasGroup;
    public Text messageLabel;           // Message body text
    public Text senderNameLabel;
    public Text timeLabel;
    public Text txtGetButton;
    public GameObject iconPanel;
    public RawImage iconTextureSprite;
    public Image iconSprite;
    public Button deleteBtn;    // Message delete button
    public Button getBtn;       // Message reward claim button
    public GameObject newMessageSprite;

    public void DeleteMessageButtonClick()
    {
        this.deleteBtn.interactable = false;
        this.canvasGroup.alpha = 0.5f;
        AudioManager.current.play_sfx("UI/sfx_ui_click", false);
        InboxController.current.DeleteInboxMessage( this.msgId );
    }

    public void ClaimMessageButtonClick()
    {
        // Claim disables both buttons, while delete disables only deleteBtn.
        this.deleteBtn.interactable = false;
        this.getBtn.interactable = false;
        this.canvasGroup.alpha = 0.5f;
        AudioManager.current.play_sfx("UI/sfx_ui_click", false);
        InboxController.current.ClaimInboxMessage( this.msgId );
    }
}

using UnityEngine;

namespace PhotonChatUI
{
	/// <summary>
	/// The live chat window of the main menu, shown through its canvas group. No chat service is
	/// connected, so it opens empty; players below Constants.CHAT_MIN_LEVEL cannot open it.
	/// </summary>
	public class ChatUI : MonoBehaviour
	{
		public static ChatUI Instance;
		public CanvasGroup thisCanvasGroup;

		void Awake()
		{
			Instance = this;
			Utils.HideCanvasGroup(thisCanvasGroup);
		}

		public void ShowButtonClick()
		{
			if (GameState.me != null && GameState.me.level < Constants.CHAT_MIN_LEVEL) return;
			AudioManager.current.play_sfx("UI/sfx_ui_click");
			Utils.ShowCanvasGroup(thisCanvasGroup);
		}

		public void HideButtonClick()
		{
			AudioManager.current.play_sfx("UI/sfx_ui_cancel");
			Utils.HideCanvasGroup(thisCanvasGroup);
		}
	}
}

using UnityEngine;

namespace PhotonChatUI
{
	/// <summary>
	/// The live chat window of the main menu, shown through its canvas group. No chat service is
	/// connected, so it stays hidden.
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
	}
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Main-menu daily login panel: the reward for the player's login day, from the DailyLoginReward
/// table. The panel only shows the reward; granting it is the server's part.
/// </summary>
public class DailyLoginRewardController : MonoBehaviour {
	public static DailyLoginRewardController current;
	public GameObject mainPanel;
	public Text rewardText;

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
	}

	public void ShowButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		Show();
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		mainPanel.SetActive(false);
	}

	/// <summary>
	/// Day n of the login count shows the reward whose id is n; with no such reward the text is empty.
	/// </summary>
	public void Show()
	{
		Hashtable rewards = GameState.configs["DailyLoginReward"] as Hashtable;
		DailyLoginReward reward = null;
		if (rewards != null && GameState.me != null)
		{
			reward = rewards[GameState.me.dailyLoginCnt] as DailyLoginReward;
		}
		rewardText.text = reward == null ? string.Empty : reward.type + " x" + reward.qty;
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}
}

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
	/// Day n of the login count shows the reward whose id is n, e.g. "Day 1: 1,000 Credit"; with no such reward the text is empty.
	/// </summary>
	public void Show()
	{
		Hashtable rewards = GameState.configs["DailyLoginReward"] as Hashtable;
		DailyLoginReward reward = null;
		if (rewards != null && GameState.me != null)
		{
			reward = rewards[GameState.me.dailyLoginCnt] as DailyLoginReward;
		}
		if (reward == null) { rewardText.text = string.Empty; }
		else
		{
			// An item reward is named after the item; the others after their kind (Credit, Mineral...).
			Item item = reward.itemId > 0 ? (GameState.configs["Item"] as Hashtable)[reward.itemId] as Item : null;
			rewardText.text = LocalizationPackage.Language.Get("DAY", "General", "Day") + " " + GameState.me.dailyLoginCnt + ": "
				+ string.Format("{0:n0}", reward.qty) + " " + (item != null ? item.translatedName() : reward.type);
		}
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}
}

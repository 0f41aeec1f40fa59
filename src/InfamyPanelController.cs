using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Popup with the player's infamy (pvpPoint) and the PvP rank it has reached, from the PvpRank
/// table: the rank with the highest point requirement not above the infamy.
/// </summary>
public class InfamyPanelController : MonoBehaviour {
	public static InfamyPanelController current;
	public GameObject mainPanel;
	public Text infamyText;
	public Text rankText;

	public static bool isActive {
		get {
			if (current == null || current.mainPanel == null) { return false; }
			return current.mainPanel.activeInHierarchy;
		}
	}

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

	public void Show()
	{
		int infamy = GameState.me == null ? 0 : GameState.me.pvpPoint;
		PvpRank rank = GetRank(infamy);
		infamyText.text = LocalizationPackage.Language.Get("INFAMY", "General") + ": " + string.Format("{0:n0}", infamy);
		rankText.text = rank == null ? "-" : rank.title;
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}

	public static PvpRank GetRank(int infamy)
	{
		Hashtable ranks = GameState.configs["PvpRank"] as Hashtable;
		PvpRank best = null;
		if (ranks == null) { return null; }
		foreach (DictionaryEntry entry in ranks)
		{
			PvpRank rank = entry.Value as PvpRank;
			if (rank != null && rank.point <= infamy && (best == null || rank.point > best.point))
			{
				best = rank;
			}
		}
		return best;
	}
}

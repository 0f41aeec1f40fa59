using UnityEngine;

/// <summary>
/// Popup with the player's infamy; while it is open, back does nothing else.
/// </summary>
public class InfamyPanelController : MonoBehaviour {
	public static InfamyPanelController current;
	public GameObject mainPanel;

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
}

/*
 * Per-ship combat status widget that follows its ship on screen and switches which crew frame and
 * action icon are visible. SetupTeam picks the team or the enemy frame pair, and DisplayActionIcon
 * reflects the queued action type. The bars, labels and dialogue fields are exposed for other code
 * to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatShipStatusUnityUIScript : MonoBehaviour {
	public RawImage CrewImg;
	public Image TeamCrewImgBG;
	public Image TeamCrewImgOverlay;
	public Image EnemyCrewImgBG;
	public Image EnemyCrewImgOverlay;
	public Slider HpBar;
	public Slider ShieldBar;
	public Slider ActionBar;
	public GameObject UpArrow;
	public GameObject DownArrow;
	public Text CountdownLabel;
	public RawImage ActionIcon;
	public Image DefIcon;
	public Image AtkIcon;
	public GameObject CrewDialogue;
	public Text CrewDialogueLabel;
	public Image NextTurnIndicator;
	public Text NextTurnIndicatorLabel;
	public GameObject ship;

	/// <summary>
	/// Runs after Update, so the ship has already moved this frame; its world position is projected
	/// to screen pixels, which suits a screen-space canvas.
	/// </summary>
	void LateUpdate() {
		if (Camera.main != null && ship != null) {
			this.transform.position = Camera.main.WorldToScreenPoint (ship.transform.position);
		}
	}

	/// <summary>
	/// Exactly one frame pair stays visible: the team background and overlay when isTeam is true,
	/// the enemy pair otherwise.
	/// </summary>
	public void SetupTeam (bool isTeam) {
		if (isTeam == true) {
			TeamCrewImgBG.gameObject.SetActive (true);
			TeamCrewImgOverlay.gameObject.SetActive (true);
			EnemyCrewImgBG.gameObject.SetActive (false);
			EnemyCrewImgOverlay.gameObject.SetActive (false);
		} else {
			TeamCrewImgBG.gameObject.SetActive (false);
			TeamCrewImgOverlay.gameObject.SetActive (false);
			EnemyCrewImgBG.gameObject.SetActive (true);
			EnemyCrewImgOverlay.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Only ShipSpecial shows ActionIcon; every other type hides all three icons, and DefIcon and
	/// AtkIcon are hidden in every case.
	/// </summary>
	public void DisplayActionIcon (CombatUtil.QueuedActionType type) {
		switch (type){
		case CombatUtil.QueuedActionType.BasicAtk:
			ActionIcon.gameObject.SetActive (false);
			DefIcon.gameObject.SetActive (false);
			AtkIcon.gameObject.SetActive (false);
			break;
		case CombatUtil.QueuedActionType.Defend:
			ActionIcon.gameObject.SetActive (false);
			DefIcon.gameObject.SetActive (false);
			AtkIcon.gameObject.SetActive (false);
			break;
		case CombatUtil.QueuedActionType.ShipSpecial:
			ActionIcon.gameObject.SetActive (true);
			DefIcon.gameObject.SetActive (false);
			AtkIcon.gameObject.SetActive (false);
			break;
		default:
			ActionIcon.gameObject.SetActive (false);
			DefIcon.gameObject.SetActive (false);
			AtkIcon.gameObject.SetActive (false);
			break;
		}
	}

}

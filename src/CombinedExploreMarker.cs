using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One target on the sortie map (NPC stage, bounty, resource node or stage node). The controller
/// fills the fields; a click on the marker's button hands the marker to SelectMarker.
/// </summary>
public class CombinedExploreMarker : MonoBehaviour
{
	public enum MarkerType
	{
		NPC,
		Bounty,
		Resource,
		Node,
	}

	public MarkerType			markerType;
	public int					id;
	public Stage				stage;
	public PlayerCombatFleet	pvpMatchUp;
	public int					threatLevel;

	public Text					nameText;
	public Image				frameImage;
	public Animator				frameImageAnimator;
	public Image				ratingImage;
	public Image				markerLockedImage;
	public Image[]				difficultyImages;
	public RawImage				markerImage;

	public GameObject			guildNameHolder;
	public Text					guildNameText;
	public Text					infamyText;
	public Text					threatLevelText;

	/// <summary>
	/// Hooked to the marker button; the controller ignores it while the flagship moves.
	/// </summary>
	public void OnClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_select_marker");

		CombinedExploreController.current.SelectMarker(this);
	}
}

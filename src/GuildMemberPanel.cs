using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the guild member list (prefab GUI/Guild/MemberPanel), filled by GuildController.
/// Its buttons hand the row to the controller, which acts on userId and rank.
/// </summary>
public class GuildMemberPanel : MonoBehaviour
{
	public long		userId;
	public int		rank;

	public Text		nameText;
	public Text		levelText;
	public Text		lastOnlineText;
	public Text		joinDateText;
	public Text		rankText;
	public Text		infamyText;
	public RawImage	portraitImage;
	public Image	highlightPanel;

	public Button	promoteButton;
	public Button	demoteButton;
	public Button	kickButton;

	// UI TEXT
	public Text		txtPromoteButton;
	public Text		txtDemoteButton;
	public Text		txtKickButton;

	public void PromoteButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		GuildController.current.PromoteMember(this);
	}

	public void DemoteButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		GuildController.current.DemoteMember(this);
	}

	public void KickButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		GuildController.current.KickMember(this);
	}

	public void UpdateUITranslations()
	{
		// A missing label or translation only logs a warning.
		try
		{
			txtPromoteButton.text	= LocalizationPackage.Language.Get("PROMOTE", "Guild", "Promote");
			txtDemoteButton.text	= LocalizationPackage.Language.Get("DEMOTE", "Guild", "Demote");
			txtKickButton.text		= LocalizationPackage.Language.Get("KICK", "Guild", "Kick");
		}
		catch (System.Exception ex)
		{
			Debug.LogWarning(ex);
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the guild search and ranking lists (prefab GUI/Guild/GuildSearchPanel), filled by
/// GuildController. The view button opens that guild's details.
/// </summary>
public class GuildSearchPanel : MonoBehaviour
{
	public int			guildId;
	public int			minPlayerLevel;

	public Text			rankText;
	public Text			nameText;
	public Text			memberText;
	public Text			totalInfamyText;
	public Text			minLevelText;
	public GameObject	membersPanel;
	public Image		highlightPanel;
	public Button		viewButton;

	/// <summary>
	/// Ranking rows use starSprites[0..2] for the top three and frameSprites[0..3] by position.
	/// </summary>
	public Image		starImage;
	public Sprite[]		starSprites;
	public Image		frameImage;
	public Sprite[]		frameSprites;

	// UI TEXT
	public Text			txtViewButton;

	public void ViewButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		GuildController.current.ShowOtherGuildPanel(this);
	}

	public void UpdateUITranslations()
	{
		// A missing label or translation only logs a warning.
		try
		{
			txtViewButton.text = LocalizationPackage.Language.Get("VIEW", "Guild", "View");
		}
		catch (System.Exception ex)
		{
			Debug.LogWarning(ex);
		}
	}
}

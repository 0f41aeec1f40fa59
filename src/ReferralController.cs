/*
 * Drives the referral feature through three server requests. On Awake it asks referral/status
 * whether the player may still enter a code, showing the entry panel once and its button while
 * eligible. The code panel shows the player's own code and fills its progress from referral/count.
 * Submitting a code posts to referral/send and adds any credits granted. A "Referred" reply is
 * remembered in PlayerPrefs so later Awakes skip the status request.
 */
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ReferralController : MonoBehaviour
{

	public static ReferralController current;
	public GameObject referralCodeInputPanel;
	public InputField referralCodeInputText;
	public GameObject referralCodeInputPanelButton;
	public Text referralCodeLabel;
	public Text referralDescriptionText;
	public Text referralProgressText;
	public Image referralProgressImage;
	public Texture2D referralShareTexture;

	const int REFERRAL_ACTIVATION_DAY_LIMIT = 7;

	public Text txtTitle;
	public Text txtSubtitle;

	void Awake()
	{
		current = this;
		// The entry button starts hidden and is shown only by an Eligible status reply.
		referralCodeInputPanelButton.SetActive(false);

		// An empty stored status means the player has not yet been recorded as referred.
		string referralStatus = PlayerPrefs.GetString("ReferralStatus", string.Empty);
		if (referralStatus == string.Empty)
		{
			CheckShowInputReferralPanel();
		}
	}

	void CheckShowInputReferralPanel()
	{
		if (GameState.me == null || GameState.me.createdDate == null) return;
		// The check waits until the tutorial is completed; later Awakes try it again.
		if (GameState.me.tutorial < TutorialController.COMPLETED_TUTORIAL_ID) return;

		int daysSinceCreated = DateUtils.GetDaysDifferenceFromToday(GameState.me.createdDate);
		// Example: an account 7 days old still passes, since 7 is not greater than 7; at 8 days
		// nothing is requested.
		if (daysSinceCreated > REFERRAL_ACTIVATION_DAY_LIMIT) return;

		CallGetReferralStatus();
	}

	void CallGetReferralStatus()
	{
		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		ObservableExtensions.Subscribe(BgServer.CreatePost("referral/status", form), GetReferralStatusResult, (ex) => BgServer.ErrorResponse(ex, "Error GetReferralStatusResult"));
	}

	void GetReferralStatusResult(string result)
	{
		// The reply can arrive after this controller is gone; a null current then stops any UI
		// update.
		if (current == null) return;

		JSONNode arrResult = JSON.Parse(result);

		if (arrResult["Status"] != null)
		{
			if (arrResult["Status"].Value == "Referred")
			{
				// Stored so Awake skips the status request from now on.
				PlayerPrefs.SetString("ReferralStatus", "Referred");
				PlayerPrefs.Save();
				return;
			}

			if (arrResult["Status"].Value == "Eligible")
			{
				// The popup opens by itself only the first time eligibility is seen on this
				// device; after that only the button is shown.
				int shownPopup = PlayerPrefs.GetInt("ShownReferralPopup", 0);
				if (shownPopup == 0)
				{
					ShowInputReferralCodePanel();
					PlayerPrefs.SetInt("ShownReferralPopup", 1);
					PlayerPrefs.Save();
				}
				referralCodeInputPanelButton.SetActive(true);
			}
		}
	}

	public void ShowInputReferralCodePanelButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		ShowInputReferralCodePanel();
	}

	void ShowInputReferralCodePanel()
	{
		MainMenuController.current.ShowSubMenu(referralCodeInputPanel);
	}

	public void ShowMyReferralCodePanel()
	{
		referralCodeLabel.text = GameState.me.code;
		// Placeholders stay visible until GetReferralCountResult fills in the real values.
		referralDescriptionText.text = LocalizationPackage.Language.Get("LOADING", "General") + "...";
		referralProgressText.text = string.Empty;
		referralProgressImage.fillAmount = 0f;
		UpdateUITranslations();

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		ObservableExtensions.Subscribe(BgServer.CreatePost("referral/count", form), GetReferralCountResult, (ex) => BgServer.ErrorResponse(ex, "Error GetReferralCountResult"));
	}

	void GetReferralCountResult(string result)
	{
		JSONNode arrResult = JSON.Parse(result);

		// A reply without ReferralCount is shown raw as an error, and the placeholders stay.
		if (arrResult["ReferralCount"] == null)
		{
			MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close);
			return;
		}

		int referralCount = arrResult["ReferralCount"].AsInt;
		int referralLimit = arrResult["ReferralLimit"].AsInt;

		// Example: 3 of 10 referrals gives a fill of 0.3 and the text "3 / 10" followed by the
		// localized EARNED word.
		referralProgressImage.fillAmount = (float)referralCount / (float)referralLimit;
		referralProgressText.text = referralCount + " / " + referralLimit + " " + LocalizationPackage.Language.Get("EARNED", "General");

		string description = "- " + string.Format(LocalizationPackage.Language.Get("GET_X_FOR_REFERRAL", "General"), arrResult["ReferralReward"].Value, LocalizationPackage.Language.Get("UNOBTAINIUM", "General"))
			+ "\n- " + LocalizationPackage.Language.Get("REWARDS_ONLY_ELIGIBLE_MOBILE", "General")
			+ "\n- " + LocalizationPackage.Language.Get("REFERRAL_LIMIT", "General") + ": " + referralLimit;
		referralDescriptionText.text = description;
	}

	public void SendReferralCodeButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);

		SendReferralCode();
	}

	void SendReferralCode()
	{
		// Only an empty field is rejected; the code itself is checked by the server.
		if (referralCodeInputText.text == string.Empty)
		{
			MessageControllerNew.ShowMessage("Please enter a valid code.", MessageControllerNew.Type.Close);
			return;
		}

		// The NoClose loading message stays until the result replaces it.
		MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("LOADING", "General"), MessageControllerNew.Type.NoClose);

		WWWForm form = new WWWForm();
		form.AddField("token", GameState.token);
		form.AddField("referral", referralCodeInputText.text);
		form.AddField("flag", 1);
		ObservableExtensions.Subscribe(BgServer.CreatePost("referral/send", form), SendReferralResult, (ex) => BgServer.ErrorResponse(ex, "Error SendReferralResult"));
	}

	void SendReferralResult(string result)
	{
		JSONNode arrResult = JSON.Parse(result);

		// Success requires Status to be the string "1"; otherwise the server's msg is preferred
		// over the raw reply.
		if (arrResult["Status"] == null || arrResult["Status"].Value != "1")
		{
			if (arrResult["msg"] != null) MessageControllerNew.ShowMessage("Error: " + arrResult["msg"].Value, MessageControllerNew.Type.Close);
			else MessageControllerNew.ShowMessage("Error: " + result, MessageControllerNew.Type.Close);
			return;
		}

		MainMenuController.current.CloseSubMenu();

		// When CreditsGained is absent nothing is added and the message reports 0 credits.
		int creditsGained = 0;
		if (arrResult["CreditsGained"] != null)
		{
			creditsGained = arrResult["CreditsGained"].AsInt;
			GameState.me.credits += creditsGained;
			ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
		}

		// After a successful send the entry button is hidden.
		referralCodeInputPanelButton.SetActive(false);

		// The n0 format adds group separators without decimals, e.g. 1500 becomes 1,500 under an
		// English culture.
		string message = string.Format("You have received {0:n0} credits!", creditsGained);
		MessageControllerNew.ShowMessage(message, MessageControllerNew.Type.Close);
	}

	public void ShareReferralCodeButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		ShareReferralCode();
	}

	void OnFBInitComplete()
	{
		ShareReferralCode();
	}

	void ShareReferralCode()
	{
		string title = string.Format("Join me in {0}!", "Star Battleships");
		// The share text embeds the player's own code for the recipient to enter.
		string description = string.Format("Use my code [{0}] and get free credits.", GameState.me.code);
		ShareController.current.ShareURL(title, description, "https://games.example/game/starbattleships");
	}

	/// <summary>
	/// Any exception while setting the texts is only logged, so callers such as
	/// ShowMyReferralCodePanel carry on.
	/// </summary>
	public void UpdateUITranslations()
	{
		try
		{
			txtTitle.text = LocalizationPackage.Language.Get("REFERRAL_CODE", "General");
			txtSubtitle.text = LocalizationPackage.Language.Get("SEND_THIS_CODE", "General");
		}
		catch (System.Exception e)
		{
			Debug.LogWarning(e);
		}
	}
}

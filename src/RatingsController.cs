using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System;
using UniRx;

public class RatingsController : MonoBehaviour {

	public static RatingsController current;

	public GameObject mainPanel;

	public GameObject panel1EnjoyQuestion; // 0
	public GameObject panel2Rate; //yes
	public GameObject panel3Feedback; //no

	// progress will be 0, 1 or 2
	private const int AchievementID = 1;
	private const int ProgressCancel = 0;
	private const int ProgressGiveRating = 1;
	private const int ProgressFeedback = 2;

    //panel 1
    public Text txtTitle1;
    public Text txtDesc1;
    public Text txtYesButton;
    public Text txtNoButton;

    //panel 2 yes
    public Text txtTitle2Yes;
    public Text txtDesc2Yes;
    public Text txtRateButton;
    public Text txtNoThanksButton2;

    //panel 3 no
    public Text txtTitle3No;
    public Text txtDesc3No;
    public Text txtSendFeedbackButton;
    public Text txtNoThanksButton3;

    void Awake()
	{
		current			= this;
	}

	// Use this for initialization
	void Start () {

		panel1EnjoyQuestion.SetActive (true);
		panel2Rate.SetActive (false);
		panel3Feedback.SetActive (false);
        UpdateUITranslations();
	}

	//1st close button
	public void CloseRatingsPanelButtonClick() {

		AudioManager.current.play_sfx ("UI/sfx_ui_click");

		//record as dropped
		SendAchievementCall (AchievementID, ProgressCancel); 

		//close panel
		MainMenuController.current.CloseSubMenu (false);

	}

	public void EnjoyYesButtonClick() {

		AudioManager.current.play_sfx ("UI/sfx_ui_click");

		panel1EnjoyQuestion.SetActive (false);
		panel2Rate.SetActive (true);
	}

	public void EnjoyNoButtonClick() {

		AudioManager.current.play_sfx ("UI/sfx_ui_click");

		panel1EnjoyQuestion.SetActive (false);
		panel3Feedback.SetActive (true);

	}

	public void RateButtonClick() {
		AudioManager.current.play_sfx ("UI/sfx_ui_click");

		//send achievement
		SendAchievementCall (AchievementID, ProgressGiveRating); 

		if (InboxController.current != null) {
			InboxController.current.mailButtonNewMessageIcon.SetActive (true);
		}
		MessageControllerNew.ShowMessage (LocalizationPackage.Language.Get("LOADING", "General") + "...",  MessageControllerNew.Type.AutoClose, null);

		//direct to the app store
		Application.OpenURL("market://details?id=YOUR_APP_PACKAGE_ID");

	 	//close panel
		MainMenuController.current.CloseSubMenu (false);

	}

	public void SendFeedbackButtonClick() {
		AudioManager.current.play_sfx ("UI/sfx_ui_click");

		//send achievement
		SendAchievementCall (AchievementID, ProgressFeedback); 

		if (InboxController.current != null) {
			InboxController.current.mailButtonNewMessageIcon.SetActive (true);
		}
		//send email
		MessageControllerNew.ShowMessage (LocalizationPackage.Language.Get("LOADING",	"General") + "...",  MessageControllerNew.Type.AutoClose, null);

		//for email parsing if needed.
		string platform = "Mobile";		
		#if UNITY_ANDROID && !UNITY_EDITOR
		platform = "Android";
		#endif

		Sendmail ("support@studio.example",
		          "[" + platform + "] Star Battleships Feedback",
		          "");

		//close panel
		MainMenuController.current.CloseSubMenu (false);
	}

	private void Sendmail (string email, string subject, string body)
	{
		subject = MyEscapeURL (subject);
		body = MyEscapeURL (body);

		Application.OpenURL ("mailto:" + email + "?subject=" + subject + "&body=");
	}
	
	private string MyEscapeURL (string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}

	//Send to player history PlayerAchievement
	private void SendAchievementCall(int achievementId, int progress ){
		
		WWWForm formData = new WWWForm();
		formData.AddField ("token", GameState.token);
		formData.AddField("achievementId", achievementId.ToString());
		formData.AddField("progress", progress.ToString()); 

		BgServer.CreatePost("player/achievement/add", formData,null, false).Subscribe(x => {
			SendResult(x);
		}, ex => {
			BgServer.ErrorResponse(ex, "Error SendAchievementCall", false);
		});
	}
	
	//PlayerAchievement output
	private void SendResult(string result) {

		var data = JSON.Parse (result);
		if (data != null && data ["Id"] != null)
		{
			PlayerAchievement playerAchievement = new PlayerAchievement();
			playerAchievement.id 			= data ["Id"].AsInt;
			playerAchievement.achievementId = data["AchievementId"].AsInt;
			playerAchievement.rewardClaimed	= data ["RewardClaimed"].AsBool;
			GameState.me.achievements.Add (playerAchievement.id, playerAchievement); 
		}
	}

    public void UpdateUITranslations()
    {
        try
        {
            //panel 1
            txtTitle1.text = string.Format(LocalizationPackage.Language.Get("ENJOYING_X", "General"), "Star Battleships");
            txtDesc1.text = string.Format(LocalizationPackage.Language.Get("ARE_YOU_ENJOYING_X", "General"), "Star Battleships");
            txtYesButton.text = LocalizationPackage.Language.Get("YES", "General");
            txtNoButton.text = LocalizationPackage.Language.Get("NO", "General");

            //panel 2 yes
            txtTitle2Yes.text = LocalizationPackage.Language.Get("PLEASE_RATE", "General");
            txtDesc2Yes.text = LocalizationPackage.Language.Get("PLEASE_HELP_TO_REVIEW", "General");
            txtRateButton.text = LocalizationPackage.Language.Get("RATE_NOW", "General");
            txtNoThanksButton2.text = LocalizationPackage.Language.Get("NO_THANKS", "General");

            //panel 3 no
            txtTitle3No.text = LocalizationPackage.Language.Get("WE_ARE_WORKING_ON_IT", "General");
            txtDesc3No.text = LocalizationPackage.Language.Get("WE_ARE_SORRY_PLEASE_FEEDBACK", "General");
            txtSendFeedbackButton.text = LocalizationPackage.Language.Get("SEND_FEEDBACK", "General");
            txtNoThanksButton3.text = LocalizationPackage.Language.Get("NO_THANKS", "General");
        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex);
        }
    }
}

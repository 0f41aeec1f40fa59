/*
 * Drives the settings screen, which has tabs for general options, language, FAQ, referral code and
 * an admin-only testing panel. SelectSettingsButtonClick hides every panel except the chosen one,
 * refreshes that tab's state, and locks the tab buttons while the panel animates in. A quality
 * change is applied at once but is reverted on a timer unless the confirm dialog's yes callback
 * saves it to PlayerPrefs. A language change maps the chosen toggle's code back to a GameState
 * key, switches the localization, stores it locally and on the server, then retranslates the UI.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using LocalizationPackage;
using UniRx;

public class SettingsController : MonoBehaviour {

	/// <summary>
	/// Set in Awake so other scripts can reach the active settings screen; a later instance
	/// replaces it.
	/// </summary>
	public static SettingsController current;

	public GameObject tabContainer;

	public Slider soundVolumeSlider;
	public Slider musicVolumeSlider;

	public GameObject generalTabPanel;
	public GameObject languageTabPanel;
	public GameObject faqTabPanel;
	public GameObject referralCodeTabPanel;
	public GameObject testingTabPanel;

	public GameObject testingButton;

	public Toggle[] settingsButtons;
	public Button closeButton;

	public GameObject notificationsTogglePanel;
	public Toggle notificationsToggle;
	public Text notificationsToggleText;

	public GameObject[] FAQDetailsSubPanels;
	public GameObject FAQDetailsPanel;

	public ToggleGroup languageGroup;

	/// <summary>
	/// Name of the tab currently shown. It is empty until the first tab opens, so the first click
	/// on any tab is never ignored.
	/// </summary>
	string currentTabPanel;

	/// <summary>
	/// Indexed by the integer value of GameState.GameQuality, so the array order must match the
	/// enum order.
	/// </summary>
	public Toggle[] allQualityToggles;
	/// <summary>
	/// Quality in effect before the pending change; CancelChangeQuality restores it.
	/// </summary>
	GameState.GameQuality previousQuality;
	/// <summary>
	/// Seconds before an unconfirmed quality change is reverted; the confirm message also shows
	/// this value.
	/// </summary>
	int qualityRevertCountdownTime = 5;

	void Awake()
	{
		current = this;
	}

	// Use this for initialization
	void Start () {

		// The testing tab button is visible only for admin accounts.
		if(GameState.me.isAdmin)
		{
			testingButton.SetActive(true);
		}else{
			testingButton.SetActive(false);
		}

		soundVolumeSlider.value = AudioManager.current.sfx_volume;
		musicVolumeSlider.value = AudioManager.current.bgm_volume;

		currentTabPanel = string.Empty;

			notificationsTogglePanel.SetActive(true);
			notificationsToggle.isOn = NotificationController.IsNotificationEnabled();

		UpdateUITranslations();
	}

	void UpdateNotificationsToggleDisplay()
	{
		if(NotificationController.IsNotificationEnabled())
		{
			notificationsToggleText.text = LocalizationPackage.Language.Get("ON","General");
		}else{
			notificationsToggleText.text = LocalizationPackage.Language.Get("OFF","General");
		}
	}

	void EnableSettingsButtons()
	{
		for( int i=0; i< settingsButtons.Length; i++)
		{
			settingsButtons[i].interactable = true;
		}
		closeButton.interactable = true;
	}

	void DisableSettingsButtons()
	{
		for( int i=0; i< settingsButtons.Length; i++)
		{
			settingsButtons[i].interactable = false;
		}
		closeButton.interactable = false;
	}

	public void SelectSettingsButtonClick(string button)
	{
		if(button == this.currentTabPanel) return; //to prevent spam click same button

		AudioManager.current.play_sfx("UI/sfx_ui_click");

		// Every panel except the requested one is hidden. For example, clicking FAQ hides the
		// general, language, referral and testing panels and leaves FAQ to be shown below. An
		// unknown name hides all panels and returns at the null check without changing
		// currentTabPanel.
		if(button != "General") generalTabPanel.SetActive(false);
		if(button != "Language") languageTabPanel.SetActive(false);
		if(button != "FAQ") 
		{
			faqTabPanel.SetActive(false);
			// Leaving the FAQ tab also closes any open FAQ detail, so it is not still open when
			// the tab is shown again.
			CloseFAQDetailsPanel();
		}
		if(button != "ReferralCode") referralCodeTabPanel.SetActive(false);
		if(button != "Testing") testingTabPanel.SetActive(false);

		GameObject on = null;
		switch(button)
		{
			case "General":
				on = generalTabPanel;
				UpdateSelectedQualityToggle();
				UpdateNotificationsToggleDisplay();
				break;
			case "Language":
				on = languageTabPanel;
				break;
			case "FAQ":
				on = faqTabPanel;
				break;
			case "ReferralCode":
				on = referralCodeTabPanel;
				ReferralController.current.ShowMyReferralCodePanel();
				
				break;
			case "Testing":
				on = testingTabPanel;
				break;
		}

		if(on == null) return; 
		on.SetActive(true);

		// The tab buttons and close button stay disabled for 0.4 seconds. EnableSettingsButtons is
		// invoked by its string name, so renaming that method would silently break re-enabling.
		DisableSettingsButtons();
		Invoke("EnableSettingsButtons",.4f);//to prevent out animation stopping in the middle

		GEAnim anim = on.GetComponentInChildren<GEAnim>();
		if(anim != null)
		{
			anim.MoveIn();
		}

		// Recorded only after a successful switch, so the repeat-click guard compares against the
		// tab that is actually shown.
		this.currentTabPanel = button;

		if(button == "Language")
		{
			// Syncs the language toggles to GameState.selectedLang each time this tab opens.
			SetCurrentSelectedLanguageButton();
		}
	}

	/// <summary>
	/// Shows the detail container and activates only the sub-panel at index id. The click sound
	/// plays only when id is inside the array; an out-of-range id leaves all sub-panels hidden.
	/// </summary>
	public void SelectFAQDetailsPanelButtonClick(int id)
	{
		FAQDetailsPanel.SetActive(true);
		for( int i=0; i< FAQDetailsSubPanels.Length; i++)
		{
			if(i == id)
			{
				AudioManager.current.play_sfx("UI/sfx_ui_click");
				FAQDetailsSubPanels[i].SetActive(true);
			}else{
				FAQDetailsSubPanels[i].SetActive(false);
			}
		}
	}

	public void CloseFAQDetailsPanelButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		CloseFAQDetailsPanel();
	}

	void CloseFAQDetailsPanel()
	{
		FAQDetailsPanel.SetActive(false);
	}

	/// <summary>
	/// Confirm callback: persists the quality that is already applied and cancels the pending
	/// automatic revert.
	/// </summary>
	void ConfirmChangeQuality()
	{
		Debug.Log("Confirm");

		//save to playerprefs
		PlayerPrefs.SetInt("quality", (int)GameState.quality);

		UpdateSelectedQualityToggle();

		CancelInvoke("AutoQualityChangeRevert");
	}
	/// <summary>
	/// Cancel callback: restores previousQuality, reapplies it, resyncs the toggles and cancels the
	/// pending revert. The timed revert also uses it.
	/// </summary>
	void CancelChangeQuality()
	{
		Debug.Log("Cancel");

		//revert
		GameState.quality = previousQuality;
		GameState.SetQuality(GameState.quality);

		UpdateSelectedQualityToggle();

		CancelInvoke("AutoQualityChangeRevert");
	}

	/// <summary>
	/// Runs through Invoke after qualityRevertCountdownTime when neither dialog button was pressed,
	/// then reports the restored level in a new message.
	/// </summary>
	void AutoQualityChangeRevert()
	{
		//revert
		CancelChangeQuality();
		MessageControllerNew.ShowMessage("Quality reverted. \nQuality Level: " + GameState.quality, MessageControllerNew.Type.Close);
	}

	void UpdateSelectedQualityToggle()
	{
		for( int i=0; i< allQualityToggles.Length; i++)
		{
			allQualityToggles[i].isOn = false;
		}
		// Example: if GameState.quality casts to 2, the third toggle is turned on. A value outside
		// the array length throws.
		allQualityToggles[(int)GameState.quality].isOn = true;
	}

	public void ChangeQualityClick(GameState.GameQuality newQuality)
	{
		Debug.Log("ChangeQualityClick");

		// Choosing the current quality does nothing, so no dialog or timer starts.
		if(newQuality == GameState.quality) return;
		previousQuality = GameState.quality;

		// The new quality is applied immediately as a preview; only ConfirmChangeQuality writes it
		// to PlayerPrefs.
		GameState.SetQuality(newQuality);
		Invoke("AutoQualityChangeRevert",qualityRevertCountdownTime); //revert if never hit yes

		MessageControllerNew.ShowMessage("Do you want to change to this setting? \nQuality Level: " + GameState.quality + "\n(Reverting in " + qualityRevertCountdownTime + " seconds)", MessageControllerNew.Type.Confirm, ConfirmChangeQuality, CancelChangeQuality);
	}

	public void ToggleNotificationsClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		// Passes the toggle's new state to NotificationController, then sets the label from the
		// controller's stored state rather than from the toggle.
		NotificationController.SetNotificationsState(notificationsToggle.isOn);
		UpdateNotificationsToggleDisplay();
	}

	void SetCurrentSelectedLanguageButton()
	{
		string langCode = string.Empty;
		// Converts the GameState language key to its code; a missing key leaves the string empty.
		if(Constants.SupportedLanguages.ContainsKey (GameState.selectedLang )) {
			langCode = Constants.SupportedLanguages [GameState.selectedLang]; 
		}

		IEnumerable<Toggle> toggles = languageGroup.GetComponentsInChildren<Toggle>();
		// Turns on the first toggle whose SelectLanguageButton code matches.
		foreach (var toggle in toggles)
		{
			var select = toggle.gameObject.GetComponent<SelectLanguageButton>();
			if(select == null) return;
			if(select.languageCode == langCode)
			{
				toggle.isOn = true;
				break;
			}
		}
	}

	public void OnChangeLanguage()
	{
		// Takes the code from the first active toggle in the group.
		IEnumerable<Toggle> toggles = languageGroup.ActiveToggles();
		string langCode = string.Empty;

		foreach (var toggle in toggles)
		{
			var select = toggle.gameObject.GetComponent<SelectLanguageButton>();
			if(select == null) return;
			langCode = select.languageCode;
			break;
		}

		// Reverse lookup from code to key; if that key is already selected, nothing else happens.
		// If no entry matches, selectedLang keeps its value and the block below reapplies that
		// language.
		foreach (var lang in Constants.SupportedLanguages)
		{
			if(lang.Value == langCode)
			{
				if(GameState.selectedLang == lang.Key)
				{
					Debug.Log("OnChangeLanguage Already selected lang " + lang.Key);
					return;
				}
				GameState.selectedLang = lang.Key;
				break;
			}
		}
		if(Constants.SupportedLanguages.ContainsKey (GameState.selectedLang )) {
			Debug.Log("OnChangeLanguage change " + GameState.selectedLang);

			// Switches the localization, saves the code under the Language PlayerPrefs key,
			// retranslates the main menu and sends the code to the server. The post is subscribed
			// without handlers, so its result is not used here.
			Language.SwitchLanguage(Constants.SupportedLanguages [GameState.selectedLang]);

			PlayerPrefs.SetString("Language", Constants.SupportedLanguages [GameState.selectedLang]);

			MainMenuController.current.UpdateUITranslations(); //re-translate UI

			// show tl message
			MessageControllerNew.ShowMessage("Translations are still a work in progress. We are working on improving them and appreciate feedback on them as well.", MessageControllerNew.Type.Close);

			WWWForm request = new WWWForm();
			request.AddField("token", GameState.token);
			request.AddField("lang", Constants.SupportedLanguages [GameState.selectedLang]);
			BgServer.CreatePost ("player/settings/lang", request, null, false)
				.Subscribe ();

			MainMenuController.current.UpdateUITranslations();
		}
	}

	public void ReportTranslationButtonClick()
	{	
		Application.OpenURL("https://docs.google.com/forms/d/FORM_ID/viewform");
	}

	public Text txtSettingsTitle;
	
	public Text txtGeneralButton;
	public Text txtLangButton;
	public Text txtFAQButton;
	public Text txtReferralCodeButton;

	public Text txtMusic;
	public Text txtSound;
	public Text txtQuality;
	public Text txtTutorial;
	public Text txtNotifications;

	public Text txtLowQuality;
	public Text txtMedQuality;
	public Text txtHighQuality;

	public Text txtResetTutorialButton;

	/// <summary>
	/// Sets every label from the General localization section. A missing Text reference throws on
	/// its own line and logs a warning, and every label after it keeps its old text.
	/// </summary>
	public void UpdateUITranslations()
	{
		try
		{
			txtSettingsTitle.text = Language.Get("SETTINGS","General");
				
			txtGeneralButton.text = Language.Get("GENERAL","General");
			txtLangButton.text = Language.Get("LANGUAGE","General");
			txtFAQButton.text = Language.Get("FAQ","General");
			txtReferralCodeButton.text = Language.Get("REFERRAL_CODE","General");

			txtMusic.text = Language.Get("MUSIC_TC","General");
			txtSound.text = Language.Get("SOUND_TC","General");
			txtQuality.text = Language.Get("QUALITY","General");
			txtNotifications.text = Language.Get("NOTIFICATIONS","General");

			txtLowQuality.text = Language.Get("LOW","General");
			txtMedQuality.text = Language.Get("MED","General");
			txtHighQuality.text = Language.Get("HIGH","General");


			txtResetTutorialButton.text = Language.Get("RESET","General");
		}
		catch(System.Exception e)
		{
			Debug.LogWarning(e);
		}
	}
}

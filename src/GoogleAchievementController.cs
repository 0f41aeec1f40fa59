/*
 * Reports locally met achievements to the device's game-services achievement list through the
 * NPBinding plugin. On Awake the button is hidden if game services are unavailable. Otherwise the
 * definitions load from the Data/achievements text asset in Resources, and sign-in is attempted
 * only after the tutorial is done and when no failed sign-in was recorded. The google_play_service
 * PlayerPrefs key holds the last sign-in result, 1 for success and 0 for failure.
 * TriggerAchievements acts only after the button has set showUICalled: it checks each entry
 * against GameState.me, reports the ones that are met and opens the native achievements UI.
 */
using UnityEngine;
using SimpleJSON;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;

public class GoogleAchievementController : MonoBehaviour
{
    public JSONClass AchievementsJSON;
    public GameObject GooglePlayButton;
    private bool showUICalled = false;

    void Awake()
    {
        // The button is shown first and hidden only when game services report that they are
        // unavailable.
        GooglePlayButton.SetActive(true);
        
        bool isAvailable = NPBinding.GameServices.IsAvailable();
        if (!isAvailable) 
        {
            GooglePlayButton.SetActive(false);
            return;
        }

        // The Resources file is read only when no JSON is already set.
        if (AchievementsJSON == null) 
        {
            TextAsset file = (TextAsset)Resources.Load("Data/achievements", typeof(TextAsset));	
            AchievementsJSON = JSON.Parse(file.text) as JSONClass;
        }
        if (AchievementsJSON == null) 
        {
            print("ERROR loading achievements json");
        }

        Debug.Log("PlayerPrefs.HasKey google_play_service " + PlayerPrefs.HasKey("google_play_service"));
        Debug.Log("PlayerPrefs.GetInt google_play_service " + PlayerPrefs.GetInt("google_play_service"));

        // A stored 0 means an earlier sign-in failed, so automatic sign-in is not retried. The
        // button can still retry, because it calls AuthenticateLocalUser directly.
        if (PlayerPrefs.HasKey("google_play_service") && PlayerPrefs.GetInt("google_play_service", 0) == 0) 
        {
            Debug.Log("failed ignore");
            return;
        }
        // Automatic sign-in waits until a player exists and has reached the completed-tutorial id.
        if (GameState.me == null || GameState.me.tutorial < TutorialController.COMPLETED_TUTORIAL_ID) 
        {
            return;
        }


        AuthenticateLocalUser();
    }

    /// <summary>
    /// If the user is already signed in, this only records success. Otherwise it starts
    /// authentication at most once while GameState.googlePlayServiceInitialized is true, and the
    /// button clears that flag to allow a retry. On success the callback runs TriggerAchievements,
    /// which does nothing unless showUICalled is set.
    /// </summary>
    void AuthenticateLocalUser()
    {
        bool isAuthenticated = NPBinding.GameServices.LocalUser.IsAuthenticated;
        if (isAuthenticated)
        {
            PlayerPrefs.SetInt("google_play_service", 1);
            PlayerPrefs.Save();
        } else {
            if (GameState.googlePlayServiceInitialized) return;
            GameState.googlePlayServiceInitialized = true;

            NPBinding.GameServices.LocalUser.Authenticate((bool _success, string _error) => {
                if (_success)
                {
                    Debug.Log("Sign-In Successfully");
                    Debug.Log("Local User Details : " + NPBinding.GameServices.LocalUser.ToString());

                    TriggerAchievements();

                    PlayerPrefs.SetInt("google_play_service", 1);
                }
                else
                {
                    Debug.Log("Sign-In Failed with error " + _error);
                    PlayerPrefs.SetInt("google_play_service", 0);
                }

                PlayerPrefs.Save();
            }); 
        }
    }


    /// <summary>
    /// showUICalled is set before any sign-in, so TriggerAchievements goes on to report and show
    /// the UI whether it runs now or from the sign-in callback.
    /// </summary>
    public void ShowGoogleAchievementsButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...");
        GameState.googlePlayServiceInitialized = false;
        showUICalled = true;

        bool isAuthenticated = NPBinding.GameServices.LocalUser.IsAuthenticated;
        if (!isAuthenticated)
        {
            AuthenticateLocalUser();
            return;
        }

        TriggerAchievements();
    }

    void ToggleAchievementsSystem()
    {
        MessageControllerNew.ShowMessage("Connecting to Play Service...");
        TriggerAchievements();
    }

    /// <summary>
    /// Each entry needs a type and an integer value string. Types other than the five handled ones
    /// are ignored. Example: an entry of type level with value 10 is reported once
    /// GameState.me.level is 10 or more. showUICalled is cleared first, so one button press reports
    /// and shows the UI once.
    /// </summary>
    void TriggerAchievements()
    {
        int len = AchievementsJSON["achievements"].Count;
        if (!showUICalled) return;

        showUICalled = false;
        for (int i = 0; i < len; i++)
        {
            int amt = int.Parse(AchievementsJSON["achievements"][i]["value"].Value);
            string type = AchievementsJSON["achievements"][i]["type"].Value;
            switch (type)
            {
                case "level":
                    if (GameState.me.level >= amt)
                    {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "ship_count":
                    if (GameState.me.ships.Count >= amt)
                    {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "ship_skin_count":
                    if (GameState.me.shipSkins != null && GameState.me.shipSkins.Count >= amt)
                    {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "credit":
                    if (GameState.me.credits >= amt)
                    {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
                case "mineral":
                    if (GameState.me.mineral >= amt)
                    {
                        UnlockAchievement(AchievementsJSON["achievements"][i]);
                    }
                    break;
            }
        }

        // The native UI opens after the loop has issued the progress reports, and its callback
        // only logs the dismissal and any error.
        NPBinding.GameServices.ShowAchievementsUI((string _error) => 
            {
                Debug.Log("Achievements view dismissed.");

                if (!string.IsNullOrEmpty(_error))
                {
                    Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
                }
            }
        );
    }

    /// <summary>
    /// Entries without a google_id are skipped. Progress is reported as 1 for that id, and the
    /// result callback only logs the outcome.
    /// </summary>
    void UnlockAchievement(JSONNode achievement)
    {
        if (achievement == null){
            return;
        }

        if (achievement["google_id"] == null){
            return;
        }

        // Token to represent an achievement.
        string GLOBAL_ACHIEVEMNT_ID = achievement["google_id"].Value;

        // Progress of the achievement to report.
        double PROGRESS_PERCENTAGE = 1;

        // Send request to report progress.
        NPBinding.GameServices.ReportProgressWithGlobalID(GLOBAL_ACHIEVEMNT_ID, PROGRESS_PERCENTAGE, (bool _status, string _error) =>
        {
            if (_status)
            {
                Debug.Log(string.Format("Request to report progress of achievement with GID= {0} finished successfully.", GLOBAL_ACHIEVEMNT_ID));
                Debug.Log(string.Format("Percentage completed= {0}.", PROGRESS_PERCENTAGE));
            }
            else
            {
                Debug.Log(string.Format("Request to report progress of achievement with GID= {0} failed.", GLOBAL_ACHIEVEMNT_ID));
                Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
            }
        });
    }
}

/*
 * Drives the objectives window. Showing it hides the main menu, fetches the daily bounty progress
 * from the server and opens the Collections tab; hiding it restores the menu. The daily bounty
 * slider and text start in a loading state in Show, and CheckProgressResult fills them from the
 * first DailyPVP entry in the reply, capped at the wins needed. ShowTab switches between the
 * missions tab, which is rebuilt from the player's stages into reused or new rows, and the
 * collections tab, which hands off to CollectionsController.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UniRx;

public class ObjectivesController : MonoBehaviour {
    public enum TAB_TYPE
    {
        DailyBountyHunt,
        Missions,
        Collections
    };

    public enum Type
    {
        Daily,
    };

    /// <summary>
    /// Holds the last instance to run Awake.
    /// </summary>
    public static ObjectivesController current;
    /// <summary>
    /// The number of wins the daily bounty needs, used as the slider maximum, as the cap on shown
    /// progress and in the description text.
    /// </summary>
    private const int DAILY_BOUNTY_WINS_NEEDED = 3;
    public GameObject mainPanel;
    public Slider progressSlider;
    public Text progressText;

    public GameObject missionPanelPrefab;
    public ScrollRect missionPanelScrollRect;

    public GameObject dailyBountyHuntTab;
    public GameObject missionsTab;
    public GameObject collectionsTab;
    public Toggle defaultToggle;
    public Sprite[] ratingSprites;

    // For component
    public Text txtTitle;
    public Text txtDailyBountyTitle;
    public Text txtDailyBountyDescription;
    public Text txtReward;
    public Text txtProgress;
    public Text txtHuntTargets;
    public Text txtMissionsTitle;
    public Text txtMission;
    public Text txtDifficulty;
    public Text txtCompletionRating;
    public Text txtCollectionsTitle;
    public Text txtCrew;
    public Text txtItem;
    void Awake()
    {
        current = this;
        // Missions and collections start hidden until Show opens a tab.
        HideTabs();
    }

    public void GotoSortieButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        // When a CombinedExploreController exists, closing this panel is enough; otherwise the
        // explore_combined scene is loaded.
        if (CombinedExploreController.current != null)
        {
            Hide();
        }
        else
        {
            SceneLoaderController.CallSceneLoader("explore_combined");
        }

    }

    public void ShowButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");
        Show();
    }

    public void HideButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_cancel");
        Hide();
    }

    public void Show()
    {
        // Labels are refreshed on every Show, so a language change made since the last opening is
        // picked up.
        UpdateUITranslations();

        if (MainMenuController.current != null)
        {
            MainMenuController.current.HideMainMenu();
            MainMenuController.current.DisableAll3DModels();
        }

        // This is a placeholder state until the server reply replaces it; if the request fails,
        // the loading text stays on screen.
        progressSlider.value = 0;
        progressSlider.maxValue = DAILY_BOUNTY_WINS_NEEDED;
        progressText.text = LocalizationPackage.Language.Get("PROGRESS", "Objectives") + ": " + LocalizationPackage.Language.Get("LOADING", "General") + "...";
        CheckProgress();


        if (!mainPanel.activeInHierarchy)
        {
            mainPanel.SetActive(true);
        }

        // Moving the panel to last sibling draws it above its siblings in the UI.
        mainPanel.transform.SetAsLastSibling();

        GEAnim animator = mainPanel.GetComponentInChildren<GEAnim>();
        if (animator != null)
        {
            animator.MoveIn();
        }

        defaultToggle.isOn = true;

        // Collections is the tab opened every time, whichever tab was open before.
        ShowTab(TAB_TYPE.Collections);
    }

    public void Hide()
    {
        // Only the panel is hidden; the open tab's objects stay as they were.
        mainPanel.SetActive(false);

        if (MainMenuController.current != null)
        {
            MainMenuController.current.ShowMainMenu();
            MainMenuController.current.EnableAll3DModels();
        }
    }
    
    private void CheckProgress()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        BgServer.CreatePost("player/dailytask/get", form).Subscribe(
            x =>
        {
            CheckProgressResult(x);
        },
            ex => BgServer.ErrorResponse(ex, "Error Checking Daily Objective Progress"));
    }

    private void CheckProgressResult(string result)
    {
        // The reply is cast to an array, and the default values set below stay in place when it
        // holds no entries.
        JSONArray N = BgServer.HasError(result) as JSONArray;

        // Default
        progressSlider.value = 0;
        progressText.text = LocalizationPackage.Language.Get("PROGRESS", "Objectives") + ": 0 / " + DAILY_BOUNTY_WINS_NEEDED;

        if (N.Count == 0) return;

        // Only the first entry whose Task is 'DailyPVP' is used, because the loop breaks after it.
        foreach (JSONNode item in N)
        {
            string task = item["Task"].Value;
            if (task != "DailyPVP") continue;

            int counter = item["Counter"].AsInt;
            // Example: a counter of 5 puts the slider at 3 and shows the completed text, while a
            // counter of 2 gives slider 2 and '2 / 3'.
            if (counter > DAILY_BOUNTY_WINS_NEEDED)
            {
                progressSlider.value = DAILY_BOUNTY_WINS_NEEDED;
            }
            else
            {
                progressSlider.value = counter;
            }

            if (counter >= DAILY_BOUNTY_WINS_NEEDED)
            {
                progressText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives") + ". " + LocalizationPackage.Language.Get("CLAIM_REWARDS_INBOX", "Objectives") + ".";
            }
            else
            {
                progressText.text = LocalizationPackage.Language.Get("PROGRESS", "Objectives") + ": " + counter + " / " + DAILY_BOUNTY_WINS_NEEDED;
            }
            break;
        }
    }

    /// <summary>
    /// Only the missions and collections tabs are switched off here; dailyBountyHuntTab is not
    /// touched.
    /// </summary>
    private void HideTabs()
    {
        missionsTab.SetActive(false);
        collectionsTab.SetActive(false);
    }

    public void ShowTab(TAB_TYPE type)
    {
        HideTabs();

        // No case handles DailyBountyHunt, so choosing it only hides the other two tabs.
        switch (type)
        {
            case TAB_TYPE.Missions:
                if (!missionsTab.activeInHierarchy)
                {
                    missionsTab.SetActive(true);
                }
                missionsTab.transform.SetAsLastSibling();
                PopulateMissionsPanel();
                break;
            case TAB_TYPE.Collections:
                if (!collectionsTab.activeInHierarchy)
                {
                    collectionsTab.SetActive(true);
                }
                collectionsTab.transform.SetAsLastSibling();

                // Opening this tab also selects the Crew collection, which loads the collection
                // data on the first visit.
                CollectionsController.current.SelectDefaultTab();
                break;
        }
    }

    /// <summary>
    /// Rows are matched to stages by position: the i-th shown stage reuses the i-th child of the
    /// scroll content, and a new row is made from the prefab when there are not enough children.
    /// </summary>
    private void PopulateMissionsPanel()
    {
        int i = 0;

        foreach (KeyValuePair<long, PlayerStage> kvp in GameState.me.stages)
        {
            // Stages without stage data, without a fleet or with an empty fleet list get no row
            // and do not advance the row index.
            if (kvp.Value == null) continue;
            if (kvp.Value.stage == null) continue;
            if (kvp.Value.stage.fleet == null) continue;
            if (kvp.Value.stage.fleet.list.Count <= 0) continue;
            GameObject row;
            if (i >= missionPanelScrollRect.content.childCount)
            {
                row = Instantiate(missionPanelPrefab);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                row.transform.SetParent(missionPanelPrefab.transform.parent, false);
            }
            else
            {
                row = missionPanelScrollRect.content.GetChild(i).gameObject;
            }

            ObjectivesMissionPanel missionRow = row.GetComponent<ObjectivesMissionPanel>();
            missionRow.nameText.text = kvp.Value.stage.translatedName();

            // Example: a star rating of 2 with three star images shows the first two and hides the
            // third.
            for (int c = 0; c < missionRow.difficultyStarImages.Length; c++)
            {
                if (c < kvp.Value.stage.starRating)
                {
                    missionRow.difficultyStarImages[c].gameObject.SetActive(true);
                }
                else
                {
                    missionRow.difficultyStarImages[c].gameObject.SetActive(false);
                }
            }

            // A score of 0 hides the rating; any other score picks the sprite at that index, so
            // the score must be below ratingSprites.Length.
            if (kvp.Value.score == 0)
            {
                missionRow.ratingImage.gameObject.SetActive(false);
            }
            else
            {
                missionRow.ratingImage.sprite = ratingSprites[kvp.Value.score];
                missionRow.ratingImage.gameObject.SetActive(true);
            }

            i++;
        }
    }


    #region Update UI with translations
    public void UpdateUITranslations()
    {
        // If any lookup or assignment throws, the labels after it keep their old text and the
        // exception is only logged as a warning.
        try
        {
            txtTitle.text = LocalizationPackage.Language.Get("OBJECTIVES", "Objectives");
            txtDailyBountyTitle.text = LocalizationPackage.Language.Get("DAILY_BOUNTY_HUNT", "Objectives");
            // The needed wins and the fixed '00:00H' time are passed into the localized format
            // strings.
            txtDailyBountyDescription.text = string.Format(LocalizationPackage.Language.Get("DEFEAT_AT_LEAST_X_TARGETS", "Objectives"), DAILY_BOUNTY_WINS_NEEDED.ToString())
                + "\n" + LocalizationPackage.Language.Get("TIME_LIMIT", "Objectives") + ": "
                + string.Format(LocalizationPackage.Language.Get("BY_X_EACH_DAY", "Objectives"), "00:00H");
            txtReward.text = LocalizationPackage.Language.Get("REWARD", "Objectives");
            txtHuntTargets.text = LocalizationPackage.Language.Get("HUNT_TARGETS", "Objectives");
            txtMissionsTitle.text = LocalizationPackage.Language.Get("BATTLE", "Objectives", "Battle");
            txtMission.text = LocalizationPackage.Language.Get("BATTLE_NAME", "Objectives", "Battle Name");
            txtDifficulty.text = LocalizationPackage.Language.Get("DIFFICULTY", "Objectives");
            txtCompletionRating.text = LocalizationPackage.Language.Get("COMPLETION RATING", "Objectives");
            txtCollectionsTitle.text = LocalizationPackage.Language.Get("COLLECTIONS", "Objectives");
            txtCrew.text = LocalizationPackage.Language.Get("CREW", "Objectives");
            txtItem.text = LocalizationPackage.Language.Get("ITEM", "Objectives");
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }
    #endregion
}

/*
 * Drives the achievements panel. Show opens it and posts the session token to the server. The JSON
 * reply replaces the player's achievement map in GameState, and then the rows are rebuilt.
 * Achievement and requirement definitions come from the preloaded GameState.configs tables and are
 * indexed once into AchievementDict, which both UpdateAchievementUI and the sort comparer read.
 * Each shown player achievement becomes an AchievementItemPanel in the daily, long-term or social
 * scroll view, while SOCIAL2 entries only relabel the fixed claim buttons. ClaimAchievementReward
 * posts a claim, merges the returned updates into the same map and adds any resource gains to the
 * player's totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SimpleJSON;
using UniRx;

public class AchievementSystemController : MonoBehaviour {

    /// <summary>
    /// Start and Awake both publish this instance through the static current field, which
    /// AchievementTabButton uses to call ShowTab.
    /// </summary>
    void Start()
    {
        current = this;
    }

    void Awake()
    {
        current = this;
    }

    void Update()
    {

    }

    /// <summary>
    /// These button handlers play their sound effect and then delegate to Show or Hide.
    /// </summary>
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

    /// <summary>
    /// Order matters here. Old rows are destroyed before the fetch starts. The loading blocker is
    /// cleared here and then raised again inside PullPlayerAchievements until the reply arrives.
    /// </summary>
    public void Show()
    {
        UpdateUITranslations();

        if (!mainPanel.activeInHierarchy)
        {
            mainPanel.SetActive(true);
        }

        MainMenuController.current.ShowLoadingBlocker(false);
        ClearAchievementPanels();

        PullPlayerAchievements();

        // The slide-in animation is optional, so a panel without a GEAnim child just appears.
        GEAnim geAnim = mainPanel.GetComponentInChildren<GEAnim>();
        if (geAnim != null) geAnim.MoveIn();

        // Every open lands on the daily tab: the daily toggle is set on and the daily tab is
        // activated, but the other tab objects are not hidden here.
        dailyToggle.isOn = true;
        dailyTab.SetActive(true);
    }

    public void Hide()
    {
        mainPanel.SetActive(false);
    }

    /// <summary>
    /// Requests the player's achievement list and raises the blocker, which
    /// ProcessPlayerAchievements lowers when the reply arrives.
    /// </summary>
    private void PullPlayerAchievements()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        
        MainMenuController.current.ShowLoadingBlocker(true);

        BgServer.CreatePost("player/achievement/get", form)
            .Subscribe(
                x => { ProcessPlayerAchievements(x); },
                ex =>
                {
                    BgServer.ErrorResponse(ex, "Error Retrieving Player Achievement", false);
                }
                );
    }

    /// <summary>
    /// Expects a JSON array of objects with Id, UserId, AchievementId, RewardClaimed, IsCompleted,
    /// Progress and ProgressParam keys. The GameState map is cleared first, so an empty array
    /// leaves the player with no achievements and returns before any rebuild, leaving the rows that
    /// Show already cleared.
    /// </summary>
    private void ProcessPlayerAchievements(string result) 
    {
        MainMenuController.current.ShowLoadingBlocker(false);

        var playerAchievements = GameState.me.achievements;
        playerAchievements.Clear();

        JSONArray achievementArray = JSON.Parse(result) as JSONArray;

        if (achievementArray.Count == 0) return;

        // Path the requirements array inside the achievements
        if (AchievementDict == null)
        {
            // The index is built once per controller. Achievements are keyed by id, then each
            // requirement is attached to its parent's AchievementRequirementDict, and requirement
            // ids already present are skipped. Config entries that fail the as-cast are ignored.
            AchievementDict = new Dictionary<int, Achievement>();
            var preloadedAchievements = GameState.configs["Achievement"] as Hashtable;
            foreach (DictionaryEntry entry in preloadedAchievements)
            {
                Achievement ah = entry.Value as Achievement;
                if (ah == null) continue;

                AchievementDict.Add(ah.id, ah);
            }

            var preloadedRequirements = GameState.configs["AchievementRequirement"] as Hashtable;
            foreach (DictionaryEntry entry in preloadedRequirements)
            {
                AchievementRequirement ar = entry.Value as AchievementRequirement;
                if (ar == null) continue;

                Achievement ah = AchievementDict[ar.achievementId];
                if (ah == null) continue;
                if (ah.AchievementRequirementDict == null) ah.AchievementRequirementDict = new Dictionary<int, AchievementRequirement>();

                if (!ah.AchievementRequirementDict.ContainsKey(ar.id))
                {
                    ah.AchievementRequirementDict.Add(ar.id, ar);
                }
            }
        }

        foreach (JSONNode playerAchievement in achievementArray)
        {
            PlayerAchievement pa = new PlayerAchievement();
            pa.id = playerAchievement["Id"].AsLong;
            pa.userId = playerAchievement["UserId"].AsLong;
            pa.achievementId = playerAchievement["AchievementId"].AsInt;
            pa.rewardClaimed = playerAchievement["RewardClaimed"].AsBool;
            pa.isCompleted = playerAchievement["IsCompleted"].AsBool;
            pa.progress = playerAchievement["Progress"].AsInt;
            pa.progressParam = (string)playerAchievement["ProgressParam"];

            // The map is keyed by the row Id, not the definition id, so if Id repeats in the
            // reply, the later entry overwrites the earlier one.
            playerAchievements[pa.id] = pa;
        }

        UpdateAchievementUI();
    }

    /// <summary>
    /// Builds the " (progress / required)" suffix that follows a requirement's description.
    /// REACH_LEVEL_X gets no suffix. For other types, both strings must parse as integers or the
    /// suffix is empty, and progress is capped at the requirement. Example: progressParam "7" with
    /// requirementCount "5" gives " (5 / 5)".
    /// </summary>
    private string GeneratePlayerProgressString(string progressParam, AchievementRequirement ar)
    {
        string result = string.Empty;

        string achievementType = ar.requirementType;
        switch (achievementType)
        {
            case "REACH_LEVEL_X": break;

            default:
                
                int playerProgress = 0;
                int requirementAmt = 0;
                if (!int.TryParse(progressParam, out playerProgress)) return string.Empty;
                if (!int.TryParse(ar.requirementCount, out requirementAmt)) return string.Empty;

                if (playerProgress > requirementAmt) playerProgress = requirementAmt;

                result = " (" + playerProgress + " / " + requirementAmt + ")";

                break;
        }

        return result;
    }

    /// <summary>
    /// Posts a claim for the given id. Panels built in UpdateAchievementUI store the definition id
    /// (Achievement.id), not the row id. ClaimAchievementRewardResult lowers the blocker and
    /// applies the reply.
    /// </summary>
    public void ClaimAchievementReward(int achievementId)
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GameState.token);
        form.AddField("achievementId", achievementId.ToString());

        MainMenuController.current.ShowLoadingBlocker(true);

        BgServer.CreatePost("player/achievement/get_reward", form)
            .Subscribe(
                x => { ClaimAchievementRewardResult(x); },
                ex =>
                {
                    BgServer.ErrorResponse(ex, "Error Collecting Player Achievement Reward", true);
                }
                );
    }

    /// <summary>
    /// The reply is applied locally without fetching the list again: updated rows are merged into
    /// GameState, and resource gains are added further down.
    /// </summary>
    private void ClaimAchievementRewardResult(string result)
    {
        Utils.DebugLog("ClaimAchievementRewardResult");
        Utils.DebugLog(result);
        MainMenuController.current.ShowLoadingBlocker(false);
        
        JSONNode json = JSON.Parse(result);

        if (json["UpdatedAchievements"] != null)
        {
            var playerAchievements = GameState.me.achievements;
            bool hasNewAchievement = false;
            bool hasCompletedAchievement = false;

            for (int i = 0; i < json["UpdatedAchievements"].Count; i++)
            {
                PlayerItemUnlock pc = new PlayerItemUnlock();
                pc.itemId = json["UpdatedAchievements"][i]["Id"].AsInt;
                
                PlayerAchievement pa = new PlayerAchievement();
                pa.id = json["UpdatedAchievements"][i]["Id"].AsLong;
                pa.userId = json["UpdatedAchievements"][i]["UserId"].AsLong;
                pa.achievementId = json["UpdatedAchievements"][i]["AchievementId"].AsInt;
                pa.rewardClaimed = json["UpdatedAchievements"][i]["RewardClaimed"].AsBool;
                pa.isCompleted = json["UpdatedAchievements"][i]["IsCompleted"].AsBool;
                pa.progress = json["UpdatedAchievements"][i]["Progress"].AsInt;
                pa.progressParam = (string)json["UpdatedAchievements"][i]["ProgressParam"];

                // A known row is replaced, and if it is completed but unclaimed it triggers the
                // completion notice. An unknown row is added and flagged isNewAchievement so its
                // panel shows the new marker.
                if (playerAchievements.ContainsKey(pa.id))
                {
                    playerAchievements[pa.id] = pa;

                    if (pa.isCompleted && !pa.rewardClaimed) hasCompletedAchievement = true;
                }
                else
                {
                    playerAchievements.Add(pa.id, pa);
                    hasNewAchievement = true;

                    pa.isNewAchievement = true;
                }
            }

            UpdateAchievementUI();

            // Only one notice is shown, and a completion takes precedence over a new unlock.
            if (hasCompletedAchievement)
            {
                MessageControllerNew.ShowSystemNotice("Achievement Completed!", 2f);
            }
            else if (hasNewAchievement)
            {
                MessageControllerNew.ShowSystemNotice("New Achievement Unlocked!", 2f);
            }
        }
        else
        {
            Utils.DebugLog(" UpdatedAchievements is null");
        }

        // Each gain key is optional. Every key that is present is added to the matching
        // GameState.me total, and that resource display is refreshed.
        if (json["CreditsGain"] != null)
        {
            int gain = json["CreditsGain"].AsInt;
            GameState.me.credits += gain;
            ResourcesPanel.current.UpdateIngameCurrencyDisplay(GameState.me.credits);
        }

        if (json["MineralGain"] != null)
        {
            int gain = json["MineralGain"].AsInt;
            GameState.me.mineral += gain;
            ResourcesPanel.current.UpdateMineralDisplay(GameState.me.mineral);
        }

        if (json["GasGain"] != null)
        {
            int gain = json["GasGain"].AsInt;
            GameState.me.gas += gain;
            ResourcesPanel.current.UpdateGasDisplay(GameState.me.gas);
        }

        if (json["UnobtainiumGain"] != null)
        {
            int gain = json["UnobtainiumGain"].AsInt;
            GameState.me.unobtanium += gain;
            ResourcesPanel.current.UpdatePremiumCurrencyDisplay(GameState.me.unobtanium);
        }

        // Fuel gains go through AddExploreEnergy and AddPVPEnergy instead of direct addition, and
        // then the matching energy bar is redrawn.
        if (json["FuelGain"] != null)
        {
            int gain = json["FuelGain"].AsInt;
            GameState.me.AddExploreEnergy(gain);
            MainMenuController.current.UpdateEnergyBar();
        }

        if (json["FuelPvpGain"] != null)
        {
            int gain = json["FuelPvpGain"].AsInt;
            GameState.me.AddPVPEnergy(gain);

            MainMenuController.current.UpdateEnergyBarPvp();
        }
    }

    /// <summary>
    /// Destroys the daily, long-term and social rows, those of hidden tabs too.
    /// </summary>
    private void ClearAchievementPanels()
    {
        // Object.Destroy takes effect at the end of the frame, so these rows are still children
        // while UpdateAchievementUI inserts the new rows in the same frame.
        var dailyPanels = dailyContainer.GetComponentsInChildren<AchievementItemPanel>(true);
        foreach (var p in dailyPanels)
        {
            UnityEngine.Object.Destroy(p.gameObject);
        }

        var longTermPanels = longtermContainer.GetComponentsInChildren<AchievementItemPanel>(true);
        foreach (var p in longTermPanels)
        {
            UnityEngine.Object.Destroy(p.gameObject);
        }

        var socialPanels = socialContainer.GetComponentsInChildren<AchievementItemPanel>(true);
        foreach (var p in socialPanels)
        {
            UnityEngine.Object.Destroy(p.gameObject);
        }
    }
    struct PlayerAchievementProgress
    {
        int requirementId;
        string progress;
    }
    /// <summary>
    /// Rebuilds every row from GameState.me.achievements. It sorts the entries, clears the old
    /// rows, filters each entry, builds a panel for it and places that panel in the container for
    /// its archtype. Three running indexes keep unclaimed rows in sort order at the top of each
    /// container, while completed and claimed rows are pushed to the end.
    /// </summary>
    private void UpdateAchievementUI()
    {
        var playerAchievements = GameState.me.achievements;

        int dailySortedIndex = 0;
        int longTermSortedIndex = 0;
        int socialSortedIndex = 0;
        
        // This is the same lazy index as in ProcessPlayerAchievements, for when this method runs
        // before that one has built it.
        if (AchievementDict == null)
        {
            AchievementDict = new Dictionary<int, Achievement>();
            var preloadedAchievements = GameState.configs["Achievement"] as Hashtable;
            foreach (DictionaryEntry entry in preloadedAchievements)
            {
                Achievement ah = entry.Value as Achievement;
                if (ah == null) continue;

                AchievementDict.Add(ah.id, ah);
            }

            var preloadedRequirements = GameState.configs["AchievementRequirement"] as Hashtable;
            foreach (DictionaryEntry entry in preloadedRequirements)
            {
                AchievementRequirement ar = entry.Value as AchievementRequirement;
                if (ar == null) continue;

                Achievement ah = AchievementDict[ar.achievementId];
                if (ah == null) continue;
                if (ah.AchievementRequirementDict == null) ah.AchievementRequirementDict = new Dictionary<int, AchievementRequirement>();

                ah.AchievementRequirementDict.Add(ar.id, ar);
            }
        }

        // Sorting a copy leaves the GameState dictionary untouched. SortAchievement reads
        // AchievementDict, so the index must exist before this line.
        List<PlayerAchievement> sortedPlayerAchievements = new List<PlayerAchievement>(playerAchievements.Values);
        sortedPlayerAchievements.Sort(SortAchievement);

        ClearAchievementPanels();

        Achievement currentAchievement = null;
        foreach (var pa in sortedPlayerAchievements) 
        {
            // An entry is skipped when its definition is unknown, has no requirements, or has
            // archtype OBJECTIVE.
            if (!AchievementDict.ContainsKey(pa.achievementId)) continue;

            currentAchievement = AchievementDict[pa.achievementId];
            if (currentAchievement == null) continue;
            if (currentAchievement.AchievementRequirementDict == null || currentAchievement.AchievementRequirementDict.Count == 0) continue;
            if (currentAchievement.archtype == "OBJECTIVE") continue;

            // SOCIAL2 achievements never get a row. A claimed one only relabels its fixed button
            // as completed and sets the matching hasClaimed flag, and ids other than the three
            // constants are ignored.
            if (currentAchievement.archtype == "SOCIAL2")
            {
                if (pa.rewardClaimed)
                {
                    switch (pa.achievementId)
                    {
                        case twitterAchievementId:
                            TwitterClaimBtnText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
                            hasClaimedTwitterAchievement = true;                           
                            break;
                        case calbeviaLikeAchievementId:
                            CalbeviaFBClaimBtnText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
                            hasClaimedCalbeviaLikeAchievement = true;                           
                            break;
                        case gameLikeAchievementId:
                            GameFBClaimBtnText.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
                            hasClaimedGameLikeAchievement = true;                           
                            break;
                    }
                }
                continue;
            }

            if (currentAchievement.archtype != "DAILY" && 
                pa.isCompleted && 
                pa.rewardClaimed) continue;     // Do not show completed long term achievements

            // Each row is a new instance of the prefab loaded from Resources, and an instance
            // without an AchievementItemPanel is skipped.
            GameObject go = Instantiate(Resources.Load("GUI/Panels/AchievementItemPanel")) as GameObject;
            AchievementItemPanel p = go.GetComponent<AchievementItemPanel>();

            if (p == null) continue;

            p.achievementTitleLabel.text = currentAchievement.title;

            // Completed and claimed gives a disabled COMPLETED button with the overlay, and only
            // DAILY rows reach that branch because the others were skipped above. Completed but
            // unclaimed enables CLAIM, and anything else shows a disabled IN PROGRESS button.
            if (pa.isCompleted)
            {
                if (pa.rewardClaimed)
                {
                    p.claimBtn.interactable = false;
                    p.txtClaimButton.text = LocalizationPackage.Language.Get("COMPLETED", "Objectives", "COMPLETED");
                    p.completedOverlay.gameObject.SetActive(true);
                }
                else
                {
                    p.claimBtn.interactable = true;
                    p.txtClaimButton.text = LocalizationPackage.Language.Get("CLAIM", "Objectives", "CLAIM");
                }
            }
            else
            {
                p.claimBtn.interactable = false;
                p.txtClaimButton.text = LocalizationPackage.Language.Get("IN_PROGRESS", "Objectives", "IN PROGRESS");
            }

            // progressParam is a comma list of requirementId:value pairs. Example: "12:3,13:40"
            // maps 12 to "3" and 13 to "40". Empty parts, parts without a colon and non-numeric
            // ids are dropped, and for a repeated id the first value is kept.
            Dictionary<int, string> playerRequirementProgress = new Dictionary<int, string>();   // ReqId - Progress
            string[] progressArr = pa.progressParam.Split(',');

            foreach(string progressValue in progressArr)
            {
                if (progressValue.Length == 0) continue;
                
                string[] singleProgress = progressValue.Split(':');
                if (singleProgress.Length == 0 || singleProgress.Length == 1) continue;
                
                int requirementId = 0;
                if (!int.TryParse(singleProgress[0], out requirementId)) continue;
                if (playerRequirementProgress.ContainsKey(requirementId)) continue;

                playerRequirementProgress.Add(requirementId, singleProgress[1]);
            }

            // Each requirement adds one line, in the order the requirement dictionary yields them,
            // followed by a progress suffix when the player has a value for that requirement id.
            string description = string.Empty;
            foreach (AchievementRequirement ar in currentAchievement.AchievementRequirementDict.Values)
            {
                if (ar == null) continue;
                
                if (description != string.Empty) description += "\n";
                description += ar.requirementDescription;

                if (playerRequirementProgress.ContainsKey(ar.id))
                {
                    description += GeneratePlayerProgressString(playerRequirementProgress[ar.id], ar);
                }
            }
            // The panel stores the definition id, not the player-achievement row id.
            p.achievementId = currentAchievement.id;
            p.achievementDescriptionLabel.text = description;

            if (pa.isNewAchievement)
            {
                p.newAchievementNotification.SetActive(true);
            }

            // The reward icon and amount are hidden when the reward string is missing or its type
            // does not parse.
            if (!UpdateAchievementRewardUI(currentAchievement, p))
            {
                p.rewardImage.gameObject.SetActive(false);
                p.rewardAmt.gameObject.SetActive(false);
            }

            // Example: daily rows sorted as A, B (completed and claimed), C end up as A, C, B,
            // because A and C take running indexes 0 and 1 while B is moved last.
            bool moveToLastChild = (pa.isCompleted && pa.rewardClaimed) ? true : false;

            // Any archtype other than DAILY or SOCIAL goes to the long-term container.
            switch (currentAchievement.archtype)
            {
                case "DAILY":
                    p.gameObject.transform.SetParent(dailyContainer.content.transform, false);
                    
                    if (!moveToLastChild) 
                    {
                        p.gameObject.transform.SetSiblingIndex(dailySortedIndex);
                        dailySortedIndex++;
                    }
                    else
                    {
                        p.gameObject.transform.SetAsLastSibling();
                    }

                    break;

                case "SOCIAL":
                    p.gameObject.transform.SetParent(socialContainer.content.transform, false);
                    
                     if (!moveToLastChild)
                    {
                        p.gameObject.transform.SetSiblingIndex(socialSortedIndex);
                        socialSortedIndex++;
                    }
                    else
                    {
                        p.gameObject.transform.SetAsLastSibling();
                    }

                    break;

                default:
                    p.gameObject.transform.SetParent(longtermContainer.content.transform, false);
                    
                    if (!moveToLastChild)
                    {
                        p.gameObject.transform.SetSiblingIndex(longTermSortedIndex);
                        longTermSortedIndex++;
                    }
                    else
                    {
                        p.gameObject.transform.SetAsLastSibling();
                    }

                    break;
            }
        }
    }
    
    /// <summary>
    /// Sorts by descending ordering value, then by ascending definition id. Example: orderings 5
    /// and 2 put the 5 first, and equal orderings with ids 3 and 8 put 3 first. It returns 0 for
    /// nulls, a missing index, unknown ids or any exception.
    /// </summary>
    private int SortAchievement(PlayerAchievement x, PlayerAchievement y)
    {
        try
        {			
			if (x == null || y == null) return 0;
			if (AchievementDict == null) return 0;
			if (!AchievementDict.ContainsKey(x.achievementId)) return 0;
			if (!AchievementDict.ContainsKey(y.achievementId)) return 0;
			
            if (AchievementDict[x.achievementId].ordering == AchievementDict[y.achievementId].ordering) 
            {
                if (AchievementDict[x.achievementId].id < AchievementDict[y.achievementId].id) return -1;
                return 1;
            }

            if (AchievementDict[x.achievementId].ordering < AchievementDict[y.achievementId].ordering) return 1;
            return -1;
        }
        catch (Exception)
        {
            return 0;
        }
    }


    /// <summary>
    /// Shows only the first pair in rewardParamString. Example: "1:500,3:20" picks the icon for
    /// resource type 1 and the text "500". It returns false when the string is null or empty or the
    /// type is not an integer. A type outside the six cases keeps the prefab's sprite.
    /// </summary>
    public bool UpdateAchievementRewardUI(Achievement a, AchievementItemPanel p)
    {
        if (a.rewardParamString == null || a.rewardParamString.Length == 0) return false;

        // Reward String Convention
        // ResourceType : qty (quantity of reward per completion
        char[] separtor = new char[] { ',' };
        string[] rewards = a.rewardParamString.Split(separtor);
        if (rewards.Length == 0) return false;

        separtor = new char[] { ':' };
        string[] rewardItem = rewards[0].Split(separtor);

        int resourceNum = 0;
        if (!int.TryParse(rewardItem[0], out resourceNum)) return false;

        switch ((Constants.RESOURCE_TYPE)resourceNum)
        {
            case Constants.RESOURCE_TYPE.CREDITS: p.rewardImage.sprite = icoCredits; break;
            case Constants.RESOURCE_TYPE.EXPLORE_FUEL: p.rewardImage.sprite = icoFuel; break;
            case Constants.RESOURCE_TYPE.PVP_FUEL: p.rewardImage.sprite = icoFuelPvp; break;
            case Constants.RESOURCE_TYPE.MINERAL: p.rewardImage.sprite = icoMineral; break;
            case Constants.RESOURCE_TYPE.UNOBTAINIUM: p.rewardImage.sprite = icoUnobtanium; break;
            case Constants.RESOURCE_TYPE.GAS: p.rewardImage.sprite = icoGas; break;
        }

        // The amount is shown as the raw text after the colon and is not parsed.
        p.rewardAmt.text = rewardItem[1];

        return true;
    }

    #region UITabs

    private void HideTabs()
    {
        dailyTab.SetActive(false);
        longtermTab.SetActive(false);
        socialTab.SetActive(false);
    }

    public enum TAB_TYPE { Daily, LongTerm, Social };
    /// <summary>
    /// Hides all three tabs, then activates the requested one and makes it the last sibling so it
    /// draws above the others.
    /// </summary>
    public void ShowTab(TAB_TYPE type)
    {
        HideTabs();

        switch (type)
        {
            case TAB_TYPE.Daily:
                if (!dailyTab.activeInHierarchy) dailyTab.SetActive(true);
                dailyTab.transform.SetAsLastSibling();
                break;
            case TAB_TYPE.LongTerm:
                if (!longtermTab.activeInHierarchy) longtermTab.SetActive(true);
                longtermTab.transform.SetAsLastSibling();
                break;
            case TAB_TYPE.Social:
                if (!socialTab.activeInHierarchy) socialTab.SetActive(true);
                socialTab.transform.SetAsLastSibling();
                break;
        }
    }

    #endregion

    /// <summary>
    /// Any exception here is logged as a warning, so Show still goes on to open the panel.
    /// </summary>
    public void UpdateUITranslations()
    {
        try
        {
            txtTitle.text = LocalizationPackage.Language.Get("ACHIEVEMENTS", "Objectives", "ACHIEVEMENTS");
            txtDailyTitle.text = LocalizationPackage.Language.Get("DAILY", "Objectives", "Daily");
            txtLongTermTitle.text = LocalizationPackage.Language.Get("MISSIONS", "Objectives", "Missions");
            txtSocialTitle.text = LocalizationPackage.Language.Get("SOCIAL", "Objectives", "Social");
        }
        catch (Exception e)
        {
            Debug.LogWarning( e );
        }
    }



    /// <summary>
    /// Assigned in both Awake and Start, so the last instance to run either method is the one
    /// stored.
    /// </summary>
    public static AchievementSystemController current;

    public GameObject mainPanel;

    public GameObject dailyTab;
    public GameObject longtermTab;
    public GameObject socialTab;

    /// <summary>
    /// Rows are parented to each ScrollRect's content transform, not to the ScrollRect itself.
    /// </summary>
    public ScrollRect dailyContainer;
    public ScrollRect longtermContainer;
    public ScrollRect socialContainer;

    public Toggle dailyToggle;

    public Sprite icoCredits;
    public Sprite icoMineral;
    public Sprite icoGas;
    public Sprite icoUnobtanium;
    public Sprite icoFuel;
    public Sprite icoFuelPvp;

    #region Twitter Achievement UI
    public Button TwitterClaimBtn;    // Reference to the claim button
    public Text TwitterClaimBtnText;    // Claim button text label, change to Completed if claimed
    public Button CalbeviaFBClaimBtn;
    public Text CalbeviaFBClaimBtnText;
    public Button GameFBClaimBtn;
    public Text GameFBClaimBtnText;
    #endregion

    // HIDDEN ACHIEVEMENTS
    public const int twitterAchievementId = 165;
    public const int calbeviaLikeAchievementId = 166;
    public const int gameLikeAchievementId = 167;
    /// <summary>
    /// These flags are set to true in UpdateAchievementUI when the matching SOCIAL2 achievement is
    /// claimed, and nothing in this class sets them back to false.
    /// </summary>
    [HideInInspector]
    public bool hasClaimedTwitterAchievement = false;
    [HideInInspector]
    public bool hasClaimedCalbeviaLikeAchievement = false;
    [HideInInspector]
    public bool hasClaimedGameLikeAchievement = false;

    /// <summary>
    /// Definitions indexed by Achievement.id. The index is built lazily by whichever of
    /// ProcessPlayerAchievements or UpdateAchievementUI runs first and is then kept for the
    /// controller's lifetime.
    /// </summary>
    Dictionary<int, Achievement> AchievementDict;


    // UI text references
    public Text txtTitle;
    public Text txtDailyTitle;
    public Text txtLongTermTitle;
    public Text txtSocialTitle;
}

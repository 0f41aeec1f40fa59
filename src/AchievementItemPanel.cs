using UnityEngine;


using UnityEngine.UI;

/// <summary>
/// Achievement item panel.
/// </summary>
public class AchievementItemPanel : MonoBehaviour 
{
    #region Public Variables
    public int achievementId;                       ///achievement id
	public Text achievementTitleLabel;              ///achievement title label
    public Text achievementDescriptionLabel;        ///achievement description label
    public Text txtClaimButton;						///txt button for claim text
    
    public GameObject rewardPanel;                  ///reward panel

	public Image rewardImage;                       ///image for rewards
	public Text rewardAmt;                          ///amt for rewards

	public Button claimBtn;							///claim button

    public GameObject completedOverlay;             ///completed overlay
    public GameObject newAchievementNotification;   ///notification for new achievement
    #endregion

    #region Monobehaviour Functions
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
    #endregion

	#region UI Click Events
	/// <summary>
	/// Raises the claim achievement reward button click event.
	/// </summary>
	public void ClaimAchievementRewardButtonClick()
	{
        // Disabled first so repeated clicks cannot claim the same reward twice while the claim is
        // handled.
        claimBtn.interactable = false;
        
        Utils.DebugLog("ClaimAchievementRewardButtonClick: " + achievementId);

        // The controller receives only the id, so achievementId must be set before the button can
        // be clicked.
        AchievementSystemController.current.ClaimAchievementReward(this.achievementId);
	}
	#endregion
}

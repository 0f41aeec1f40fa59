/*
 * Plain record of one player's progress and reward state on one achievement, with no logic.
 */
using UnityEngine;

public class PlayerAchievement
{
    public long id;
    public long userId;
    public int achievementId;
    public bool rewardClaimed;
    public bool isCompleted;
    public int progress;
    public string progressParam;
    public System.DateTime completedTime;
    public bool isNewAchievement;

    public PlayerAchievement()
    {

    }
}

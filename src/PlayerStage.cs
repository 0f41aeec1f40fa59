/*
 * Plain data record of a player's progress on one stage, with its Stage config attached.
 */
using UnityEngine;
using SimpleJSON;

public class PlayerStage
{
	public long id;
	public long userId;
	public int stageId;
	public int difficulty;
	public int score;
	public int attempt;
	public int dailyLimit;
	public int status;
	public long completeTime;
	public bool visible;
	
	public Stage stage;
}

/*
 * Holds one achievement definition read from a JSON node. init copies Id, Title, Description,
 * Achtype, RewardParam and Ordering only when each key is present, so absent keys leave the field
 * defaults.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class Achievement
{
    public int id;
    public string title;
    public string description;
    public string archtype;
    public string rewardParamString;
    public int ordering;
    /// <summary>
    /// init never assigns this and it has no initializer, so it stays null until something sets it.
    /// </summary>
    public Dictionary<int, AchievementRequirement> AchievementRequirementDict;
    public int Id ()
	{
        return id; 
    }
	public void init(JSONNode json)
	{
		if (json["Id"] != null) {
			id = json["Id"].AsInt;
		}
		if (json["Title"] != null) {
			title = json["Title"].Value;
		}
		if (json["Description"] != null) {
			description = json["Description"].Value;
		}
		if (json["Achtype"] != null) {
			archtype = json["Achtype"].Value;
		}
		if (json["RewardParam"] != null) {
			rewardParamString = json["RewardParam"].Value;
		}
		if (json["Ordering"] != null) {
			ordering = json["Ordering"].AsInt;
		}
	}
}

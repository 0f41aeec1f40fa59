/*
 * Holds one requirement of an achievement, linked by achievementId, read from a JSON node whose
 * keys are copied only when present so missing ones keep their defaults.
 */
using SimpleJSON;
using UnityEngine;

public class AchievementRequirement
{
    public int id;
	public int achievementId;
	public string requirementDescription;
	public string requirementType;
	public string requirementParam;
	/// <summary>
	/// Kept as the raw RequirementCount string rather than parsed to a number, so any numeric use
	/// must convert it first.
	/// </summary>
	public string requirementCount;
    public int Id ()
	{
        return id; 
    }
	public void init(JSONNode json)
	{
		if (json["Id"] != null) {
			id = json["Id"].AsInt;
		}
		if (json["AchievementId"] != null) {
			achievementId = json["AchievementId"].AsInt;
		}
		if (json["RequirementDescription"] != null) {
			requirementDescription = json["RequirementDescription"].Value;
		}
		if (json["RequirementType"] != null) {
			requirementType = json["RequirementType"].Value;
		}
		if (json["RequirementParam"] != null) {
			requirementParam = json["RequirementParam"].Value;
		}
		if (json["RequirementCount"] != null) {
			requirementCount = json["RequirementCount"].Value;
		}
	}
}

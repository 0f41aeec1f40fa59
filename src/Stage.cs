/*
 * Holds one stage read from a SimpleJSON node, and looks up its localized name and description on
 * the "Stages" sheet, passing the stored text to the lookup. init sets only the ID fields for
 * related records and leaves the area, fleet, nextStage and stageNode references unchanged.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class Stage {
	public enum StageType
	{
		Default = 0,
		Story
	}

	public int id;
	public string name;
	public string description;

	public int areaId;
	public Area area;
	
	public int difficulty;
	public int starRating;
	public int stageOrder;
	public int threatLevel;
	public bool isBoss;
	
	public long fleetId;
	public PlayerFleet fleet;

	public string scene;
	public int nextStageId;
	public Stage nextStage;
    
    /// <summary>
    /// Read from the "Type" key as an int; the StageType enum numbers are Default 0 and Story 1.
    /// </summary>
    public int stageType;
    
    public int stageNodeId;
    public StageNode stageNode;

	public int fuelCost;
	public int rewardXp;
	public int rewardCredits;
	public int limit;

	public Stage() {
	}
	
	public int Id(){
		return id;
	}
	
	/// <summary>
	/// Some JSON keys differ from field names: DailyLimit fills limit, NextStage fills nextStageId
	/// and Type fills stageType. A key that is absent leaves the field's current value.
	/// </summary>
	public void init(JSONNode json) {
		if (json ["Id"] != null) {
			id = json ["Id"].AsInt;
		}
		if (json ["Name"] != null) {
			name = json ["Name"].Value;
		}
		if (json ["Description"] != null) {
			description = json ["Description"].Value;
		}
		if (json ["Scene"] != null) {
			scene = json ["Scene"].Value;
		}
		if (json ["AreaId"] != null) {
			areaId = json ["AreaId"].AsInt;
		}
		if (json ["Difficulty"] != null) {
			difficulty = json ["Difficulty"].AsInt;
		}
		if (json ["StarRating"] != null) {
			starRating = json ["StarRating"].AsInt;
		}
		if (json ["StageOrder"] != null) {
			stageOrder = json ["StageOrder"].AsInt;
		}
		if (json ["ThreatLevel"] != null) {
			threatLevel = json ["ThreatLevel"].AsInt;
		}
		if (json ["IsBoss"] != null) {
			isBoss = json ["IsBoss"].AsBool;
		}
		if (json ["FleetId"] != null) {
			fleetId = json ["FleetId"].AsLong;
		}
		if (json ["FuelCost"] != null) {
			fuelCost = json ["FuelCost"].AsInt;
		}
		if (json ["DailyLimit"] != null) {
			limit = json ["DailyLimit"].AsInt;
		}
		if (json ["RewardXp"] != null) {
			rewardXp = json ["RewardXp"].AsInt;
		}
		if (json ["NextStage"] != null) {
			nextStageId = json ["NextStage"].AsInt;
		}
		if (json ["RewardCredits"] != null) {
			rewardCredits = json ["RewardCredits"].AsInt;
		}
        if (json ["Type"] != null) {
            stageType = json ["Type"].AsInt;
        }
        if (json ["StageNodeId"] != null) {
            stageNodeId = json ["StageNodeId"].AsInt;
        }
	}
	
	/// <summary>
	/// The key is "STAGE" plus the id, so id 12 gives STAGE12. The stored name is passed as the
	/// third argument to the lookup.
	/// </summary>
	public string translatedName() {
		string baseText = name;
		string prefix = "Stages";
		string key = "STAGE" + id;
		
		if (key != string.Empty && prefix != string.Empty) {
			baseText = LocalizationPackage.Language.Get(key, prefix, baseText);
		}
		return baseText;
	}
	
	/// <summary>
	/// Uses the key STAGE&lt;id&gt;_DESC, so id 12 gives STAGE12_DESC.
	/// </summary>
	public string translatedDescription() {
		string baseText = description;
		string prefix = "Stages";
		string key = "STAGE" + id+"_DESC";
		
		if (key != string.Empty && prefix != string.Empty) {
			baseText = LocalizationPackage.Language.Get(key, prefix, baseText);
		}
		return baseText;
	}
}

/*
 * Defines skill records and their per-level effects, each filled from a SimpleJSON node by init,
 * which sets a field only when its key is present. Skill also picks a per-level description and
 * looks up localized names and descriptions for two skill types, returning the stored text for any
 * other type. SkillEffect keeps its trigger, target, action and comparison operator as plain ints
 * whose numbers are listed in its nested enums.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class Skill
{
	public int id;
	public string skillType;
	public string name;
	public string description;
	public string description2;
	public string description3;
	public string description4;
	public string description5;
	public string iconName;
	/// <summary>
	/// Effects keyed by an int. init replaces this with an empty dictionary, so anything added
	/// before init is lost and entries must be added afterwards.
	/// </summary>
	public Dictionary<int, List<SkillEffect>> effects;

	public Skill()
	{
	}

	public int Id()
	{
		return id;
	}

	/// <summary>
	/// Levels 1 to 5 pick the matching text; any other level, such as 0 or 6, falls back to the
	/// first description.
	/// </summary>
	public string Description(int level)
	{
		switch (level) {
			case 1:
				return description;
			case 2:
				return description2;
			case 3:
				return description3;
			case 4:
				return description4;
			case 5:
				return description5;
			default:
				return description;
		}
	}

	public void init(JSONNode json)
	{
		effects = new Dictionary<int, List<SkillEffect>>();
		if (json ["Id"] != null) {
			id = json ["Id"].AsInt;
		}
		if (json ["SkillType"] != null) {
			skillType = (string)json ["SkillType"];
		}
		if (json ["Name"] != null) {
			name = (string)json ["Name"];
		}
		if (json ["Description"] != null) {
			description = (string)json ["Description"];
		}
		if (json ["Description2"] != null) {
			description2 = (string)json ["Description2"];
		}
		if (json ["Description3"] != null) {
			description3 = (string)json ["Description3"];
		}
		if (json ["Description4"] != null) {
			description4 = (string)json ["Description4"];
		}
		if (json ["Description5"] != null) {
			description5 = (string)json ["Description5"];
		}
		if (json ["IconName"] != null) {
			iconName = (string)json ["IconName"];
		}

	}

	/// <summary>
	/// Only skill types "Ulti" and "Crew" get a sheet and key; for example id 92 gives key
	/// SKILL_NAME_92. For any other type, including null, the switch matches nothing and the stored
	/// name is returned unchanged. The stored name is passed as the third argument to the lookup.
	/// </summary>
	public string translatedName() {
		string baseText = name;

		string sheet = string.Empty;
		string key = string.Empty;
		switch (skillType) {
			case "Ulti":
				sheet = "Ships and Specials";
				key = "SKILL_NAME_" + id;
				break;
			case "Crew":
				sheet = "Crew Skills";
				key = "SKILL_NAME_" + id;
				break;
		}

		if (key != string.Empty && sheet != string.Empty) {
			baseText = LocalizationPackage.Language.Get(key, sheet, name);
		}
		return baseText;
	}

	/// <summary>
	/// Same scheme as translatedName, with keys of the form SKILL_DESCRIPTION_&lt;id&gt;. Only the
	/// first description is used, whatever the level.
	/// </summary>
	public string translatedDescription() {
		string baseText = description;
		
		string sheet = string.Empty;
		string key = string.Empty;
		switch (skillType) {
			case "Ulti":
				sheet = "Ships and Specials";
				key = "SKILL_DESCRIPTION_" + id;
				break;
			case "Crew":
				sheet = "Crew Skills";
				key = "SKILL_DESCRIPTION_" + id;
				break;
		}
		
		if (key != string.Empty && sheet != string.Empty) {
			baseText = LocalizationPackage.Language.Get(key, sheet, description);
		}
		return baseText;
	}
}

public class SkillEffect
{
	public enum Trigger
	{
		Stats = 0,
		StartTurn,
		StartAttack,
		AttackOnHit,
		StartDefend,
		DefendOnHit,
		OnDeath,
		OnCritical,
		OnGlancing,
		EndDefend,
		EndAttack,
		Ulti,
	}
	
	/// <summary>
	/// Values are set explicitly and listed out of numeric order: Default 0, Self 1, EnemyRow 2 to
	/// EnemyAll 4, AllyRow 5 to AllyAll 7, EnemyHpLowest 8, EnemyHpMost 9, AllyHpLowest 10,
	/// AllyHpMost 11. target is read from JSON as an int, so these numbers must match the data.
	/// </summary>
	public enum Target
	{
		Default = 0,
		Self,
		EnemyRow,
		EnemyCol,
		EnemyAll,
		EnemyHpLowest = 8,
		EnemyHpMost,
		AllyRow = 5,
		AllyCol,
		AllyAll,
		AllyHpLowest = 10,
		AllyHpMost,
	}
	
	/// <summary>
	/// Starts at 1, so an action field left at its default 0 matches no member.
	/// </summary>
	public enum Action
	{
		Heal = 1,
		Modifier,
		Apply,
		Damage,
	}

	public enum Operation
	{
		None = 0,
		Equals, // ==
		More, // >
		Less, // <
		Not, // !=
	}

	public int id;

	public int skillId;

	public int level;

	public int triggerAt;

	public int effectOrder;

	public int target;

	public int action;

	public string actionTarget;

	public float effectValueBase;

	public float effectValue;

	public string valueDisplay;

	public string valueOf;

	public float valueMax;

	public string valueMaxOf;

	public bool valueMaxIsFinal;

	public int cooldown;

	public int duration;

	public float chance;

	public float requireValue;

	public int requireOp;

	public string requireOf;

	public bool alwaysOn;

	public bool isPermanent;
	
	public bool showDisplay;

	public SkillEffect() {
	}
	
	public int Id(){
		return id;
	}

	public void init(JSONNode json){
		if (json["Id"] != null) {
			id = json["Id"].AsInt;
		}
		if (json["SkillId"] != null) {
			skillId = json["SkillId"].AsInt;
		}
		if (json ["Level"] != null) {
			level = json["Level"].AsInt;
		}
		if (json ["TriggerAt"] != null) {
			triggerAt = json["TriggerAt"].AsInt;
		}
		if (json ["EffectOrder"] != null) {
			effectOrder = json["EffectOrder"].AsInt;
		}
		if (json ["Target"] != null) {
			target = json["Target"].AsInt;
		}
		if (json ["Action"] != null) {
			action = json["Action"].AsInt;
		}
		if (json ["ActionTarget"] != null) {
			actionTarget = (string)json ["ActionTarget"];
		}
		if (json ["ValueDisplay"] != null) {
			valueDisplay = (string)json ["ValueDisplay"];
		}
		if (json ["EffectValueBase"] != null) {
			effectValueBase = json["EffectValueBase"].AsFloat;
		}
		if (json ["EffectValue"] != null) {
			effectValue = json["EffectValue"].AsFloat;
		}
		if (json ["ValueOf"] != null) {
			valueOf = (string)json ["ValueOf"];
		}
		if (json ["ValueMax"] != null) {
			valueMax = json["ValueMax"].AsFloat;
		}
		if (json ["ValueMaxOf"] != null) {
			valueMaxOf = (string)json ["ValueMaxOf"];
		}
		if (json ["ValueMaxIsFinal"] != null) {
			valueMaxIsFinal = json["ValueMaxIsFinal"].AsBool;
		}
		if (json ["Cooldown"] != null) {
			cooldown = json["Cooldown"].AsInt;
		}
		if (json ["Duration"] != null) {
			duration = json["Duration"].AsInt;
		}
		if (json ["Chance"] != null) {
			chance = json["Chance"].AsFloat;
		}
		if (json ["RequireValue"] != null) {
			requireValue = json["RequireValue"].AsFloat;
		}
		if (json ["RequireOp"] != null) {
			requireOp = json["RequireOp"].AsInt;
		}
		if (json ["RequireOf"] != null) {
			requireOf = (string)json["RequireOf"];
		}
		if (json ["IsPermanent"] != null) {
			isPermanent = json ["IsPermanent"].AsBool;
		}
		if (json ["ShowDisplay"] != null) {
			showDisplay = json ["ShowDisplay"].AsBool;
		}
		// Unlike the other fields, alwaysOn is reset to false when its key is absent. Calling init
		// again on the same object therefore clears it, while the other fields keep their earlier
		// values.
		if (json ["AlwaysOn"] != null) {
			alwaysOn = json ["AlwaysOn"].AsBool;
		} else {
			alwaysOn = false;
		}
	}
}

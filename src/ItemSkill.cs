/*
 * Links an item to one of its skills by id, with an order and special or captain flags, read from
 * JSON keys copied only when present.
 */
using SimpleJSON;
using UnityEngine;

public class ItemSkill
{
    public int id;
    public int itemId;
    public int skillId;
    /// <summary>
    /// init never assigns this object; only skillId is loaded.
    /// </summary>
    public Skill skill;
	public int skillOrder;
    public bool isSpecial;
	public bool isCaptain;
    
    public int Id ()
	{
        return id; 
    }
	public void init(JSONNode json)
	{
		if (json["Id"] != null) {
			id = json["Id"].AsInt;
		}
		if (json["ItemId"] != null) {
			itemId = json["ItemId"].AsInt;
		}
		if (json["SkillId"] != null) {
			skillId = json["SkillId"].AsInt;
		}
		if (json["SkillOrder"] != null) {
			skillOrder = json["SkillOrder"].AsInt;
		}
		if (json["IsSpecial"] != null) {
			isSpecial = json["IsSpecial"].AsBool;
		}
		if (json["IsCaptain"] != null) {
			isCaptain = json["IsCaptain"].AsBool;
		}
	}
}

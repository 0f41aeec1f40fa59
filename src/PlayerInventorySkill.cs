/*
 * Holds one skill attached to an inventory item and picks, from the Skill config, the effect list
 * for its level. The config table is cached in a static field on first use and shared by all
 * instances. The skill and its effects are resolved only when SkillId is present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerInventorySkill {

    static Hashtable confSkill;

    public long id;
    public long inventoryId;
    public int skillId;
    public Skill skill;
    public int level;
    public int isSpecial;
    public List<SkillEffect> effects;
    
    public PlayerInventorySkill()
    {
        
    }

    public void init(SimpleJSON.JSONNode json)
    {
        if (json["Id"] != null)
            this.id = json["Id"].AsLong;
        if (json["InventoryId"] != null)
            this.inventoryId = json["InventoryId"].AsLong;
        if (json["SkillLevel"] != null) {
            this.level = json["SkillLevel"].AsInt;
        }
        else {
            // A missing SkillLevel defaults to 1, and that level then selects the effect list.
            this.level = 1;
        }

        if (json["IsSpecial"] != null) {
            this.isSpecial = json["IsSpecial"].AsInt;
        }

        

        if (json["SkillId"] != null) {
            this.skillId = json["SkillId"].AsInt;

            if (confSkill == null) {
                confSkill = GameState.configs["Skill"] as Hashtable;
            }

            if (confSkill != null) {
                this.skill = confSkill[skillId] as Skill;
            }
            
            // If the skill is not found, or has no entry for this level, effects stays null and
            // only a log line is written.
            if (skill != null && skill.effects.ContainsKey(level)) {
                this.effects = skill.effects[level];
            }
            else {
                Debug.Log("no effects at this level");
            }
        }
        
    }
}

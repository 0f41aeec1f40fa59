/*
 * Runtime state for one skill effect in combat, seeded by init from a SkillEffect.
 */
using SimpleJSON;
using UnityEngine;

public class CombatEffect
{
    public SkillEffect effect; 

    public int effectDuration;
    public int effectCooldown;
	public float effectDurationInSeconds;
	public float effectCooldownInSeconds;
	public bool effectIsPermanent;
	public bool hasTriggered;

    public Skill skill;
    public Item item;

	public void init(SkillEffect e) {
		effect = e;
		// The duration goes into both the count and the seconds field, while the seconds cooldown
		// starts at 0 and hasTriggered is reset.
		effectDuration = e.duration;
		effectCooldown = e.cooldown;	
		effectDurationInSeconds = e.duration;
		effectCooldownInSeconds = 0;
		effectIsPermanent = e.isPermanent;
		hasTriggered = false;
	}
						
}

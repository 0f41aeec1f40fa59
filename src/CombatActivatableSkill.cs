/*
 * Pairs a Skill with base cooldown, cast time and current cooldown.
 */
using UnityEngine;

public class CombatActivatableSkill
{
	public Skill skill;
	public float baseCooldownTime;
	public float baseCastTime;
	public float currentCooldownTime;
}

/*
 * Converts between experience and level on two curves, one for players. Each pair is inverse: a
 * player needs (L² − 1) × 500 XP for level L up to 70, then a flat 69,500 per further level; the
 * other curve needs (L² − 1) × 100.
 */
using UnityEngine;

public class Level
{
	public static int MAX_SHIP_LEVEL = 50;
	public static int MAX_PLAYER_LEVEL = 50;
	public static int MAX_PLAYER_INCREMENT_LEVEL = 70;

	public static int GetPlayerLevelByXp2(int xp)
	{
		// Example: 1,500 XP gives sqrt(2,000 × 0.002) = 2, matching GetPlayerXpByLevel2(2).
		float rule_value = xp + 500.0f;
		float temp = Mathf.Sqrt (rule_value * 0.002f);
		if (temp < 1.0f)
			temp = 1.0f;
		if (temp <= Level.MAX_PLAYER_INCREMENT_LEVEL)
			return Mathf.FloorToInt (temp);
		
		// Past 70 this reduces to 70 + floor((xp − 2,449,500) / 69,500), since the gap back to
		// level 69 equals the flat per-level cost; e.g. 2,519,000 XP gives 71.
		int max_level_xp = Level.GetPlayerXpByLevel2 (Level.MAX_PLAYER_INCREMENT_LEVEL);
		
		float diff_xp = (float)xp - max_level_xp;
		float diff_prev_xp = (float)max_level_xp - Level.GetPlayerXpByLevel2 (Level.MAX_PLAYER_INCREMENT_LEVEL - 1);
		float max_level_xp_gap = diff_prev_xp;
		float diff_by_level = (diff_xp - diff_prev_xp + max_level_xp_gap) / max_level_xp_gap;
		return  Level.MAX_PLAYER_INCREMENT_LEVEL + Mathf.FloorToInt(diff_by_level);
	}

	public static int GetPlayerXpByLevel2(int lvl)
	{
		int first_xp = 500;
		int next_xp = 1000;
		if (lvl <= Level.MAX_PLAYER_INCREMENT_LEVEL)
			return ((lvl * lvl) - 1) * first_xp ;
		int max_level_xp = ((Level.MAX_PLAYER_INCREMENT_LEVEL * Level.MAX_PLAYER_INCREMENT_LEVEL) - 1) * first_xp;
		int last_xp_gap = first_xp + ((Level.MAX_PLAYER_INCREMENT_LEVEL - 1) * next_xp);
		return max_level_xp + (last_xp_gap * (lvl - Level.MAX_PLAYER_INCREMENT_LEVEL));
	}

	public static int GetLevelByXp2(int xp)
	{
		float rule_value = xp + 100.0f;
		// Example: 300 XP gives sqrt(400) × 0.1 = 2; results below 1 are raised to 1.
		float temp = Mathf.Sqrt (rule_value) * 0.1f;
		if (temp < 1.0f)
			temp = 1.0f;
		return Mathf.FloorToInt (temp);
	}
	
	public static int GetXpByLevel2(int lvl)
	{
		return ((lvl * lvl) - 1) * 100;
	}
}

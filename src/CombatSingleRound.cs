using System.Collections.Generic;

/// <summary>
/// One basic attack as ComputeCombatResult works it out: attacker c, target t, one result per
/// fired weapon, and the total shield plus hull damage, for playCombatSingleRound(Quick) to show.
/// </summary>
public class CombatSingleRound
{
	public ShipCombat c;
	public ShipCombat t;
	public List<CombatResultWeapon> weapList;
	public int totalDmg;
}

/*
 * Pairs a combat effect with the ShipCombat it came from.
 */
using SimpleJSON;
using UnityEngine;

public class CombatEffectSource 
{
	public ShipCombat shipSource;
	public CombatEffect combatEffect;

}

/*
 * Keeps a fixed table of ship special skill parameters keyed by skill ID, and turns one entry into
 * a number: the entry's base value plus a chosen stat times its multiplier. The static constructor
 * fills the table once, before either calculation can run. The hangar calculation reads stats from
 * two name-keyed dictionaries. The combat calculation reads live values from a ShipCombat object,
 * so the same skill can give different numbers in the two places. An ID with no entry gives 0 in
 * both.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ShipSpecialUtil {
	/// <summary>
	/// Maps each skill ID to its entry. Only the static constructor writes it, and both
	/// calculations read it; from each entry they use only baseValue, multiplierType and
	/// multiplierValue.
	/// </summary>
	private static Dictionary<int, ShipSpecialData> allShipSpecialData;
	
	/// <summary>
	/// Builds every entry in turn. Each entry is a new ShipSpecialData instance because the
	/// dictionary keeps the reference, so changing one object after adding it would change the
	/// stored entry. Dictionary.Add throws on a repeated key, and an exception here fails type
	/// initialization and leaves the whole class unusable, so every skillID must appear once.
	/// </summary>
	static ShipSpecialUtil() {
		allShipSpecialData = new Dictionary<int, ShipSpecialData>();
		ShipSpecialData data = new ShipSpecialData();
		data.skillID = 92;
		// castTime, cooldownTime, dmgType and the three targeting flags are stored with the entry
		// but read by neither calculation in this class.
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		// With base 0, the combat result is just 1.5 times the physical weapon damage; for example
		// 400 damage gives 600.
		data.multiplierValue = 1.5f;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 152;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 119;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 1000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		// Worked example for the hangar: ship Power 10 plus inventory Power 2 gives 1000 + 12 * 35
		// = 1420.
		data.multiplierValue = 35;
		data.dmgType = (int)CombatDmg.DmgType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 113;
		data.castTime = 1.5f;
		data.cooldownTime = 1;
		// In combat this gives 1500 + 1.5 * total physical weapon damage, so 400 damage yields
		// 2100.
		data.baseValue = 1500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 91;
		data.castTime = 1.5f;
		data.cooldownTime = 2;
		data.baseValue = 1500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE;
		data.multiplierValue = 1.25f;
		data.dmgType = (int)CombatDmg.DmgType.EXPLOSIVE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 149;
		data.castTime = 1.5f;
		data.cooldownTime = 2;
		data.baseValue = 2000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 20;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 94;
		data.castTime = 2;
		data.cooldownTime = 3;
		data.baseValue = 1000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE;
		data.multiplierValue = 3;
		data.dmgType = (int)CombatDmg.DmgType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 132;
		data.castTime = 1.5f;
		data.cooldownTime = 3;
		data.baseValue = 3000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 40;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 87;
		data.castTime = 1.5f;
		data.cooldownTime = 2;
		data.baseValue = 1000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 35;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 120;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 0;
		// MAX_SHIELD with multiplier 1 and base 0 makes the value equal to the shield stat:
		// maximum shield in combat, or ship plus inventory Shield in the hangar.
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD;
		data.multiplierValue = 1;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 148;
		data.castTime = 1;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD;
		data.multiplierValue = 1;
		data.dmgType = (int)CombatDmg.DmgType.NONE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 89;
		data.castTime = 1.5f;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_HP;
		// A fractional multiplier on MAX_HP: a ship with 10000 maximum HP in combat gives 0.35 *
		// 10000 = 3500.
		data.multiplierValue = 0.35f;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 153;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_HP;
		data.multiplierValue = 0.15f;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 88;
		data.castTime = 0;
		data.cooldownTime = 2;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 30;
		data.dmgType = (int)CombatDmg.DmgType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data); 

		data = new ShipSpecialData();
		data.skillID = 112;
		data.castTime = 0;
		data.cooldownTime = 2;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		data.multiplierValue = 2.0f;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 133;
		data.castTime = 0;
		data.cooldownTime = 2;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 20;
		data.dmgType = (int)CombatDmg.DmgType.NONE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 115;
		data.castTime = 0;
		data.cooldownTime = 2;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 185;
		data.castTime = 0;
		data.cooldownTime = 3;
		data.baseValue = 1000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 30;
		data.dmgType = (int)CombatDmg.DmgType.PHYSICAL;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = true;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 114;
		data.castTime = 1;
		data.cooldownTime = 2;
		data.baseValue = 0;
		// NONE matches no case in either calculation, so the stat stays 0 and the result is base 0
		// + 0 * 0 = 0.
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.NONE;
		data.multiplierValue = 0;
		data.dmgType = (int)CombatDmg.DmgType.NONE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);
		
		data = new ShipSpecialData();
		data.skillID = 139;
		data.castTime = 0;
		data.cooldownTime = 3;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.NONE;
		data.multiplierValue = 0;
		data.dmgType = (int)CombatDmg.DmgType.NONE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 150;
		data.castTime = 0.5f;
		data.cooldownTime = 1;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 10;
		data.dmgType = (int)CombatDmg.DmgType.NONE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 90;
		data.castTime = 0.5f;
		data.cooldownTime = 2;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 25;
		data.dmgType = (int)CombatDmg.DmgType.NONE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = true;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 186;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 300;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 20;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);
		
		data = new ShipSpecialData();
		data.skillID = 187;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.MAX_HP;
		data.multiplierValue = 0.25f;
		data.dmgType = (int)CombatDmg.DmgType.EXPLOSIVE;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);

		data = new ShipSpecialData();
		data.skillID = 189;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 0;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE;
		data.multiplierValue = 1.5f;
		data.dmgType = (int)CombatDmg.DmgType.EXPLOSIVE;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);
		
		data = new ShipSpecialData();
		data.skillID = 190;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 500;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 25;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = false;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);
		
		data = new ShipSpecialData();
		data.skillID = 191;
		data.castTime = 2;
		data.cooldownTime = 2;
		data.baseValue = 3000;
		data.multiplierType = ShipSpecialData.ShipSpecialMultiplierType.POWER;
		data.multiplierValue = 40;
		data.dmgType = (int)CombatDmg.DmgType.ENERGY;
		data.requiresTargetting = true;
		data.canPickAnyTarget = false;
		data.defaultTargetLowestHp = false;
		allShipSpecialData.Add(data.skillID, data);
	}

	/// <summary>
	/// Returns base value plus (ship stat + inventory stat) times the multiplier for the skill, or
	/// 0 when the ID has no entry. A missing stat name counts as 0. For power, HP and shield, the
	/// same name is read from both dictionaries and summed. HP and shield have no split between
	/// current and maximum here. Each dictionary must be non-null whenever the chosen case reads
	/// it, since ContainsKey on null throws.
	/// </summary>
	public static float CalculateSpecialValueForHangar(int skillID, Dictionary<string, float> statsVal, Dictionary<string, float> invstats) {
		float specialVal = 0;
		// The table is set by the static constructor. The lookup goes through ContainsKey before
		// the indexer because the indexer throws on a missing key.
		if (allShipSpecialData != null) {
			if (allShipSpecialData.ContainsKey(skillID)) {
				ShipSpecialData data = allShipSpecialData[skillID];
				if (data != null) {
					float valFromShip = 0;
					float valFromInv = 0;

					// A multiplier type with no case, such as NONE, leaves both values at 0, so
					// the result is only the base value.
					switch (data.multiplierType) {
						case ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE:
							// For the three damage types the total comes from invstats alone and
							// is placed in valFromShip; valFromInv stays 0.
							valFromShip = invstats.ContainsKey("Physical Damage")? invstats["Physical Damage"] : 0;
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE:
							valFromShip = invstats.ContainsKey("Energy Damage")? invstats["Energy Damage"] : 0;
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE:
							valFromShip = invstats.ContainsKey("Explosive Damage")? invstats["Explosive Damage"] : 0;
							break;
							
						case ShipSpecialData.ShipSpecialMultiplierType.POWER:
							valFromShip = statsVal.ContainsKey("Power")? statsVal["Power"] : 0;
                            valFromInv = invstats.ContainsKey("Power")? invstats["Power"] : 0;
							break;
							
						case ShipSpecialData.ShipSpecialMultiplierType.MAX_HP:
						case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_HP:
							// MAX_HP and CURRENT_HP fall through to the same stat, so a skill
							// scaled on current HP shows its full-HP value in the hangar.
							valFromShip = statsVal.ContainsKey("HP")? statsVal["HP"]  : 0;
							valFromInv = invstats.ContainsKey("HP")? invstats["HP"]  : 0;
							break;
							
						case ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD:
						case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_SHIELD:
							valFromShip = statsVal.ContainsKey("Shield")? statsVal["Shield"]  : 0;
							valFromInv = invstats.ContainsKey("Shield")? invstats["Shield"]  : 0;
							break;
					}
					
					// Example: skill 89 with HP 8000 from the ship and 2000 from inventory gives 0
					// + 10000 * 0.35 = 3500.
					float mulValue = (valFromShip + valFromInv) * data.multiplierValue;
					specialVal = data.baseValue + mulValue;
				}
			}
		}
		return specialVal;
	}

	/// <summary>
	/// Same formula as the hangar calculation, but with one value taken from the ship's current
	/// combat state. Damage types ask CombatUtil for the total weapon damage of that type. HP and
	/// shield tell current from maximum, so CURRENT_HP drops as the ship takes damage while MAX_HP
	/// does not. c must be non-null when a case reads it; an unknown ID returns 0 without touching
	/// c.
	/// </summary>
	public static float CalculateSpecialValueForCombat(int skillID, ShipCombat c) {
		float specialVal = 0;
		if (allShipSpecialData != null) {
			if (allShipSpecialData.ContainsKey(skillID)) {
				ShipSpecialData data = allShipSpecialData[skillID];
				if (data != null) {
					float val = 0;
					switch (data.multiplierType) {
						case ShipSpecialData.ShipSpecialMultiplierType.PHYSICAL_DAMAGE:
							// The damage type passed here picks which weapon damage is summed,
							// whatever the entry's own dmgType. For skill 189 the stat is physical
							// damage even though its dmgType is explosive.
							val = CombatUtil.GetTotalWeaponDamage(c, (int)CombatDmg.DmgType.PHYSICAL);
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.ENERGY_DAMAGE:
							val = CombatUtil.GetTotalWeaponDamage(c, (int)CombatDmg.DmgType.ENERGY);
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.EXPLOSIVE_DAMAGE:
							val = CombatUtil.GetTotalWeaponDamage(c, (int)CombatDmg.DmgType.EXPLOSIVE);
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.POWER:
							val = c.power;
							break;
							
						case ShipSpecialData.ShipSpecialMultiplierType.MAX_HP:
							val = c.hpMax;
							break;
							
						case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_HP:
							val = c.hp;
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.MAX_SHIELD:
							val = c.shieldHpMax;
							break;

						case ShipSpecialData.ShipSpecialMultiplierType.CURRENT_SHIELD:
							val = c.shieldHp;
							break;
					}

					// Example: skill 150 with power 40 gives 500 + 40 * 10 = 900.
					float mulVal = val * data.multiplierValue;
					specialVal = data.baseValue + mulVal;
				}
			}
		}
		return specialVal;
	}
}

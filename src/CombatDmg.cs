/// <summary>
/// Damage types of the ship specials table. The values are those of Weapon.DamageType, because
/// they are handed to CombatUtil.GetTotalWeaponDamage, which compares them with Weapon.damageType.
/// </summary>
public static class CombatDmg
{
	public enum DmgType { NONE = 0, PHYSICAL = 1, ENERGY = 2, EXPLOSIVE = 3 }
}

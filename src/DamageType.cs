/// <summary>
/// Weapon damage types as item stats name them; the values are those of Weapon.DamageType, since
/// they are compared with Weapon.damageType.
/// </summary>
public enum DamageType { PHYSICAL = 1, ENERGY = 2, EXPLOSIVE = 3 }

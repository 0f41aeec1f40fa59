/// <summary>
/// The outcome of one weapon in a basic attack: the roll (glancing or critical), the hull damage
/// (shipDmg as computed, actualShipDmg capped to the hull that was left), the shield damage, and the
/// row of the damage-info panel it is shown in.
/// </summary>
public class CombatResultWeapon
{
	public ShipEquip equip;
	public Weapon weap;
	public bool isGlancingBlow;
	public bool isCriticalHit;
	public int shipDmg;
	public int actualShipDmg;
	public int shieldDmg;
	public int infoIndex;
}

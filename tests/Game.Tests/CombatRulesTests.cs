/*
 * Unit checks of the damage formulas with hand-traced numbers: shield absorption and bypass,
 * armour and resist for each damage type, and skill multipliers. Each test sets only the
 * CombatSkill entries it needs, so the constructor must first put all of CombatSkill's tables back
 * to neutral values.
 */
using Xunit;

// The damage rules a battle rests on (CombatUtil), with CombatSkill's tables at their neutral values.
public class CombatRulesTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so these resets run before each one. They keep
	/// an entry set by an earlier test, such as DamageThroughShield, out of the next test.
	/// </summary>
	public CombatRulesTests()
	{
		CombatSkill.resetMultiplier();
		CombatSkill.resetMultiplierWeapon();
		CombatSkill.resetSession();
	}

	[Fact]
	public void ShieldAbsorbsWhatItCanAndTheRestBreaksThrough()
	{
		var target = new ShipCombat { shieldHp = 50 };
		CombatSkill.multiplier["DamageThroughShield"] = 0.2f;

		float dmg = CombatUtil.CalculateDmgAfterShield(100, (int)Weapon.DamageType.Physical, target);

		Assert.Equal(50f, dmg);           // 20 bypass + (80 - 50) breaking through
		Assert.Equal(0f, target.shieldHp);
	}

	[Fact]
	public void ExplosiveDamageCountsTheShieldTwiceThenHalvesIt()
	{
		var target = new ShipCombat { shieldHp = 50 };
		CombatSkill.multiplier["DamageThroughShield"] = 0.2f;

		// After the 20 bypass, the remaining 80 meets the shield counted twice (2 x 50 = 100). So
		// none of it breaks through, and 20 of that doubled shield is left.
		float dmg = CombatUtil.CalculateDmgAfterShield(100, (int)Weapon.DamageType.Explosive, target);

		Assert.Equal(20f, dmg);           // only the bypassed part reaches the hull
		Assert.Equal(10f, target.shieldHp); // (100 - 80) halved
	}

	[Fact]
	public void ArmourAndResistReduceEachDamageType()
	{
		var attacker = new ShipCombat();
		var target = new ShipCombat { armor = 100, resist = 300 };

		Assert.Equal(50f, CombatUtil.CalculateDmg(100, (int)Weapon.DamageType.Physical, attacker, target));
		Assert.Equal(25f, CombatUtil.CalculateDmg(100, (int)Weapon.DamageType.Energy, attacker, target));
		// 37.5 is the mean of the physical result of 50 and the energy result of 25 above.
		Assert.Equal(37.5f, CombatUtil.CalculateDmg(100, (int)Weapon.DamageType.Explosive, attacker, target));
		Assert.Equal(0f, CombatUtil.CalculateDmg(100, (int)Weapon.DamageType.Physical, null, target));
	}

	[Fact]
	public void SkillModifiersScaleDamageByType()
	{
		CombatSkill.multiplierWeapon["DamageAll"] = 0.5f;
		CombatSkill.multiplier["DamageEnergy"] = 2f;

		// 150 is 100 raised by the 0.5 of DamageAll; the energy result of 300 fits that 150
		// doubled by DamageEnergy.
		Assert.Equal(150f, CombatUtil.ApplyDmgMultiplier(100, (int)Weapon.DamageType.Physical));
		Assert.Equal(300f, CombatUtil.ApplyDmgMultiplier(100, (int)Weapon.DamageType.Energy));
	}
}

using SimpleJSON;
using Xunit;

// A config row as the preload loads it (init(JSONNode)), and the values the item then computes.
public class ConfigRulesTests
{
	[Fact]
	public void AWeaponRowGivesDamageAndChargeByLevelAndRarity()
	{
		Weapon w = new Weapon();
		w.init(JSON.Parse("{\"Id\":\"76\",\"Rarity\":\"2\",\"DamageBase\":\"10\",\"DamagePerLvl\":2.5,\"DamagePerRarity\":1.5," +
			"\"ChargeCost\":\"-5\",\"ChargeUpgrade\":1,\"ChargePerRarity\":0,\"DamageType\":2}"));

		Assert.Equal(76, w.id);
		Assert.Equal(20, w.Damage(3));         // 10 + 3 x 2.5 + rarity 2 x 1.5 = 20.5, truncated
		Assert.Equal(23, w.Damage(3, 4));
		Assert.Equal(0, w.ChargeCost(3));      // -5 + 3 never turns into a refund
		Assert.Equal(5, w.ChargeCost(10));
		Assert.Equal((int)Weapon.DamageType.Energy, w.damageType);
	}
}

/*
 * Checks the xp-to-level curves in both directions. For the player curve, level 2 is at 1500 xp,
 * and the step from level 70 to 71 is 69500 xp. For the item curve, level 3 is at 800 xp.
 */
using Xunit;

// The level curves for players, ships and items.
public class LevelRulesTests
{
	[Fact]
	public void PlayerLevelFollowsTheSquareCurveThenGrowsLinearlyPast70()
	{
		Assert.Equal(1, Level.GetPlayerLevelByXp2(0));
		Assert.Equal(2, Level.GetPlayerLevelByXp2(1500));
		Assert.Equal(1500, Level.GetPlayerXpByLevel2(2));
		int xp70 = Level.GetPlayerXpByLevel2(70);
		Assert.Equal(70, Level.GetPlayerLevelByXp2(xp70));
		Assert.Equal(71, Level.GetPlayerLevelByXp2(Level.GetPlayerXpByLevel2(71)));
		Assert.Equal(xp70 + 69500, Level.GetPlayerXpByLevel2(71));
	}

	[Fact]
	public void ItemLevelFollowsTheSquareCurve()
	{
		Assert.Equal(800, Level.GetXpByLevel2(3));
		Assert.Equal(3, Level.GetLevelByXp2(800));
	}
}

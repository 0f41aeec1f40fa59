/// <summary>
/// Maps raw ship stats to values from 0.1 to 1.0 for six stat types. Each getter turns a stat into
/// a score, clamps it to 1–10, then divides by 10. For example, GetSPD(130) scores 1+30/10 = 4,
/// giving 0.4, and GetHP(20000) scores 16, clamped to 10, giving 1.0.
/// </summary>
public static class ShipStatsHexUtil 
{
	public enum HEX_STAT_TYPE 
	{
		SPD,
		PWR,
		EVA,
		DEF,
		HP,
		ATK
	}

	private static float NormalizeVal( float val )
	{
		if ( val > 10 ) val = 10;
		if ( val < 1 ) val = 1;
		val = val / 10;
		return val;
	}
	
	public static float GetHP( float baseHP )
	{
		return NormalizeVal( 1f + ( baseHP - 5000f ) / 1000f );
	}
	
	public static float GetATK( float crit )
	{
		return NormalizeVal( 1f + crit  / 0.05f );
	}
	
	public static float GetDEF( float armor, float resist )
	{
		return NormalizeVal( 1f + ( armor + resist ) / 2f );
	}
	
	public static float GetEVA( float evade )
	{
		return NormalizeVal( 1f + ( evade + 0.30f ) / 0.10f );
	}
	
	public static float GetSPD( float speed )	
	{
		return NormalizeVal( 1f + ( speed - 100f ) / 10f);
	}
	
	public static float GetPWR( float power )
	{
		return NormalizeVal( 1f + ( power - 25f ) / 5f );
	}
}

/// <summary>
/// Int constants compared with config values.
/// </summary>
public static class Enums
{
	// Values of Item.type.
	public static class ItemType
	{
		// Crates (Standard/Rare Crate) are gacha items.
		public const int Crate = (int)Item.Type.Gacha;
	}
}

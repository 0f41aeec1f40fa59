/// <summary>
/// Index and id tables of the combat scene.
/// </summary>
public static class Data
{
	/// <summary>
	/// Ship class ids as in ShipClass.Class. No class of that table is a fighter, so Fighter takes
	/// the next id.
	/// </summary>
	public enum ShipClass
	{
		Battleship = (int)global::ShipClass.Class.Battleship,
		Corvette = (int)global::ShipClass.Class.Corvette,
		Mecha = (int)global::ShipClass.Class.Mech,
		Fighter = (int)global::ShipClass.Class.BattleCruiser + 1,
	}

	// Indices into Combat2.weaponPanels.
	public enum CharStates { Weapon1, Weapon2, Weapon3 }

	// Indices into a formation's ship list.
	public enum ShipIndex { ShipZero }
}

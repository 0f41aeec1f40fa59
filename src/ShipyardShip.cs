/*
 * Holds a ship with its shipyard icon, ownership and list index. Icon returns the prefab name, or
 * empty when no ship is set.
 */
using UnityEngine;

public class ShipyardShip
{
	public Ship ship;
	public long shipId;
	public GameObject shipIconObject;
	public ShipyardShipIcon shipIcon;
	public bool owned;
	public int shipListIndex;
	
	public ShipyardShip()
	{
	}
	
	public string Icon
	{
		get{return ship == null ? string.Empty : ship.shipPrefab;}
	}
}

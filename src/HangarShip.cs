/*
 * Holds one hangar entry: a ship, an optional skin, ownership and list position. Icon prefers the
 * skin's icon, then the ship's prefab name, else an empty string.
 */
using UnityEngine;

public class HangarShip  {

	public Ship ship;
    public ShipSkin skin;
	public long shipId;
	public GameObject shipIconObject;
	public HangarShipIcon shipIcon;
	public bool owned;
    public int playerShipSortLevel;

    public int shipListIndex;

    public string Icon
    {
        get
        {
            if(skin != null)
            {
                return skin.icon;
            }
            else if(ship != null)
            {
                return ship.shipPrefab;
            }

            return string.Empty;
        }
    }

}//End of HangarShip

/*
 * Plain record linking a player's ship to a skin id and its ShipSkin data.
 */
using UnityEngine;
using SimpleJSON;


public class PlayerShipSkin 
{
	public long id;
	public long userId;
	public long shipId;
	public int skinId;
	
	public ShipSkin skin;
}

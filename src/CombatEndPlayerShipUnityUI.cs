using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One ship row of the battle summary (CombatEndPanelUnityUI's ship lists): hull left, name, ship
/// picture and one thumbnail per crew slot. CombatEndPanelUnityUI fills it and greys it out for a
/// destroyed ship.
/// </summary>
public class CombatEndPlayerShipUnityUI : MonoBehaviour
{
	public Slider hpBar;
	public Text shipName;
	public RawImage sprtShip;
	public RawImage[] sprtCrew;
}

/*
 * Clickable ship tile: each click plays a UI sound, then asks the shipyard controller to select
 * the ship at this tile's shipIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShipyardShipIcon : MonoBehaviour, IPointerClickHandler
{
	public int shipIndex;
	public Image shipClassIcon;
	public RawImage shipRawImage;
	public Image highlightImage;
	public Image tickImage;

	public void OnPointerClick(PointerEventData eventData)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		ShipyardController.current.SelectShipByIndex(shipIndex);
	}
}

/*
 * Hangar list entry that, when clicked, plays a sound and tells the equipment controller to select
 * the ship at shipIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HangarShipIcon : MonoBehaviour, IPointerClickHandler{

	public int shipIndex;

    public Image shipClassIcon;
    public RawImage shipRawImage;

    public Image highlightImage;

    public Text levelText;

	public void OnPointerClick(PointerEventData eventData)
	{
        AudioManager.current.play_sfx("UI/sfx_ui_click");

        EquipmentController.current.SelectNextShip(shipIndex);
	}



}//End of HangarShipIcon

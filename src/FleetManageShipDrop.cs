/*
 * Serves as a formation slot that ship icons are dragged onto. Hovering a drag that carries a
 * sprite tints the container with highlightColor, and leaving or dropping restores the color
 * captured in OnEnable. On drop it pairs the dragged FleetManageShipIcon with the one on this
 * slot. It then has CombinedExploreFleetManagement.current place the dragged ship here, first
 * moving or unequipping any ship already in the slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FleetManageShipDrop : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{	
	public Image containerImage;
	public Image receivingImage;
	/// <summary>
	/// Captured in OnEnable, so every restore returns the container to the color it had when the
	/// slot was last enabled.
	/// </summary>
	private Color normalColor;
	public Color highlightColor = Color.yellow;

	public void OnEnable ()
	{
		if (containerImage != null) {
			normalColor = containerImage.color;
		}
	}
	
	#region IDropHandler implementation
	
	public void OnDrop (PointerEventData data)
	{
		containerImage.color = normalColor;

		GameObject dropped = data.pointerDrag;
			
		if (receivingImage == null) {
			return;
		}

		FleetManageShipIcon draglink = dropped.GetComponent<FleetManageShipIcon> ();
		FleetManageShipIcon droplink = GetComponent<FleetManageShipIcon> ();

		if (draglink == null)
			return;

		// Only allow special case the pick up the first ship from ship pool
		if(GameState.me.tutorial == 6 && draglink.ship.ship.id == TutorialController.UNLOCK_SHIP1_ID) {
			// only allow to drag and drop to the first slot hold
			if(droplink.row == 1 && droplink.col == 1) {
				// In the tutorial case only the slot at row 1, col 1 accepts the ship, and the
				// dragged icon stops blocking raycasts there; any other slot ignores the drop.
				CanvasGroup _canvasGroup = draglink.GetComponentInChildren<CanvasGroup>();
				if(_canvasGroup != null) {
					_canvasGroup.blocksRaycasts = false;
				}
			}
			else {
				return;
			}
		}

		AudioManager.current.play_sfx("UI/sfx_ui_click3", false);	

		// When the slot is occupied and the dragged ship is equipped, it came from another slot,
		// so the occupant moves into that slot (formationSlotHolderlink); a ship from the pool
		// instead sends the occupant back unequipped, and the dragged ship is then placed here.
		if (droplink.isEquipped) {
			if (draglink.isEquipped) {
				CombinedExploreFleetManagement.current.EquipShip (droplink.shiplink, draglink.formationSlotHolderlink, true);
			} else {
				CombinedExploreFleetManagement.current.UnequipShip (droplink.shiplink);
			}

			CombinedExploreFleetManagement.current.EquipShip (draglink, droplink, false);
		} else {
			CombinedExploreFleetManagement.current.EquipShip (draglink, droplink, true);
		}
	}

	#endregion
	
	#region IPointerEnterHandler implementation
	
	public void OnPointerEnter (PointerEventData data)
	{
		if (containerImage == null)
			return;

		Sprite dropSprite = GetDropSprite (data);
		if (dropSprite == null)
			return;

		containerImage.color = highlightColor;
	}
	
	#endregion
	
	#region IPointerExitHandler implementation
	
	public void OnPointerExit (PointerEventData data)
	{
		if (containerImage == null)
			return;

		containerImage.color = normalColor;
	}
	
	#endregion 
	
	private Sprite GetDropSprite (PointerEventData data)
	{
		var originalObj = data.pointerDrag;
		if (originalObj == null)
			return null;
		
		var srcImage = originalObj.GetComponent<Image> ();
		if (srcImage == null)
			return null;
		
		return srcImage.sprite;
	}
	
}

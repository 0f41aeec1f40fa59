/*
 * Inventory entry tile that forwards clicks to the powerup controller only while canClick is set.
 * A long press opens details for inventoryId, but only when an equipment controller exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PowerupInventoryItemIcon : MonoBehaviour, IPointerClickHandler
{
	public long inventoryId;
	public bool selected = false;
	public bool canClick = false;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (canClick) {
			PowerupController.current.InventoryItemClick(this);
		}
	}

	public void ShowItemDetailsButtonLongPress()
	{
		if (EquipmentController.current == null) return;
		DetailsController.ShowInventoryDetails(inventoryId, null);
	}
}

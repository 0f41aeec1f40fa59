/*
 * Click target that asks the powerup controller to remove its linked ingredient icon, and does
 * nothing when no icon is linked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectPowerupIngredientsClick : MonoBehaviour, IPointerClickHandler {
	public PowerupInventoryItemIcon item;
	
	public void OnPointerClick(PointerEventData eventData)
	{
		Debug.Log("Unselect click");
		if(item != null)
		{
			Debug.Log("Unselect click item not null");
			PowerupController.current.RemoveIngredient(item);
		}
	}
}

/*
 * Sort button for one of two item lists: on click it clears the chosen controller's list, sorts by
 * sortType, then rebuilds the icons; any other controller value only plays the click sound.
 */
using UnityEngine;

public class SortButton : MonoBehaviour {
	public ItemSort.Type sortType;
	public ItemSort.Controller sortController;

	public void OnClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		switch (sortController) {
		case ItemSort.Controller.ShipyardInventory:
			EquipmentController.current.ResetSlots();
			EquipmentController.current.SortInventory(sortType);
			EquipmentController.current.GenerateInventoryIcons(false);
			break;
		case ItemSort.Controller.Powerup:
			PowerupController.current.ResetInventory();
			PowerupController.current.SortInventory(sortType);
			PowerupController.current.GenerateInventoryIcons(false);
			break;
		}
	}
}

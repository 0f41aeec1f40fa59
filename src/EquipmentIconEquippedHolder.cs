/*
 * Marks an equipped-slot button; a click plays a sound and opens the inventory panel for this
 * slot's item type and order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EquipmentIconEquippedHolder : MonoBehaviour, IPointerClickHandler{

    public int itemOrder;
    public EquipmentNewGUIIcon itemHolderIcon;
    public GameObject itemTypeIconObject;
    public Item.Type itemType;

    public void OnPointerClick(PointerEventData eventData)
    {

        AudioManager.current.play_sfx("UI/sfx_ui_click");

        // Open Inventory

        if(EquipmentController.current != null)
        {
            // The item type enum is passed as its int value.
            EquipmentController.current.ShowInventoryPanel((int)itemType, itemOrder);    
        }   

    }
}

/*
 * Wraps one inventory record for the equipment screen, tracking whether it sits on the ship and
 * which equipped slot displays it. Init copies fields from the record and, for ship-equipped
 * items, maps item type and order to a flat slot index. UnequipItem and UpdateEquippedSlotIcon use
 * that index into the controller's equipContainers to hide or show that slot's image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EquipmentItem{

	public PlayerInventory inventory;
    
    public int holderId;    // useful to determine the slot where the item is placed
    public bool isEquipped; // Checks if the item is equipped or not
    public bool isSelected; // Checks if the item is selected or not

    public long shipId;

	public int itemOrder;

	public EquipmentNewGUIIcon iconNew;

    public EquipmentItem Init(PlayerInventory inventory)
	{
		
        this.inventory = inventory;

        shipId = inventory.shipId;
        // This is copied before the zero-order correction below, so an equipped item stored with
        // order 0 keeps itemOrder 0 here while its slot is computed from order 1.
        itemOrder = inventory.itemOrder;        

		this.isSelected = false;

		if(inventory.status == (int)PlayerInventory.EquipStatus.Ship)
		{
			this.isEquipped = true;

            if(inventory.itemOrder == 0)
            {
                inventory.itemOrder = 1;
            }

			// The slot index is the order minus one plus a per-type offset: weapon order 2 gives
			// 1, armor order 1 gives 3, crew order 2 gives 7, and unknown types get -1.
			switch(inventory.itemType)
			{
                case (int)Item.Type.Weapon:
                    holderId = inventory.itemOrder - 1;
                break;
                case (int)Item.Type.Armor:
                    holderId = (inventory.itemOrder - 1) + 3;
                break;
                case (int)Item.Type.Shield:
                    holderId = (inventory.itemOrder - 1) + 4;
                break;
                case (int)Item.Type.Engine:
                    holderId = (inventory.itemOrder - 1) + 5;
                break;
                case (int)Item.Type.Crew:
                    holderId = (inventory.itemOrder - 1) + 6;
                break;
                default:
                    holderId = -1;
                break;
			}
			UpdateEquippedSlotIcon();
		}
		else
		{
			this.isEquipped = false;
		}

		return this;		        

	}// End of Init    


    // Remove the equipment

    public bool UnequipItem()
	{

        if(!isEquipped)
        {
            return false;
        }

        RawImage itemHolder = EquipmentController.current.equipContainers[holderId].GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.sprt;

        if(itemHolder.enabled)
            itemHolder.enabled = false;

        // The slot data is cleared only after the image is hidden, because the lookup above still
        // needs the old holderId.
        this.isEquipped = false;
        this.holderId = 0;

        this.itemOrder = 0;
        this.shipId = 0;

        EquipmentController.current.equimentsChanged = true;

        EquipmentController.current.SetShipDetails();

        return true;

    }//End of UnequipItem


    //Update the Icon on the equiped slot

    public void UpdateEquippedSlotIcon()
    {
        if(!isEquipped || iconNew == null)
        {
            return;
        }

        RawImage itemHolder = EquipmentController.current.equipContainers[holderId].GetComponent<EquipmentIconEquippedHolder>().itemHolderIcon.sprt;

        if(!itemHolder.enabled)
            itemHolder.enabled = true;        

        iconNew.UpdateIcon();
    }//End of UpdateEquippedSlotIcon

}

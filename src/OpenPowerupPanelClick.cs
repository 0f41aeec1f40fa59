/*
 * Button handler that leaves the equipment screen for an enhancement screen. It hides the
 * inventory panel, the equipment panel and the ship model, records the target inventory id, picks
 * which screen to open after saving, and then saves the equipment.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OpenPowerupPanelClick : MonoBehaviour {

    public PowerupController.EnhanceType enhanceType;
    public PowerupController.EnhanceMode enhanceMode;

    /// <summary>
    /// Stays -1 unless set, and is copied unchanged into selectedPowerupId.
    /// </summary>
    public long inventoryId = -1;

    public void ButtonClick()
    {
        EquipmentController.current.HideInventoryPanel();
        EquipmentController.current.equipmentPanel.SetActive(false);
        EquipmentController.current.selectedPowerupId = inventoryId;

        EquipmentController.current.shipModelHolder.SetActive(false);

        // Ship ignores the mode, while crew and item choose upgrade or evolve by mode. Any other
        // combination leaves saveEquipmentCallBack at its previous value.
        switch(enhanceType)
        {
            case PowerupController.EnhanceType.Ship:
                EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenShipUpgrade;
            break;

            case PowerupController.EnhanceType.Crew:

                switch(enhanceMode)
                {
                    case PowerupController.EnhanceMode.Upgrade:
                        EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenCrewUpgrade;
                    break;

                    case PowerupController.EnhanceMode.Evolve:
                        EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenCrewEvolve;
                    break;
                }

            break;

            case PowerupController.EnhanceType.Item:
                switch(enhanceMode)
                {
                    case PowerupController.EnhanceMode.Upgrade:
                        EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenItemUpgrade;
                    break;

                    case PowerupController.EnhanceMode.Evolve:
                        EquipmentController.current.saveEquipmentCallBack = EquipmentController.SaveEquipmentCallBack.OpenItemEvolve;
                    break;
                }
            break;
        }

        // Runs last, so the callback chosen above is already set when the save happens.
        EquipmentController.current.SaveEquipment();
    }
}

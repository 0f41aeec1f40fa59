/*
 * Asks the player to confirm a slot expansion and, only when they confirm, passes the configured
 * storage type to the shop controller's expand request.
 */
using UnityEngine;

public class ExpandSlotButton : MonoBehaviour {
    public GameObject _panel;
    public StorageController.StorageType storageType;

    public void ButtonClick(){
        MessageControllerNew.ShowMessage("Expand 5 more slots for 50 Unobtainium?", MessageControllerNew.Type.Confirm, new MessageControllerInstance.CallBack(ConfirmExpandCallBack), null);
    }

    public void ConfirmExpandCallBack(){
        UtilityShopController.current.ExpandSlotSubmit(storageType);
    }
}

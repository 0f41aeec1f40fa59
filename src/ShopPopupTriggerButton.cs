/*
 * Opens the shop on the tab for the inspector-set packageType.
 */
using UnityEngine;

public class ShopPopupTriggerButton : MonoBehaviour {
	public UtilityShopPackage.PACKAGE_TYPE packageType;
	
	public void ButtonClick() {
		ShopPopupController.Show(packageType);
	}
}

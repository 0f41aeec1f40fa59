/*
 * Component on the shop canvas that Show drives: it brings the requested tab to the front, shows
 * the premium balance and closes the shop through ShopPopupController.Hide on the close button or
 * Escape. Start sets the translated title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShopPopupInstance : MonoBehaviour {
	public GameObject thisCanvas;
	public GameObject fuelTabPanel;
	public GameObject bountyTabPanel;
	public GameObject creditsTabPanel;
	public GameObject mineralsTabPanel;
	public GameObject gasTabPanel;
	public Text unobtainiumText;
	public Text txtTitle;
	
	// Use this for initialization
	void Start () {
		UpdateUITranslations();
	}

	/// <summary>
	/// SetAsLastSibling draws the chosen panel after its siblings, so it covers the other tab
	/// panels; any type outside the five cases leaves the order unchanged.
	/// </summary>
	public void ShowPackagaTypeTab(UtilityShopPackage.PACKAGE_TYPE packageType) {
		switch (packageType) {
			case UtilityShopPackage.PACKAGE_TYPE.CREDITS:
				creditsTabPanel.transform.SetAsLastSibling();
				break;
			case UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL:
				fuelTabPanel.transform.SetAsLastSibling();
				break;
			case UtilityShopPackage.PACKAGE_TYPE.PVP_FUEL:
				bountyTabPanel.transform.SetAsLastSibling();
				break;
			case UtilityShopPackage.PACKAGE_TYPE.MINERAL:
				mineralsTabPanel.transform.SetAsLastSibling();
				break;
			case UtilityShopPackage.PACKAGE_TYPE.GAS:
				gasTabPanel.transform.SetAsLastSibling();
				break;
		}
	}
	
	public void HideButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_menu_back", false);
		ShopPopupController.Hide();
	}
	
	public void BuyButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
	}
	
	public void GetMoreUnobtainiumButtonClick() {
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
	}
	
	/// <summary>
	/// n0 formatting shows a balance of 1500 as "1,500" under an English culture.
	/// </summary>
	public void UpdateUnobtainiumDisplay() {
		unobtainiumText.text = string.Format("{0:n0}", GameState.me.unobtanium);
	}

	void Update() {
		// The activeInHierarchy check keeps Escape from calling Hide again while the shop is
		// closed but this object is still updating.
		if (Input.GetKeyUp (KeyCode.Escape) && thisCanvas.activeInHierarchy) {
			HideButtonClick ();
		}
	}
	
	public void UpdateUITranslations(){
		// A failed lookup only logs a warning, so the shop still opens with the title left as it
		// was.
		try {
			txtTitle.text = LocalizationPackage.Language.Get("SHOP", "ResourceShop");
		}catch(System.Exception ex){
			Debug.LogWarning(ex);
		}
	}

}

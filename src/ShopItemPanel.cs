/*
 * Fills one shop tile from the PACKAGES entry named by packageId and starts the purchase prompt
 * when the tile is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShopItemPanel : MonoBehaviour, IPointerClickHandler {
	public ShopPopupController.PACKAGE_IDS packageId;
	public Text titleText;
	public Text descText;
	public Text costText;
	public GameObject discountBanner;
	public Text discountText;

	// Use this for initialization
	void Start () {
		// The enum name is the dictionary key, so ToString gives the lookup key directly.
		string packageIdString = packageId.ToString();
		// The n0 format adds group separators with no decimals, so an amount of 10000 shows as
		// "10,000" under an English culture.
		titleText.text = string.Format("{0:n0}", ShopPopupController.PACKAGES[packageIdString].amount) + " " + LocalizationPackage.Language.Get(ShopPopupController.PACKAGES[packageIdString].nameTranslationKey, "General");
		descText.text = LocalizationPackage.Language.Get(ShopPopupController.PACKAGES[packageIdString].descriptionTranslationKey, "ResourceShop");
		
		// A bonusAmount of 0 or less hides the banner; 50 shows "50% BONUS!" with the word
		// translated.
		if (ShopPopupController.PACKAGES[packageIdString].bonusAmount <= 0) {
			discountBanner.SetActive(false);
		} else {
			discountBanner.SetActive(true);
			discountText.text = ShopPopupController.PACKAGES[packageIdString].bonusAmount + "% " + LocalizationPackage.Language.Get("BONUS", "General") + "!";
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		ShopPopupController.PromptPurchasePackage(packageId.ToString());
	}
}

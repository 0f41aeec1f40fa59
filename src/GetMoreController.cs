/*
 * Show stores the short resource in resourceType and builds the message from a localized template;
 * GetMoreButtonClick reads that stored value after hiding the panel, so Show must run before the
 * buy button is used.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sortie-map popup shown when fuel runs short: it names the missing resource and its buy button
/// opens the shop on that resource's tab.
/// </summary>
public class GetMoreController : MonoBehaviour {
	public static GetMoreController current;
	public GameObject mainPanel;
	public Text messageText;
	public Constants.RESOURCE_TYPE resourceType;

	void Awake()
	{
		current = this;
		mainPanel.SetActive(false);
	}

	public void Show(Constants.RESOURCE_TYPE type)
	{
		resourceType = type;
		string name;
		// Any type other than PVP_FUEL is worded as plain fuel.
		switch (type)
		{
			case Constants.RESOURCE_TYPE.PVP_FUEL:		name = LocalizationPackage.Language.Get("BOUNTY_FUEL", "General", "Bounty Fuel"); break;
			default:									name = LocalizationPackage.Language.Get("FUEL", "General", "Fuel"); break;
		}
		messageText.text = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General", "You do not have enough {0}"), name) + ".";
		mainPanel.SetActive(true);
		mainPanel.transform.SetAsLastSibling();
	}

	public void Hide()
	{
		mainPanel.SetActive(false);
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_cancel");
		Hide();
	}

	public void GetMoreButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click");
		Hide();
		// Uses the type saved by the last Show; any type but PVP_FUEL opens the explore fuel tab.
		switch (resourceType)
		{
			case Constants.RESOURCE_TYPE.PVP_FUEL:		ShopPopupController.ShowBuyMoreBountyFuel(); break;
			default:									ShopPopupController.ShowBuyMoreExploreFuel(); break;
		}
	}
}

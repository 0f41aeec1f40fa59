/*
 * Runs a modal resource shop on one shared canvas, and the purchase flow behind it. Show loads the
 * canvas once, picks the tab and deactivates every other active canvas, recording them so Hide can
 * reactivate exactly those. A purchase goes from PromptPurchasePackage, which stores the chosen
 * package and asks for confirmation, to PurchasePackage, which posts to a server endpoint picked
 * by package type, to PurchaseUtilityPackageResult, which on success charges the cost and grants
 * the amount locally. All state is static, so there is one shop and one pending package at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UniRx;
using System;

public class ShopPopupController : MonoBehaviour {
	/// <summary>
	/// Set by each Show that reaches the component lookup; the purchase result handler and the
	/// static display refresh go through it.
	/// </summary>
	private static ShopPopupInstance thisInstance;
	/// <summary>
	/// Created on the first Show that passes its checks, then reused and only toggled active.
	/// </summary>
	private static GameObject thisCanvas = null;
	/// <summary>
	/// The canvases Show turned off; Hide reactivates these and no others.
	/// </summary>
	private static List<Canvas> hiddenCanvases = null;
	public static bool didPlayerAttemptPurchaseWithInsufficientCredits; // set by the hangar's "buy more credits" prompt
	public enum PACKAGE_IDS {
		credits_10k,
		credits_25k,
		credits_50k,
		credits_75k,
		credits_200k,
		credits_500k,
		fuel_50,
		fuel_120,
		bounty_3,
		bounty_7,
		mineral_50,
		mineral_500,
		gas_50,
		gas_500
	}
	/// <summary>
	/// Keyed by enum member names, so packageId.ToString() from a panel is a valid key for each
	/// listed entry; credits_25k and credits_50k have no entry here.
	/// </summary>
	public static Dictionary<string, UtilityShopPackage> PACKAGES = new Dictionary<string, UtilityShopPackage> {
		{ PACKAGE_IDS.credits_10k.ToString(), new UtilityShopPackage(PACKAGE_IDS.credits_10k.ToString(), "10,000 Credits", "Credits", 50, 10000, 0, UtilityShopPackage.PACKAGE_TYPE.CREDITS, "CREDITS_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.credits_75k.ToString(), new UtilityShopPackage(PACKAGE_IDS.credits_75k.ToString(), "75,000 Credits", "Credits", 250, 75000, 50, UtilityShopPackage.PACKAGE_TYPE.CREDITS, "CREDITS_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.credits_200k.ToString(), new UtilityShopPackage(PACKAGE_IDS.credits_200k.ToString(), "200,000 Credits", "Credits", 500, 200000, 100, UtilityShopPackage.PACKAGE_TYPE.CREDITS, "CREDITS_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.credits_500k.ToString(), new UtilityShopPackage(PACKAGE_IDS.credits_500k.ToString(), "500,000 Credits", "Credits", 1000, 500000, 150, UtilityShopPackage.PACKAGE_TYPE.CREDITS, "CREDITS_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.fuel_50.ToString(), new UtilityShopPackage(PACKAGE_IDS.fuel_50.ToString(), "50 Fuel", "Fuel", 50, 50, 0, UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL, "GET_FUEL_FOR_SORTIES") },
		{ PACKAGE_IDS.fuel_120.ToString(), new UtilityShopPackage(PACKAGE_IDS.fuel_120.ToString(), "120 Fuel", "Fuel", 100, 120, 20, UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL, "GET_FUEL_FOR_SORTIES") },
		{ PACKAGE_IDS.bounty_3.ToString(), new UtilityShopPackage(PACKAGE_IDS.bounty_3.ToString(), "3 Bounty Contracts", "Bounty Contracts", 50, 3, 0, UtilityShopPackage.PACKAGE_TYPE.PVP_FUEL, "GET_CONTRACTS_FOR_HUNT") },
		{ PACKAGE_IDS.bounty_7.ToString(), new UtilityShopPackage(PACKAGE_IDS.bounty_7.ToString(), "7 Bounty Contracts", "Bounty Contracts", 100, 7, 17, UtilityShopPackage.PACKAGE_TYPE.PVP_FUEL, "GET_CONTRACTS_FOR_HUNT") },
		{ PACKAGE_IDS.mineral_50.ToString(), new UtilityShopPackage(PACKAGE_IDS.mineral_50.ToString(), "50 Minerals", "Mineral", 100, 50, 0, UtilityShopPackage.PACKAGE_TYPE.MINERAL, "MINERAL_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.mineral_500.ToString(), new UtilityShopPackage(PACKAGE_IDS.mineral_500.ToString(), "500 Minerals", "Mineral", 750, 500, 33, UtilityShopPackage.PACKAGE_TYPE.MINERAL, "MINERAL_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.gas_50.ToString(), new UtilityShopPackage(PACKAGE_IDS.gas_50.ToString(), "50 Gas", "Gas", 100, 50, 0, UtilityShopPackage.PACKAGE_TYPE.GAS, "GAS_FOR_NEW_SHIPS") },
		{ PACKAGE_IDS.gas_500.ToString(), new UtilityShopPackage(PACKAGE_IDS.gas_500.ToString(), "500 Gas", "Gas", 750, 500, 33, UtilityShopPackage.PACKAGE_TYPE.GAS, "GAS_FOR_NEW_SHIPS") }
	};
	
	/// <summary>
	/// False until a Show has created the canvas, because the reference stays null before then.
	/// </summary>
	public static bool isActive {
		get {
			if(thisCanvas == null){
				return false;
			}
			return thisCanvas.activeInHierarchy;
		}
	}
	
	public static void Show(UtilityShopPackage.PACKAGE_TYPE packageType = UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL) {
		
		//Check whether there is at least one other visible canvas
		bool otherCanvasDetected = false;
		// Fetched once and reused for the hiding pass below. A canvas created later in this call
		// is not in the array, and the name check skips an existing shop canvas. Calling Show
		// while the shop is open and every other canvas is still hidden finds nothing active, so
		// it returns early and the recorded list is kept.
		Canvas[] allCanvases = FindObjectsOfType<Canvas>();
		foreach(var allCanvas in allCanvases){
			if(allCanvas.name == "ShopPopupCanvas"){
				continue;
			}
			if(allCanvas.gameObject.activeInHierarchy){
				otherCanvasDetected = true;
				break;
			}
		}
		if(!otherCanvasDetected){
			Debug.Log("No other active canvas detected. Ignoring show buypopup.");
			return;
		}
		
		// Make sure there's an event system.
		EventSystem[] eventSystems = FindObjectsOfType<EventSystem>();
		// With no event system, one is built with standalone and touch input modules and the call
		// ends without opening the shop, so the popup only appears on a later Show.
		if(eventSystems.Length <= 0){
			Debug.Log("No event system detected.");
			GameObject eventSystem = new GameObject();
			eventSystem.AddComponent<EventSystem>();
			eventSystem.AddComponent<StandaloneInputModule>();
			eventSystem.AddComponent<TouchInputModule>();
			eventSystem.name = "EventSystem";
			return;
		}
		
		//Create and setup shop popup
		if(!thisCanvas){
			thisCanvas = Instantiate(Resources.Load("GUI/Panels/ShopPopupCanvas")) as GameObject;
			thisCanvas.transform.SetParent(null, false); //Workaround: Instantiated canvases are not visible in 2dtoolkit scenes. Make the canvas scene root object.
			thisCanvas.name = "ShopPopupCanvas";
		}
		// Reactivates a canvas that an earlier Hide turned off.
		thisCanvas.SetActive(true);
		
		thisInstance = thisCanvas.GetComponent<ShopPopupInstance>();
		if(!thisInstance){
			Debug.Log("Error with panel instance.");
			return;
		}
		
		// The balance text is refreshed on every open because the balance can change while the
		// shop is closed.
		thisInstance.UpdateUnobtainiumDisplay();
		thisInstance.ShowPackagaTypeTab(packageType);
		
		//Disable other canvases in the scene that are enabled
		hiddenCanvases = new List<Canvas>();
		foreach(var allCanvas in allCanvases){
			if(allCanvas.name == "ShopPopupCanvas"){
				continue;
			}
			if(allCanvas.gameObject.activeInHierarchy){
				allCanvas.gameObject.SetActive(false);
				hiddenCanvases.Add(allCanvas);
			}
		}
	}
	
	/// <summary>
	/// Restores the hidden canvases, then turns off the shop canvas; with no stored list it returns
	/// before either step and leaves the shop canvas as it is.
	/// </summary>
	public static void Hide() {
		//If we somehow did not create the shop canvas, then do not bother to hide it
		if(!thisCanvas){
			return;
		}
		
		//If we have not stored hidden canvases, do not restore any
		if(hiddenCanvases == null){
			return;
		}
		
		//Reactivate disabled canvases
		foreach (var canvas in hiddenCanvases) {
			// Unity's null check also catches canvases destroyed while the shop was open.
			if(!canvas){
				continue;
			}
			canvas.gameObject.SetActive(true);
		}
		
		//Disable shop canvas
		thisCanvas.SetActive(false);
	}
	
	#region Payment function
	
	/// <summary>
	/// The package from the latest prompt; PurchasePackage and the result handler both read it,
	/// since the confirmation callback takes no arguments.
	/// </summary>
	static UtilityShopPackage selectedPackage;
	
	/// <summary>
	/// Validates the id, remembers the package, then asks either to buy more premium currency or to
	/// confirm; nothing is charged here. Ids missing from PACKAGES get the error message and leave
	/// selectedPackage unchanged.
	/// </summary>
	public static void PromptPurchasePackage(string packageId) {
		//First show a message indicating the package is being currently purchased
		if(!PACKAGES.ContainsKey(packageId)){
			MessageControllerNew.ShowMessage("Error: Invalid package. Please contact support.", MessageControllerNew.Type.Close, null, null);
			return;
		}
		selectedPackage = PACKAGES[packageId];
		
		// When the cost exceeds the balance, Yes opens IAPManager.Show instead of continuing the
		// purchase.
		if(selectedPackage.cost > GameState.me.unobtanium){
			string messageString;
			messageString = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ". " + LocalizationPackage.Language.Get("BUY_MORE_NOW", "General")+"?";
			MessageControllerNew.ShowMessage(messageString, MessageControllerNew.Type.YesNo, IAPManager.Show, null);
		}else{
			MessageControllerNew.ShowMessage("Purchase "+selectedPackage.name + " with " + selectedPackage.cost + " Unobtainium?", MessageControllerNew.Type.YesNo, ShopPopupController.PurchasePackage, null);
		}
	}
	
	public static void PurchasePackage() {
		if(selectedPackage == null){
			return;
		}
		
		// Checked again because the balance can change between the prompt and the Yes click.
		if(selectedPackage.cost > GameState.me.unobtanium){
			//Not purchase since the player does not have enough unobt
			string messageString;
			messageString = string.Format(LocalizationPackage.Language.Get("YOU_DO_NOT_HAVE_ENOUGH_X", "General"), LocalizationPackage.Language.Get("UNOBTAINIUM", "General")) + ".";
			MessageControllerNew.ShowMessage( messageString, MessageControllerNew.Type.Close, null, null);
		}else{
			//Send to server for verification, then actually add item
			WWWForm form = new WWWForm ();
			form.AddField ("token", GameState.token);
			form.AddField ("id", selectedPackage.id);
			// The endpoint depends only on packageType; a type outside the five listed shows an
			// error and sends no request.
			string url = string.Empty;
			switch (selectedPackage.packageType) {
				case UtilityShopPackage.PACKAGE_TYPE.CREDITS:
					url = "buycredits";
					break;
				case UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL:
					url = "buyfuel";
					break;
				case UtilityShopPackage.PACKAGE_TYPE.PVP_FUEL:
					url = "buybounty";
					break;
				case UtilityShopPackage.PACKAGE_TYPE.MINERAL:
					url = "buyminerals";
					break;
				case UtilityShopPackage.PACKAGE_TYPE.GAS:
					url = "buygas";
					break;
				default:
					MessageControllerNew.ShowMessage("Error: Unknown package type.", MessageControllerNew.Type.Close, null, null);
					return;
			}
			
			// NoClose keeps the message up while the request runs; the result handler shows the
			// next message.
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose, null, null);
			// The response text goes to the result handler, and any error goes to
			// BgServer.ErrorResponse with no local change.
			BgServer.CreatePost(url, form).Subscribe(
				x => { PurchaseUtilityPackageResult (x); },
				ex => { BgServer.ErrorResponse(ex, "Error buying credits"); }
			);
		}
	}

	/// <summary>
	/// Only a reply whose Status field reads "1" changes local state: the cost comes off the
	/// balance, the balance displays refresh, and the package amount is added to the matching
	/// resource with its panels refreshed.
	/// </summary>
	private static void PurchaseUtilityPackageResult (string result) {
		MonoBehaviour.print ("Purchase result: " + result);
		JSONObject statusResult = new JSONObject (result);
		
		// HasField is tested first, so a reply without Status falls through without touching
		// state.
		if (statusResult.HasField ("Status") && statusResult.GetField ("Status").ToString () == "1") {
			MessageControllerNew.ShowMessage(LocalizationPackage.Language.Get("TRANSACTION_COMPLETED", "General"), MessageControllerNew.Type.Close, null, null);
			// Charged only here, after server success, so a rejected or failed request leaves the
			// local balance as it was.
			GameState.me.unobtanium -= selectedPackage.cost;
			thisInstance.UpdateUnobtainiumDisplay();
			
			if(ResourcesPanel.current){
				ResourcesPanel.current.UpdatePremiumCurrencyDisplay();
			}
			if(EquipmentController.current){
				ResourcesPanel.current.UpdatePremiumCurrencyDisplay( GameState.me.unobtanium);
			}
			
			// Every case grants the same selectedPackage.amount to a different resource; fuel and
			// bounty contracts go through GameState methods instead of direct addition.
			switch (selectedPackage.packageType) {
			case UtilityShopPackage.PACKAGE_TYPE.CREDITS:
				GameState.me.credits += selectedPackage.amount;
				if(ResourcesPanel.current){
					ResourcesPanel.current.UpdateIngameCurrencyDisplay();
				}
				if(EquipmentController.current){
					ResourcesPanel.current.UpdateIngameCurrencyDisplay( GameState.me.credits);
				}
				break;
			case UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL:
				GameState.me.AddExploreEnergy (selectedPackage.amount);
				if (MainMenuController.current) {
					MainMenuController.current.UpdateSidePanels ();
				}
				if (CombinedExploreController.current) {
					CombinedExploreController.current.UpdateFuelPanels ();
				}
				break;
			case UtilityShopPackage.PACKAGE_TYPE.PVP_FUEL:
				GameState.me.AddPVPEnergy (selectedPackage.amount);
				if (MainMenuController.current) {
					MainMenuController.current.UpdateSidePanels ();
				}
				if (CombinedExploreController.current) {
					CombinedExploreController.current.UpdateFuelPanels ();
				}
				break;
			case UtilityShopPackage.PACKAGE_TYPE.MINERAL:
				GameState.me.mineral += selectedPackage.amount;
				if(ResourcesPanel.current){
					ResourcesPanel.current.UpdateMineralDisplay();
				}
				if(EquipmentController.current){
					ResourcesPanel.current.UpdateMineralDisplay( GameState.me.mineral);
				}
				break;
			case UtilityShopPackage.PACKAGE_TYPE.GAS:
				GameState.me.gas += selectedPackage.amount;
				if(ResourcesPanel.current){
					ResourcesPanel.current.UpdateGasDisplay();
				}
				if(EquipmentController.current){
					ResourcesPanel.current.UpdateGasDisplay( GameState.me.gas);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// The ShowBuyMore helpers close the current message, then open the shop on the matching tab;
	/// they take no arguments, like the other callbacks passed to MessageControllerNew.ShowMessage.
	/// </summary>
	public static void ShowBuyMoreMineral() {
		MessageControllerNew.Hide();
		Show(UtilityShopPackage.PACKAGE_TYPE.MINERAL);
	}
	public static void ShowBuyMoreGas() {
		MessageControllerNew.Hide();
		Show(UtilityShopPackage.PACKAGE_TYPE.GAS);
	}
	public static void ShowBuyMoreCredits() {
		MessageControllerNew.Hide();
		Show(UtilityShopPackage.PACKAGE_TYPE.CREDITS);
	}
	public static void ShowBuyMoreExploreFuel() {
		MessageControllerNew.Hide();
		Show(UtilityShopPackage.PACKAGE_TYPE.EXPLORE_FUEL);
	}
	public static void ShowBuyMoreBountyFuel() {
		MessageControllerNew.Hide();
		Show(UtilityShopPackage.PACKAGE_TYPE.PVP_FUEL);
	}
	#endregion Payment functions
	/// <summary>
	/// Does nothing until a Show has found the instance.
	/// </summary>
	public static void UpdateUnobtainiumDisplay () {
		if(thisInstance != null){
			thisInstance.UpdateUnobtainiumDisplay();
		}
	}
}

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using LocalizationPackage;

/// <summary>
/// On the root of prefab GUI/Panels/IAPManagerInstance: sells premium currency packs through Unity
/// IAP. The store is set up when the panel is created, so purchases left pending are delivered
/// even if it is never shown. A paid pack is credited to the player at once, as the portal's
/// purchase callback does (ClickCalbeviaLink.UpdateResourceDisplay); the game server has no call
/// for it.
/// </summary>
public class IAPManagerInstance : MonoBehaviour, IStoreListener {
	/// <summary>
	/// Store product id and the unobtainium it buys.
	/// </summary>
	public static Dictionary<string, int> PRODUCTS = new Dictionary<string, int> {
		{ "unobtainium_100", 100 },
		{ "unobtainium_550", 550 },
		{ "unobtainium_1200", 1200 },
		{ "unobtainium_2500", 2500 },
	};

	public Text unobtainiumText;
	public Text statusText;
	/// <summary>
	/// One line per pack: the unobtainium it buys and the store's price.
	/// </summary>
	public Text packsText;

	private IStoreController storeController;

	public bool isInitialized {
		get { return storeController != null; }
	}

	void Awake()
	{
		InitializePurchasing();
	}

	private void InitializePurchasing()
	{
		if (isInitialized) return;
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string productId in PRODUCTS.Keys)
		{
			builder.AddProduct(productId, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// Called by IAPManager.Show once the panel is active. A store that failed to start is tried
	/// again.
	/// </summary>
	public void Show()
	{
		InitializePurchasing();
		UpdateUnobtainiumDisplay();
		List<string> packs = new List<string>();
		foreach (KeyValuePair<string, int> pack in PRODUCTS)
		{
			Product product = isInitialized ? storeController.products.WithID(pack.Key) : null;
			packs.Add(string.Format("{0:n0} {1} {2}", pack.Value, Language.Get("UNOBTAINIUM", "General"), product != null ? product.metadata.localizedPriceString : string.Empty));
		}
		packsText.text = string.Join("\n", packs.ToArray());
		statusText.text = isInitialized ? string.Empty : Language.Get("STORE_UNAVAILABLE", "General", "The store is not available.");
	}

	public void HideButtonClick()
	{
		AudioManager.current.play_sfx("UI/sfx_ui_menu_back", false);
		IAPManager.Hide();
	}

	public void BuyConsumable(string productId)
	{
		AudioManager.current.play_sfx("UI/sfx_ui_click", false);
		Product product = isInitialized ? storeController.products.WithID(productId) : null;
		if (product == null || !product.availableToPurchase)
		{
			MessageControllerNew.ShowMessage(Language.Get("STORE_UNAVAILABLE", "General", "The store is not available."), MessageControllerNew.Type.Close);
			return;
		}
		// The NoClose dialog stays up until the store answers with ProcessPurchase or OnPurchaseFailed.
		MessageControllerNew.ShowMessage(Language.Get("PROCESSING", "General") + "...", MessageControllerNew.Type.NoClose);
		storeController.InitiatePurchase(product);
	}

	private void UpdateUnobtainiumDisplay()
	{
		if (GameState.me != null)
		{
			unobtainiumText.text = string.Format("{0:n0}", GameState.me.unobtanium);
		}
	}

	#region IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogWarning("IAP initialization failed: " + error);
	}

	/// <summary>
	/// A paid pack adds to both the balance and the purchased total. Before the player is loaded it
	/// stays pending, so the store delivers it again.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		string productId = e.purchasedProduct.definition.id;
		int amount;
		if (!PRODUCTS.TryGetValue(productId, out amount))
		{
			Debug.LogWarning("IAP: unknown product " + productId);
			return PurchaseProcessingResult.Complete;
		}
		if (GameState.me == null)
		{
			return PurchaseProcessingResult.Pending;
		}

		GameState.me.unobtanium += amount;
		GameState.me.currencyPremiumPurchased += amount;

		if (ResourcesPanel.current != null)
		{
			ResourcesPanel.current.UpdatePremiumCurrencyDisplay();
		}
		ShopPopupController.UpdateUnobtainiumDisplay();
		UpdateUnobtainiumDisplay();
		MessageControllerNew.ShowMessage(Language.Get("TRANSACTION_COMPLETED", "General"), MessageControllerNew.Type.Close);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		MessageControllerNew.ShowMessage(Language.Get("PURCHASE_FAILED", "General", "Purchase failed") + ": " + reason, MessageControllerNew.Type.Close);
	}
	#endregion
}

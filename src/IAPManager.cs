/*
 * Keeps one lazily created purchase panel in static state that every static call shares. Show
 * builds the panel on first use, activates it and lets its component show itself. Hide only
 * deactivates it, so later Show calls reuse the same object. Purchase forwards a product id to the
 * cached component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;


public class IAPManager : MonoBehaviour{
	static IAPManagerInstance thisInstance;
	static GameObject thisCanvas;

	public static bool isActive{
		get {
			if(thisCanvas==null){ return false; }
			return thisCanvas.activeInHierarchy; 
		}
	}
	
	static void Init(){
		// Returns early when the panel already exists and is visible, so the cached component is
		// kept as is.
		if(thisCanvas && thisCanvas.activeInHierarchy){ return; }
		if(thisCanvas==null){
			thisCanvas = Instantiate(Resources.Load("GUI/Panels/IAPManagerInstance")) as GameObject;
			thisCanvas.transform.SetParent(null, false);
            thisCanvas.name = "IAPManagerInstance";
			// The panel is created inactive, and Show decides when it appears.
			thisCanvas.SetActive(false);
		}
		
		thisInstance=thisCanvas.GetComponent<IAPManagerInstance>();		
		if(!thisInstance){
			Debug.Log("Error with panel instance."); return;		
		}


	}
	
	public static void Show(){
		Init();
		thisCanvas.SetActive(true);
		thisInstance.Show();
	}


	public static void Purchase(string productId){
		thisInstance.BuyConsumable(productId);
	}
	public static void Hide(){
		if(!thisCanvas){ return; }
		thisCanvas.SetActive(false);
	}


    public static void ProcessIncompletePurchases(){
        Init();
    }
                


    

	static void OnProcessTransactionDone(){
		if(ResourcesPanel.current!=null){
			ResourcesPanel.current.UpdatePremiumCurrencyDisplay();
		}
	}
}

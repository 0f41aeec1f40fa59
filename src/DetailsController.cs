/*
 * Static front for one shared item-details canvas, instantiated from Resources on first use and
 * only reactivated afterwards. While it is open, other active canvases are hidden and remembered
 * in hiddenCanvases; Hide reactivates them through ShowOtherUI before turning the details canvas
 * off. The Show methods call Init when the canvas is not active, then forward to
 * DetailsControllerInstance.
 */
using UnityEngine;
using System.Collections.Generic;

public class DetailsController : MonoBehaviour {

	private const string GAMEOBJECT_NAME = "ItemDetailsCanvas";
	private static GameObject thisCanvas;
	private static DetailsControllerInstance thisInstance;
	private static List<Canvas> hiddenCanvases;

	public static bool isActive {
		get {
			if (thisCanvas == null) {
				return false;
			}
			return thisCanvas.activeInHierarchy;
		}
	}

	/// <summary>
	/// Returns false when the canvas is already open or the prefab lacks a
	/// DetailsControllerInstance, and the Show methods then skip showing.
	/// </summary>
	public static bool Init(bool deactivateOtherUI = true) {
		if (thisCanvas && thisCanvas.activeInHierarchy) {
			Debug.Log("Warning: " + GAMEOBJECT_NAME + " already active panel. New calls ignored.");
			return false;
		}

		if (!thisCanvas) {
			thisCanvas = Instantiate(Resources.Load ("GUI/Panels/" + GAMEOBJECT_NAME)) as GameObject;
			thisCanvas.transform.SetParent(null, false);
			// The name is set explicitly because HideOtherUI recognizes the details canvas by this
			// name and must not hide it.
			thisCanvas.name = GAMEOBJECT_NAME;
		} else {
			thisCanvas.SetActive(true);
		}

		thisInstance = thisCanvas.GetComponent<DetailsControllerInstance>();
		if (!thisInstance) {
			Debug.Log("Error with panel instance.");
			return false;
		}
		HideOtherUI (deactivateOtherUI);
		return true;
	}

	public static void HideOtherUI(bool deactivateOtherUI = true) {
		Canvas[] canvasList = FindObjectsOfType<Canvas> ();
		// The list is recreated on every call, so canvases hidden by an earlier call and not yet
		// restored are dropped from it.
		hiddenCanvases = new List<Canvas> ();

		foreach (Canvas canvas in canvasList) {
			if (canvas.name == GAMEOBJECT_NAME) {
				continue;
			}
			if (canvas.gameObject.activeInHierarchy) {
				if (deactivateOtherUI) {
					canvas.gameObject.SetActive (false);
					hiddenCanvases.Add (canvas);
				}
			}
		}
	}

	public static void ShowDetails(string title, string details, string texture_path = "", Utils.TextureType type = Utils.TextureType.Equipment, bool showSellButton = false, long inventoryId = -1, SellCallBack sellCallBack = null) {
		if (!thisCanvas || !thisCanvas.activeInHierarchy) {
			if (!Init())
				return;
		}

		thisInstance.ShowDetails (title, details, texture_path, type, showSellButton, inventoryId, sellCallBack);
	}

	public static void ShowInventoryDetails(long inventoryId, SellCallBack sellCallBack = null) {
		if (!thisCanvas || !thisCanvas.activeInHierarchy) {
			if (!Init())
				return;
		}

		thisInstance.ShowInventoryDetails(inventoryId, sellCallBack);
	}

	public static void ShowItemDetails(Item item) {
		if (!thisCanvas || !thisCanvas.activeInHierarchy) {
			if (!Init())
				return;
		}

		thisInstance.ShowGenericItemDetails (item);
	}

	private static void ResetOtherUIList() {
		hiddenCanvases = new List<Canvas> ();    // hiddenCanvases List를 빈 리스트로 다시 만든다.
	}

	public static void ShowOtherUI() {    // 감춘 UI 목록(hiddenCanvases)을 화면에 보여준다.
		if (hiddenCanvases == null) {
			return;
		}
		foreach (Canvas canvas in hiddenCanvases) {
			// An entry compares equal to null if that canvas was destroyed after it was hidden.
			if (canvas != null) {
				canvas.gameObject.SetActive(true);
			}
		}
		ResetOtherUIList ();    // hiddenCanvases List를 빈 리스트로 다시 만든다.
	}

	public static void Hide() {
		if (thisCanvas == null) {
			return;
		}
		ShowOtherUI ();
		thisCanvas.SetActive (false);
	}
}

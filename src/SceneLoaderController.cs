/* SceneLoader Controller
 * Manages flow for scene loading with progress updates
 * 
 * ex.
 * SceneLoaderController.CallSceneLoader("AssetsTest_01", "MyScriptName");
 * Calling the sceneloader:
    * loads prefab
    * sets callee (for logging)
    * hides other queued Canvases
    * resets queued assets
 * yields panel fade out
 * LoadScene
 * 
 * ShowLoaderProgress(float progress);
 * progress bar will show progress for current scene initialization. Scenes should call ShowLoaderProgress 
 * with values between (0.0 - 1.0f).
 * 
 * HideLoaderProgress();
 * If scene has loading screen. Once scene is loaded call SceneLoaderController.HideLoaderProgress to tell GUI to hide frame
 */

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Static entry point for one shared loader canvas; all calls go through the single
/// SceneLoaderInstance it holds.
/// </summary>
public class SceneLoaderController : MonoBehaviour {
	private const string GAMEOBJECT_NAME = "SceneLoaderCanvas";
    private static GameObject thisCanvas = null;
    private static SceneLoaderInstance thisInstance = null;
	private static List<Canvas> hiddenCanvases;

    /// <summary>
    /// Returns false while the loader is already showing, so a second scene load during one in
    /// progress is dropped.
    /// </summary>
    public static bool Init(bool deactivateOtherUI = true) {
        Debug.Log("Sceneloader: init");
		//If inactive, fresh load, else active canvas, a blocking panel covering all other Canvases.
		if (thisCanvas && thisCanvas.activeInHierarchy) {
            Debug.Log("Warning: Scene Loading already active panel. New scene load calls ignored.");
            return false;
        } 
		//For new instantiation, create, parent, and name canvas prefab panel.
        else if (!thisCanvas) {
    		thisCanvas = Instantiate(Resources.Load("GUI/Panels/SceneLoaderCanvas")) as GameObject;
			// Parenting to null keeps the canvas at scene root, so hiding other canvases never
			// hides the loader.
			thisCanvas.transform.SetParent(null, false);
			thisCanvas.name = GAMEOBJECT_NAME;
        }
		//Finally, deactivate other Canvases to clear space. Other scene side code called after to load with progress.
        else {
            thisCanvas.SetActive(true);
        }
        // The prefab must carry a SceneLoaderInstance; tips.json is only parsed while its
        // tipsJSONClass is still null.
        thisInstance = thisCanvas.GetComponent<SceneLoaderInstance>();
        thisInstance.Init();
        if (!thisInstance) {
            Debug.Log("Error with panel instance.");
            return false;
        }
       
		HideOtherUI(deactivateOtherUI);
        return true;
    }

	public static void HideOtherUI(bool deactivateOtherUI = true) {
		//Hide existing canvases.
		Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();
		// Replaced on every call, so ShowOtherUI restores only what the latest call hid; with
		// deactivateOtherUI false the list stays empty.
		hiddenCanvases = new List<Canvas>();		//clear
		for (var i = 0; i < canvases.Length; i++) {
			Canvas canvas = canvases [i];
			// Matched by the name Init gives the instantiated prefab.
			if (canvas.name == GAMEOBJECT_NAME) {													//skip: don't deactivate the Scene Loader itself
				continue;
			}
			else if (canvas.gameObject.activeInHierarchy) {
				if (deactivateOtherUI) {
					canvas.gameObject.SetActive (false);											//deactivate
					hiddenCanvases.Add (canvas);													//store
				}
			}
		}
	}

    public static void CallSceneLoader(string scene, string callee = "", bool playFadeOut = true) {
        Debug.Log("Scene callee: " + callee);
        
        // Init runs only when the loader is missing or hidden; an active loader is reused without
        // hiding canvases again.
        if (!thisCanvas || !thisCanvas.activeInHierarchy) {
			bool initSuccess = Init();
			if (!initSuccess) {
				return;
			}
        }

        // Queued icon texture downloads are reset before switching scenes.
        Utils.ResetIconTextureDownloadingQueue();
        // Clears the previous tip so old text is not shown while the new one loads.
        thisInstance.tipsText.text = string.Empty;

        // LoadScene is called inside this coroutine once a tip has been set.
        thisInstance.StartCoroutine(thisInstance.SceneLoaderFadeOut(scene, playFadeOut));
    }

    public static void ShowLoaderProgress(float progress, bool changeTips = false) {
        if (thisInstance) {
            thisInstance.ShowLoaderProgress(progress, changeTips);
        }
    }

    public static void ShowOtherUI() {
		// Entries can be destroyed by a scene change; destroyed Unity objects compare equal to
		// null and are skipped.
		foreach (Canvas canvas in hiddenCanvases) {
			if (canvas == null || canvas.gameObject == null) {
				continue;
			}
			canvas.gameObject.SetActive (true);
		}
	}

    public static void HideLoaderProgress() {
        if (thisInstance) {
            thisInstance.HideLoaderProgress();
        }

		// Other UI comes back before the loader hides, the reverse of Init's order.
		ShowOtherUI();
		thisCanvas.SetActive(false);
    }
}

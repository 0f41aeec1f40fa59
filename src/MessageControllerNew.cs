using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static entry point for the message canvas. It loads the prefab once, keeps it for reuse, and
/// hides other canvases while a dialog is up.
/// </summary>
public class MessageControllerNew : MonoBehaviour
{

    /// <summary>
    /// The numbers start at 1, so a default (0) value matches none of the message types.
    /// </summary>
    public enum Type
    {
        Close = 1,
        NoClose = 2,
        Confirm = 3,
        AutoClose = 4,
        Error = 5,
        Download = 6,
        YesNo = 7,
        Normal = 8
    }

    public static bool isActive
    {
        get
        {
            if (thisCanvas == null)
                return false;

            return thisCanvas.activeInHierarchy;
        }
    }

    private const string GAMEOBJECT_NAME = "MessageCanvas";
    private static GameObject thisCanvas;

    public static MessageControllerInstance thisInstance;
    private static List<Canvas> hiddenCanvases;


    /**
	 * Initialize the controller. Load the prefab, register necessary events
	 */
    public static bool Init(bool deactivateOtherUI = true)
    {
        // check for existing EventSystem, instantiate if not there
        UnityEngine.EventSystems.EventSystem[] esArray = FindObjectsOfType(typeof(UnityEngine.EventSystems.EventSystem)) as UnityEngine.EventSystems.EventSystem[];
        // Without an EventSystem in the scene the dialog buttons would get no clicks, so one is
        // created if none is found.
        if (esArray.Length <= 0)
        {
            GameObject eventSystem = new GameObject();
            eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystem.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
            eventSystem.name = "EventSystem";
        }


        // A call made while a dialog is already showing returns false. ShowMessage ignores that
        // result, so the showing dialog's text and buttons are still replaced.
        if (thisCanvas && thisCanvas.activeInHierarchy)
        {
            // already an active MessageCanvas on display. Ignore this call.
            Debug.Log("Warning: MessageCanvas already active panel. New calls ignored.");
            return false;
        }
        else
        {
            if (thisCanvas == null)
            {
                // Only the first call loads the prefab. Later calls reactivate the same object.
                thisCanvas = Instantiate(Resources.Load("GUI/Panels/MessageCanvas")) as GameObject;

                // move to base of scene
                thisCanvas.transform.SetParent(null, false);
                thisCanvas.name = GAMEOBJECT_NAME;
            }
            else
            {
                //MessageCanvas has been loaded already. Reactivate it instead of reloading
                thisCanvas.SetActive(true);
            }

            //Set the MessageCanvas instance
            thisInstance = thisCanvas.GetComponent<MessageControllerInstance>();
            if (!thisInstance)
            {
                Debug.Log("Error with panel instance.");
                return false;
            }

            // hide behind other UI
            HideOtherUI(deactivateOtherUI);

            return true;
        }
    }

    /// <summary>
    /// Canvases named DialogueCanvas, the scene loader (hiding it would stop the scene load it runs)
    /// and the message canvas itself are never hidden. hiddenCanvases
    /// is replaced on every call, so anything recorded earlier and not yet restored is forgotten.
    /// </summary>
    public static void HideOtherUI(bool deactivateOtherUI = true)
    {
        Canvas[] canvases = FindObjectsOfType(typeof(Canvas)) as Canvas[];
        hiddenCanvases = new List<Canvas>();
        foreach (Canvas c in canvases)
        {
            if (c.name == "DialogueCanvas" || c.name == "SceneLoaderCanvas")
            {
                continue;
            }
            else if (c.name == GAMEOBJECT_NAME)
            {
                continue;
            }

            if (c.gameObject.activeInHierarchy)
            {
                if (deactivateOtherUI)
                {
                    c.gameObject.SetActive(false);
                    hiddenCanvases.Add(c);
                }
            }
        }
    }


    public static void ShowMessage(string msg, Type type = Type.Close, MessageControllerInstance.CallBack confirmCallBackFunction = null, MessageControllerInstance.CallBack cancelCallBackFunction = null)
    {
        Init();
        thisInstance.ShowMessage(msg, type, confirmCallBackFunction, cancelCallBackFunction);
    }

    public static void ShowSystemNotice(string msg, float duration)
    {
        // Notices leave the rest of the UI visible. Init(false) hides nothing, and ShowOtherUI
        // brings back any canvases a previous dialog hid.
        Init(false);
        ShowOtherUI();
        thisInstance.ShowSystemNotice(msg, duration);
    }

    public static void HideSystemNotice()
    {
        // Init here hides other UI again before the notice is cleared and ShowOtherUI restores it.
        Init();
        thisInstance.HideSystemNotice();
        ShowOtherUI();
    }

    public static void ResetOtherUIList()
    {
        hiddenCanvases = new List<Canvas>();
    }

    // show all disabled panels, reset for next execution
    public static void ShowOtherUI()
    {
        if (hiddenCanvases == null)
        {
            return;
        }

        foreach (Canvas c in hiddenCanvases)
        {
            // Canvases destroyed since they were hidden, for example by a scene change, are
            // skipped.
            if (c != null)
            {
                c.gameObject.SetActive(true);
            }
        }
        ResetOtherUIList();
    }

    /**
     * Add game object from hindden UI
     */
    public static void AddShowOtherUIOnHide(GameObject obj)
    {
        if (hiddenCanvases == null)
        {
            hiddenCanvases = new List<Canvas>();
        }

        Canvas c = obj.GetComponent<Canvas>();
        if (c != null)
        {
            hiddenCanvases.Add(c);
        }
    }

    public static void Hide()
    {
        if (thisCanvas == null)
        {
            return;
        }

        // show other UI
        ShowOtherUI();
        
        thisCanvas.SetActive(false);
    }
}

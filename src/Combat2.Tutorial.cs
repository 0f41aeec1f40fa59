/*
 * Runs a scripted combat tutorial on Combat2: it locks and unlocks action buttons and starts
 * dialogue conversations as the player moves through the steps. The counter combatTutorialProgress
 * picks a case in processTutorial. updateTutorialProgress increments it and runs the new case, and
 * one-shot click handlers call it, so pressing the highlighted button moves the script on. Buttons
 * are found by string key in UIDictonary, which initCombatTutorial2 refills with only the basic
 * attack button. Dialogue and the pointer arrow wait for the button's first FixedUpdate tick, then
 * the observers remove themselves. Shared colour constants are also kept here.
 */
using UnityEngine;
using System.Collections.Generic;
using System ;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;


using UniRx.Triggers;
using UniRx;
using Facebook.Unity;

using PixelCrushers;
using UnityEngine.SceneManagement;




public partial class Combat2 : MonoBehaviour {

    /// <summary>
    /// Static, so one value is shared by every Combat2 instance and is not cleared when an instance
    /// is destroyed.
    /// </summary>
    public static string combatEndState = string.Empty;

    #region Combat Tutorial

    /// <summary>
    /// Calls each toggle only when its flag is set, then marks the second tutorial as active and
    /// queues CombatTutorial8 for when the basic attack button first ticks.
    /// </summary>
    void initCombatTutorial2() {
        Utils.DebugLog ("initCombatTutorial2");
        // A new dictionary drops any earlier entries. The attack button is added only if
        // basicAtkPanel carries a Button.
        UIDictonary = new Dictionary<string, Button> ();
        var btn = basicAtkPanel.GetComponent<Button> ();
        if (btn != null) {
            UIDictonary.Add ("basicAtkBtn", btn);
        }
        if (isAutoPlayFlg) {
            ToggleAutoPlay ();
        }
        if (isSkipCutsceneFlg) {
            ToggleCutsceneSettings ();
        }

        isCombatTutorial2 = true;
        displayDialogueWhenVisible ("basicAtkBtn", "CombatTutorial8");
        Utils.HideCanvasGroup (optionsPanel);
    }

    /// <summary>
    /// A missing key or a null entry logs a warning and changes nothing, so callers may pass keys
    /// that are not registered.
    /// </summary>
    void enableUIElement(string key, bool flag) {
        Button uiElement = null;
        if (UIDictonary.ContainsKey (key)) {
            if (UIDictonary.TryGetValue (key, out uiElement)) {
                if (uiElement != null) {
                    uiElement.interactable = flag;
                } else {
                    Utils.DebugLogWarning ("UI element is null: " + key);
                }
            } else {
                Utils.DebugLogWarning ("Cannot find UI element: " + key);
            }
        } else {
            Utils.DebugLogWarning ("Cannot find UI element: " + key);
        }
    }

    /// <summary>
    /// Covers the six known keys. Each one that is not in UIDictonary only logs a warning.
    /// </summary>
    void enableAllUIElement(bool flag) {
        enableUIElement ("basicAtkBtn", flag);
        enableUIElement ("ultiPanel", flag);
        enableUIElement ("defendBtn", flag);
        enableUIElement ("weapon1Btn", flag);
        enableUIElement ("weapon2Btn", flag);
        enableUIElement ("weapon3Btn", flag);
    }

    /// <summary>
    /// Steps forward one stage and runs it at once. Every tutorial click handler reaches
    /// processTutorial this way.
    /// </summary>
    public void updateTutorialProgress() {
        combatTutorialProgress++;
        processTutorial ();
    }

    void addBtnClickHandler(string key) {
        Button uiElement = null;
        if (UIDictonary.ContainsKey (key)) {
            if (UIDictonary.TryGetValue (key, out uiElement)) {
                if (uiElement != null) {
                    // good to add
                } else {
                    Utils.DebugLogWarning ("UI element is null: " + key);
                    return;
                }
            } else {
                Utils.DebugLogWarning ("Cannot find UI element: " + key);
                return;
            }
        } else {
            Utils.DebugLogWarning ("Cannot find UI element: " + key);
            return;
        }
        if (uiElement != null) {
            // The delegate removes itself through the tutorialClickAction field before it
            // advances, so each handler added moves the tutorial on exactly once.
            tutorialClickAction = delegate {
                Utils.DebugLog("addBtnClickHandler CLICK!");
                uiElement.onClick.RemoveListener(tutorialClickAction);
                updateTutorialProgress();
            };
            uiElement.onClick.AddListener(tutorialClickAction);
        }
    }

    void addTutorialArrow(string key, bool isFlipped = false) {
        Button uiElement = null;
        if (UIDictonary.ContainsKey (key)) {
            if (UIDictonary.TryGetValue (key, out uiElement)) {
                if (uiElement != null) {
                    // good to add
                } else {
                    Utils.DebugLogWarning ("UI element is null: " + key);
                    return;
                }
            } else {
                Utils.DebugLogWarning ("Cannot find UI element: " + key);
                return;
            }
        } else {
            Utils.DebugLogWarning ("Cannot find UI element: " + key);
            return;
        }

        // The arrow is moved onto the button and kept hidden until the button's first FixedUpdate
        // tick is observed.
        tutorialArrowPanel.transform.position = uiElement.gameObject.transform.position;
        tutorialArrowPanel.SetActive (false);
        // FixedUpdateAsObservable attaches a fixed-update trigger component. Both trigger
        // components are destroyed inside the callback to end the subscription.
        uiElement.gameObject.AddComponent<ObservableVisibleTrigger> ().FixedUpdateAsObservable ()
            .Subscribe (x => {
                Utils.DebugLog ("it became visible2");
                tutorialArrowPanel.SetActive (true);
                ObservableVisibleTrigger visibleTrigger = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
                if (visibleTrigger != null) {
                    Destroy (visibleTrigger);
                }
                ObservableFixedUpdateTrigger fixedUpdateTrigger = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
                if (fixedUpdateTrigger != null) {
                    Destroy (fixedUpdateTrigger);
                }
            });
    }

    void displayDialogueWhenVisible(string key, string dialogueID) {
        Button uiElement = null;
        if (UIDictonary.ContainsKey (key)) {
            if (UIDictonary.TryGetValue (key, out uiElement)) {
                if (uiElement != null) {
                    // good to add
                } else {
                    Utils.DebugLogWarning ("UI element is null: " + key);
                    return;
                }
            } else {
                Utils.DebugLogWarning ("Cannot find UI element: " + key);
                return;
            }
        } else {
            Utils.DebugLogWarning ("Cannot find UI element: " + key);
            return;
        }

        // Same one-tick wait as addTutorialArrow, but it starts a conversation instead of showing
        // the arrow.
        uiElement.gameObject.AddComponent<ObservableVisibleTrigger> ().FixedUpdateAsObservable ()
            .Subscribe (x => {
                Utils.DebugLog ("it became visible");
                ObservableVisibleTrigger visibleTrigger = uiElement.gameObject.GetComponent<ObservableVisibleTrigger>();
                if (visibleTrigger != null) {
                    Destroy (visibleTrigger);
                }
                ObservableFixedUpdateTrigger fixedUpdateTrigger = uiElement.gameObject.GetComponent<ObservableFixedUpdateTrigger>();
                if (fixedUpdateTrigger != null) {
                    Destroy (fixedUpdateTrigger);
                }
                // Stopping first lets the new conversation replace whichever one is showing.
                DialogueManager.StopConversation ();
                DialogueManager.StartConversation (dialogueID);
            });
    }

    void hideTutorialArrow() {
        // Guard so the call is harmless when no arrow panel is assigned.
        if (tutorialArrowPanel == null) {
            return;
        }
        tutorialArrowPanel.SetActive (false);
    }

    /// <summary>
    /// Empties the active ship's action, switches it to the cooldown maximum with a red bar, then
    /// adds half of that maximum. For example, a maximum of 100 leaves the bar at 50. The ship is
    /// queued as cooling down and the targeting and action UI are hidden.
    /// </summary>
    public void TutorialTest1() {
        ShipCombat activeShip = chars [char_active];
        if (activeShip == null) {
            return;
        }

        activeShip.action = 0;
        activeShip.SetCurrentMaxAction (CombatUtil.ACTION_COOLDOWN_MAX_ACTION, ActionBarRed);
        activeShip.AddShipAction (activeShip.currentMaxAction * 0.5f, true);

        activeShip.currentQueuedActionType = (int)CombatUtil.QueuedActionType.ActionCooldown;
        targetIndicator.SetActive (false);
        HideEnemyShipArrows ();
        ShowAttackIndicator (false, true);
        ShowActionUI (false);
    }

    void processTutorial() {
        Utils.DebugLog ("processTutorial: " + combatTutorialProgress);

        switch (combatTutorialProgress) {
        // Locks all six buttons and waits for the attack button before showing CombatTutorial1.
        case 0:
            enableAllUIElement (false);
                displayDialogueWhenVisible ("basicAtkBtn", "CombatTutorial1");
            break;
        case 1:
                // Stops the combat from waiting on a player command during the explanation.
                isAwaitingPlayerCommand = false;
                displayDialogueWhenVisible ("basicAtkBtn", "CombatTutorial2");
            break;
        case 2:
            // Only the attack button is unlocked. Its one-shot handler moves progress to 3 when
            // pressed.
            enableUIElement ("basicAtkBtn", true);
            addTutorialArrow ("basicAtkBtn");
            addBtnClickHandler ("basicAtkBtn");
            break;
        case 3:
            enableAllUIElement (false);
            hideTutorialArrow ();
            // CombatTutorial4 starts at once. The queued CombatTutorial3 stops it when the defend
            // button ticks.
            DialogueManager.StopConversation ();
            DialogueManager.StartConversation ("CombatTutorial4");
                displayDialogueWhenVisible ("defendBtn", "CombatTutorial3");
            break;
        case 4:
            // Cases 4 and 5 each add a one-shot defend handler, so defend must be pressed twice to
            // reach 6. Only case 4 shows the arrow.
            addTutorialArrow ("defendBtn");
            enableUIElement ("defendBtn", true);
            addBtnClickHandler ("defendBtn");
                break;
            case 5:
                enableUIElement ("defendBtn", true);
                addBtnClickHandler ("defendBtn");
                break;
        case 6:
            enableAllUIElement (false);
            hideTutorialArrow ();
            // Same two-press pattern as defend, applied to the ultimate panel across cases 7 and
            // 8.
            displayDialogueWhenVisible ("ultiPanel", "CombatTutorial5");
            break;
        case 7:
            addTutorialArrow ("ultiPanel");
            enableUIElement ("ultiPanel", true);
            addBtnClickHandler ("ultiPanel");
            break;
        case 8:
                addBtnClickHandler ("ultiPanel");
            break;
            case 9:
                // No click handler is added here, so progress leaves 9 only when
                // updateTutorialProgress is called some other way.
                enableAllUIElement (false);
                hideTutorialArrow ();
                DialogueManager.StopConversation ();
                DialogueManager.StartConversation ("CombatTutorial6");
                // Hands control back by waiting for a player command while CombatTutorial6 plays.
                isAwaitingPlayerCommand = true;
                break;
            case 10:
                enableAllUIElement (false);
                isAwaitingPlayerCommand = false;
                // Unlocks every button and leaves tutorial button mode.
                enableAllUIElement (true);
                hideTutorialArrow ();
                isCombatTutorialBtnMode = false;

                // Reports tutorial stage 2 only while the saved tutorial stage is 1.
                if (GameState.me.tutorial == 1) {
                    TutorialController.UpdateTutorialProgress (2);
                }
                break;
            default:
                // Any value outside 0 to 10 unlocks everything and hides the arrow.
                enableAllUIElement (true);
                hideTutorialArrow ();
                break;
        }
    }
    #endregion

	/// <summary>
	/// Opaque RGBA pairs named Top and Bottom for each popup text colour.
	/// </summary>
	public static UnityEngine.Color32 PopupTextColorRedTop = new Color32 (253, 58, 94, 255);
	public static UnityEngine.Color32 PopupTextColorRedBottom = new Color32 (255, 176, 187, 255);

	public static UnityEngine.Color32 PopupTextColorOrangeTop = new Color32 (255, 200, 1, 255);
	public static UnityEngine.Color32 PopupTextColorOrangeBottom = new Color32 (255, 251, 191, 255);

	public static UnityEngine.Color32 PopupTextColorGreenTop = new Color32 (9, 255, 183, 255);
	public static UnityEngine.Color32 PopupTextColorGreenBottom = new Color32 (181, 255, 233, 255);

	public static UnityEngine.Color32 PopupTextColorGreyTop = new Color32 (147, 147, 147, 255);
	public static UnityEngine.Color32 PopupTextColorGreyBottom = new Color32 (231, 231, 231, 255);

	public static UnityEngine.Color32 PopupTextColorWhite = new Color32 (255, 255, 255, 255);

	public static UnityEngine.Color32 IconColorPhysical = new Color32 (96, 219, 248, 255);
	public static UnityEngine.Color32 IconColorEnergy = new Color32 (255, 117, 142, 255);
	public static UnityEngine.Color32 IconColorExplosive = new Color32 (255, 237, 111, 255);

	public static UnityEngine.Color32 ActionBarOrange = new Color32 (255, 163, 0, 255);
	/// <summary>
	/// Same RGBA as PopupTextColorRedTop. TutorialTest1 uses it for the cooldown action bar.
	/// </summary>
	public static UnityEngine.Color32 ActionBarRed = new Color32 (253, 58, 94, 255);

}

/*
 * Click handler for an achievement tab toggle: when the toggle is on, it plays a click and shows
 * its tab through the shared controller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SimpleJSON;

public class AchievementTabButton : MonoBehaviour {

    public AchievementSystemController.TAB_TYPE tabType;
    public Toggle thisToggle;

    public void ButtonClick()
    {
        if (thisToggle.isOn)
        {
            AudioManager.current.play_sfx("UI/sfx_ui_click");
            AchievementSystemController.current.ShowTab(tabType);
        }        
    }
}

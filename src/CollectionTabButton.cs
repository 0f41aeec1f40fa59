/*
 * When its toggle is switched on, plays a click sound and tells CollectionsController to show this
 * button's collection type.
 */
using UnityEngine;
using UnityEngine.UI;
public class CollectionTabButton:MonoBehaviour {
	public CollectionsController.CollectionType tabType;
	public Toggle thisToggle;

	public void ButtonClick() {
        if (thisToggle.isOn)
        {
		    AudioManager.current.play_sfx ("UI/sfx_ui_click");
		    CollectionsController.current.ShowTab (tabType);
        }
	}
}

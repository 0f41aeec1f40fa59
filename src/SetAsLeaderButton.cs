/*
 * Button that plays a click sound and asks the equipment controller to set crewId as leader.
 */
using UnityEngine;

public class SetAsLeaderButton : MonoBehaviour {

    public int crewId;

    public void ButtonClick()
    {
        AudioManager.current.play_sfx("UI/sfx_ui_click");

        EquipmentController.current.SetLeader(crewId);
    }

}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag on this UI element to spin camera_parent around its vertical axis, pausing the menu's
/// automatic rotation while the pointer is held.
/// </summary>
public class MainMenuShipsCameraRotate : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	// designate the camera holder (to put the CameraData.targetTransform object here, we do not want to rotate the camera just the middle of the camera!)
	public GameObject camera_parent;
	
	bool button_down;
	
	float start_position_x;
	
	float start_rotation;

    void Start()
    {
		button_down = false;
    }
	
	
	public void OnPointerDown(PointerEventData data)
	{
		button_down = true;

		// Rotation is computed from the press position and angle, not per-frame deltas, so drift
		// doesn't accumulate across drag events.
		this.start_position_x = data.position.x;

		this.start_rotation = camera_parent.transform.eulerAngles.y;
		
		// Automatic rotation stays off until pointer up; it is re-enabled even if no drag
		// happened.
		MainMenuController.current.rotate_camera = false;	
	}
	
	
	public void OnPointerUp(PointerEventData data)
	{
		button_down = false;
		
		MainMenuController.current.rotate_camera = true;	
	}
	
	public void OnDrag(PointerEventData data)
    {
		if (button_down == false) return;
		
		// Five pixels of horizontal movement turn one degree; dragging right by 100 px raises y by
		// 20 degrees.
		float delta = (this.start_position_x - data.position.x)/5.0f;

		Vector3 ea = camera_parent.transform.eulerAngles;
		
		ea.y = this.start_rotation - delta;
		
		camera_parent.transform.eulerAngles = ea;
        
    }
}

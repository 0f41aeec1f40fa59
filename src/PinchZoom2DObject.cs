using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A two-finger pinch moves the camera along z instead of scaling. The scroll rect is turned off
/// during the pinch so the two fingers do not also drag the content.
/// </summary>
public class PinchZoom2DObject : MonoBehaviour {

	public ScrollRect scrollRect;
	public GameObject targetCamera;
	public float zoomSpeed = 0.5f;
	
	void Update() {
		// If there are two touches on the device...
		if (Input.touchCount == 2) {

			if (scrollRect != null && scrollRect.enabled) {
				scrollRect.enabled = false;
			}

			// Store both touches.
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);
			
			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			
			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			
			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			
			// ... change the camera depth based on the change in distance between the touches.
			float new_zpos = targetCamera.transform.position.z;
			new_zpos -= deltaMagnitudeDiff * zoomSpeed;
			
			// Keep the camera depth between 0 and 50.
			new_zpos = Mathf.Clamp(new_zpos, 0f, 50);
			
			// update camera pos
			targetCamera.transform.position = new Vector3(0f, 0f, new_zpos);
		}
		else {
			// Scrolling comes back as soon as fewer or more than two fingers are on the screen.
			if (scrollRect != null && !scrollRect.enabled) {
				scrollRect.enabled = true;
			}
		}
	}
}

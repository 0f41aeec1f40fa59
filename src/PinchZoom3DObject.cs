using UnityEngine;

/// <summary>
/// Pinching scales the object evenly on all axes, starting from its x scale. With the default speed
/// of 0.01, fingers that spread by 50 pixels add 0.5 to the scale.
/// </summary>
public class PinchZoom3DObject : MonoBehaviour {

	public GameObject targetGameObject;
	public float zoomSpeed = 0.01f;
	
	void Update() {
		// If there are two touches on the device...
		if (Input.touchCount == 2) {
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
			
			// ... change the scale based on the change in distance between the touches.
			float new_scale = targetGameObject.transform.localScale.x;
			new_scale -= deltaMagnitudeDiff * zoomSpeed;
			
			// Keep the scale between 0.5 and 2.
			new_scale = Mathf.Clamp(new_scale, 0.5f, 2f);
			
			// scale up/down
			targetGameObject.transform.localScale = new Vector3(new_scale, new_scale, new_scale);
		}
	}
}

using UnityEngine;

/// <summary>
/// One camera move of a cutscene, as PlayCameraSequence plays it: the positions are offsets in the
/// ship's own right/up/forward axes (x mirrored for the enemy side), the camera jumps to the start,
/// then tweens to the end (through listOfWayPoints first when isUsingPath) over duration seconds,
/// while the coroutine itself lasts minDuration.
/// </summary>
public class CameraSequence
{
	public Vector3 cameraStartPosition;
	public Vector3 cameraLookAtPosition;
	public Vector3 cameraEndPosition;
	public bool alwaysLookAt;
	public bool isUsingPath;
	public float duration;
	public float minDuration;
	public Vector3[] listOfWayPoints;
}

/*
 * Forwards Unity's level-loaded message to the onLevelWasLoaded delegate, ignoring the level
 * index.
 */
using System;
using UnityEngine;

public class MonoTaskBehaviour : MonoBehaviour {

	public Action onLevelWasLoaded;

	void OnLevelWasLoaded(int level) {
		if (onLevelWasLoaded != null) {
			onLevelWasLoaded();
		}
	}
}

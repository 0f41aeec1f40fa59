/*
 * Runs coroutines on one hidden GameObject named TaskRunner that persists across scene loads,
 * found by name or created on first use. Every runner instance shares that object's
 * MonoTaskBehaviour, and each level load stops all its coroutines.
 */
using System.Collections;
using UnityEngine;

namespace Svelto.Tasks
{
	internal class MonoTaskRunner : IRunner {

		private MonoTaskBehaviour _component;

		public bool paused { get; set; }

		public MonoTaskRunner() {
			GameObject go = GameObject.Find("TaskRunner");

			if (go == null) {
				go = new GameObject("TaskRunner");
				Object.DontDestroyOnLoad(go);
				go.hideFlags = HideFlags.HideInHierarchy;
			}

			// Reuses an existing component so several runners do not stack components on the
			// shared object.
			if ((_component = go.GetComponent<MonoTaskBehaviour>()) == null) {
				_component = go.AddComponent<MonoTaskBehaviour>();
			}

			_component.onLevelWasLoaded = OnLevelWasLoaded;

			paused = false;
		}

		void OnLevelWasLoaded() {
			StopAllCoroutines();
		}

		public void StartCoroutine(IEnumerator task) {
			if (_component == null) {
				return;
			}

			// A coroutine will not start on an inactive object, so the object and component are
			// switched on first.
			_component.gameObject.SetActive(true);
			_component.enabled = true;
			_component.StartCoroutine(task);
		}

		public void StopAllCoroutines() {
			_component.StopAllCoroutines();
		}

		public void Destroy() {
			Object.Destroy(_component.gameObject);
		}
	}
}

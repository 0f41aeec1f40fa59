// Stand-in for UniRx's trigger components (UniRx plug-in, namespace UniRx.Triggers): MonoBehaviour messages as streams.
using System;
using System.Reactive;
using System.Reactive.Subjects;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx.Triggers {
	// Sends a value on each FixedUpdate of its GameObject; completes when it is destroyed.
	public class ObservableFixedUpdateTrigger : MonoBehaviour {
		private Subject<Unit> _fixedUpdate;

		void FixedUpdate() { if (_fixedUpdate != null) _fixedUpdate.OnNext(Unit.Default); }
		void OnDestroy() { if (_fixedUpdate != null) _fixedUpdate.OnCompleted(); }

		public IObservable<Unit> FixedUpdateAsObservable() { return _fixedUpdate ?? (_fixedUpdate = new Subject<Unit>()); }
	}

	// The game only adds and removes this component (and takes FixedUpdateAsObservable from it); the stand-in engine
	// renders nothing, so it never reports becoming visible or invisible.
	public class ObservableVisibleTrigger : MonoBehaviour {
	}

	public static class ObservableTriggerExtensions {
		// The FixedUpdate stream of the component's GameObject, adding an ObservableFixedUpdateTrigger if it has none.
		public static IObservable<Unit> FixedUpdateAsObservable(this Component component) {
			if (component == null || component.gameObject == null) return Rx.Empty<Unit>();
			ObservableFixedUpdateTrigger trigger = component.GetComponent<ObservableFixedUpdateTrigger>();
			if (trigger == null) trigger = component.gameObject.AddComponent<ObservableFixedUpdateTrigger>();
			return trigger.FixedUpdateAsObservable();
		}
	}
}

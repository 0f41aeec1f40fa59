// Stand-in for UniRx's MainThreadDispatcher (UniRx plug-in): a hidden DontDestroyOnLoad MonoBehaviour that runs the
// main-thread schedulers' work, the per-frame streams and UniRx's coroutines on the engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx {
	public class MainThreadDispatcher : MonoBehaviour {
		internal class WorkItem : IDisposable {
			public MainThreadScheduler scheduler;
			public double due;
			public Func<IDisposable> action;
			public IDisposable inner;
			public bool cancelled;
			public void Dispose() {
				cancelled = true;
				if (inner != null) inner.Dispose();
			}
		}

		private static MainThreadDispatcher s_Instance;
		private static WorkItem s_Running;
		private readonly List<WorkItem> _queue = new List<WorkItem>();   // in order of due time, then of scheduling
		internal event Action onUpdate, onFixedUpdate;

		// Made on first use, and again after the engine has destroyed it (e.g. EngineLoop.Reset); work queued on a
		// destroyed one is gone with it.
		public static MainThreadDispatcher Instance {
			get {
				if (s_Instance == null) {
					var go = new GameObject("MainThreadDispatcher");
					DontDestroyOnLoad(go);
					go.hideFlags = HideFlags.HideInHierarchy;
					s_Instance = go.AddComponent<MainThreadDispatcher>();
				}
				return s_Instance;
			}
		}

		public static Coroutine SendStartCoroutine(IEnumerator routine) { return Instance.StartCoroutine(routine); }

		// Work scheduled from inside scheduled work counts its delay from the due time of that work, so periodic
		// timers keep their period exactly instead of drifting by a frame each time.
		internal static IDisposable Enqueue(MainThreadScheduler scheduler, TimeSpan delay, Func<IDisposable> action) {
			double now = s_Running != null && s_Running.scheduler == scheduler ? s_Running.due : scheduler.Clock;
			var item = new WorkItem { scheduler = scheduler, due = now + Math.Max(0, delay.TotalSeconds), action = action };
			List<WorkItem> q = Instance._queue;
			lock (q) {
				int i = q.FindLastIndex(w => w.due <= item.due);
				q.Insert(i + 1, item);
			}
			return item;
		}

		void FixedUpdate() {
			if (onFixedUpdate != null) onFixedUpdate();
		}

		void Update() {
			List<WorkItem> due;
			lock (_queue) {
				due = _queue.FindAll(w => w.cancelled || w.due <= w.scheduler.Clock + 1e-4);
				_queue.RemoveAll(due.Contains);
			}
			foreach (WorkItem w in due) {
				if (w.cancelled) continue;
				s_Running = w;
				try { w.inner = w.action(); }
				catch (Exception e) {
					Debug.LogException(e);
					EngineLoop.Errors.Add(e);
				}
				finally { s_Running = null; }
			}
			if (onUpdate != null) onUpdate();
		}
	}
}

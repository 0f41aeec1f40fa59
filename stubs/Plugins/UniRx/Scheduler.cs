// Stand-in for UniRx's Scheduler (UniRx plug-in): the main-thread schedulers, on game time (scaled or unscaled).
using System;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx {
	public static class Scheduler {
		public static readonly IScheduler MainThread = new MainThreadScheduler(false);
		public static readonly IScheduler MainThreadIgnoreTimeScale = new MainThreadScheduler(true);
	}

	// Work runs in MainThreadDispatcher's Update of the first frame whose game time has reached its due time.
	internal class MainThreadScheduler : IScheduler {
		private static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
		private readonly bool _unscaled;

		public MainThreadScheduler(bool unscaled) { _unscaled = unscaled; }

		internal double Clock { get { return _unscaled ? Time.unscaledTime : Time.time; } }
		public DateTimeOffset Now { get { return Epoch.AddSeconds(Clock); } }

		public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) {
			return Schedule(state, TimeSpan.Zero, action);
		}
		public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) {
			return Schedule(state, dueTime - Now, action);
		}
		public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) {
			return MainThreadDispatcher.Enqueue(this, dueTime, () => action(this, state));
		}
	}
}

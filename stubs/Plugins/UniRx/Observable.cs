// Stand-in for UniRx's Observable operators (UniRx plug-in). The plain Rx operators are handed on to System.Reactive,
// with the main-thread game-time scheduler as default for the time-based ones; the UniRx-only ones are written here.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx {
	public static class Observable {
		// ---- handed on to System.Reactive ----
		public static IObservable<TResult> Select<TSource, TResult>(this IObservable<TSource> source, Func<TSource, TResult> selector) {
			return Rx.Select(source, selector);
		}
		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
		public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }
		public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) {
			return Rx.Timeout(source, dueTime, Scheduler.MainThread);
		}
		public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, Scheduler.MainThread); }
		public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler) { return Rx.Interval(period, scheduler); }

		// ---- UniRx's own ----

		// The last value of each source, in the sources' order, once all have completed (default where a source
		// completed without a value); the first error ends it.
		public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources) {
			return Rx.Create<T[]>(observer => {
				var values = new T[sources.Length];
				int left = sources.Length;
				if (left == 0) {
					observer.OnNext(values);
					observer.OnCompleted();
					return Disposable.Empty;
				}
				var all = new CompositeDisposable();
				for (int i = 0; i < sources.Length; i++) {
					int index = i;
					all.Add(System.ObservableExtensions.Subscribe(sources[i], v => values[index] = v, observer.OnError, () => {
						if (--left > 0) return;
						observer.OnNext(values);
						observer.OnCompleted();
					}));
				}
				return all;
			});
		}

		// On an error of type TException: calls onError, then subscribes to the source again after the delay, at most
		// retryCount times; after that the error goes on to the subscriber.
		public static IObservable<TSource> OnErrorRetry<TSource, TException>(this IObservable<TSource> source, Action<TException> onError,
			int retryCount, TimeSpan delay) where TException : Exception {
			return OnErrorRetry(source, onError, retryCount, delay, Scheduler.MainThread);
		}
		public static IObservable<TSource> OnErrorRetry<TSource, TException>(this IObservable<TSource> source, Action<TException> onError,
			int retryCount, TimeSpan delay, IScheduler delayScheduler) where TException : Exception {
			return Rx.Defer(() => {
				int retries = 0;
				IObservable<TSource> attempt = null;
				IObservable<TSource> again = delay > TimeSpan.Zero ? Rx.DelaySubscription(Rx.Defer(() => attempt), delay, delayScheduler) : Rx.Defer(() => attempt);
				attempt = Rx.Catch(source, (TException ex) => {
					onError(ex);
					return retries++ < retryCount ? again : Rx.Throw<TSource>(ex);
				});
				return attempt;
			});
		}

		// On an error of type TException: calls errorAction and completes instead.
		public static IObservable<TSource> CatchIgnore<TSource, TException>(this IObservable<TSource> source, Action<TException> errorAction)
			where TException : Exception {
			return Rx.Catch(source, (TException ex) => {
				errorAction(ex);
				return Rx.Empty<TSource>();
			});
		}

		// The frame count since subscribing, once every Update / FixedUpdate of the frame loop.
		public static IObservable<long> EveryUpdate() { return EveryFrame(false); }
		public static IObservable<long> EveryFixedUpdate() { return EveryFrame(true); }

		private static IObservable<long> EveryFrame(bool fixedUpdate) {
			return Rx.Create<long>(observer => {
				long frame = 0;
				MainThreadDispatcher d = MainThreadDispatcher.Instance;
				Action tick = () => observer.OnNext(frame++);
				if (fixedUpdate) d.onFixedUpdate += tick; else d.onUpdate += tick;
				return Disposable.Create(() => { if (fixedUpdate) d.onFixedUpdate -= tick; else d.onUpdate -= tick; });
			});
		}

		// Subscribes again each time the source completes, and ends once the target's GameObject is destroyed.
		public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, Component target) {
			return RepeatUntilDestroy(source, target != null ? target.gameObject : null);
		}
		public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, GameObject target) {
			return Rx.TakeUntil(Rx.Repeat(source), Rx.Where(EveryUpdate(), _ => target == null));
		}
	}

	public static class ObserveExtensions {
		// The selected value now and each frame it changes (by Equals); completes when the source is gone.
		public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
			where TSource : class {
			return Rx.Create<TProperty>(observer => {
				bool first = true;
				TProperty last = default(TProperty);
				Action check = () => {
					UnityEngine.Object unityObject = source as UnityEngine.Object;
					if (source == null || (!ReferenceEquals(unityObject, null) && unityObject == null)) {
						observer.OnCompleted();
						return;
					}
					TProperty value = propertySelector(source);
					if (!first && EqualityComparer<TProperty>.Default.Equals(last, value)) return;
					first = false;
					last = value;
					observer.OnNext(value);
				};
				check();
				return System.ObservableExtensions.Subscribe(Observable.EveryUpdate(), _ => check());
			});
		}
	}
}

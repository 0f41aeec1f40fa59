// Stand-in for UniRx's ObservableExtensions.Subscribe (UniRx plug-in), handed on to System.Reactive.
// It is declared in the global namespace on purpose: the game's files import both System (where System.Reactive has an
// ObservableExtensions with the same Subscribe methods) and UniRx, and a global-namespace class is looked up before
// either import, so `x.Subscribe(...)` and `ObservableExtensions.Subscribe(...)` bind here without ambiguity, with or
// without `using System;`.
using System;

public static class ObservableExtensions {
	public static IDisposable Subscribe<T>(this IObservable<T> source) { return System.ObservableExtensions.Subscribe(source); }
	public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) {
		return System.ObservableExtensions.Subscribe(source, onNext);
	}
	public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) {
		return System.ObservableExtensions.Subscribe(source, onNext, onError);
	}
	public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) {
		return System.ObservableExtensions.Subscribe(source, onNext, onCompleted);
	}
	public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) {
		return System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
	}
}

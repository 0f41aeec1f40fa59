// Stand-in for UniRx's ObservableWWW and WWWErrorException (UniRx plug-in): engine WWW requests as observables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx {
	// Each subscription makes its own request, in a coroutine on MainThreadDispatcher that yields the WWW until it is
	// done; then OnNext(www) and OnCompleted, or OnError(WWWErrorException) when the WWW has an error.
	public static class ObservableWWW {
		public static IObservable<string> Get(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null) {
			return Rx.Select(GetWWW(url, headers, progress), www => www.text);
		}
		public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null) {
			return Fetch(() => new WWW(url, null, headers ?? new Dictionary<string, string>()), progress);
		}
		public static IObservable<string> Post(string url, WWWForm content, Dictionary<string, string> headers = null, IProgress<float> progress = null) {
			return Rx.Select(PostWWW(url, content, headers, progress), www => www.text);
		}
		public static IObservable<WWW> PostWWW(string url, WWWForm content, Dictionary<string, string> headers = null, IProgress<float> progress = null) {
			return Fetch(() => {
				Dictionary<string, string> all = content.headers;
				if (headers != null) foreach (KeyValuePair<string, string> h in headers) all[h.Key] = h.Value;
				return new WWW(url, content.data, all);
			}, progress);
		}

		private static IObservable<WWW> Fetch(Func<WWW> request, IProgress<float> progress) {
			return Rx.Create<WWW>(observer => {
				var cancel = new BooleanDisposable();
				MainThreadDispatcher.SendStartCoroutine(Run(request, observer, progress, cancel));
				return cancel;
			});
		}

		private static IEnumerator Run(Func<WWW> request, IObserver<WWW> observer, IProgress<float> progress, BooleanDisposable cancel) {
			WWW www = null;
			Exception failed = null;
			try { www = request(); }
			catch (Exception e) { failed = e; }
			if (failed != null) {
				observer.OnError(failed);
				yield break;
			}
			using (www) {
				do {
					if (progress != null) progress.Report(www.progress);
					yield return www;
					if (cancel.IsDisposed) yield break;
				} while (!www.isDone);
				if (progress != null) progress.Report(www.progress);
				if (!string.IsNullOrEmpty(www.error)) {
					observer.OnError(new WWWErrorException(www));
				} else {
					observer.OnNext(www);
					observer.OnCompleted();
				}
			}
		}
	}

	public class WWWErrorException : Exception {
		public string RawErrorMessage { get; private set; }
		public bool HasResponse { get; private set; }    // an HTTP status came back (not a connection failure)
		public HttpStatusCode StatusCode { get; private set; }
		public string Text { get; private set; }
		public Dictionary<string, string> ResponseHeaders { get; private set; }
		public WWW WWW { get; private set; }

		public WWWErrorException(WWW www) {
			WWW = www;
			RawErrorMessage = www.error;
			ResponseHeaders = www.responseHeaders ?? new Dictionary<string, string>();
			Text = www.text;
			// The status comes from the "STATUS" header ("HTTP/1.1 404 Not Found"), else from an error like "404 Not Found".
			string status;
			// UniRx itself takes the status code only from the first word of the error text; this
			// stub first tries the second word of the STATUS response header, and uses the error
			// text only when that header is missing.
			string[] parts = ResponseHeaders.TryGetValue("STATUS", out status) ? status.Split(' ') : (RawErrorMessage ?? "").Split(' ');
			int code;
			HasResponse = int.TryParse(status != null && parts.Length > 1 ? parts[1] : parts[0], out code);
			if (HasResponse) StatusCode = (HttpStatusCode)code;
		}

		public override string Message { get { return RawErrorMessage; } }
		public override string ToString() {
			return string.IsNullOrEmpty(Text) ? RawErrorMessage : RawErrorMessage + " " + Text;
		}
	}
}

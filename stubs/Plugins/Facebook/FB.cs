// Stand-in for the Facebook SDK for Unity (Facebook.Unity): no Facebook here; init succeeds, login is cancelled, API calls fail.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// In this stub Init marks the SDK initialized and calls its callback at once, login always
    /// answers cancelled, API always answers with the error "Facebook is not available", and
    /// IsLoggedIn is always false, whereas the real SDK reaches Facebook for these.
    /// </summary>
    public enum HttpMethod { GET, POST }

    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    // The answer every call gets here: cancelled by the user, or an error.
    public class StandInResult : IResult
    {
        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }

        public StandInResult(bool cancelled, string error)
        {
            Cancelled = cancelled;
            Error = error;
            RawResult = cancelled ? "{\"cancelled\":true}" : "{\"error\":\"" + error + "\"}";
            ResultDictionary = new Dictionary<string, object>();
            if (cancelled) ResultDictionary["cancelled"] = true;
            else ResultDictionary["error"] = error;
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return false; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<IResult> callback = null)
        {
            if (callback != null) callback(new StandInResult(true, null));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IResult> callback = null, UnityEngine.WWWForm formData = null)
        {
            if (callback != null) callback(new StandInResult(false, "Facebook is not available"));
        }
    }
}

// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready, so every show fails.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed = 0, Skipped = 1, Finished = 2 }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }
        public static void Initialize(string gameId) { Initialize(gameId, false); }
        /// <summary>
        /// Ignores testMode, which in Unity Ads serves test ads.
        /// </summary>
        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }
        public static bool IsReady() { return false; }
        public static bool IsReady(string placementId) { return false; }
        public static void Show(string placementId) { Show(placementId, null); }
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Failed);
        }
    }
}

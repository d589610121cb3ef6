// Stands in for Unity Ads (UnityEngine.Advertisements): initialising works, but no ad is ever ready;
// showing one anyway answers ShowResult.Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId) { return false; }

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement.Show(" + placementId + "): no ad");
            if (options != null && options.resultCallback != null)
                options.resultCallback(ShowResult.Failed);
        }
    }
}

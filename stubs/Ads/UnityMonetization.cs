// Stand-in for Unity Ads' Monetization API (UnityEngine.Monetization): plain stand-in, initializes but no placement is ever ready.
using System;

namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public delegate void ShowAdFinishCallback(ShowResult finishState);

    public class ShowAdCallbacks
    {
        public ShowAdFinishCallback finishCallback;
    }

    public class PlacementContent
    {
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        // Nothing can be shown: the finish callback answers Failed on the next frame.
        public void Show(ShowAdCallbacks callbacks)
        {
            if (callbacks != null && callbacks.finishCallback != null)
                EngineLoop.Post(() => callbacks.finishCallback(ShowResult.Failed));
        }
    }

    public static class Monetization
    {
        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return false;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return null;
        }
    }
}

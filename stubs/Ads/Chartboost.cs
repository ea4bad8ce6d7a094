// Stand-in for the Chartboost SDK (ChartboostSDK): plain stand-in, the SDK starts but no ad is ever cached; every cache request answers "no ad found".
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public enum CBImpressionError
    {
        Internal = 0,
        InternetUnavailable = 1,
        TooManyConnections = 2,
        WrongOrientation = 3,
        FirstSessionInterstitialsDisabled = 4,
        NetworkFailure = 5,
        NoAdFound = 6,
        SessionNotStarted = 7,
        ImpressionAlreadyVisible = 8,
        NoHostActivity = 9,
        UserCancellation = 10,
        InvalidLocation = 11,
        VideoUnAvailable = 12,
        VideoIdMissing = 13,
        ErrorPlayingVideo = 14,
        InvalidResponse = 15,
        AssetsDownloadFailure = 16,
        ErrorCreatingView = 17,
        ErrorDisplayingView = 18,
        IncompatibleApiVersion = 19,
        ErrorLoadingWebView = 20,
        AssetPrefetchInProgress = 21,
        AssetMissing = 22,
        WebViewScriptError = 23,
        AssetsNotReady = 24
    }

    public class CBLocation
    {
        readonly string name;

        CBLocation(string name)
        {
            this.name = name;
        }

        public static CBLocation locationFromName(string name)
        {
            return new CBLocation(name);
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Only didInitialize and the two didFailToLoad events are ever raised here. The SDK's cache,
    /// display, click, close, dismiss and reward events never fire.
    /// </summary>
    public static class Chartboost
    {
        public static event Action<bool> didInitialize;

        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation> didClickInterstitial;
        public static event Action<CBLocation> didCacheInterstitial;
        public static event Action<CBLocation> didDisplayInterstitial;

        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation> didClickRewardedVideo;
        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDisplayRewardedVideo;

        /// <summary>
        /// appId and appSignature are ignored and start always reports true. The SDK checks them
        /// and can report false.
        /// </summary>
        public static void CreateWithAppId(string appId, string appSignature)
        {
            // The SDK reports a successful start on a later frame.
            EngineLoop.Post(() =>
            {
                if (didInitialize != null)
                    didInitialize(true);
            });
        }

        public static void cacheInterstitial(CBLocation location)
        {
            EngineLoop.Post(() =>
            {
                if (didFailToLoadInterstitial != null)
                    didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
            });
        }

        public static void cacheRewardedVideo(CBLocation location)
        {
            EngineLoop.Post(() =>
            {
                if (didFailToLoadRewardedVideo != null)
                    didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
            });
        }

        // Nothing is ever cached, so a show request fails like an uncached one.
        public static void showInterstitial(CBLocation location)
        {
            cacheInterstitial(location);
        }

        public static void showRewardedVideo(CBLocation location)
        {
            cacheRewardedVideo(location);
        }
    }
}

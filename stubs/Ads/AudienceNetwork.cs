// Stand-in for Facebook Audience Network (namespace AudienceNetwork): plain stand-in, every load fails with "no fill" on the next frame.
using UnityEngine;

namespace AudienceNetwork
{
    public delegate void FBInterstitialAdBridgeCallback();
    public delegate void FBInterstitialAdBridgeErrorCallback(string error);
    public delegate void FBRewardedVideoAdBridgeCallback();
    public delegate void FBRewardedVideoAdBridgeErrorCallback(string error);

    public static class AdSettings
    {
        public static string GetBidderToken()
        {
            return string.Empty;
        }
    }

    public class InterstitialAd
    {
        public FBInterstitialAdBridgeCallback InterstitialAdDidLoad;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClose;
        public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError;

        public InterstitialAd(string placementId)
        {
        }

        public void Register(GameObject gameObject)
        {
        }

        public void LoadAd()
        {
            EngineLoop.Post(() =>
            {
                if (InterstitialAdDidFailWithError != null)
                    InterstitialAdDidFailWithError("No fill");
            });
        }

        /// <summary>
        /// Shows nothing and returns false. The SDK displays a loaded ad and returns true, but here
        /// none ever loads.
        /// </summary>
        public bool Show()
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    public class RewardedVideoAd
    {
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidLoad;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidClose;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidFail;
        public FBRewardedVideoAdBridgeErrorCallback RewardedVideoAdDidFailWithError;

        public RewardedVideoAd(string placementId)
        {
        }

        public void Register(GameObject gameObject)
        {
        }

        public void LoadAd()
        {
            EngineLoop.Post(() =>
            {
                if (RewardedVideoAdDidFailWithError != null)
                    RewardedVideoAdDidFailWithError("No fill");
            });
        }

        public bool Show()
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}

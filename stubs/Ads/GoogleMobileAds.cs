// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): plain stand-in, every load fails with "No fill" on the next frame.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InitializationStatus
    {
    }

    public static class MobileAds
    {
        public static void Initialize(Action<InitializationStatus> initCompleteAction)
        {
            if (initCompleteAction != null)
                EngineLoop.Post(() => initCompleteAction(new InitializationStatus()));
        }
    }

    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            EngineLoop.Post(() =>
            {
                EventHandler<AdFailedToLoadEventArgs> handler = OnAdFailedToLoad;
                if (handler != null)
                    handler(this, new AdFailedToLoadEventArgs { Message = "No fill" });
            });
        }

        /// <summary>
        /// Does nothing. In the SDK, Show displays a loaded ad and raises OnAdOpening and later
        /// OnAdClosed.
        /// </summary>
        public void Show()
        {
        }

        public void Destroy()
        {
        }
    }
}

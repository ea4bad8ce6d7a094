/*
 * Wraps Audience Network interstitial and rewarded-video ads in a load-then-show cycle. LoadAd
 * creates the ad object for a placement, sets its callbacks through setupCallbacks and starts
 * loading. ShowAd displays the ad once a load callback has set isLoaded. The string kept in
 * _adType decides which of the two ad objects each later step uses, so LoadAd has to run before
 * ShowAd. Results reach callers through the adDidLoad, adFailWithError and adClose delegates, and
 * each one is checked for null before it is invoked.
 */
using System;
using UnityEngine;
using AudienceNetwork;
using UnityEngine.UI;

public class FBAudienceConfig : Singleton<FBAudienceConfig>
{
	public InterstitialAd IAd;
    public RewardedVideoAd RAd;
    public System.Action adDidLoad;
    public System.Action<string> adFailWithError;
    public System.Action adClose;

	/// <summary>
	/// Set by LoadAd. Only the exact value "interstitial" selects IAd; any other value, including
	/// empty, selects RAd.
	/// </summary>
	string _adType = string.Empty;
    /// <summary>
    /// True only from a load callback until the next ShowAd, failure or close.
    /// </summary>
    public bool isLoaded = false;

	/// <summary>
	/// Only logs the bidder token and touches neither ad object.
	/// </summary>
	public void ConfigureAds()
	{
                Logger.Warn("Bidding Token: " + AdSettings.GetBidderToken());
    }

	// call LoadAd before calling this
    public void ShowAd()
	{
        if (isLoaded)
        {
            // Cleared before showing, so a second ShowAd for the same load reports "ad not loaded"
            // instead of showing again.
            isLoaded = false;

            if (_adType == "interstitial")
                IAd.Show();
            else
                RAd.Show();
        }
        else
        {
            if (this.adFailWithError != null)
                this.adFailWithError("ad not loaded");
            Logger.Warn("ad not loaded");
        }
    }

	public void LoadAd(string PlacementKey, string AdType)
    {
        // Reset so that a ShowAd made while this new load is pending fails rather than reusing an
        // earlier ad.
        isLoaded = false;

        _adType = AdType;
        if (AdType == "interstitial")
        {
            IAd = new InterstitialAd (PlacementKey);
            IAd.Register (this.gameObject);
            // setupCallbacks reads _adType, assigned above, to pick which object gets its
            // callbacks, so it must come after that assignment and before LoadAd starts the
            // request.
            setupCallbacks ();

			IAd.LoadAd ();
        }
        else
        {
            RAd = new RewardedVideoAd(PlacementKey);
            RAd.Register(this.gameObject);
            setupCallbacks();

			RAd.LoadAd();
        }
    }

    private void setupCallbacks()
    {
		if (_adType == "interstitial") {
			IAd.InterstitialAdDidLoad = (() =>
            {
                isLoaded = true;
                if (this.adDidLoad != null)
                    this.adDidLoad();
            });

            IAd.InterstitialAdDidFailWithError = ((string error) =>
            {
                isLoaded = false;
                if (this.adFailWithError != null)
                    this.adFailWithError(error);

                releaseCallbacks();
            });

            IAd.InterstitialAdDidClose = (() =>
            {
                isLoaded = false;
				// Cleared on close, and the interstitial is disposed, so another LoadAd is needed
				// before the next ShowAd.
				_adType = string.Empty;
				if (IAd != null)
					IAd.Dispose ();

                if (this.adClose != null)
                    this.adClose();

                releaseCallbacks();
			});
		} else
        {
            RAd.RewardedVideoAdDidLoad = (() =>
            {
                isLoaded = true;
                if (this.adDidLoad != null)
                    this.adDidLoad();
            });

            RAd.RewardedVideoAdDidFailWithError = ((string error) =>
            {
                isLoaded = false;
                if (this.adFailWithError != null)
                    this.adFailWithError(error);
            });

            RAd.RewardedVideoAdDidFail = (() =>
            {
                isLoaded = false;
                if (this.adFailWithError != null)
                    this.adFailWithError("no error arg");
            });

            RAd.RewardedVideoAdDidClose = (() =>
            {
				isLoaded = false;
                if (RAd != null)
                    RAd.Dispose();

                if (this.adClose != null)
                    this.adClose();
            });
        }
    }

    /// <summary>
    /// Nulls only the interstitial callbacks and dereferences IAd, so it is called only from the
    /// interstitial handlers.
    /// </summary>
    private void releaseCallbacks()
    {
        IAd.InterstitialAdDidLoad = null;
        IAd.InterstitialAdDidFailWithError = null;
        IAd.InterstitialAdDidClose = null;
    }
}

/*
 * ApplovinConfig starts the MAX SDK and sets Configured when the SDK's initialized callback fires.
 * WatchAdApplovin runs a single rewarded ad per instance and gives up at once if Configured is
 * still false. Otherwise a coroutine on DialogManager subscribes to the static rewarded-ad events
 * of MaxSdkCallbacks and requests the ad. The loaded handler shows the ad. The failed or displayed
 * handler sets the inherited isDone and isSuccess flags, sends a tracking event and unsubscribes.
 * The handlers act on the ad unit id carried by the event and never compare it with
 * Provider.ZoneId.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Monetization;

public class ApplovinConfig : Singleton<ApplovinConfig>
{
    /// <summary>
    /// Stays false until the SDK's initialized callback runs; ConfigureAds returns early only once
    /// it is true.
    /// </summary>
    public bool Configured = false;
    public string AppKey = "YOUR_APPLOVIN_SDK_KEY";
    public string PlacementKey = string.Empty;
    public string TestAds = "false";

    public void ConfigureAds()
    {
        if (this.Configured)
            return;

        MaxSdkAndroid.SetSdkKey(this.AppKey);
        MaxSdkAndroid.InitializeSdk();

        if (this.TestAds == null)
            this.TestAds = "true";

        // The handler is attached after InitializeSdk has been called, and it is the only place
        // that sets Configured.
        MaxSdkCallbacks.OnSdkInitializedEvent += (MaxSdkBase.SdkConfiguration sdkConfiguration) =>
        {
            Logger.Info("ApplovinConfig Configured=true");
            this.Configured = true;
        };
    }
}

public class WatchAdApplovin : WatchAdBase
{

    public WatchAdApplovin(AdProvider provider)
    {
        Provider = provider;

        funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;

        if (Singleton<ApplovinConfig>.Instance.Configured)
        {
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "watch_ad_applovin_cyi", "", "", "", "ad_start", "", "applovin", Provider.Key, "", "");
            Singleton<DialogManager>.Instance.StartCoroutine(ShowAd());
        }
        else
        {
            isDone = true;
            isSuccess = false;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "applovin_ads_not_initialized", "", "", "", "ad_failed", "", "applovin", Provider.Key, "", "");
            Logger.Warn("Applovin was not initialized");
        }
    }

    ~WatchAdApplovin()
    {
        // Unsubscribes the handlers from the static SDK events in case neither terminal handler
        // has already done so.
        this.removeListeners();
    }

    private IEnumerator ShowAd()
    {
        Logger.Info("applovin load and show ad with zoneid=" + Provider.ZoneId);
        
        // Listeners are attached before LoadRewardedAd, so the loaded or failed callback finds
        // them in place.
        addListeners();
        MaxSdkAndroid.LoadRewardedAd(Provider.ZoneId);
        
        yield return null;
    }

    private void addListeners()
    {
        MaxSdkCallbacks.OnRewardedAdLoadedEvent += OnRewardedAdLoadedEvent;
        MaxSdkCallbacks.OnRewardedAdLoadFailedEvent += OnRewardedAdFailedEvent;
        MaxSdkCallbacks.OnRewardedAdDisplayedEvent += OnRewardedAdDisplayedEvent;
    }

    private void removeListeners()
    {
        MaxSdkCallbacks.OnRewardedAdLoadedEvent -= OnRewardedAdLoadedEvent;
        MaxSdkCallbacks.OnRewardedAdLoadFailedEvent -= OnRewardedAdFailedEvent;
        MaxSdkCallbacks.OnRewardedAdDisplayedEvent -= OnRewardedAdDisplayedEvent;
    }


    private void OnRewardedAdLoadedEvent(string adUnitId)
    {
        // The ad is shown only if the SDK reports that unit ready; otherwise nothing is shown and
        // neither flag changes.
        if (MaxSdkAndroid.IsRewardedAdReady(adUnitId))
        {
            MaxSdkAndroid.ShowRewardedAd(adUnitId);
        }
    }

    private void OnRewardedAdFailedEvent(string adUnitId, int errorCode)
    {
        Logger.Warn("Applovin ad is not loaded/available for placement " + adUnitId);
        
        this.isDone = true;
        this.isSuccess = false;
        // The SDK's errorCode goes into the eleventh argument as a string; no other tracking call
        // in this file fills that slot.
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "applovin_ad_not_loaded", "", "", "", "ad_not_available", "", "applovin", Provider.Key, errorCode.ToString(), "");
        Logger.Warn("applovin monetization failed to get ready, bailing...");
        this.removeListeners();
    }

    private void OnRewardedAdDisplayedEvent(string adUnitId)
    {
        Logger.Warn("Applovin ad was displayed for zoneId=" + adUnitId);

        this.isDone = true;
        // Success is recorded when the ad is displayed, not when it finishes or grants a reward.
        this.isSuccess = true;
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "", "", "", "", "ad_complete", "", "applovin", Provider.Key, "", "");
        // After this, the instance no longer reacts to later rewarded-ad events from the SDK.
        this.removeListeners();
    }

    private void OnAppLovinEventReceived(string ev)
    {
        if (ev.Contains("LOADEDREWARDED"))
        {
            // Rewarded video is available to be displayed
        }
        else if (ev.Contains("LOADREWARDEDFAILED"))
        {
            // Rewarded video failed to load
        }
        else if (ev.Contains("DISPLAYEDREWARDED"))
        {
            // Rewarded video was displayed to user
        }
    }
}

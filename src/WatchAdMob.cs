/*
 * Runs one AdMob interstitial per instance. The constructor builds the ad and subscribes to its
 * events. If AdMobConfig reports itself configured, the constructor logs an ad_start event and
 * starts a coroutine that requests the ad. The load handler shows the ad at once. The outcome is
 * reported through the inherited isDone and isSuccess flags: a load failure marks the attempt done
 * and unsuccessful, a close marks it done and successful, and both paths send a tracking event and
 * destroy the interstitial.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using GoogleMobileAds.Api;
using DG.Tweening;
using UnityEngine;

public class WatchAdMob : WatchAdBase
{
	InterstitialAd interstitial;
	public WatchAdMob(AdProvider provider)
	{
		// The provider's ZoneId is used as the AdMob ad unit id.
		interstitial = new InterstitialAd(provider.ZoneId);
		interstitial.OnAdLoaded += HandleOnAdLoaded;
		interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
		interstitial.OnAdOpening += HandleOnAdOpened;
		interstitial.OnAdClosed += HandleOnAdClosed;
		interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
		Provider = provider;
		funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;
		if (Singleton<AdMobConfig>.Instance.Configured)
		{
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "watch_ad_admob_cyi", "", "", "", "ad_start", "", "admob", Provider.Key, "", "");
			// StartCoroutine is called on the DialogManager instance, so that object hosts the
			// coroutine.
			Singleton<DialogManager>.Instance.StartCoroutine(ShowAd());
		}
		else
		{
			// No request is made here, so callers see the attempt finished and failed as soon as
			// the constructor returns.
			isDone = true;
			isSuccess = false;
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "admob_ads_not_initialized", "", "", "", "ad_failed", "", "admob", Provider.Key, "", "");
			Logger.Warn("AdMob was not initialized");
		}
	}

	~WatchAdMob()
	{
		if (interstitial != null)
		{
			interstitial.Destroy();
		}
	}

	private IEnumerator ShowAd()
	{
		Logger.Info("showing ad with placement " + Provider.ZoneId);
		AdRequest request = new AdRequest.Builder().Build();
		interstitial.LoadAd(request);
		// Yields only once; the rest of the flow runs through the event handlers.
		yield return null;
	}

	public void HandleOnAdLoaded(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdLoaded event received");
		// Shown as soon as it loads, with no further readiness check.
		interstitial.Show();
	}

	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		MonoBehaviour.print("HandleFailedToReceiveAd event received with message: " + args.Message);
		Logger.Warn("admob ad is not loaded/available for placement " + Provider.ZoneId);
		isDone = true;
		isSuccess = false;
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "admob_ad_not_loaded", "", "", "", "ad_not_available", "", "admob", Provider.Key, "", "");
		Logger.Warn("admob failed to get ready, bailing...");
		interstitial.Destroy();
	}

	public void HandleOnAdOpened(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdOpened event received");
	}

	public void HandleOnAdClosed(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdClosed event received");
		interstitial.Destroy();
		isDone = true;
		// Any close counts as success; no reward or completion event is checked.
		isSuccess = true;
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "", "", "", "", "ad_complete", "", "admob", Provider.Key, "", "");
	}

	public void HandleOnAdLeavingApplication(object sender, EventArgs args)
	{
		MonoBehaviour.print("HandleAdLeavingApplication event received");
	}
}

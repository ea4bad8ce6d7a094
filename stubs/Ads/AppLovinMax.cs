// Stand-in for AppLovin MAX (global MaxSdk*): plain stand-in, the SDK initializes but every rewarded ad load fails (no fill) on the next frame.
using System;
using UnityEngine;

public class MaxSdkBase
{
    public class SdkConfiguration
    {
    }
}

public class MaxSdkAndroid : MaxSdkBase
{
    // AppLovin's "no fill" error code.
    const int NoFill = 204;

    public static void SetSdkKey(string sdkKey)
    {
    }

    public static void InitializeSdk()
    {
        EngineLoop.Post(() => MaxSdkCallbacks.RaiseSdkInitialized(new SdkConfiguration()));
    }

    public static void LoadRewardedAd(string adUnitIdentifier)
    {
        EngineLoop.Post(() => MaxSdkCallbacks.RaiseRewardedAdLoadFailed(adUnitIdentifier, NoFill));
    }

    public static bool IsRewardedAdReady(string adUnitIdentifier)
    {
        // Always false here. The SDK reports true once a rewarded ad for that unit has loaded.
        return false;
    }

    public static void ShowRewardedAd(string adUnitIdentifier)
    {
    }
}

public class MaxSdkCallbacks
{
    public static event Action<MaxSdkBase.SdkConfiguration> OnSdkInitializedEvent;
    public static event Action<string> OnRewardedAdLoadedEvent;
    public static event Action<string, int> OnRewardedAdLoadFailedEvent;
    public static event Action<string> OnRewardedAdDisplayedEvent;

    internal static void RaiseSdkInitialized(MaxSdkBase.SdkConfiguration configuration)
    {
        if (OnSdkInitializedEvent != null)
            OnSdkInitializedEvent(configuration);
    }

    internal static void RaiseRewardedAdLoadFailed(string adUnitIdentifier, int errorCode)
    {
        if (OnRewardedAdLoadFailedEvent != null)
            OnRewardedAdLoadFailedEvent(adUnitIdentifier, errorCode);
    }
}

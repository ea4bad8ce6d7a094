// Stand-in for the Vungle SDK (global Vungle): plain stand-in, the SDK initializes but no advert is ever available.
using System;
using UnityEngine;

public class AdFinishedEventArgs : EventArgs
{
    public bool IsCompletedView;
}

public class Vungle
{
    public static event Action onInitializeEvent;
    public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;

    public static void init(string appId)
    {
        EngineLoop.Post(() =>
        {
            if (onInitializeEvent != null)
                onInitializeEvent();
        });
    }

    public static void loadAd(string placementId)
    {
    }

    public static bool isAdvertAvailable(string placementId)
    {
        return false;
    }

    public static void playAd(string placementId)
    {
    }
}

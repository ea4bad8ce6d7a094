// Stand-in for the UnityDeeplinks plug-in, as the project modified it (a Singleton with firstTimeLobbyLoaded): no OS delivers links here; onDeeplink is the entry the native side would call.
using System;
using UnityEngine;

/// <summary>
/// Receives app links and hands them to DeeplinkAction. Links that arrive before the lobby has
/// loaded for the first time wait until it has, together with a link saved from a push
/// notification.
/// </summary>
public class UnityDeeplinks : Singleton<UnityDeeplinks>
{
    public bool firstTimeLobbyLoaded = false;

    private string pendingDeeplink = string.Empty;

    void Start()
    {
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LOBBY_POPULATED, lobbyPopulated);
    }

    void OnDestroy()
    {
        base.OnDestroy();
        if (Singleton<ApplicationManager>.Instance && Singleton<ApplicationManager>.Instance.EvtQueue != null)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_POPULATED, lobbyPopulated);
        }
    }

    /// <summary>
    /// Called with the link the app was opened with.
    /// </summary>
    public void onDeeplink(string deeplink)
    {
        Logger.Info("onDeeplink: " + deeplink);
        if (string.IsNullOrEmpty(deeplink))
        {
            return;
        }
        if (!firstTimeLobbyLoaded)
        {
            pendingDeeplink = deeplink;
            return;
        }
        new DeeplinkAction(deeplink).Perform();
    }

    private void lobbyPopulated(object o, EventArgs e)
    {
        if (firstTimeLobbyLoaded)
        {
            return;
        }
        firstTimeLobbyLoaded = true;

        string deeplink = pendingDeeplink;
        pendingDeeplink = string.Empty;
        PushNotification pn = Singleton<PushNotification>.Instance;
        if (string.IsNullOrEmpty(deeplink) && pn != null)
        {
            deeplink = pn.SavedPNDeeplink;
        }
        if (pn != null)
        {
            pn.SavedPNDeeplink = string.Empty;
        }
        if (!string.IsNullOrEmpty(deeplink))
        {
            onDeeplink(deeplink);
        }
    }
}

/*
 * Connects the UTNotifications manager to the app. Start hooks the receive and click handlers and
 * waits for the INIT_SESSION event; only then does SessionInit attach the registration callback
 * and initialize the manager, and the registration id it reports is sent to the API as the push
 * token. A clicked notification whose userData holds a "deep_link" entry is passed to
 * UnityDeeplinks at once, or kept in SavedPNDeeplink while the lobby has not yet loaded for the
 * first time.
 */
using System;
using UnityEngine;
using UTNotifications;
using System.Collections.Generic;


public class PushNotification : Singleton<PushNotification>
{
    [HideInInspector]
    public Manager NotifManager;

    /// <summary>
    /// Holds a deep link from a clicked notification until the lobby has loaded; empty means
    /// nothing is pending.
    /// </summary>
    public string SavedPNDeeplink = string.Empty;

    void Start()
    {
        NotifManager = Manager.Instance;
        NotifManager.OnNotificationsReceived += handleNotifReceived;
        NotifManager.OnNotificationClicked += handleNotifClicked;
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.INIT_SESSION, SessionInit);
    }
    void SessionInit(object o, EventArgs ea) {
        // The registration callback is attached before Initialize is called, so it is in place
        // when the manager reports an id.
        NotifManager.OnSendRegistrationId += handleRegistrationId;
        Logger.Info("Initializing NotifManager");
        NotifManager.Initialize(false, 0, false);
    }
    void handleRegistrationId(string providerName, string registrationId)
    {
        // Here you can send your registrationId to your server, some Analytics
        // or anything you think is useful
        Logger.Warn("Received registration ID: " + registrationId);
        Singleton<ApplicationManager>.Instance.API.SETPNTOKEN(registrationId);
    }

    void handleNotifClicked(ReceivedNotification notification)
    {
        Logger.Info(
            string.Format("Notif ID: {0} Text {1} clicked", notification.id, notification.text));

        if (notification.userData != null)
        {
            foreach (var kvp in notification.userData)
            {
                Logger.Info(
                    string.Format("PN::handleNotifClicked: Key = {0}, Value = {1}", kvp.Key, kvp.Value));
            }
        }

        // Only the "deep_link" key drives navigation; any other keys are just logged by the loop
        // above.
        if (notification.userData != null && notification.userData.ContainsKey("deep_link"))
        {
            Logger.Info("Notification data included deeplink: " + notification.userData["deep_link"]);
            var deepLink = notification.userData["deep_link"];
            Logger.Info("Saved pushnotification for processing later...");


            // While firstTimeLobbyLoaded is false the link is stored, overwriting any earlier
            // saved link; once it is true the link is forwarded immediately.
            if (!Singleton<UnityDeeplinks>.Instance.firstTimeLobbyLoaded)
            {
                SavedPNDeeplink = deepLink;
            }
            else
            {
                Singleton<UnityDeeplinks>.Instance.onDeeplink(deepLink);
            }
        }
    }
    void handleNotifReceived(IList<ReceivedNotification> notifications)
    {
        foreach (var notification in notifications)
        {
            Logger.Info(string.Format("Notif ID: {0} Text {1} received", notification.id, notification.text));
        }
    }
    void OnDestroy()
    {
        // Each unsubscribe is guarded by Unity's object truth check, so a missing manager or
        // ApplicationManager is skipped instead of dereferenced.
        base.OnDestroy();
        if(NotifManager)
        NotifManager.OnNotificationsReceived -= handleNotifReceived;
        if (Singleton<ApplicationManager>.Instance)
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(
                Constants.EVENT_TYPE.INIT_SESSION, SessionInit);
    }
}

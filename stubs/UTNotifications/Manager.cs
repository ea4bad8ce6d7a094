// Stand-in for UTNotifications (namespace UTNotifications): plain stand-in, no push service; it hands out a made-up registration id, and tests tap notifications with Click.
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public readonly string text;
        public readonly int id;
        public readonly IDictionary<string, string> userData;

        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            this.text = text;
            this.id = id;
            this.userData = userData;
        }
    }

    public class Manager : MonoBehaviour
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
        public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);
        public delegate void OnNotificationClickHandler(ReceivedNotification notification);

        public const string StandInProvider = "StandIn";
        public const string StandInRegistrationId = "standin-registration-id";

        public event OnSendRegistrationIdHandler OnSendRegistrationId;
        public event OnNotificationsReceivedHandler OnNotificationsReceived;
        public event OnNotificationClickHandler OnNotificationClicked;

        static Manager instance;

        public static Manager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("UTNotificationsManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Manager>();
                }
                return instance;
            }
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            // A push provider answers registration later; the stand-in's made-up id comes on the next frame.
            EngineLoop.Post(() => SendRegistrationId(StandInProvider, StandInRegistrationId));
            return true;
        }

        // No notification is ever scheduled, so there is none to cancel.
        public void CancelNotification(int id)
        {
        }

        /// <summary>Tests: hand out a registration id as the push provider would.</summary>
        public void SendRegistrationId(string providerName, string registrationId)
        {
            if (OnSendRegistrationId != null)
                OnSendRegistrationId(providerName, registrationId);
        }

        /// <summary>Tests: the player taps a notification (which opens the app).</summary>
        public void Click(ReceivedNotification notification)
        {
            if (OnNotificationClicked != null)
                OnNotificationClicked(notification);
        }

        /// <summary>The host's typed command: the player taps a notification that carries this deep link.</summary>
        public void TapLink(string deepLink)
        {
            Click(new ReceivedNotification("", "", 0, new Dictionary<string, string> { { "deep_link", deepLink } }, null, 0));
        }
    }
}

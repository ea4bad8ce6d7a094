/*
 * Shows one entry in a notification feed: a friend's heart or accepted request, a purchase
 * receipt, a daily-comp reminder, a tournament spin reward, or a load-more row. One of the two
 * SetNotifData overloads, or SetFakeData, records the type and fields, then SetNotifUI writes the
 * message and a relative age into the child TMP_Text objects named "Name" and "Time". NewEntry
 * compares the entry's update time with the caller's last-seen time to add an unread marker.
 * LoadMore forwards a tap to whatever callback the owner assigned.
 */
using UnityEngine;
using TMPro;
using System;
using Pathfinding.Serialization.JsonFx;
using BestHTTP;
using CommonExtensions;

public class NotifFeedData : FriendData
{
    public enum FEED_TYPE
    {
        INCOMING_GIFT,
        USER_FRIEND_REQUEST_ACCEPTED,
        MULTI_USER_INCOMING_GIFTS,
        MULTI_USER_FRIEND_REQUEST_ACCEPTED,
        PURCHASE_RECEIPT,
        DAILY_COMP_TIMER,
        HEART_TIMER,
        LOAD_MORE,
        WATCH_TO_EARN,
        TOURNAMENT_INCENTIVE_NEW_INSTALL,
        TOURNAMENT_INCENTIVE_REFERRAL,
        INVALID
    }
    public FEED_TYPE NotificationType;
    public long LastUpdatedMs;
    public long NotifLastSeen;
    public string Key;
    public string PackageKey;

    public GameObject LoadMoreText;
    public GameObject LoadMoreLoading;
    public Action<GameObject> LoadMoreAction;

    /// <summary>
    /// Stays -1 unless the type is one of the two multi-user kinds, because only those read
    /// subject_user_count.
    /// </summary>
    public int SubjectUserCount = -1;
    /// <summary>
    /// Stays -1 unless the type is a tournament incentive.
    /// </summary>
    public long SpinCount = -1;
    public string TournamentTypeLocString = string.Empty;

    /// <summary>
    /// The font and size tags apply only to the text after the name, so the name keeps the label's
    /// own style.
    /// </summary>
    private string SingleHeartFeedMessage = "{0}<font=\"Lato-Notif SDF\"><size=50>  sent you a heart!";
    private string MultiHeartFeedMessage = "{0}<font=\"Lato-Notif SDF\"><size=50>  & {1} others sent you hearts!";

    private string SingleAcceptFeedMessage = "{0}<font=\"Lato-Notif SDF\"><size=50>  accepted your friend request!";
    private string MultiAcceptFeedMessage = "{0}<font=\"Lato-Notif SDF\"><size=50>  & {1} others accepted your friend request";

    private string PurchaseMessage = "Thanks for your purchase! You have been awarded {0}.";

    private string DailyCompMessage = "Collect your Daily Comp before it expires!";

    private string TournamentNewInstallMessage = "<font=\"Lato-Notif SDF\">You and </font>{0} <font=\"Lato-Notif SDF\"> earned {1} {2} spins. Invite your friends to earn more spins!";
    private string TournamentReferralMessage = "<font=\"Lato-Notif SDF\">You earned {0} {1} spins by referring </font> {2}. <font=\"Lato-Notif SDF\"> Invite more friends to earn more spins!";
    /// <summary>
    /// A non-empty timetext replaces the computed age; an empty string falls back to the age worked
    /// out from LastUpdatedMs.
    /// </summary>
    public void SetNotifData( FEED_TYPE t, string timetext )
    {
        NotificationType = t;
        SetNotifUI( timetext );
    }

    /// <summary>
    /// The subject user block is optional: without it Info keeps whatever it held and no photo
    /// download starts.
    /// </summary>
    public void SetNotifData( FEED_TYPE t, JSONNode notif, long notifLastSeen )
    {
        NotificationType = t;
        
        if (notif["subject_user"] != null)
        {
            JSONNode subject_user = notif["subject_user"];
            
            Info.UserId = subject_user["user_id"].AsInt64;
            Info.DisplayName = (string)subject_user["display_name"];
            Info.Photo = (string)subject_user["photo"];
            
            Logger.Info("Setting Notif Data for UserId: " + Info.UserId);
            
            // Runs after Info.Photo is set, so the download uses this entry's photo value.
            DownloadPhoto();
        }
        LastUpdatedMs = notif["last_updated_milli_ts"].AsInt64;
        PackageKey = (string)notif["package_key"];

        NotifLastSeen = notifLastSeen;
        Key = (string)notif["key"];
        
        if (NotificationType == FEED_TYPE.MULTI_USER_FRIEND_REQUEST_ACCEPTED || NotificationType == FEED_TYPE.MULTI_USER_INCOMING_GIFTS)
        {
            SubjectUserCount = notif["subject_user_count"].AsInt;
        }
        else if(NotificationType == FEED_TYPE.TOURNAMENT_INCENTIVE_NEW_INSTALL || NotificationType == FEED_TYPE.TOURNAMENT_INCENTIVE_REFERRAL)
        {
            SpinCount = notif["spin_count"].AsInt;
            // Only the localization key is stored here; SetNotifUI resolves it when it builds the
            // message.
            TournamentTypeLocString = "tournament_type_" + notif["tournament_type"].sanitizeJSON();
        }
        
        Logger.Info( string.Format(@"NotifType: {0} LastSeen: {1} UserId: {2}", NotificationType, LastUpdatedMs, Info.UserId ) );
        SetNotifUI("");
    }

    /// <summary>
    /// With NotifLastSeen left at 0, the entry shows "0m ago*": the age is about zero minutes and
    /// the current time is later than 0.
    /// </summary>
    public void SetFakeData(FEED_TYPE t)
    {
        NotificationType = t;
        LastUpdatedMs = DateTime.UtcNow.ToUnixTimeMs();
        SetNotifUI("");
    }

    /// <summary>
    /// Types with no case here (HEART_TIMER, LOAD_MORE, INVALID), and any case that ends with an
    /// empty message, leave the "Name" text as it was.
    /// </summary>
    private void SetNotifUI( string timetext = "" )
    {

        Transform nameTran = this.gameObject.transform.Find( @"Name" );

        if (nameTran)
        {
            string msg = string.Empty;

            // Names shorter than six characters are padded with spaces to six, e.g. "Bo" becomes
            // "Bo" plus four spaces, which keeps the gap before the message text.
            string name = Info.DisplayName.Length >= 6 ? Info.DisplayName : Info.DisplayName.PadRight(6);

            switch (NotificationType)
            {
                case FEED_TYPE.USER_FRIEND_REQUEST_ACCEPTED:
                    msg = string.Format(SingleAcceptFeedMessage, name);
                    break;
                case FEED_TYPE.MULTI_USER_FRIEND_REQUEST_ACCEPTED:
                    msg = string.Format(MultiAcceptFeedMessage, name, SubjectUserCount);
                    break;
                case FEED_TYPE.INCOMING_GIFT:
                    msg = string.Format(SingleHeartFeedMessage, name);
                    break;
                case FEED_TYPE.MULTI_USER_INCOMING_GIFTS:
                    msg = string.Format(MultiHeartFeedMessage, name, SubjectUserCount);
                    break;
                case FEED_TYPE.PURCHASE_RECEIPT:
                    // The purchased product's name is looked up through a key built from
                    // PackageKey, e.g. "loc_" + key + "_notification_text".
                    string prodName = Localization.GetLocString("loc_" + PackageKey + "_notification_text", false, false);
                    msg = string.Format(PurchaseMessage, prodName);
                    break;
                case FEED_TYPE.DAILY_COMP_TIMER:
                    msg = DailyCompMessage;
                    break;
                case FEED_TYPE.WATCH_TO_EARN:
                    string feedMsg = Localization.GetLocString( "loc_watch_to_earn_default_granted_notif" );
                    long amt = 0;
                    // If there are no rewards, the amount passed to the format is 0.
                    if (ApplicationManager.Instance.User.W2E.Rewards.Count > 0)
                    {
                        amt = ApplicationManager.Instance.User.W2E.Rewards[0].Amount;
                    }
                    msg = string.Format(feedMsg, amt);
                    msg = "";
                    break;
                case FEED_TYPE.TOURNAMENT_INCENTIVE_NEW_INSTALL:
                    msg = string.Format(TournamentNewInstallMessage, name, SpinCount, Localization.GetLocString(TournamentTypeLocString));
                    break;
                case FEED_TYPE.TOURNAMENT_INCENTIVE_REFERRAL:
                    msg = string.Format(TournamentReferralMessage, SpinCount, Localization.GetLocString(TournamentTypeLocString), name);
                    break;
            }

            if(!string.IsNullOrEmpty(msg))
                nameTran.GetComponent<TMP_Text>().text = msg;
        }

        Transform timeTran = this.gameObject.transform.Find( @"Time" );
        if (timeTran)
        {
            if (timetext != "")
            {
                timeTran.GetComponent<TMP_Text>().text = timetext;
            }
            else
            {
                // Each unit is rounded (Math.Round rounds halves to the even number) and then
                // tested in order. 13 hours gives 0.54 days, which rounds to 1, so the text is "1d
                // ago". 40 minutes gives 0.67 hours, which rounds to 1, so the text is "1h ago".
                // 20 minutes stays in minutes as "20m ago".
                TimeSpan difference = (DateTime.UtcNow - CommonExtensions.CommonExtensions.FromUnixTimeMs(LastUpdatedMs));
                if ((Math.Round(difference.TotalDays)) > 0)
                {
                    timeTran.GetComponent<TMP_Text>().text = (Math.Round(difference.TotalDays)) + "d ago" + NewEntry();
                }
                else if((Math.Round(difference.TotalHours)) > 0)
                {
                    timeTran.GetComponent<TMP_Text>().text = (Math.Round(difference.TotalHours)) + "h ago" + NewEntry();
                }
                else
                {
                    timeTran.GetComponent<TMP_Text>().text = (Math.Round(difference.TotalMinutes)) + "m ago" + NewEntry();
                }
            }
        }
    }

    /// <summary>
    /// Returns "*" when the entry was updated after the last-seen time, so unread entries get a
    /// trailing marker on their age text.
    /// </summary>
    string NewEntry()
    {
        if( LastUpdatedMs > NotifLastSeen )
        {
            return "*";
        }

        return string.Empty;
    }

    /// <summary>
    /// Does nothing until an owner assigns LoadMoreAction; otherwise it passes this row's
    /// GameObject to that callback.
    /// </summary>
    public void LoadMore()
    {
        if (LoadMoreAction != null)
        {
            LoadMoreAction(this.gameObject);
        }
    }
}

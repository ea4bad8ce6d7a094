/*
 * Keeps a list of open dialogs and a first-in-first-out queue of waiting ones. Show looks up the
 * DialogData, builds the dialog's GameObject under the canvas, registers it in openDialogs,
 * activates it and hands it its data. Enqueue holds a dialog back while anything is open or
 * queued. CloseDialog unregisters and destroys a dialog, raises OnCloseDialog and opens the next
 * queued dialog once none is left open. Entries destroyed without CloseDialog are pruned only when
 * the open count is taken. DownloadGeneralData fetches the gender and country arrays over HTTP and
 * swaps the two public lists on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Opens, queues and closes the dialogs. Each dialog is built under the dialog canvas (a child of
/// this object) from its DialogData, gets its data through the UpdateDialog overload the data fits,
/// and answers its opener through the callbacks given to Show. Also holds the general data file
/// (gender and country lists) and serves as a coroutine host that outlives the dialogs.
/// </summary>
public class DialogManager : Singleton<DialogManager>
{
    /// <summary>
    /// Raised by CloseDialog with the type of the closed dialog, after its GameObject is passed to
    /// Destroy; ForceCloseAllDialogs raises it once for each live dialog it closes.
    /// </summary>
    public static event Action<DialogData.DIALOG> OnCloseDialog;

    public float DialogAnimationLength = 0.25f;

    /// <summary>
    /// Both lists start empty and are replaced whole by OnGeneralDataDownloaded after a successful
    /// parse; a failed request leaves them as they were.
    /// </summary>
    public JSONArray GenderList = new JSONArray();
    public JSONArray CountryCode = new JSONArray();

    private const string DIALOG_CANVAS = "DialogCanvas";

    /// <summary>
    /// Dialogs shown and not yet closed, newest last. Entries destroyed elsewhere compare equal to
    /// null under Unity's operator and are dropped by GetOpenDialogCount.
    /// </summary>
    private List<GenericDialog> openDialogs = new List<GenericDialog>();
    /// <summary>
    /// Dialogs waiting from Enqueue. They are later shown with no onAccept or onReject, so nothing
    /// answers their opener.
    /// </summary>
    private Queue<KeyValuePair<DialogData.DIALOG, Dictionary<string, object>>> queuedDialogs = new Queue<KeyValuePair<DialogData.DIALOG, Dictionary<string, object>>>();

    /// <summary>
    /// What each dialog is made of. A DIALOG with no dialog class of its own uses PlainDialog.
    /// </summary>
    private static readonly Dictionary<DialogData.DIALOG, DialogData> dialogs = new Dictionary<DialogData.DIALOG, DialogData>
    {
        { DialogData.DIALOG.ONE_BUTTON, new DialogData(DialogData.DIALOG.ONE_BUTTON, typeof(PlainDialog)) },
        { DialogData.DIALOG.YESNO, new DialogData(DialogData.DIALOG.YESNO, typeof(PlainDialog)) },
        { DialogData.DIALOG.DROPDOWN, new DialogData(DialogData.DIALOG.DROPDOWN, typeof(PlainDialog)) },
        { DialogData.DIALOG.BUY_PAGE, new DialogData(DialogData.DIALOG.BUY_PAGE, typeof(BuyPageDialog), typeof(BuyPageOffers)) },
        { DialogData.DIALOG.PLEASE_WAIT, new DialogData(DialogData.DIALOG.PLEASE_WAIT, typeof(PleaseWaitDialog)) },
        { DialogData.DIALOG.WATCH_TO_EARN_INTRO, new DialogData(DialogData.DIALOG.WATCH_TO_EARN_INTRO, typeof(WatchToEarnIntroDialog)) },
        { DialogData.DIALOG.WATCH_TO_EARN_OUTRO, new DialogData(DialogData.DIALOG.WATCH_TO_EARN_OUTRO, typeof(PlainDialog)) },
        { DialogData.DIALOG.WATCH_TO_EARN_NO_ADS, new DialogData(DialogData.DIALOG.WATCH_TO_EARN_NO_ADS, typeof(PlainDialog)) },
        { DialogData.DIALOG.QUEST_TASK, new DialogData(DialogData.DIALOG.QUEST_TASK, typeof(QuestTasksDialog), typeof(LobbySpecialItem)) },
        { DialogData.DIALOG.QUESTS_HELP, new DialogData(DialogData.DIALOG.QUESTS_HELP, typeof(PlainDialog)) },
        { DialogData.DIALOG.QUEST_COMPLETE, new DialogData(DialogData.DIALOG.QUEST_COMPLETE, typeof(QuestCompleteDialog), typeof(LobbySpecialItem)) },
        { DialogData.DIALOG.QUEST_TOO_MANY_TICKETS, new DialogData(DialogData.DIALOG.QUEST_TOO_MANY_TICKETS, typeof(QuestTooManyTicketsDialog), typeof(LobbySpecialItem)) },
        { DialogData.DIALOG.HEART_HELP, new DialogData(DialogData.DIALOG.HEART_HELP, typeof(PlainDialog)) },
        { DialogData.DIALOG.HEART_MACHINE_1_DIALOG, new DialogData(DialogData.DIALOG.HEART_MACHINE_1_DIALOG, typeof(HeartMachineDialog)) },
        { DialogData.DIALOG.HEART_MACHINE_2_DIALOG, new DialogData(DialogData.DIALOG.HEART_MACHINE_2_DIALOG, typeof(HeartMachineDialog)) },
        { DialogData.DIALOG.HEART_MACHINE_3_DIALOG, new DialogData(DialogData.DIALOG.HEART_MACHINE_3_DIALOG, typeof(HeartMachineDialog)) },
        { DialogData.DIALOG.CASH_MACHINE_SUMMARY, new DialogData(DialogData.DIALOG.CASH_MACHINE_SUMMARY, typeof(CashMachineGenericDialog), typeof(LeaderboardData)) },
        { DialogData.DIALOG.CASH_MACHINE_SUMMARY_EXPIRE, new DialogData(DialogData.DIALOG.CASH_MACHINE_SUMMARY_EXPIRE, typeof(CashMachineGenericDialog), typeof(LeaderboardData)) },
        { DialogData.DIALOG.CASH_MACHINE_LEADERBOARD, new DialogData(DialogData.DIALOG.CASH_MACHINE_LEADERBOARD, typeof(CashMachineLeaderboardDialog)) },
        { DialogData.DIALOG.CASH_MACHINE_REFER, new DialogData(DialogData.DIALOG.CASH_MACHINE_REFER, typeof(CashMachineGenericDialog)) },
        { DialogData.DIALOG.CASH_MACHINE_HOW_TO_PLAY, new DialogData(DialogData.DIALOG.CASH_MACHINE_HOW_TO_PLAY, typeof(CashMachineGenericDialog)) },
        { DialogData.DIALOG.CASH_MACHINE_UPGRADE, new DialogData(DialogData.DIALOG.CASH_MACHINE_UPGRADE, typeof(CashMachineUpgradeDialog)) },
        { DialogData.DIALOG.REPORT_A_BUG, new DialogData(DialogData.DIALOG.REPORT_A_BUG, typeof(ReportABugDialog)) },
        { DialogData.DIALOG.RECENT_WINNER, new DialogData(DialogData.DIALOG.RECENT_WINNER, typeof(RecentWinnerDialog), typeof(FriendData)) },
        { DialogData.DIALOG.PROFILE_PREVIEW, new DialogData(DialogData.DIALOG.PROFILE_PREVIEW, typeof(ProfilePreviewDialog), typeof(LeaderboardData)) },
        { DialogData.DIALOG.KEEP_PLAYING, new DialogData(DialogData.DIALOG.KEEP_PLAYING, typeof(KeepPlayingDialog)) },
        { DialogData.DIALOG.COMPLETE_PROFILE, new DialogData(DialogData.DIALOG.COMPLETE_PROFILE, typeof(CompleteProfileDialog)) },
        { DialogData.DIALOG.TOURNAMENT_HISTORY, new DialogData(DialogData.DIALOG.TOURNAMENT_HISTORY, typeof(TournamentHistoryDialog)) },
        { DialogData.DIALOG.TOURNAMENT_HELP, new DialogData(DialogData.DIALOG.TOURNAMENT_HELP, typeof(PlainDialog)) },
        { DialogData.DIALOG.TIMED_PROMO, new DialogData(DialogData.DIALOG.TIMED_PROMO, typeof(PlainDialog)) },
        { DialogData.DIALOG.SURVEY_INTRO, new DialogData(DialogData.DIALOG.SURVEY_INTRO, typeof(SurveyIntro)) },
        { DialogData.DIALOG.SURVEY_NEUTRAL, new DialogData(DialogData.DIALOG.SURVEY_NEUTRAL, typeof(SurveyNeutral)) },
        { DialogData.DIALOG.SURVEY_UNHAPPY, new DialogData(DialogData.DIALOG.SURVEY_UNHAPPY, typeof(SurveyUnhappy)) },
        { DialogData.DIALOG.SETTINGS, new DialogData(DialogData.DIALOG.SETTINGS, typeof(SettingsDialog)) },
        { DialogData.DIALOG.REDEEM_REFERRAL_CODE, new DialogData(DialogData.DIALOG.REDEEM_REFERRAL_CODE, typeof(RedeemReferralCodeDialog), typeof(ReferralCode)) },
        { DialogData.DIALOG.INVITABLE_FRIENDS, new DialogData(DialogData.DIALOG.INVITABLE_FRIENDS, typeof(InvitableFriendsDialog)) },
        { DialogData.DIALOG.GIFT, new DialogData(DialogData.DIALOG.GIFT, typeof(PlainDialog)) },
        { DialogData.DIALOG.DAILY_PROMO, new DialogData(DialogData.DIALOG.DAILY_PROMO, typeof(PlainDialog)) },
        { DialogData.DIALOG.BUY_MULTIPLIER_UPSELL, new DialogData(DialogData.DIALOG.BUY_MULTIPLIER_UPSELL, typeof(BuyMultiplierUpsellDialog), typeof(BuyPageTwoHourMultiplierData)) },
        { DialogData.DIALOG.CLAIM_INCENTIVE, new DialogData(DialogData.DIALOG.CLAIM_INCENTIVE, typeof(ClaimIncentiveDialog)) },
    };

    /// <summary>
    /// Gives null for a DIALOG with no entry in the table, which Show treats as not implemented.
    /// </summary>
    public DialogData GetDialogData(DialogData.DIALOG d)
    {
        DialogData data = null;
        dialogs.TryGetValue(d, out data);
        return data;
    }

    /// <summary>
    /// Searches for the child on every access and creates a bare GameObject the first time. Passing
    /// false to SetParent keeps the new object's local position, rotation and scale at their
    /// defaults.
    /// </summary>
    private Transform DialogCanvas
    {
        get
        {
            Transform canvas = transform.Find(DIALOG_CANVAS);
            if (canvas == null)
            {
                canvas = new GameObject(DIALOG_CANVAS).transform;
                canvas.SetParent(transform, false);
            }
            return canvas;
        }
    }

    /// <summary>
    /// Opens the dialog. data is a Dictionary of string or of object values (or null); onAccept
    /// gets the dialog's answer, onReject is called when it is closed without one.
    /// </summary>
    public GenericDialog Show(DialogData.DIALOG d, IDictionary data = null, Action<string> onAccept = null, Action onReject = null)
    {
        // Callers of Show must handle a null result: it comes back for a DIALOG missing from the
        // table and for one whose data is not implemented.
        DialogData dd = GetDialogData(d);
        if (dd == null || !dd.IsImplemented)
        {
            Logger.Warn("DialogManager: dialog " + d + " not implemented");
            return null;
        }

        Logger.Info("DialogManager: showing " + d);

        // Built inactive, so that every component is on it (as on a prefab) before any of them
        // wakes up. A dialog with a prefab under Resources "Dialogs/<DIALOG>" is copied from it.
        GameObject prefab = Resources.Load<GameObject>("Dialogs/" + d);
        // A prefab counts only if it carries the dialog class itself. One found without it is
        // ignored, and the dialog is built from an empty GameObject.
        bool fromPrefab = prefab != null && prefab.GetComponent(dd.DialogClass) != null;
        GameObject go = fromPrefab ? Instantiate(prefab) : new GameObject(d.ToString());
        // Replaces the "(Clone)" suffix that Instantiate adds, so the object is named after the
        // DIALOG either way.
        go.name = d.ToString();
        go.SetActive(false);
        go.transform.SetParent(DialogCanvas, false);
        // For a prefab the existing component is used. Otherwise the class is added, and the extra
        // types in dd.Components (such as LobbySpecialItem) are added too; a prefab gets none of
        // them.
        GenericDialog dialog = (fromPrefab ? go.GetComponent(dd.DialogClass) : go.AddComponent(dd.DialogClass)) as GenericDialog;
        foreach (Type component in fromPrefab ? new Type[0] : dd.Components)
        {
            go.AddComponent(component);
        }
        dialog.DialogType = d;
        // Registered before activation, so code that runs when the dialog is enabled already finds
        // it through IsOpen and GetOpenDialog.
        openDialogs.Add(dialog);
        go.SetActive(true);

        // A Dictionary<string, string> goes to the string overload, with the callbacks set first.
        // Anything else goes through the as-cast to the overload that takes the callbacks itself.
        // For example, a Hashtable passed as data reaches the dialog as null.
        Dictionary<string, string> strings = data as Dictionary<string, string>;
        if (strings != null)
        {
            dialog.SetCallbacks(onAccept, onReject);
            dialog.UpdateDialog(strings);
        }
        else
        {
            dialog.UpdateDialog(data as Dictionary<string, object>, onAccept, onReject);
        }

        return dialog;
    }

    /// <summary>
    /// Shows the dialog now if none is open, else once the dialogs before it have closed.
    /// </summary>
    public void Enqueue(DialogData.DIALOG d, Dictionary<string, object> data = null)
    {
        // Also checking the queue means a new dialog never overtakes queued ones, even at a moment
        // when none is open.
        if (GetOpenDialogCount() == 0 && queuedDialogs.Count == 0)
        {
            Show(d, data);
        }
        else
        {
            queuedDialogs.Enqueue(new KeyValuePair<DialogData.DIALOG, Dictionary<string, object>>(d, data));
        }
    }

    public GenericDialog GetOpenDialog(DialogData.DIALOG d)
    {
        // Scans from the end, so the most recently shown dialog of that type wins when several are
        // open. Destroyed entries are skipped but not removed.
        for (int i = openDialogs.Count - 1; i >= 0; i--)
        {
            if (openDialogs[i] != null && openDialogs[i].DialogType == d)
            {
                return openDialogs[i];
            }
        }
        return null;
    }

    public bool IsOpen(GenericDialog dialog)
    {
        // A dialog destroyed elsewhere gives false through Unity's null check, even while it is
        // still listed.
        return dialog != null && openDialogs.Contains(dialog);
    }

    private int GetOpenDialogCount()
    {
        // Drops dialogs destroyed without CloseDialog before counting, so they cannot keep the
        // queue waiting.
        openDialogs.RemoveAll(x => x == null);
        return openDialogs.Count;
    }

    /// <summary>
    /// Destroys the dialog and tells the listeners. Closing a dialog twice does nothing the second
    /// time. When the last open dialog closes, the next queued one opens.
    /// </summary>
    public void CloseDialog(GenericDialog dialog)
    {
        // Remove returns false for null, for an already closed dialog and for one this manager
        // never showed. Such calls return before anything is destroyed or raised.
        if (!openDialogs.Remove(dialog))
        {
            return;
        }

        // The type is read before Destroy. Unity delays the destruction to the end of the frame,
        // so the listeners called next still see the object.
        DialogData.DIALOG d = dialog.DialogType;
        Logger.Info("DialogManager: closing " + d);
        Destroy(dialog.gameObject);

        if (OnCloseDialog != null)
        {
            OnCloseDialog(d);
        }

        // A close shows at most one queued dialog, and only when nothing else is open. For
        // example, with A open and B and C queued, closing A shows B, and C waits for B to close.
        if (GetOpenDialogCount() == 0 && queuedDialogs.Count > 0)
        {
            KeyValuePair<DialogData.DIALOG, Dictionary<string, object>> next = queuedDialogs.Dequeue();
            Show(next.Key, next.Value);
        }
    }

    /// <summary>
    /// Closes every open dialog without answering their openers and drops the queued ones.
    /// </summary>
    public void ForceCloseAllDialogs(string reason)
    {
        Logger.Info("DialogManager: closing all dialogs, " + reason);
        // Cleared first, so the CloseDialog calls below find an empty queue and open nothing from
        // it.
        queuedDialogs.Clear();
        // Loops over a copy because CloseDialog removes from openDialogs. Already destroyed
        // entries are skipped here and dropped by the Clear below, without raising OnCloseDialog.
        foreach (GenericDialog dialog in new List<GenericDialog>(openDialogs))
        {
            if (dialog != null)
            {
                CloseDialog(dialog);
            }
        }
        openDialogs.Clear();
    }

    #region General data (gender and country lists)
    public void DownloadGeneralData()
    {
        Logger.Info("Starting general data download");
        // The answer arrives later in OnGeneralDataDownloaded; nothing here waits for it or
        // retries.
        HTTPRequest request = new HTTPRequest(new Uri(Constants.GENERAL_DATA_PATH), OnGeneralDataDownloaded);
        request.Send();
    }

    public void OnGeneralDataDownloaded(HTTPRequest request, HTTPResponse response)
    {
        // A null response or a failed status only logs. A parse exception is caught and logged, so
        // it never leaves the HTTP callback.
        if (response != null && response.IsSuccess)
        {
            Logger.Info("General Data Downloaded");
            try
            {
                JSONNode node = JSON.Parse(response.DataAsText);
                GenderList = node["gender_list"].AsArray;
                CountryCode = node["country_code"].AsArray;
            }
            catch (Exception e)
            {
                Logger.Error("JSON Decode Exception " + e.Message);
            }
        }
        else
        {
            Logger.Info("General Data Failed");
        }
    }
    #endregion
}

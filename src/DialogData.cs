using System;

/// <summary>
/// One entry of the DialogManager's dialog list: which component runs the dialog, which other
/// components its prefab carries, and whether it can be shown at all.
/// </summary>
public class DialogData
{
    public enum DIALOG
    {
        ONE_BUTTON,
        YESNO,
        DROPDOWN,
        BUY_PAGE,
        PLEASE_WAIT,
        WATCH_TO_EARN_INTRO,
        WATCH_TO_EARN_OUTRO,
        WATCH_TO_EARN_NO_ADS,
        QUEST_TASK,
        QUESTS_HELP,
        QUEST_COMPLETE,
        QUEST_TOO_MANY_TICKETS,
        HEART_HELP,
        HEART_MACHINE_1_DIALOG,
        HEART_MACHINE_2_DIALOG,
        HEART_MACHINE_3_DIALOG,
        CASH_MACHINE_SUMMARY,
        CASH_MACHINE_SUMMARY_EXPIRE,
        CASH_MACHINE_LEADERBOARD,
        CASH_MACHINE_REFER,
        CASH_MACHINE_HOW_TO_PLAY,
        CASH_MACHINE_UPGRADE,
        REPORT_A_BUG,
        RECENT_WINNER,
        PROFILE_PREVIEW,
        KEEP_PLAYING,
        COMPLETE_PROFILE,
        TOURNAMENT_HISTORY,
        TOURNAMENT_HELP,
        TIMED_PROMO,
        SURVEY_INTRO,
        SURVEY_NEUTRAL,
        SURVEY_UNHAPPY,
        SETTINGS,
        REDEEM_REFERRAL_CODE,
        INVITABLE_FRIENDS,
        GIFT,
        DAILY_PROMO,
        BUY_MULTIPLIER_UPSELL,
        CLAIM_INCENTIVE
    }

    public DIALOG Type;
    /// <summary>
    /// The GenericDialog subclass added to the dialog's object.
    /// </summary>
    public Type DialogClass;
    /// <summary>
    /// Other components the dialog's prefab carries beside the dialog (added after it, in order).
    /// </summary>
    public Type[] Components;
    public bool IsImplemented;

    public DialogData(DIALOG type, Type dialogClass, params Type[] components)
    {
        Type = type;
        DialogClass = dialogClass;
        Components = components;
        IsImplemented = dialogClass != null;
    }
}

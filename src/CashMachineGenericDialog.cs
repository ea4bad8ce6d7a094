/*
 * Fills several cash-machine dialogs from the current tournament's info: the refer dialog with the
 * referral code, how-to-play with time left in the contest, and summary dialogs with the user's
 * leaderboard row and points gained. The plain summary also starts a once-per-second countdown to
 * the next token refresh, held in TimerRun. That countdown is aborted before it restarts, on Close
 * and on OnDestroy. GotoLobby closes the dialog, waits for the close animation, moves to the lobby
 * and can then open a lobby section.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TMPro;

using CommonExtensions;



public class CashMachineGenericDialog : GenericDialog
{
    public TMP_Text HowToPlayDaysRemaining;

    public TMP_Text SummaryPoints;
    public TMP_Text SummaryMoreSpinsIn;

    public TMP_Text ReferralCode;

    /// <summary>
    /// The running summary countdown, if any; at most one runs per dialog.
    /// </summary>
    private Run TimerRun = null;

    public override void UpdateDialog(Dictionary<string, string> data)
    {
        // Info for the globally configured tournament key; when it is null, nothing is filled in
        // and only a warning is logged.
        TournamentInfo tInfo = ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(ApplicationManager.Instance.Globals.TournamentKey) : null;
        if(tInfo != null)
        {
            // Setup Referral Code
            if (ReferralCode)
            {
                ReferralCode.text = ApplicationManager.Instance.User.ReferralCode;
            }

            CashMachine cm = Common.SafeFind("Cash Machine Canvas").GetComponent<CashMachine>();

            switch (DialogType)
            {
                case DialogData.DIALOG.CASH_MACHINE_REFER:
                    break;
                case DialogData.DIALOG.CASH_MACHINE_HOW_TO_PLAY:
                    TimeSpan timeRemaining = tInfo.ContestEnd - Constants.GetWhiskyTime();
                    // Thresholds are strict, so a unit is used only above one of it: 29 hours left
                    // gives "1 day", exactly 24 hours gives "24 hours", and 45 minutes gives "45
                    // minutes".
                    if (timeRemaining.TotalDays > 1)
                    {
                        HowToPlayDaysRemaining.text = string.Format("{0} {1} remaining",
                            Math.Floor(timeRemaining.TotalDays),
                            Localization.SinglePlural("day", Math.Floor(timeRemaining.TotalDays)));
                    }
                    else if (timeRemaining.TotalHours > 1)
                    {
                        HowToPlayDaysRemaining.text = string.Format("{0} {1} remaining",
                            Math.Floor(timeRemaining.TotalHours),
                            Localization.SinglePlural("hour", Math.Floor(timeRemaining.TotalHours)));
                    }
                    else
                    {
                        HowToPlayDaysRemaining.text = string.Format("{0} {1} remaining",
                            Math.Floor(timeRemaining.TotalMinutes),
                            Localization.SinglePlural("minute", Math.Floor(timeRemaining.TotalMinutes)));
                    }
                    break;
                case DialogData.DIALOG.CASH_MACHINE_SUMMARY:
                case DialogData.DIALOG.CASH_MACHINE_SUMMARY_EXPIRE:
                    // Points are the current score minus the leaderboard's startingScore; for
                    // example, 1500 − 1200 gives 300, formatted and followed by " POINTS".
                    LeaderboardSRIA src = cm.ScrollView.gameObject.GetComponent<LeaderboardSRIA>();
                    LeaderboardFriendInfo gd = src.GetLeaderboardEntry(ApplicationManager.Instance.User.UserId);
                    // The user's own row is copied into this dialog's LeaderboardData only when
                    // the leaderboard has an entry for them.
                    if (gd != null)
                    {
                        this.GetComponent<LeaderboardData>().SetDataWithGO(DialogManager.Instance, gd as LeaderboardFriendInfo);
                    }

                    SummaryPoints.text = Localization.GetFormattedNumber(tInfo.CurrentScore - src.startingScore) + " POINTS";

                    if (DialogType == DialogData.DIALOG.CASH_MACHINE_SUMMARY)
                    {
                        // Aborting the old timer stops repeated UpdateDialog calls from running
                        // parallel countdowns that write the same text.
                        if(TimerRun != null)
                        {
                            TimerRun.Abort();
                        }

                        // Run every seconds
                        TimerRun = Run.Every(0f, 1f, () =>
                        {
                            // The time is recomputed from tInfo on every tick, so changes to its
                            // refresh time show up on the next second.
                            TimeSpan contestEndInfoTimeSpan = tInfo.NextPeriodicTokenRefresh - Constants.GetWhiskyTime();
                            // Each field is clamped at zero and padded to two digits; for example,
                            // 1h 5m 9s shows "01:05:09", and once the refresh time has passed the
                            // text shows "00:00:00".
                            int hoursLeft = contestEndInfoTimeSpan.Hours;
                            int minutesLeft = contestEndInfoTimeSpan.Minutes;
                            int secondsLeft = contestEndInfoTimeSpan.Seconds;

                            string hoursString = (hoursLeft > 0 ? hoursLeft : 0).ToString().PadLeft(2, '0');
                            string minutesString = (minutesLeft > 0 ? minutesLeft : 0).ToString().PadLeft(2, '0');
                            string secondsString = (secondsLeft > 0 ? secondsLeft : 0).ToString().PadLeft(2, '0');

                            SummaryMoreSpinsIn.text = string.Format("more spins in {0}:{1}:{2}", hoursString, minutesString, secondsString);
                        });
                    }

                    break;
                default:
                    break;
            }
        }
        else
        {
            Logger.Warn("CashMachineGenericDialog.UpdateDialog problem with ApplicationManager.Instance.User.Tournament");
        }
    }

    public override void Accept()
    {
        Close();
    }

    public override void Close()
    {
        DialogManager.Instance.CloseDialog(this);

        // The countdown is stopped after the close request so it no longer writes to the dialog's
        // text.
        if(TimerRun != null)
        {
            TimerRun.Abort();
        }
    }
    
    /// <summary>
    /// Also stops the countdown when the dialog is destroyed without going through Close.
    /// </summary>
    private void OnDestroy()
    {
        if (TimerRun != null)
        {
            TimerRun.Abort();
        }
    }

    public void GotoLobby(string section)
    {
        // The coroutine runs on DialogManager because this dialog is closed first, and
        // deactivating its object would stop a coroutine started on it.
        DialogManager.Instance.StartCoroutine(_GoToLobby(section));
    }

    private IEnumerator _GoToLobby(string section)
    {
        DialogManager.Instance.CloseDialog(this);
        // Waits twice the dialog animation length before switching to the lobby.
        yield return new WaitForSeconds(DialogManager.Instance.DialogAnimationLength * 2);
        LobbySpecialItem.GotoLobbyStatic();
        // An empty section only goes to the lobby. Otherwise the coroutine waits for
        // LOBBY_POPULATED; "social" then opens hearts, and any other value does nothing after the
        // wait.
        if (section != string.Empty)
        {
            yield return new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_POPULATED).Fire(false);

            switch(section)
            {
                case "social":
                    BottomNavigator.Instance.GoToHearts();
                    break;
            }
        }

        yield return null;
    }
}

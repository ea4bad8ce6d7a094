/*
 * Shows a tournament leaderboard dialog with a status banner above the winners list. UpdateDialog
 * stores the tournament key, passes it to the child localization texts that request it, and opens
 * the global tab. The global tab starts fetching winners for that key and picks a banner by
 * contest state: in progress (days left, or an hours:minutes countdown refreshed every 30 seconds)
 * or post-contest (final or not final). The other tabs hide the banners and stop the countdown,
 * and FixLayout switches padding and list height to match.
 */
using CommonExtensions;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using BestHTTP;

public class CashMachineLeaderboardDialog : GenericDialog
{
    [Header("Banner Shuffle Refs")]
    public GameObject BannerParent = null;
    public GameObject InProgressBanner = null;
    public GameObject DaysRemaining = null;
    public TMP_Text DaysText = null;
    public TMP_Text DaysSuffix = null;
    public GameObject HoursRemaining = null;
    public TMP_Text HoursText = null;
    /// <summary>
    /// When true, the in-progress banner is still shown but the days and hours displays stay
    /// hidden.
    /// </summary>
    public bool ignoreDate = false;

    public GameObject ResultsFinalBanner = null;
    public GameObject ResultsFinalRibbon = null;

    public GameObject ResultsNotFinalBanner = null;

    [Header("Winners Tab Refs")]
    public ScrollRect WinnersRect;
    public LeaderboardSRIA WinnersSRIA;

    private Run TimerRun = null;
    /// <summary>
    /// Empty until UpdateDialog runs; while it is empty, ShowBanner does nothing.
    /// </summary>
    private string TournamentKey = string.Empty;

    /// <summary>
    /// Layout pairs used by FixLayout: the Leaders values apply while a banner is shown, the Others
    /// values otherwise.
    /// </summary>
    public int MinHeightLeaders = 1225;
    public int MinHeightOthers = 1825;

    public int TopPaddingLeaders = 500;
    public int TopPaddingOthers = 550;

    /// <summary>
    /// Called by the dialog manager, generally from the response queue
    /// </summary>
    public override void UpdateDialog(Dictionary<string, string> data)
    {
        // The data must contain "tournament_key"; the indexer throws KeyNotFoundException without
        // it.
        TournamentKey = data["tournament_key"];
        // Passing true includes inactive children, so texts on hidden tabs also receive the key.
        LocalizationText[] localizationTexts = GetComponentsInChildren<LocalizationText>(true);

        foreach(LocalizationText lt in localizationTexts)
        {
            if(lt.AppendTournamentKey)
            {
                lt.TournamentKey = TournamentKey;
                lt.UpdateLoc();
            }
        }

        SwitchTab("global");
    }

    public override void Accept()
    {
    }

    /// <summary>
    /// Move away from this step (backward!)
    /// </summary>
    public override void Close()
    {
        DialogManager.Instance.CloseDialog(this);
    }

    /// <summary>
    /// Source values other than these three leave the dialog unchanged.
    /// </summary>
    public void SwitchTab(string source)
    {
        switch (source)
        {
            case "global":
                ShowBanner();
                break;
            case "self":
            case "friends":
                HideBanner();
                break;
        }
    }

    private void ShowBanner()
    {
        // Returns with banners, fetch and layout untouched when the key is empty or the user has
        // no tournament data.
        if (this.TournamentKey == string.Empty ||
            ApplicationManager.Instance.User.Tournament == null)
        {
            return;
        }

        TournamentInfo tInfo = ApplicationManager.Instance.User.Tournament.GetTournamentInfo(this.TournamentKey);
        if (tInfo == null)
        {
            return;
        }
        WinnersRect.GetComponent<LeaderboardSRIA>().StartFetching(this.TournamentKey);
        // HideBanner clears every banner, aborts any countdown and applies the Others layout, so
        // each branch below only turns on its own pieces.
        HideBanner();

        if (tInfo.CurrentState == TournamentInfo.CURRENT_STATE.CONTEST_ACTIVE)
        {
            InProgressBanner.SetActive(true);
            {
                if (!ignoreDate)
                {
                    TimeSpan timeLeft = tInfo.ContestEnd - Constants.GetWhiskyTime();
                    HoursRemaining.SetActive(false);
                    DaysRemaining.SetActive(false);

                    // Days counts whole days; for example, 2 days 3 hours shows "2", while 23h 50m
                    // falls to the hours countdown.
                    if (timeLeft.Days >= 1)
                    {
                        DaysRemaining.SetActive(true);
                        DaysText.text = timeLeft.Days.ToString();
                        if (DaysSuffix)
                        {
                            DaysSuffix.text = Localization.SinglePlural("Day", timeLeft.Days).ToFirstLetterUpper() + " Remaining";
                        }
                    }
                    else
                    {
                        // Any earlier TimerRun was aborted by HideBanner above, so only one
                        // countdown runs.
                        HoursRemaining.SetActive(true);

                        // Run every 30 seconds
                        TimerRun = Run.Every(0f, 30f, () =>
                        {
                            // Only the Hours and Minutes fields are shown, clamped at zero and
                            // padded; for example, 5h 7m shows "05:07".
                            TimeSpan contestEndInfoTimeSpan = tInfo.ContestEnd - Constants.GetWhiskyTime();
                            // Local copies since reward hour is independent with the websocket updated contestEnd
                            int hoursLeft = contestEndInfoTimeSpan.Hours;
                            int minutesLeft = contestEndInfoTimeSpan.Minutes;

                            string hoursString = (hoursLeft > 0 ? hoursLeft : 0).ToString().PadLeft(2, '0');
                            string minutesString = (minutesLeft > 0 ? minutesLeft : 0).ToString().PadLeft(2, '0');

                            HoursText.text = string.Format("{0}:{1}", hoursString, minutesString);
                        });
                    }
                }
            }

            FixLayout(true);
        }
        else if (tInfo.CurrentState == TournamentInfo.CURRENT_STATE.POST_CONTEST)
        {
            // Final results show both the banner and the ribbon; otherwise only the not-final
            // banner is shown.
            if (tInfo.ResultsFinalized)
            {
                ResultsFinalBanner.SetActive(true);
                ResultsFinalRibbon.SetActive(true);
            }
            else
            {
                ResultsNotFinalBanner.SetActive(true);
            }
            
            FixLayout(true);
        }
        else
        {
            // Other states show no banner and fall back to the Others layout.
            FixLayout(false);
        }
    }
    private void HideBanner()
    {
        InProgressBanner.SetActive(false);
        ResultsFinalBanner.SetActive(false);
        ResultsNotFinalBanner.SetActive(false);
        ResultsFinalRibbon.SetActive(false);
        if (TimerRun != null)
        {
            TimerRun.Abort();
        }
        FixLayout();
    }

    /// <summary>
    /// The default false gives the Others layout. With the default values, a shown banner means
    /// padding 500 and minimum height 1225; no banner means 550 and 1825.
    /// </summary>
    private void FixLayout(bool sharedLayout = false)
    {
        VerticalLayoutGroup bp = BannerParent.GetComponent<VerticalLayoutGroup>();
        LayoutElement le = WinnersRect.GetComponent<LayoutElement>();

        if(sharedLayout)
        {
            bp.padding.top = TopPaddingLeaders;
            le.minHeight = MinHeightLeaders;
        }
        else
        {
            bp.padding.top = TopPaddingOthers;
            le.minHeight = MinHeightOthers;
        }
    }
}

/*
 * Shows the player's relative tournament score and remaining spins on a tournament machine. Start
 * fills them once; while the object is enabled, UpdateStat runs on each SPIN_ENDED event and
 * rereads the tournament under Globals.TournamentKey. OnDisable and OnDestroy unsubscribe.
 */
using System;
using DG.Tweening;
using UnityEngine;
using TMPro;
using System.Linq;

public class TournamentStatsTracker : MonoBehaviour
{
    public bool trackScore;
    public bool trackSpinsLeft;

    public TMP_Text ScoreText;
    public TMP_Text SpinsLeft;

    void Start()
    {
        if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine())
        {
            TournamentInfo tournament = Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals.TournamentKey);
            if (tournament != null)
            {
                SetStats(tournament);
            }
        }
    }

    void OnEnable()
    {
        if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine())
        {
            // The subscription is made only on a tournament machine, but unsubscribing below
            // happens unconditionally.
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_ENDED, UpdateStat,"OnEnable");
        }
    }

    void OnSpinBegin(SlotWins a)
    {
    }

    void UpdateStat(object sender, EventArgs eventArgs)
    {
        TournamentInfo tournament = Singleton<ApplicationManager>.Instance.User.Tournament != null ? Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals.TournamentKey) : null;

        if (tournament != null)
        {
            SetStats(tournament);
        }
    }

    void SetStats(TournamentInfo tinfo)
    {
        if (trackScore)
        {
            long startCount = 0;
            try
            {
                // The tween starts from the currently shown value, which is parsed back from the
                // text by keeping only its digits, so "1,250" becomes 1250; a parse failure or
                // overflow falls back to 0.
                string digits = new string(ScoreText.text.Where(char.IsDigit).ToArray());

                if (digits.Length == 0) startCount = 0;
                else startCount = Convert.ToInt64(digits);
            }
            catch (Exception)
            {
                startCount = 0;
            }

            LeaderboardSRIA leaderboard = CashMachine.getCurrentSessionReadOnly().ScrollView.gameObject.GetComponent<LeaderboardSRIA>();

            // The shown score is relative to the leaderboard's startingScore, so a current score
            // of 5000 and a start of 3200 display 1800.
            long endScore = (long)tinfo.CurrentScore - leaderboard.startingScore;

            // Counts from the shown value to the new one over one second, formatting each step as
            // a whole number.
            DOTween.To(x => ScoreText.text = Localization.GetFormattedNumber(Convert.ToInt64(x)), startCount, endScore, 1);
        }

        if (trackSpinsLeft)
        {
            // Remaining spins are the sum of the periodic and event tokens.
            SpinsLeft.text = (tinfo.PeriodicTokens + tinfo.EventTokens).ToString();
        }
    }

    void OnDestroy()
    {
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_ENDED, UpdateStat, "OnDestroy");
        }
    }

    void OnDisable()
    {
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_ENDED, UpdateStat, "OnDisable");
        }
    }
}

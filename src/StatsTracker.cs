using System;
using UnityEngine;
using TMPro;

/// <summary>
/// The coin/XP HUD's credit meter and level. It shows the wallet's credits on every STATS_UPDATE, takes the
/// wager off at once when a spin starts, and holds updates back while a STATS_PAUSE_RESUME pause
/// is in force (e.g. while a bonus animation counts coins up). In the lobby it also shows the
/// balance once the session is up (SESSION_INITIALIZED), as the wallet arrives after the scene.
/// </summary>
public class StatsTracker : MonoBehaviour
{
    public TMP_Text creditsText;
    public TMP_Text levelText;

    private long displayedCredits = 0;
    private bool paused = false;
    private bool updatePending = false;

    void OnEnable()
    {
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.STATS_UPDATE, StatsUpdate);
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.STATS_PAUSE_RESUME, PauseResume);
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, StatsUpdate);
        ShowWalletCredits();
    }

    void OnDisable()
    {
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.STATS_UPDATE, StatsUpdate);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.STATS_PAUSE_RESUME, PauseResume);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, StatsUpdate);
        }
    }

    /// <summary>
    /// Shows the credits less the wager before the server's reply brings the new balance.
    /// </summary>
    public void DeductWagerFromUI(long wager)
    {
        SetCredits(displayedCredits - wager);
    }

    private void StatsUpdate(object sender, EventArgs e)
    {
        if (paused)
        {
            updatePending = true;
            return;
        }
        ShowWalletCredits();
    }

    private void PauseResume(object sender, EventArgs e)
    {
        UIStatsTrackerEvent evt = ((EventQueueArgs)e).Item as UIStatsTrackerEvent;
        if (evt == null)
        {
            return;
        }

        paused = evt.Pause;
        if (!paused && updatePending)
        {
            updatePending = false;
            ShowWalletCredits();
        }
    }

    private void ShowWalletCredits()
    {
        UserData user = Singleton<ApplicationManager>.Instance.User;
        long credits;
        if (user != null && user.Wallet.TryGetValue(Constants.CURRENCY.CREDITS, out credits))
        {
            SetCredits(credits);
        }
        if (user != null && levelText != null && user.CurrentXPLevel.Level > 0)
        {
            levelText.text = user.CurrentXPLevel.Level.ToString();
        }
    }

    private void SetCredits(long credits)
    {
        displayedCredits = credits;
        if (creditsText != null)
        {
            creditsText.text = Localization.GetFormattedNumber(displayedCredits);
        }
    }
}

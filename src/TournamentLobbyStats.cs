using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.UI;

/// <summary>
/// Shows the user's stats for one tournament: spins, time left, play state and result banners.
/// </summary>
public class TournamentLobbyStats : MonoBehaviour
{
    public TMP_Text Spins;
    public TMP_Text TimeLeft;
    public GameObject PlayButton;
    public GameObject NoSpinsLeftButton;
    public TMP_Text NoSpinsTimerText;

    [HideInInspector]
    public JSONNode TournamentMachineInfo; // Info on the tournament machine to use

    public GameObject TournamentOverProcessingResult;
    public GameObject TournamentOverLoser;
    public GameObject TournamentOverWinner;
    public GameObject EndingSoon;

    public GameObject BasicUserRoot;
    public GameObject FullUserRoot;

    public string TournamentKey = string.Empty; //string holding current tournament key. used for services calls

    /// <summary>
    /// Per-second timers; both are aborted on disable and destroy so they do not outlive the card.
    /// </summary>
    Run TimerRun;
    Run NoSpinRun;

    private void OnEnable()
    {
        // Stop any fetching going on that might be going on before hand
        StopAllCoroutines();

        // Restarts the stats fill each time the card is enabled, dropping any fill still waiting.
        StartCoroutine(SetTournamentStats());
    }

    IEnumerator SetTournamentStats()
    {
        bool isBasic = ApplicationManager.Instance.User.isBasicUser();
        if (isBasic)
        {
            BasicUserRoot.SetActive(true);
            FullUserRoot.SetActive(false);
        }
        else
        {
            FullUserRoot.SetActive(true);
            BasicUserRoot.SetActive(false);
        }

        //yield until tournament key is set
        yield return new WaitUntil(() => TournamentKey != string.Empty);

        TournamentInfo tInfo = ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(TournamentKey) : null;
        if (tInfo != null)
        {
            var children = GetComponentsInChildren<LocalizationText>();
            foreach (var lt in children)
            {
                if (lt.AppendTournamentKey == true)
                {
                    lt.TournamentKey = TournamentKey;
                    lt.UpdateLoc();
                }
            }

            LeaderboardData data = GetComponent<LeaderboardData>();
            if (ApplicationManager.Instance.User.ProfilePic != null)
            {
                data.ProfilePic.GetComponent<RawImage>().texture = ApplicationManager.Instance.User.ProfilePic;
            }
            data.SetRankAndScore(tInfo.LastRank, tInfo.CurrentScore, tInfo.CurrentScore);
            // Shows the first name plus the initial of the trimmed last name; a last name made
            // only of spaces shows no initial.
            data.Name.GetComponent<TMP_Text>().text = ApplicationManager.Instance.User.FirstName + " " + (string.IsNullOrWhiteSpace(ApplicationManager.Instance.User.LastName) ? "" : ApplicationManager.Instance.User.LastName.Trim()[0].ToString());

            // Available spins are event tokens plus periodic tokens.
            Spins.text = (tInfo.EventTokens + tInfo.PeriodicTokens).ToString();

            var whiskeyTime = Constants.GetWhiskyTime();
            var diff = tInfo.ContestEnd - whiskeyTime;

            // Clear the state shown by any earlier fill before choosing the current one.
            PlayButton.SetActive(false);
            NoSpinsLeftButton.SetActive(false);
            EndingSoon.SetActive(false);
            TournamentOverProcessingResult.SetActive(false);
            TournamentOverLoser.SetActive(false);
            TournamentOverWinner.SetActive(false);

            // At or past contest end there is no play button; a result banner shows only once
            // results are finalized.
            if (diff.TotalSeconds <= 0)
            { //END REACHED
                TimeLeft.text = "-";
                PlayButton.SetActive(false); //Disable the play button as the game is over
                if (tInfo.ResultsFinalized == true)
                {
                    if (tInfo.IsWinner)
                    {
                        TournamentOverWinner.SetActive(true);
                    }
                    else
                    {
                        TournamentOverLoser.SetActive(true);
                    }
                }
                else
                {
                    TournamentOverProcessingResult.SetActive(true);
                }
            }
            else
            {
                if (tInfo.HasTokens())
                {
                    PlayButton.SetActive(true);
                }
                else if (tInfo.NextPeriodicTokenRefresh >= tInfo.ContestEnd)
                {
                    //if no tokens, but next token refresh is after the contest end, we won't show the 'No spins left' panel
                    EndingSoon.SetActive(true);
                }
                else
                {
                    //if no tokens, and the next token refresh is before contest end, we show the new 'No spins left' panel
                    NoSpinsLeftButton.SetActive(true);
                    // Counts down to the next token refresh every second and reloads the
                    // tournament layout once the tournament has expired.
                    NoSpinRun = Run.Every(0, 1, () => {
                        var noSpinDiff = tInfo.NextPeriodicTokenRefresh - Constants.GetWhiskyTime();
                        // Hours, Minutes and Seconds are components, not totals, so days are
                        // dropped and negatives clamp to 00; for example 1 day 2 h 5 min shows
                        // 02:05:00.
                        var sH = (noSpinDiff.Hours > 0 ? noSpinDiff.Hours : 0).ToString().PadLeft(2, '0');
                        var sM = (noSpinDiff.Minutes > 0 ? noSpinDiff.Minutes : 0).ToString().PadLeft(2, '0');
                        var sS = (noSpinDiff.Seconds > 0 ? noSpinDiff.Seconds : 0).ToString().PadLeft(2, '0');

                        if (tInfo.Expired())
                        {
                            if (NoSpinRun != null) NoSpinRun.Abort();
                            //load tournament layout again
                            ApplicationManager.Instance.API.GETTOURNAMENTLAYOUT();
                        }
                        else
                        {
                            NoSpinsTimerText.text = $"{sH}:{sM}:{sS}";
                        }
                    });
                }

                // With a day or more left only whole days are shown, and this text is not
                // refreshed as time passes.
                if (diff.Days >= 1)
                {
                    TimeLeft.text = diff.Days + " " + Localization.SinglePlural("Day", diff.Days).ToLower();
                }
                else
                {
                    // Under a day left, the countdown to contest end is refreshed every second
                    // until the tournament expires.
                    TimerRun = Run.Every(0, 1, () => {
                        var noSpinDiff = tInfo.ContestEnd - Constants.GetWhiskyTime();
                        var sH = (noSpinDiff.Hours > 0 ? noSpinDiff.Hours : 0).ToString().PadLeft(2, '0');
                        var sM = (noSpinDiff.Minutes > 0 ? noSpinDiff.Minutes : 0).ToString().PadLeft(2, '0');
                        var sS = (noSpinDiff.Seconds > 0 ? noSpinDiff.Seconds : 0).ToString().PadLeft(2, '0');

                        if (tInfo.Expired())
                        {
                            if (TimerRun != null) TimerRun.Abort();
                            //load tournament layout again
                            ApplicationManager.Instance.API.GETTOURNAMENTLAYOUT();
                        }
                        else
                        {
                            TimeLeft.text = $"{sH}:{sM}:{sS}";
                        }
                    });
                }
            }
        }
        yield return null;
    }

    public void PlayNow()
    {
        // Needs TournamentMachineInfo with a "machine" entry and a LobbyItem on this object.
        Play(TournamentKey, GetComponent<LobbyItem>(), () => new LobbyLayoutItem(TournamentMachineInfo["machine"], LobbyLayoutItem.ITEM_TYPE.TOURNAMENT_MACHINE_ITEM));
    }

    /// <summary>
    /// Starts a tournament's machine through item, with the model that makeModel gives (the lobby's cash machine
    /// row plays through here too).
    /// </summary>
    public static void Play(string tournamentKey, LobbyItem item, Func<LobbyLayoutItem> makeModel)
    {
        // Basic users get the upgrade dialog instead of starting the machine.
        if (ApplicationManager.Instance.User.isBasicUser())
        {
            DialogManager.Instance.Show(DialogData.DIALOG.CASH_MACHINE_UPGRADE);
        }
        else
        {
            TournamentInfo info = ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(tournamentKey) : null;
            if (info != null && info.HasTokens())
            {
                SessionInitializer.Instance.ShowLoader();
                // The global key must be set before the machine starts, since service requests
                // read it.
                ApplicationManager.Instance.Globals.TournamentKey = tournamentKey;//set global machine key var, used for services requests
                // The model's machine is replaced by the tournament's own.
                item.Model = makeModel();
                item.Machine = item.Model.Machine = info.Machine;
                item.Init();
                item.MachineInit();
                NavigationManager.Instance.StartMachineWithCustomModel(info.Machine, item);
            }
            else if (info != null && !info.HasTokens())
            {
                Logger.Warn("CashMachine not ready for play");
            }
            else
            {
                Logger.Warn("CashLobby.Play problem with ApplicationManager.Instance.User.Tournament");
            }
        }
    }

    public void ShowLeaderboardDialog()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["tournament_key"] = TournamentKey;
        DialogManager.Instance.Show(DialogData.DIALOG.CASH_MACHINE_LEADERBOARD, data);
    }
    private void OnDisable()
    {
        //abort any runs when component disables
        if (TimerRun != null) TimerRun.Abort();
        if (NoSpinRun != null) NoSpinRun.Abort();
    }

    private void OnDestroy()
    {
        //abort any runs when component destroys
        if (TimerRun != null) TimerRun.Abort();
        if (NoSpinRun != null) NoSpinRun.Abort();
    }
}

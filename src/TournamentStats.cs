/*
 * Fills the player's own tournament summary in a cash lobby, showing rank, score, name and
 * picture. It also shows the time left, as days or as a five-second hours and minutes countdown.
 * When the countdown finds the tournament expired it stops and requests a new lobby layout. The
 * profile picture is kept in step through the user's PropertyChanged event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using CommonExtensions;

public class TournamentStats:MonoBehaviour
{
    public GameObject DaysRemaining;
    public TMP_Text DaysText;
    public TMP_Text DaysSuffix;
    public GameObject HoursRemaining;
    public TMP_Text HoursText;


    Run TimerRun;
    Action TimerTick;

    public bool ignoreDate = false;

    /// <summary>
    /// Does nothing without a parent CashLobby, whose TournamentKey selects the tournament info.
    /// </summary>
    void Start()
    {
        CashLobby lobby = null;

        lobby = GetComponentInParent<CashLobby>();
        if (lobby == null)
            return;


        var tInfo = (ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(lobby.TournamentKey) : null);

        if (tInfo != null)
        {
            LeaderboardData ld = GetComponent<LeaderboardData>();

            if (ApplicationManager.Instance.User.ProfilePic != null)
                ld.ProfilePic.GetComponent<RawImage>().texture = ApplicationManager.Instance.User.ProfilePic;

            // Score and previous score are the same value, so this row never animates.
            ld.SetRankAndScore(tInfo.LastRank, tInfo.CurrentScore,tInfo.CurrentScore);
            // Shows the first name plus the last name's initial. The initial is taken after Trim,
            // so a last name of spaces only shows no initial.
            ld.Name.GetComponent<TMP_Text>().text = ApplicationManager.Instance.User.FirstName+" "+(string.IsNullOrWhiteSpace(ApplicationManager.Instance.User.LastName)?"": ApplicationManager.Instance.User.LastName.Trim()[0].ToString());

            if (!ignoreDate) {
                // Days is the whole-day part of the span. For example, 1 day 3 hours shows "1" in
                // the days panel, and 23 hours shows the hourly countdown.
                var timeLeft = tInfo.ContestEnd - Constants.GetWhiskyTime();

                HoursRemaining.SetActive(false);
                DaysRemaining.SetActive(false);


                if (timeLeft.Days >= 1)
                {
                    DaysRemaining.SetActive(true);
                    DaysText.text = timeLeft.Days.ToString();
                    if (DaysSuffix)
                        DaysSuffix.text = Localization.SinglePlural("Day", timeLeft.Days).ToFirstLetterUpper() + " Remaining";
                }
                else
                {
                    HoursRemaining.SetActive(true);

                    TimerTick = () =>
                    {

                timeLeft = tInfo.ContestEnd - Constants.GetWhiskyTime();

                        // Negative parts are shown as 0 and values are padded to two digits. For
                        // example, 5 hours 3 minutes shows "05:03".
                        string hrs = (timeLeft.Hours > 0 ? timeLeft.Hours : 0).ToString().PadLeft(2, '0');
                        string mins = (timeLeft.Minutes > 0 ? timeLeft.Minutes : 0).ToString().PadLeft(2, '0');

                        if (tInfo.Expired())
                        {
                            if (TimerRun != null)
                                TimerRun.Abort();

                            ApplicationManager.Instance.API.GETLOBBYLAYOUT();
                            // Clearing TimerTick keeps OnEnable from restarting a countdown that
                            // has ended.
                            TimerTick = null;
                        }
                        else
                            HoursText.text = string.Format("{0}:{1}", hrs, mins);

                    };
                    TimerRun = Run.Every(0, 5f, TimerTick);
                }

            }
        }
        else
            Logger.Warn("TournamentStats.Start problem with ApplicationManager.Instance.User.Tournament");
            


        if(ApplicationManager.Instance)
            ApplicationManager.Instance.User.PropertyChanged += UpdateProfilePhoto;
    }

    void OnEnable()
    {
        // On first enable TimerTick is still null because Start has not run. After a disable, the
        // stored tick is started again.
        if (TimerTick != null && TimerRun != null)
            TimerRun = Run.Every(0, 5f, TimerTick);
    }

    void OnDisable()
    {
        if (TimerRun != null)
            TimerRun.Abort();
    }

    void OnDestroy()
    {
        if (TimerRun != null)
            TimerRun.Abort();

        if (ApplicationManager.Instance)
            ApplicationManager.Instance.User.PropertyChanged -= UpdateProfilePhoto;
    }

    public void ShowLeaderboard()
    {
        var props = new System.Collections.Generic.Dictionary<string, string>();

        CashLobby lobby = null;
        lobby = GetComponentInParent<CashLobby>();

        props["tournament_key"] = lobby.TournamentKey;
        DialogManager.Instance.Show(DialogData.DIALOG.CASH_MACHINE_LEADERBOARD, props);
    }

    void UpdateProfilePhoto(object o = null, System.ComponentModel.PropertyChangedEventArgs ea = null)
    {

        // A call with no event args counts as a picture change; any other property is ignored.
        if (ea != null && ea.PropertyName != "ProfilePic")
            return;

        var tex = ApplicationManager.Instance.User.ProfilePic;

        if (tex != null)
        {
            LeaderboardData ld = GetComponent<LeaderboardData>();
            var rImage = ld.ProfilePic.GetComponent<RawImage>();

            if (rImage != null)
            {
                rImage.texture = tex;
            }

            // The name is written again only when the picture object also has a text component.
            var text = ld.ProfilePic.GetComponent<TMP_Text>();

            if (text != null)
            {
                ld.Name.GetComponent<TMP_Text>().text = ApplicationManager.Instance.User.FirstName + " " + (string.IsNullOrWhiteSpace(ApplicationManager.Instance.User.LastName) ? "" : ApplicationManager.Instance.User.LastName.Trim()[0].ToString());
            }
        }
    }

}

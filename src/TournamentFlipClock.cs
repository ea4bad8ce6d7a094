/*
 * Flip clock that counts down to the end of the tournament found under TournamentKey in the user's
 * tournament data. When trackTournamentEnd is set, setTimeQuantum passes the remaining time to
 * setFaces. checkForCollect shows either the Timer or the NoTournament object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TournamentFlipClock : FlipClock
{
    public bool trackTournamentEnd;
    public string TournamentKey;
    public GameObject NoTournament;
    public GameObject Timer;

    public override void setTimeQuantum()
    {
        if (trackTournamentEnd)
        {
            TournamentInfo tournament = Singleton<ApplicationManager>.Instance.User.Tournament != null ? Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(TournamentKey) : null;
            // Without tournament data the faces keep their previous values.
            if (tournament == null)
                return;

            // Time left until the contest ends; setFaces shows zero once the end has passed.
            TimeSpan time = tournament.ContestEnd - Constants.GetWhiskyTime();
            setFaces(time);
        }
    }

    private void Start()
    {
        base.Start();
    }

    public override void checkForCollect()
    {
        TournamentInfo tournament = Singleton<ApplicationManager>.Instance.User.Tournament != null ? Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(TournamentKey) : null;
        // A missing tournament and an expired one both show NoTournament.
        if (tournament == null)
        {
            Timer.SetActive(false);
            NoTournament.SetActive(true);
            return;
        }

        if(tournament.Expired())
        {
            Timer.SetActive(false);
            NoTournament.SetActive(true);
        }
        else
        {
            NoTournament.SetActive(false);
            Timer.SetActive(true);
        }
    }
}

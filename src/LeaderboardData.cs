/*
 * Extends a friend row with a tournament rank, a score and a date. It also has two buttons: one
 * opens the tournament leaderboard or the win message, and one opens a profile preview.
 * LeaderboardSRIA fills it through SetDataWithGO for each visible list item. TournamentStats and
 * WinnerStats fill it directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public  class LeaderboardData : FriendData
{
    public TMP_Text Rank;
    public TMP_Text Score;
    public TMP_Text Date;

    public string TournamentKey;

    /// <summary>
    /// Rank codes come before the score. -2 shows a disqualification. 0 or -1 means no rank; -1 is
    /// the value LeaderboardFriendInfo gives entries built from a plain FriendInfo. Neither case
    /// writes the score.
    /// </summary>
    public void SetRankAndScore(long rank,long score,long prevScore)
    {
        if (rank==-2)
        {
            Rank.text = "D/Q";
            Score.text = "Disqualified";
            return;
        }
        else if (rank==0 || rank==-1)
        {
            Rank.text = "N/A";
            Score.text = "-";
            return;
        }

        if (Rank)
            Rank.text = rank.ToString();

        if (Score)
        {
            // A zero score shows a dash, even when a real rank was written above.
            if (score == 0)
            {
                Score.text = "-";
                return;
            }


            // Only the player's own row animates, and only when the score went up. For example,
            // prevScore 1000 and score 1500 counts the text up from 1,000 to 1,500 over one
            // second. Any other row is set at once.
            if (this.Info.UserId == ApplicationManager.Instance.User.UserId && prevScore < score)
            {
            CommonExtensions.CommonExtensions.To(new DG.Tweening.Core.DOSetter<double>(x =>
            {
                Score.text = Localization.GetFormattedNumber(Convert.ToInt64(x));
            }), prevScore, score, 1f);
            }
            else
                Score.text = Localization.GetFormattedNumber(score);
        }
    }

    public void SetDataWithGO(MonoBehaviour go, LeaderboardFriendInfo info, float timeout = 0, bool fade = true, long prevScore = 0)
    {
        // prevScore does not go to the base call. It is used only for the count-up animation of
        // the player's own row.
        base.SetDataWithGO(go, info, timeout, fade);
        SetRankAndScore(info.Rank, info.Score,prevScore);
    }

    public void SetDate(DateTime d)
    {
        if (Date != null)
            Date.text = d.ToString("MMMM dd, yyyy");
    }

    /// <summary>
    /// Does nothing when the player has no tournament info for TournamentKey. A winner gets the win
    /// message from the TournamentLobby above this object. Any other player gets the leaderboard
    /// dialog for this key.
    /// </summary>
    public void ShowLeaderboardDialog()
    {
        var info = ApplicationManager.Instance.User.Tournament.GetTournamentInfo(TournamentKey);
        if (info!=null)
        {
            if (info.IsWinner)
            {

                var lobby = GetComponentInParent<TournamentLobby>();
                if (lobby)
                    lobby.ShowCongratsWithKey(info.TournamentKey);
            }

            else
            {
                System.Collections.Generic.Dictionary<string, string> props = new System.Collections.Generic.Dictionary<string, string>();
                props["tournament_key"] = TournamentKey;
                DialogManager.Instance.Show(DialogData.DIALOG.CASH_MACHINE_LEADERBOARD, props);
            }
        }
    }


    public void ShowProfilePreview()
    {
        // The preview dialog gets the row's info object and its profile RawImage, so it can show
        // the picture that is already loaded.
        System.Collections.Generic.Dictionary<string, object> props = new System.Collections.Generic.Dictionary<string, object>();
        props["winner"] = Info;
        props["winner_profile_pic"] = ProfilePic.GetComponent<RawImage>();

        DialogManager.Instance.Show(DialogData.DIALOG.PROFILE_PREVIEW, props);
    }
}

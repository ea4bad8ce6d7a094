/*
 * Fills a row in the recent-winners list from a RecentWinnerInfo. SetRecentWinnerData passes the
 * shared profile fields to the base class, sets the friend-state buttons, and shows either the
 * tournament-points display or the credits display with the payout. A tap opens a dialog whose
 * kind depends on the win type.
 */
using UnityEngine;
using System.Collections.Generic;
using BestHTTP;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using System;
using DG.Tweening;
using UnityEngine.UI;


public class RecentWinnerData : FriendData
{
    /// <summary>
    /// TextMeshPro sprite tag placed in front of the payout number.
    /// </summary>
    private const string TMPT_CoinSprite = @"<sprite=01>";

    public GameObject WinCreditsText;
    public GameObject CreditsRibbon;
    public GameObject CreditsParticleSystem;

    public GameObject WinPointsText;
    public GameObject PointsRibbon;
    public GameObject PointsParticleSystem;


    public GameObject LevelText;

    [HideInInspector]
    public RecentWinnerInfo WinnerInfo;

    public void SetRecentWinnerData( MonoBehaviour mb, RecentWinnerInfo f, float timeout = 0.0f )
    {
        WinnerInfo = f;
        
        // Called before SetRelationship, which reads Info.Relationship.
        SetDataWithGO(  mb, f, timeout, true );

        SetRelationship();

        // Both displays are hidden first so that a reused row never shows the other win type's
        // ribbon, text or particles.
        PointsRibbon.SetActive(false);
        CreditsRibbon.SetActive(false);

        WinPointsText.SetActive(false);
        WinCreditsText.SetActive(false);

        CreditsParticleSystem.SetActive(false);
        PointsParticleSystem.SetActive(false);

        if (f.Type == RecentWinnerInfo.WIN_TYPE.RECENT_TOURNAMENT_SPIN_ITEM)
        {
            PointsRibbon.SetActive(true);
            WinPointsText.SetActive(true);
            WinPointsText.GetComponent<TMP_Text>().text = TMPT_CoinSprite + Localization.GetFormattedNumber ( f.Payout );
            PointsParticleSystem.SetActive(true);
        }
        else
        {
            CreditsParticleSystem.SetActive(true);
            CreditsRibbon.SetActive(true);
            WinCreditsText.SetActive(true);
            WinCreditsText.GetComponent<TMP_Text>().text = TMPT_CoinSprite + Localization.GetFormattedNumber ( f.Payout );
        }
        

        if(LevelText)
        {
            Transform levelParent = LevelText.transform.parent;

            // A level of 0 hides the parent container of LevelText.
            if(f.Level == 0)
            {
                levelParent.gameObject.SetActive(false);
            }
            else
            {
                levelParent.gameObject.SetActive(true);
                LevelText.GetComponent<TMP_Text>().text = f.Level.ToString();
            }
        }
    }

    /// <summary>
    /// Shows AlreadyFriend for friends and for requests pending in either direction. "none", any
    /// other value and an empty relationship leave both buttons hidden.
    /// </summary>
    private void SetRelationship()
    {
        AddFriend.SetActive(false);
        AlreadyFriend.SetActive(false);

        if ( !string.IsNullOrEmpty( Info.Relationship ) )
        {
            switch (Info.Relationship)
            {
                case "friends":
                case "pending_other":
                case "pending_self":
                    AlreadyFriend.SetActive(true);
                    break;
                case "none":
                default:
                    long winner_id = Info.UserId;
                    long cur_user_id = ApplicationManager.Instance.User.UserId;
                    break;
            }
        }
    }

    public void ShowRecentWinnerDialog()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Opens a dialog only when this row sits under a RecentWinnerSRIA2.
        if (this.GetComponentInParent<RecentWinnerSRIA2>() != null)
        {
            Logger.Info("Showing dialog for " + Info.UserId);
            if (WinnerInfo.Type == RecentWinnerInfo.WIN_TYPE.RECENT_WINNER_ITEM)
            {
                data["winner"] = Info;
                data["winner_profile_pic"] = ProfilePic.GetComponent<RawImage>();
                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.RECENT_WINNER, data, null, null);
            }
            else
            {
                // Other win types are wrapped in a LeaderboardFriendInfo and shown in the profile
                // preview dialog.
                LeaderboardFriendInfo winner = new LeaderboardFriendInfo( this.WinnerInfo );
                data["winner"] = winner;
                data["winner_profile_pic"] = ProfilePic.GetComponent<RawImage>();
                Singleton<DialogManager>.Instance.Show( DialogData.DIALOG.PROFILE_PREVIEW, data, null, null);
            }
        }
    }

    /// <summary>
    /// Stops any coroutines this component is running when it is disabled.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
    }

}

/*
 * Lists finished tournaments: for each POST_CONTEST entry it creates a Winner or Loser row under
 * Content. A frame later it fills in the rank, score, date, tournament key and the player's own
 * picture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TournamentHistoryDialog : GenericDialog
{
    public GameObject Winner, Loser;
    public Transform Content;

    public override void UpdateDialog(Dictionary<string, string> data)
    {
        List<TournamentInfo> tInfoList = Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentsWithState(TournamentInfo.CURRENT_STATE.POST_CONTEST);
        foreach (TournamentInfo tInfo in tInfoList)
        {
            if (tInfo != null)
            {
                GameObject go = Loser;
                if (tInfo.IsWinner)
                    go = Winner;

                GameObject item = Instantiate(go, Vector3.zero, Quaternion.identity);
                item.transform.SetParent(Content);
                // SetParent keeps world scale by default, so the local scale is reset to one after
                // parenting.
                item.transform.localScale = Vector3.one;
                Singleton<DialogManager>.Instance.StartCoroutine(_setDataOnGo(item, tInfo));
            }
        }
    }

    IEnumerator _setDataOnGo(GameObject go, TournamentInfo tInfo)
    {
        // Data is filled after the end of the frame on a coroutine owned by DialogManager; each
        // row prefab must carry a LeaderboardData component.
        yield return new WaitForEndOfFrame();

        LeaderboardData ld =  go.GetComponent<LeaderboardData>();
        // The player's own picture is used for every row; without one, the prefab's image is kept.
        if(Singleton<ApplicationManager>.Instance.User.ProfilePic != null)
        {
            ld.ProfilePic.GetComponent<RawImage>().texture = Singleton<ApplicationManager>.Instance.User.ProfilePic;
        }
        ld.SetRankAndScore(tInfo.LastRank, tInfo.CurrentScore, (long)tInfo.CurrentScore);
        ld.SetDate(tInfo.ContestStart);
        ld.TournamentKey = tInfo.TournamentKey;
    }

    public override void Accept()
    {
        Close();
    }

    public override void Close()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }
}

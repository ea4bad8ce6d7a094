using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CommonExtensions;

/// <summary>
/// Lists finished tournaments as winner or loser cards and grows the lobby padding to fit them.
/// </summary>
public class TournamentLobbyHistory : MonoBehaviour
{
    public int PerResultHeight = 360;
    public int MinResultsForBottomAdjust = 2;

    public GameObject Winner;
    public GameObject Loser;

    public Transform Content;

    // Start is called before the first frame update
    void Start()
    {
        int count = 0;
        // Only tournaments in POST_CONTEST state are listed, in the order returned.
        List<TournamentInfo> finished = ApplicationManager.Instance.User.Tournament.GetTournamentsWithState(TournamentInfo.CURRENT_STATE.POST_CONTEST);

        for (int idx = 0; idx < finished.Count; ++idx)
        {
            // count never exceeds idx here, so this break is never reached before the loop ends.
            if (count >= finished.Count)
            {
                break;
            }

            TournamentInfo info = finished[idx];

            if (info == null) continue;

            GameObject toInstantiate = Loser;
            if (info.IsWinner)
            {
                toInstantiate = Winner;
            }
            GameObject go = Instantiate(toInstantiate, Vector3.zero, Quaternion.identity);

            // Set the parent of the instantiated row to the content of the scroll rect
            go.transform.SetParent(Content);

            // Make sure that the instantiated items is properly scaled
            go.transform.localScale = Vector3.one;
            StartCoroutine(_setDataOnGo(go, info));
            count++;
        }

        // Padding uses the full finished count, including null entries that were skipped.
        AdjustLobbyBottom(finished.Count);
    }

    public void AdjustLobbyBottom(int resultCount = 0)
    {
        // Expects the lobby row two levels above Content; the padding change is skipped when it
        // has no VerticalLayoutGroup.
        Transform lobbyItem = Content.transform.parent.parent;
        if (lobbyItem)
        {
            VerticalLayoutGroup vLayout = lobbyItem.GetComponent<VerticalLayoutGroup>();
            if (vLayout)
            {
                RectOffset padding = vLayout.padding;

                // If more entries than MinResultsForBottomAdjust then we should adjust the lobby bottom padding to accommodate height of each extra item
                if (resultCount >= MinResultsForBottomAdjust)
                {
                    // For example with 3 results and height 360, bottom padding is 360 * 2 = 720.
                    padding.bottom = PerResultHeight * (resultCount - 1); // First result is already taken into account so start extra padding after first result
                    LayoutRebuilder.MarkLayoutForRebuild(lobbyItem.GetComponent<RectTransform>());
                }
                else
                {
                    // With 0 or 1 results the padding stays one result high, so the first result
                    // always has room.
                    padding.bottom = PerResultHeight;
                    LayoutRebuilder.MarkLayoutForRebuild(lobbyItem.GetComponent<RectTransform>());
                }
            }
        }

        // Adjust this card results holder to fit all the current results
        if (gameObject.Has<LayoutElement>())
        {
            // The holder is sized for every result, e.g. 3 results give a minimum height of 1080.
            gameObject.Get<LayoutElement>().minHeight = PerResultHeight * resultCount;
            LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Fills one history card a frame after creation, once its components have initialized.
    /// </summary>
    IEnumerator _setDataOnGo(GameObject go, TournamentInfo tInfo)
    {
        yield return new WaitForEndOfFrame();//wait for 1 full frame to allow lobby to get init'd 

        LeaderboardData data = go.GetComponent<LeaderboardData>();
        if (ApplicationManager.Instance.User.ProfilePic != null)
        {
            data.ProfilePic.GetComponent<RawImage>().texture = ApplicationManager.Instance.User.ProfilePic;
        }
        if (data.Name.GetComponent<TMP_Text>())
        {
            data.Name.GetComponent<TMP_Text>().text = String.Format("{0} {1}", ApplicationManager.Instance.User.FirstName, ApplicationManager.Instance.User.LastName.ToFirstLetterUpper(true));
        }

        // CurrentScore is passed for both score arguments.
        data.SetRankAndScore(tInfo.LastRank, tInfo.CurrentScore, tInfo.CurrentScore);
        data.SetDate(tInfo.ContestStart);

        // Overwrite the path of the strings to include the given tournament key. Note, this is not serialized into the prefab and is set when the user starts a new tournament
        data.TournamentKey = tInfo.TournamentKey;
        var children = go.GetComponentsInChildren<LocalizationText>();
        foreach (var lt in children)
        {
            if (lt.AppendTournamentKey == true)
            {
                lt.TournamentKey = tInfo.TournamentKey;
                // Only texts flagged to append the key are re-localized with this card's key.
                lt.UpdateLoc();
            }
        }
    }

    public void ShowAllHistory()
    {
        DialogManager.Instance.Show(DialogData.DIALOG.TOURNAMENT_HISTORY);
    }
}

using frame8.Logic.Misc.Visual.UI;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the recent winners row and configures its RecentWinnerSRIA2 with a win type and item
/// prefab.
/// </summary>
public class RecentWinnerLayoutCreator : LayoutCreator
{
    public GameObject RecentWinnerRowPrefab;
    public GameObject RecentWinnerCashPrefab;
    public GameObject RecentWinner; // Beast prefab, used for SRIA
    public GameObject CashWinner; // Cash prefab, used for SRIA

    private const string recentWinnerScrollRect = "Parent/ScrollView";

    public override void Populate(LobbyLayout layout, float timeout)
    {
        Logger.Info("Populating RecentWinners");

        Transform scrollRectTransform = null;
        Transform scrollContentTransform = null;

        // Create instance of prefab on scene
        GameObject go = Instantiate(RecentWinnerRowPrefab, Vector3.zero, Quaternion.identity);

        if (go)
        {
            // Set the parent of the instantiated row to the content of the scroll rect
            go.transform.SetParent(ScrollRect.content.transform);

            // Make sure that the instantiated items is properly scaled
            go.transform.localScale = Vector3.one;

            // Get the inner scrollRect
            scrollRectTransform = go.transform.Find(recentWinnerScrollRect);
            // Find returns null when the path is absent, so this line needs the prefab to contain
            // Parent/ScrollView with a ScrollRect.
            scrollContentTransform = scrollRectTransform.GetComponent<ScrollRect>().content.transform;

            // Pass the relevant prefab based on WinType to the WinnerSRIA2
            RecentWinnerSRIA2.WINTYPE winType = RecentWinnerSRIA2.WINTYPE.MEGA_WIN;
            // An unknown, empty or null WinType string makes Enum.Parse throw, and the row then
            // falls back to MEGA_WIN instead of failing; matching ignores case.
            try
            {
                winType = (RecentWinnerSRIA2.WINTYPE)Enum.Parse(typeof(RecentWinnerSRIA2.WINTYPE), layout.WinType, true);
            }
            catch (Exception)
            {
                winType = RecentWinnerSRIA2.WINTYPE.MEGA_WIN;
            }

            scrollRectTransform.GetComponent<RecentWinnerSRIA2>().WinType = winType;
            scrollRectTransform.GetComponent<RecentWinnerSRIA2>().TournamentKey = layout.TournamentKey;
            // The item prefab is always the RecentWinner one, whatever win type was parsed.
            scrollRectTransform.GetComponent<RecentWinnerSRIA2>().Parameters.itemPrefab = RecentWinner.GetComponent<RectTransform>(); //  As it uses an optional viewprt, we use the itemPrefab field instead
        }

        // Set the text of the recent winner heading on the scroll rect not the individual winners of this scroll rect
        if (scrollContentTransform != null)
        {
            // The heading is the row's own title, set only when the inner scroll rect's content
            // was found.
            Transform titleTransform = go.transform.Find("Parent/Text");
            if (titleTransform != null)
            {
                titleTransform.GetComponent<TMP_Text>().text = Localization.GetLocString(layout.TitleLocKey);
            }
        }

        fixSwipePropagater(go, recentWinnerScrollRect, ScrollRect);

    }
}

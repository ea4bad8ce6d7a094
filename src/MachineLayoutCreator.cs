using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using frame8.ScrollRectItemsAdapter.Util;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.Logic.Misc.Visual.UI;

/// <summary>
/// Builds one lobby row of slot machines from a layout and hands its items to the row's
/// MachineListSRIA.
/// </summary>
public class MachineLayoutCreator : LayoutCreator
{
    public GameObject GameRowPrefab;

    // Paths to elements within the prefab to cut down on find calls
    private const string gamesContentPath = "Parent/Games";
    private const string gamesTextPath = "Parent/Text";
    private const string gamesScrollRect = "Parent/Games";

    override public void Populate(LobbyLayout layout, float timeout)
    {
        // While FTUE is available and a FTUE machine was already found, the row is skipped unless
        // the FTUE step scene is the lobby.
        if (ApplicationManager.Instance.User.IsFTUEAvailable == true && ParentCreator.ftueMachineFound == true && (ApplicationManager.Instance.User.FTUEUserData.StepScene != "lobby"))
        {
            Logger.Warn("Skipping layout " + layout.TitleLocKey + " since ftue is available");
            return;
        }

        Logger.Info("Populating Games");

        // Create instance of prefab on scene
        GameObject go = Instantiate(GameRowPrefab, Vector3.zero, Quaternion.identity);

        // Set the parent of the instantiated row to the content of the scroll rect
        go.transform.SetParent(ScrollRect.content.transform);

        // Make sure that the instantiated items is properly scaled
        go.transform.localScale = Vector3.one;

        // Only when the games holder exists are the title set and items handed over; the swipe fix
        // below runs either way.
        Transform gamesTrans = go.transform.Find("Parent/Games");
        if (gamesTrans)
        {
            Transform textTrans = go.transform.Find(gamesTextPath);
            if (textTrans)
            {
                TMP_Text title = textTrans.GetComponent<TMP_Text>();
                if (title)
                {
                    title.text = Localization.GetLocString(layout.GetTitle(), true);
                }
            }

            // Container Layout Group forces to wait for full initialization (not only Start) and freezes until the timeout expires
            timeout = 0;

            gamesTrans.GetComponent<MachineListSRIA>().UpdateItems(layout.Items);
        }

        // Lets a drag over the inner games list also scroll the outer lobby scroll rect.
        fixSwipePropagater(go,"Parent/Games",ScrollRect,layout);
    }
}

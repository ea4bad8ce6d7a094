/*
 * Builds the quest list. Start creates one prefab instance per user quest layout, choosing the
 * prefab by type, parents it under the scroll content and passes the layout to its
 * QuestLayoutView. A QUEST_UPDATE event destroys the entries and reruns Start to rebuild the list.
 * UpdateLayout clears the cached layouts and asks the server for them again. The started flag
 * keeps both refresh paths and OnEnable's resubscription from acting before the first Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

using Object = UnityEngine.Object;
using CommonExtensions;

/// <summary>
/// Serializable so that type-to-prefab pairs can be edited as an array in the Inspector.
/// </summary>
[Serializable]
public class QuestLayoutPrefab
{
    public GameObject LayoutPrefab;
    public QuestLayout.LAYOUT_TYPE Type;
}

public class QuestLobby : MonoBehaviour
{
    public QuestLayoutPrefab[] LayoutPrefabs;
    public ScrollRect LayoutScrollRect;

    /// <summary>
    /// QuestLayoutView entries beneath this object take their timer font materials from these
    /// fields through GetComponentInParent.
    /// </summary>
    public Material TimerMaterial;
    public Material TimerCloseToFinishMaterial;
    public Material TimerFinishedMaterial;
    public Material TimerComingSoonMaterial;

    public RectTransform Pole1;
    public RectTransform Pole2;
    

    bool started = false;
    void Start()
    {
        foreach (KeyValuePair<string,QuestLayout> l in ApplicationManager.Instance.User.Quests.Layouts)
        {
            GameObject prefab = GetLayoutPrefab(l.Value.Type);
            if (prefab != null)
            {
                GameObject layoutInst = Instantiate(prefab, Vector3.zero, Quaternion.identity);
                layoutInst.transform.SetParent(LayoutScrollRect.content);
                layoutInst.transform.localScale = Vector3.one;

                if(layoutInst.Has<QuestLayoutView>())
                {
                    layoutInst.GetComponent<QuestLayoutView>().UpdateLayout(l.Value);    
                }

                // Resize Pole
                if (l.Value.Type == QuestLayout.LAYOUT_TYPE.BUTTON_ONLY)
                {
                    
                    // Converts the entry's position with Common.SwitchToRectTransform, adds the
                    // entry's height plus 100, keeps Pole1's width and applies the same size to
                    // both poles. For example, y 500 and height 300 give 900.
                    Vector2 v2 = Common.SwitchToRectTransform(
                        Pole1, 
                        layoutInst.Get<RectTransform>());
                        
                    v2.y += layoutInst.Get<RectTransform>().rect.height + 100;
                    
                    v2.x = Pole1.sizeDelta.x;

                    Pole1.sizeDelta = v2;
                    Pole2.sizeDelta = v2;
                }
            }
            else
            {
                Logger.Warn("No layout prefab found for quest layout type: " + l.Value.Type);
            }
        }

        // Unsubscribing first keeps a rerun of Start from registering the handler twice.
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.QUEST_UPDATE, UpdateLayoutViaEvent);
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.QUEST_UPDATE, UpdateLayoutViaEvent);
        started = true;
    }

    public void RedeemTicket()
    {

    }

    public void ShowHelp()
    {
		DialogManager.Instance.Show(DialogData.DIALOG.QUESTS_HELP);
    }

    GameObject GetLayoutPrefab(QuestLayout.LAYOUT_TYPE t)
    {
        // The first entry of a matching type wins; with no match Start logs a warning and skips
        // that layout.
        foreach (QuestLayoutPrefab p in LayoutPrefabs)
        {
            if (p.Type == t)
            {
                return p.LayoutPrefab;
            }
        }

        return null;
    }


    public void UpdateLayout()
    {
        if (started) {
            // The cached layouts are emptied here, but the list itself is rebuilt only when a
            // QUEST_UPDATE event reaches UpdateLayoutViaEvent.
            ApplicationManager.Instance.User.Quests.Layouts.Clear();
            ApplicationManager.Instance.API.GETQUESTFEATURES();
        }
    }

    public void UpdateLayoutViaEvent(object o, EventArgs ea)
    {
        if (!started) return;
        StartCoroutine(_UpdateLayout());
    }

    System.Collections.IEnumerator _UpdateLayout()
    {
        // Old entries are removed before Start adds new ones for the current layouts.
        LayoutScrollRect.content.DestroyAllChildrenImmediately();
        Start();
        yield return null;
    }

    void OnEnable()
    {
        // Runs only after the first Start, which does its own subscription; the Instance check
        // covers the case where ApplicationManager is gone.
        if (started && ApplicationManager.Instance) {
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.QUEST_UPDATE, UpdateLayoutViaEvent);
            ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.QUEST_UPDATE, UpdateLayoutViaEvent);
        }
    }

    void OnDisable() 
    {
        if (ApplicationManager.Instance) { 
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.QUEST_UPDATE, UpdateLayoutViaEvent);
        }
    }

}

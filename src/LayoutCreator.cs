/*
 * Base for lobby section builders. It holds the outer ScrollRect and the LobbyCreator on the same
 * GameObject, and offers helpers that link nested scroll views to the outer one. Both Populate
 * overloads do nothing by default.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.UI.Extensions;
using TMPro;

public abstract class LayoutCreator : MonoBehaviour
{

    public ScrollRect ScrollRect;

    [HideInInspector]
    public LobbyCreator ParentCreator;

    void Awake()
    {
        // ParentCreator is assigned only once Awake has run.
        ParentCreator = GetComponent<LobbyCreator>();
    }

    public void fixSwipePropagater(GameObject srGB, ScrollRect Main)
    {
        if (srGB)
        {
            srGB.GetComponent<ScrollConflictManager>().ParentScrollRect = Main;
            srGB.GetComponent<ScrollConflictManager>().Setup();
        }
    }
    /// <summary>
    /// The scroll view is looked up by a path relative to the row. If it is missing, a warning is
    /// logged and nothing is linked.
    /// </summary>
    public void fixSwipePropagater(GameObject row, string sr, ScrollRect Main, LobbyLayout layout = null)
    {
        Transform tRow = row.transform.Find(sr);
        if (tRow)
        {
            tRow.GetComponent<ScrollConflictManager>().ParentScrollRect = Main;
            tRow.GetComponent<ScrollConflictManager>().Setup();
        }
        else
        {
            Logger.Warn("ScrollView not found. Row: " + row.name + " sr: " + sr);
        }
    }

    public virtual void Populate(LobbyLayout layout = null, float timeout = 0)
    {

    }

    public virtual void Populate(JSONNode data)
    {
    }
}

using Facebook.Unity;
using frame8.ScrollRectItemsAdapter.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Builds the tournament section from a JSON layout, one row per entry of data["layout"] in array
/// order.
/// </summary>
public class TournamentLayoutCreator : LayoutCreator
{
    public GameObject CurrentTournamentPrefab;
    public GameObject TournamentBasicUserPrefab;
    public GameObject TournamentMarqueeRowPrefab;
    public GameObject TournamentMarqueePrefab;
    public GameObject TournamentHistoryPrefab;
    public GameObject TournamentHowToPlayPrefab;
    public GameObject NextTournamentPrefab;

    // Override the base populate to supply layout as a JSON Schema
    public override void Populate(JSONNode data)
    {
        // Stop any fetching going on that might be going on before hand
        StopAllCoroutines();

        // Coroutines are stopped before the section check, so pending key assignments from an
        // earlier build are dropped even when nothing is rebuilt.
        if (ParentCreator.CurrentSection != LobbyCreator.LOBBY_TYPE.TOURNAMENT)
        {
            return;
        }

        ParentCreator.HideLobbyViews(LobbyCreator.LOBBY_TYPE.TOURNAMENT);
        ScrollRect.gameObject.SetActive(true);
        ParentCreator.Clear(ScrollRect.content.transform);

        Logger.Info("Populating Tournament");

        foreach (var component in data["layout"].AsArray)
        {
            GameObject go = null;
            // Unknown types create nothing but are still logged as added.
            switch ((string)component["type"])
            {
                case "how_to":
                    go = Instantiate(TournamentHowToPlayPrefab, Vector3.zero, Quaternion.identity);
                    break;
                case "future_tournament":
                    // A missing tournament_key leaves the key empty, and TournamentLobbyStats then
                    // waits forever for a non-empty key.
                    string nextTournamentKey = string.Empty;
                    if (component["tournament_key"] != null)
                    {
                        nextTournamentKey = (string)component["tournament_key"];
                    }
                    go = Instantiate(NextTournamentPrefab, Vector3.zero, Quaternion.identity);
                    StartCoroutine(_setTournamentKey(go, nextTournamentKey, component));
                    break;
                case "active_tournament":
                    string tournamentKey = (string)component["tournament_key"];
                    go = Instantiate(CurrentTournamentPrefab, Vector3.zero, Quaternion.identity);
                    StartCoroutine(_setTournamentKey(go, tournamentKey, component));
                    break;
                case "marquee":
                    LobbyLayout model = new LobbyLayout(component);
                    // A constructor never returns null, so this check never breaks; the marquee is
                    // built by its own creator and adds no row here.
                    if (model == null)
                        break;
                    GetComponent<TournamentMarqueeLayoutCreator>().Populate(model, 0);
                    break;
                case "tournament_history":
                    go = Instantiate(TournamentHistoryPrefab, Vector3.zero, Quaternion.identity);
                    break;
            }

            if (go != null)
            {
                // Set the parent of the instantiated row to the content of the scroll rect
                go.transform.SetParent(ScrollRect.content.transform);

                // Make sure that the instantiated items is properly scaled
                go.transform.localScale = Vector3.one;
                fixSwipePropagater(go, ScrollRect);
            }
            Logger.Info("Added tournament layout: " + (string)component["type"]);
        }

        // Data is now populated and ready to be shown
        ParentCreator.TournamentLobbyDataLoaded = true;
        ParentCreator.BottomNavigator.EnableButtons();

    }

    /// <summary>
    /// Sets the tournament key on the row's stats and flip clock one frame after creation, once the
    /// lobby has initialized.
    /// </summary>
    IEnumerator _setTournamentKey(GameObject go, string key, JSONNode info)
    {
        // Waiting lets the instantiated row run OnEnable first, which starts TournamentLobbyStats
        // waiting for the key.
        yield return new WaitForEndOfFrame();//wait for 1 full frame to allow lobby to get init'd 
        if (go.GetComponent<TournamentLobbyStats>() != null)
        {
            go.GetComponent<TournamentLobbyStats>().TournamentKey = key;
            go.GetComponent<TournamentLobbyStats>().TournamentMachineInfo = info;
            
        }
        TournamentFlipClock flipClock = go.GetComponentInChildren<TournamentFlipClock>();
        if (flipClock != null)
        {
            flipClock.TournamentKey = key;
            // The key must be set before checkForCollect so the clock checks the right tournament.
            flipClock.checkForCollect(); //collect is only called at start time, and when its called, it waits for PostBootstrap to finish before calling services
        }
    }
}

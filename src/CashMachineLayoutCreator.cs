/*
 * Builds the cash machine lobby: it instantiates its prefab under the scroll view content and
 * starts the prefab's lobby creation from the given layout.
 */
using UnityEngine;

public class CashMachineLayoutCreator : LayoutCreator {
    public GameObject CashMachinePrefab;

    // scrollRect
    const string sr = "Parent/CashMachineMarquee/ScrollView";

    public override void Populate(LobbyLayout layout = null, float timeout = 0f) {
        Logger.Info("Populating Lobby: CashMachine");

        GameObject slot1 = Instantiate(CashMachinePrefab, Vector3.zero, Quaternion.identity);
        // The layout must be a CashMachineLobbyLayout. Another type makes the cast throw, and a
        // null layout fails when TournamentKey is read.
        slot1.GetComponent<CashLobby>().TournamentKey = ((CashMachineLobbyLayout)layout).TournamentKey;
        StartCoroutine(slot1.GetComponent<CashLobby>().CreateLobby(layout));
        slot1.transform.SetParent(ScrollRect.content.transform);
        slot1.transform.localScale = Vector3.one;

        fixSwipePropagater(slot1, sr, ScrollRect);
    }
}

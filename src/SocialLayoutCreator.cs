using UnityEngine;

/// <summary>
/// Fills the social section with the community panel; it does nothing unless the social section is
/// the current one.
/// </summary>
public class SocialLayoutCreator : LayoutCreator
{
    public GameObject CommunityPrefab;

    public override void Populate(LobbyLayout layout = null, float timeout = 0)
    {
        if (ParentCreator.CurrentSection != LobbyCreator.LOBBY_TYPE.SOCIAL)
        {
            return;
        }

        ParentCreator.HideLobbyViews(LobbyCreator.LOBBY_TYPE.SOCIAL);
        // Clearing before instantiating leaves the community panel as the only row in the scroll
        // content.
        ParentCreator.Clear(ScrollRect.content.transform);

        Logger.Info("Populating Social:Inbox");
        // Create instance of prefab on scene
        GameObject go = Instantiate(CommunityPrefab, Vector3.zero, Quaternion.identity);

        // Set the parent of the instantiated row to the content of the scroll rect
        go.transform.SetParent(ScrollRect.content.transform);

        // Make sure that the instantiated items is properly scaled
        go.transform.localScale = Vector3.one;

        // Stop any fetching going on that might be going on before hand
        StopAllCoroutines();

        // Set spacings based on lobby type
        ParentCreator.SetSpacing(LobbyCreator.LOBBY_TYPE.SOCIAL);

        // Set data available to true
        ParentCreator.SocialDataAvailable = true;
        ParentCreator.BottomNavigator.EnableButtons();

        // Both children must exist in the prefab, as Find returning null would throw on
        // gameObject.
        fixSwipePropagater(go.transform.Find("Search").gameObject, ScrollRect);
        fixSwipePropagater(go.transform.Find("Invite").gameObject, ScrollRect);
    }
}

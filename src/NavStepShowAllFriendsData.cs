using UnityEngine;
/// <summary>
/// NavStepShowAllFriendsData:: Set GameObject references.
/// </summary>
internal class NavStepShowAllFriendsData : MonoBehaviour {
    /// <summary>
    /// FriendBarPrefab             :: FriendBarPrefab object
    /// LoadingPrefab               :: LoadingPrefab object
    /// FriendContentHolder         :: FriendContentHolder object
    /// ScrollView                  :: ScrollView object
    /// </summary>
    [SerializeField]
    public GameObject FriendBarPrefab, LoadingPrefab, FriendContentHolder, ScrollView;
}

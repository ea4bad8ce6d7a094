using TMPro;
using UnityEngine;
/// <summary>
/// NavStepShowHeartFriendsData:: Set GameObject references.
/// </summary>
internal class NavStepShowHeartFriendsData : MonoBehaviour {
    /// <summary>
    /// FriendBarPrefab             :: FriendBarPrefab object
    /// LoadingPrefab               :: LoadingPrefab object
    /// FriendContentHolder         :: FriendContentHolder object
    /// HeartInbox                  :: HeartInbox object
    /// SendHeartButton             :: SendHeartButton object
    /// ScrollRect                  :: ScrollRect object
    /// </summary>
    [SerializeField]
    public GameObject FriendBarPrefab, LoadingPrefab, FriendContentHolder;
    /// <summary>
    /// HeartInbox is a TMP_Text rather than a GameObject, so the linked object must carry a
    /// TextMesh Pro text component.
    /// </summary>
    [SerializeField]
    public TMP_Text HeartInbox;
    /// <summary>
    /// These fields are declared after HeartInbox, so the inspector shows them below it.
    /// </summary>
    [SerializeField]
    public GameObject SendHeartButton, ScrollRect;
}

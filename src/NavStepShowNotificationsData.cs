using UnityEngine;
/// <summary>
/// NavStepShowNotificationsData:: Set GameObject references.
/// </summary>
public class NavStepShowNotificationsData : MonoBehaviour {
    /// <summary>
    /// NotifSmallFriendRequestPrefab   :: NotifSmallFriendRequestPrefab object
    /// ViewAllFriendsLink              :: ViewAllFriendsLink object
    /// SentYouAHeartPrefab             :: SentYouAHeartPrefab object
    /// TimeAlmostUpPrefab              :: TimeAlmostUpPrefab object
    /// MultiSentYouAHeartFeedPrefab    :: MultiSentYouAHeartFeedPrefab object
    /// ThankYouForPurchasePrefab       :: ThankYouForPurchasePrefab object
    /// WatchToEarnPrefab               :: WatchToEarnPrefab object
    /// LoadMorePrefab                  :: LoadMorePrefab object
    /// LoadingPrefab                   :: LoadingPrefab object
    /// FriendRequestContentRoot        :: FriendRequestContentRoot object
    /// NotifFeedContentRoot            :: NotifFeedContentRoot object
    /// FriendRequestContainer          :: FriendRequestContainer object
    /// NoFriendRequestContainer        :: NoFriendRequestContainer object
    /// NotifReceivedInviteIncentivePrefab :: NotifReceivedInviteIncentivePrefab object
    /// </summary>
    [SerializeField]
    public GameObject NotifSmallFriendRequestPrefab, ViewAllFriendsLink, SentYouAHeartPrefab, TimeAlmostUpPrefab, MultiSentYouAHeartFeedPrefab, ThankYouForPurchasePrefab, WatchToEarnPrefab, LoadMorePrefab, LoadingPrefab, FriendRequestContentRoot, NotifFeedContentRoot, FriendRequestContainer, NoFriendRequestContainer;
    /// <summary>
    /// Unity links serialized fields by name. Renaming this field or any prefab field above drops
    /// its inspector link unless FormerlySerializedAs keeps the old name. Every prefab link listed
    /// here needs an assigned object before the step instantiates from it.
    /// </summary>
    [SerializeField]
    public GameObject NotifReceivedInviteIncentivePrefab;
} // EoC NavStepShowNotificationsData

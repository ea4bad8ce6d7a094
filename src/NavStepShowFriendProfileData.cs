using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// NavStepShowFriendProfileData:: Set GameObject references.
/// </summary>
internal class NavStepShowFriendProfileData : NavStepShowFullProfileData {
    /// <summary>
    /// AddFriend           :: AddFriend object
    /// PendingFriend       :: PendingFriend object
    /// AlreadyFriend       :: AlreadyFriend object
    /// LoadingObject       :: LoadingObject object
    /// ProfileObject       :: ProfileObject object
    /// AboutMeObject       :: AboutMeObject object
    /// FriendsObject       :: FriendsObject object
    /// DropDownGB          :: DropDownGB object
    /// DefaultProfileImage :: DefaultProfileImage object
    /// SendHeartButton     :: SendHeartButton object
    /// </summary>
    [SerializeField]
    public GameObject AddFriend, PendingFriend, AlreadyFriend, LoadingObject, ProfileObject, AboutMeObject, FriendsObject, DropDownGB;
    /// <summary>
    /// This class inherits every NavStepShowFullProfileData field, so the inspector lists both sets
    /// on this component. DefaultProfileImage is a Sprite asset, not a scene object.
    /// </summary>
    [SerializeField]
    public Sprite DefaultProfileImage;
    /// <summary>
    /// SendHeartButton is typed as Button, so only an object with a Button component can be linked.
    /// </summary>
    [SerializeField]
    public Button SendHeartButton;
}

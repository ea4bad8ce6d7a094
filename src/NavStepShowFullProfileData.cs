using UnityEngine;
/// <summary>
/// NavStepShowFullProfileData:: Set GameObject references.
/// </summary>
internal class NavStepShowFullProfileData : MonoBehaviour {
    /// <summary>
    /// NameField           :: NameField object
    /// JoinedInField       :: join object
    /// ScrollRect          :: ScrollRect object
    /// DescriptionField    :: DescriptionField object
    /// GenderField         :: GenderField object
    /// BirthdayField       :: BirthdayField object
    /// CountryField        :: CountryField object
    /// FriendsContainer    :: FriendsContainer object
    /// ProfilePic          :: ProfilePic object
    /// FriendPrefab        :: FriendPrefab object
    /// FriendDetailLink    :: FriendDetailLink object
    /// Loader              :: Loader object
    /// Info                :: Info object
    /// </summary>
    [SerializeField]
    public GameObject NameField, JoinedInField, ScrollRect, DescriptionField, GenderField, BirthdayField, CountryField, FriendsContainer, ProfilePic, FriendPrefab, FriendDetailLink, Loader, Info;
}

using UnityEngine;
/// <summary>
/// NavStepShowBasicProfileData:: Set GameObject references.
/// </summary>
internal class NavStepShowBasicProfileData : MonoBehaviour {
    /// <summary>
    /// NameField           :: NameField object
    /// CoinRewardField     :: coin reward object
    /// JoinedInField       :: join object
    /// </summary>
    [SerializeField]
    public GameObject NameField, CoinRewardField, JoinedInField;
}

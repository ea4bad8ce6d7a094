using UnityEngine;
/// <summary>
/// NavStepFTUELevelUpData::Set GameObject references.
/// </summary>
internal class NavStepFTUELevelUpData : MonoBehaviour {
    /// <summary>
    /// PortraitGameImage    :: Portrait ame img object
    /// LandscapeGameImage   :: Landscape game img object
    /// PortraitMessage      :: Portrait message object
    /// LandscapeMessage     :: Landscape message object
    /// </summary>
    [SerializeField]
    public GameObject PortraitGameImage, LandscapeGameImage, PortraitMessage, LandscapeMessage;
} // EoCNavStepFTUELevelUpData

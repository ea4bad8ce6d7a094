using UnityEngine;
/// <summary>
/// NavStepFTUEDailyCompData:: Set GameObject references.
/// </summary>
internal class NavStepFTUEDailyCompData : MonoBehaviour {
    /// <summary>
    /// PortraitMessage              :: Portrait Message object
    /// LandscapeMessage             :: Landscape Message object
    /// </summary>
    [SerializeField]
    public GameObject PortraitMessage, LandscapeMessage;
} // EoCNavStepFTUEDailyCompData

using UnityEngine;
/// <summary>
/// NavStepPleaseWaitData::Set GameObject references.
/// </summary>
internal class NavStepPleaseWaitData : MonoBehaviour {
    /// <summary>
    /// SpeechText       :: speech text object
    /// </summary>
    [SerializeField]
    public GameObject SpeechText;
} // EoCNavStepPleaseWaitData

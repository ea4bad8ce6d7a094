using UnityEngine;
/// <summary>
/// NavStepEmailSearchData:: Set GameObject references.
/// </summary>
internal class NavStepEmailSearchData : MonoBehaviour {
    /// <summary>
    /// SpeechText                  :: SpeechText object
    /// NameInputField              :: inputfield user datnav object
    /// MakeNewAccount              :: make new account
    /// EnableButton                :: next button object: enable
    /// DisabledButton              :: next button object: disabled (grayed out)
    /// </summary>
    [SerializeField]
    public GameObject SpeechText, NameInputField, MakeNewAccount, EnableButton, DisabledButton;
}

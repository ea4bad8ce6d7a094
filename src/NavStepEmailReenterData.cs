using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// NavStepEmailReenterData:: Set GameObject references.
/// </summary>
internal class NavStepEmailReenterData : MonoBehaviour {
    /// <summary>
    /// SpeechText                  :: SpeechText object
    /// NameInputField              :: inputfield user datnav object
    /// VerifyInputField            :: inputfield pin verification object
    /// EnableButton                :: next button object: enable
    /// DisabledButton              :: next button object: disabled (grayed out)
    /// SignupToggle                :: signup toggle reference
    /// WaitStage                   :: input stage object
    /// VerifyStage                 :: verify stage object
    /// </summary>
    [SerializeField]
    public GameObject SpeechText, NameInputField, VerifyInputField, EnableButton, DisabledButton;
    /// <summary>
    /// SignupToggle is typed as Toggle rather than GameObject, so the inspector only accepts an
    /// object that carries a Toggle component.
    /// </summary>
    [SerializeField]
    public Toggle SignupToggle;
    /// <summary>
    /// WaitStage and VerifyStage are the two stage roots. Each is a separate serialized field, so
    /// both must be linked in the inspector.
    /// </summary>
    [SerializeField]
    public GameObject WaitStage, VerifyStage;
}

using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// NavStepStartData:: Set GameObject references.
/// </summary>
internal class NavStepStartData : MonoBehaviour {
    /// <summary>
    /// NameInputField              :: inputfield user datnav object
    /// DisabledButton              :: next button object: disabled (grayed out)
    /// EnableButton                :: next button object: enable
    /// </summary>
    [SerializeField]
    public GameObject NameInputField;
    /// <summary>
    /// The buttons are typed as Button, so the inspector rejects objects without a Button
    /// component.
    /// </summary>
    [SerializeField]
    public Button DisabledButton, EnableButton;
}

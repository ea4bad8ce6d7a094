using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// NavStepStartAgeGateData:: Set GameObject references.
/// </summary>
internal class NavStepStartAgeGateData : MonoBehaviour {
    /// <summary>
    /// NameInputField              :: inputfield object
    /// DisabledButton              :: next button object: disabled (grayed out)
    /// EnableButton                :: next button object: enable
    /// </summary>
    [SerializeField]
    public GameObject NameInputField;
    /// <summary>
    /// The buttons are Button components, not GameObjects, so interactable state can be read or set
    /// without a GetComponent call.
    /// </summary>
    [SerializeField]
    public Button DisabledButton, EnableButton;
    [SerializeField]
    public TMP_Text DropdownText;
    /// <summary>
    /// Explanation, RetryMessage and LockedOut are separate objects, each shown or hidden on its
    /// own.
    /// </summary>
    [SerializeField]
    public GameObject Explanation, RetryMessage, LockedOut;
}

using UnityEngine;
/// <summary>
/// NavStepEmailVerifyData:: Set GameObject references.
/// </summary>
internal class NavStepEmailVerifyData : MonoBehaviour {
    /// <summary>
    /// LeftPinText                 :: LeftPinText object
    /// RightPinInputField          :: RightPinInputField object
    /// SpeechText                  :: speech text holder
    /// NameText                    :: user name text
    /// LevelText                   :: user level text
    /// LevelGameObject             :: user level obj
    /// ProfilePicImage             :: user profile pic img
    /// ProfilePicObject            :: user profile pic obj
    /// EnableButton                :: next button object: enable
    /// DisabledButton              :: next button object: disabled (grayed out)
    /// </summary>
    [SerializeField]
    public GameObject LeftPinText, RightPinInputField;
    /// <summary>
    /// SpeechText is an array here, unlike the single object on the other steps. When nothing is
    /// assigned in the inspector it serializes as an empty array.
    /// </summary>
    [SerializeField]
    public GameObject[] SpeechText;
    /// <summary>
    /// The enabled and disabled next buttons are separate objects, so both links must be set for
    /// either state to be shown.
    /// </summary>
    [SerializeField]
    public GameObject NameText, LevelText, LevelGameObject, ProfilePicImage, ProfilePicObject, EnableButton, DisabledButton;
}

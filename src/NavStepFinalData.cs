using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// NavStepFinalData:: Set GameObject references.
/// </summary>
internal class NavStepFinalData : MonoBehaviour {
    /// <summary>
    /// Name                :: name object
    /// Email               :: email object
    /// Country             :: country object
    /// ProfilePic          :: profile pic object
    /// ProfilePicObject    :: profile pic holder object
    /// LevelText           :: user level text
    /// MainActionButton    :: main action button object
    /// SpeechText          :: SpeechText array
    /// </summary>
    [SerializeField]
    public TMP_Text Name, Email, Country;
    /// <summary>
    /// ProfilePic is a RawImage, so it takes a Texture rather than a Sprite.
    /// </summary>
    [SerializeField]
    public RawImage ProfilePic;
    [SerializeField]
    public GameObject ProfilePicObject;
    [SerializeField]
    public TMP_Text LevelText;
    [SerializeField]
    public Button MainActionButton;
    /// <summary>
    /// The one-element initializer only applies to a fresh component. Once the scene or prefab is
    /// saved, the serialized array length replaces it.
    /// </summary>
    [SerializeField]
    public GameObject[] SpeechText = new GameObject[1];
}

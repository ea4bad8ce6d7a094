using UnityEngine;
/// <summary>
/// NavStepGenericData:: Set GameObject references.
/// </summary>
public class NavStepGenericData : MonoBehaviour {
    /// <summary>
    /// FadeOutRoot                 :: FadeOutRoot object
    /// DefaultLayoutRoot           :: DefaultLayoutRoot object
    /// AlternateLayoutRoot         :: AlternateLayoutRoot object
    /// AlternateLayoutRoot2        :: AlternateLayoutRoot2 object
    /// MessageText                 :: MessageText object
    /// </summary>
    [SerializeField]
    public GameObject FadeOutRoot, DefaultLayoutRoot, AlternateLayoutRoot, AlternateLayoutRoot2, MessageText;
}

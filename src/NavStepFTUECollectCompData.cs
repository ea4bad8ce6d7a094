using UnityEngine;
/// <summary>
/// NavStepFTUECollectCompData:: Set GameObject references.
/// </summary>
internal class NavStepFTUECollectCompData : MonoBehaviour {
    /// <summary>
    /// CollectCompHolder              :: CollectCompHolder object holder
    /// </summary>
    [SerializeField]
    public GameObject CollectCompHolder;
}

using UnityEngine;

/// <summary>
/// Sits on a machine's topper prefab: the topper variants per orientation and game mode, and the
/// height each takes above the reels.
/// </summary>
public class TopperInfo : MonoBehaviour
{
    public GameObject portrait;
    public GameObject landscape;
    public GameObject freespinPortrait;
    public GameObject freespinLandscape;

    public float heightPortrait;
    public float heightLandscape;
    public float freespinHeightPortrait;
    public float freespinHiehgtLandscape;
}

using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shared reel timing, loaded from Resources ("ScriptableObjects/Asset/Spin/SpinData") by
/// BaseGame.UpdateVarsFromSO.
/// </summary>
public class SpinDataScriptableObject : ScriptableObject
{
    public float SpinTime = 1f;
    public float ExtraSpinTimePerReel = 0.3f;
    public float SpinSpeed = 0.05f;
    public float EaseOutTime = 0.3f;
    public Ease ReelEase = Ease.OutBack;
}

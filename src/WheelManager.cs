using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A prize wheel that spins to the slice the server picked (Slice) and then raises FinishAction.
/// The daily wheel stands alone and is spun by the player's tap; the two-hour multiplier wheel is
/// set up and spun by DailyCompDisplay.
/// </summary>
public class WheelManager : MonoBehaviour
{
    /// <summary>
    /// Raised once each spin has landed.
    /// </summary>
    public static event Action FinishAction;

    public RectTransform Wheel;
    public TMP_Text CoinAmount;
    public Button SpinWheelButton;

    /// <summary>
    /// Slices are laid out evenly, slice 0 under the pointer at rest.
    /// </summary>
    public int SliceCount = 8;
    public int Turns = 5;
    public float SpinTime = 5f;

    [HideInInspector]
    public int Slice;

    string wheelKey = string.Empty;
    bool spinning = false;
    float angle = 0f;

    /// <summary>
    /// Puts the wheel back at rest; a wheel spun by code hides its spin button.
    /// </summary>
    public void SetupWheel(string key, bool autoSpin)
    {
        wheelKey = key;
        angle = 0f;
        Wheel.localRotation = Quaternion.identity;
        if (SpinWheelButton)
        {
            SpinWheelButton.gameObject.SetActive(!autoSpin);
        }
    }

    /// <summary>
    /// autoSpin is true when code starts the spin and false for the player's tap on the wheel.
    /// A second call while the wheel turns is ignored.
    /// </summary>
    public void SpinWheel(bool autoSpin)
    {
        if (spinning)
            return;

        spinning = true;
        if (SpinWheelButton)
        {
            SpinWheelButton.interactable = false;
        }

        // Whole turns first, then the slice's offset, e.g. slice 3 of 8 ends 135 degrees round.
        float target = Turns * 360f + Slice * (360f / SliceCount);
        Logger.Info("Spinning wheel " + wheelKey + " to slice " + Slice);
        DOTween.To(() => angle, x =>
        {
            angle = x;
            Wheel.localRotation = Quaternion.Euler(0f, 0f, angle);
        }, target, SpinTime).SetEase(Ease.OutQuart).OnComplete(() => Finish(autoSpin));
    }

    void Finish(bool autoSpin)
    {
        spinning = false;
        Logger.Info("Wheel landed on slice " + Slice);

        if (FinishAction != null)
            FinishAction();

        // The standalone daily wheel lets the stats bar show the win and closes itself.
        if (!autoSpin)
        {
            UIStatsTrackerEvent ev = new UIStatsTrackerEvent("daily_comp", false);
            ApplicationManager.Instance.EvtQueue.Enqueue(ev);
            Destroy(gameObject, 2f);
        }
    }
}

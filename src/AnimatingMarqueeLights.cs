using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chasing bulbs around a marquee card: every lightSpeed seconds the lit pattern moves on by one
/// bulb. Bulbs listed by SetHides stay dark.
/// </summary>
public class AnimatingMarqueeLights : MonoBehaviour
{
    /// <summary>
    /// Seconds between steps, so a smaller value chases faster.
    /// </summary>
    public float lightSpeed = 0.2f;
    public Image[] Lights;
    /// <summary>
    /// Every other bulb is lit.
    /// </summary>
    const int SPACING = 2;

    int[] hides = new int[0];
    bool flashing = false;
    int step = 0;
    float elapsed = 0f;

    public void SetHides(int[] h)
    {
        // A card without a "hide" list keeps every bulb in use.
        hides = h ?? new int[0];
        ShowStep();
    }

    public void FlashLights()
    {
        step = 0;
        elapsed = 0f;
        flashing = true;
        ShowStep();
    }

    /// <summary>
    /// Carries on from the current step, e.g. after the card was hidden and shown again.
    /// </summary>
    public void Resume()
    {
        flashing = true;
        ShowStep();
    }

    public void StopLights()
    {
        flashing = false;
        foreach (Image light in Lights)
        {
            if (light)
                light.enabled = false;
        }
    }

    void Update()
    {
        if (!flashing)
            return;

        elapsed += Time.deltaTime;
        if (elapsed >= lightSpeed)
        {
            elapsed = 0f;
            step++;
            ShowStep();
        }
    }

    void ShowStep()
    {
        if (!flashing)
            return;

        for (int i = 0; i < Lights.Length; i++)
        {
            if (Lights[i])
                Lights[i].enabled = Array.IndexOf(hides, i) < 0 && (i + step) % SPACING == 0;
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Screen size and the UI scale factor against the 16:9 design (1920x1080). AdjustedScale is
/// above 1 on screens longer than 16:9 and below 1 on wider ones.
/// </summary>
public static class CanvasInitializer
{
    private const float DESIGN_ASPECT = 1920f / 1080f;

    public static float ScreenWidth
    {
        get { return Screen.width; }
    }

    public static float ScreenHeight
    {
        get { return Screen.height; }
    }

    public static float AdjustedScale
    {
        get
        {
            float longSide = Math.Max(ScreenWidth, ScreenHeight);
            float shortSide = Math.Min(ScreenWidth, ScreenHeight);
            if (shortSide <= 0f)
            {
                return 1f;
            }
            return (longSide / shortSide) / DESIGN_ASPECT;
        }
    }
}

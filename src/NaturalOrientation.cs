using UnityEngine;

/// <summary>
/// Tells whether the device's natural (rotation 0) orientation is portrait or landscape, which
/// separates tablets from phones.
/// </summary>
public class NaturalOrientation
{
    public const int PORTRAIT = 1;
    public const int LANDSCAPE = 2;

    public int GetDeviceDefaultOrientation()
    {
        bool rotatedToPortrait = Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown;
        bool wide = Screen.width > Screen.height;
        // A screen that is wide while held in portrait (or tall in landscape) is landscape at
        // rotation 0.
        return (rotatedToPortrait == wide) ? LANDSCAPE : PORTRAIT;
    }
}

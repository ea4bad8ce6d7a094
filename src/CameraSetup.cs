/*
 * Sets the main camera's orthographic size once so the target resolution fits, enlarging the view
 * on screens narrower than the target ratio.
 */
using UnityEngine;

public class CameraSetup : MonoBehaviour
{

    public float TARGET_WIDTH = 1440;
    public float TARGET_HEIGHT = 2560;

    public int PIXELS_TO_UNITS = 100;

    void Start()
    {
        float TargetRatio = TARGET_WIDTH / TARGET_HEIGHT;
        float SrceenWidth = Screen.width;
        float ScreenHeight = Screen.height;
        float ScreenRatio = (float) (SrceenWidth / ScreenHeight);
        float OrthographicSize = (float) (TARGET_HEIGHT / 2f) / PIXELS_TO_UNITS;
        if (ScreenRatio >= TargetRatio)
        {
            Camera.main.orthographicSize = OrthographicSize;
        }
        else
        {
            // Example: a 1440 by 2560 target on a 1080 by 2400 screen gives a factor of 1.25, so
            // the size goes from 12.8 to 16.
            float differenceInSize = TargetRatio / ScreenRatio;
            OrthographicSize = (float) (TARGET_HEIGHT / 2f) / PIXELS_TO_UNITS * differenceInSize;
            Camera.main.orthographicSize = OrthographicSize;
        }
    }

    void Update()
    {
    }
}

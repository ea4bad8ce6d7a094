/// <summary>
/// Ways to take a screenshot (see ScreenCaptureZALVITIA).
/// </summary>
public enum CaptureMethod
{
    AppCapture_Async,
    AppCapture_Sync,
    ReadPixels_Async,
    ReadPixels_Sync,
    RenderToTex_Async,
    RenderToTex_Sync
}

/// <summary>
/// Vibrates the device for the given time. There is no vibrator on this platform, so the request
/// is only logged.
/// </summary>
public static class Vibrate
{
    public static void Do(long milliseconds)
    {
        Logger.Info("Vibrate " + milliseconds + "ms");
    }
}

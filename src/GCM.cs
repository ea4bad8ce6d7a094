using System;

/// <summary>
/// Registers the device for push messages with the given project. There is no push service on
/// this platform, so no registration id ever comes back.
/// </summary>
public static class GCM
{
    public static void Register(Action<string> onRegistered, string projectId)
    {
        Logger.Warn("GCM: no push service available, project " + projectId + " not registered");
    }
}

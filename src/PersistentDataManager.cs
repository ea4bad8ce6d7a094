using UnityEngine;

/// <summary>
/// Device-persistent settings and tokens, stored in PlayerPrefs under the Constants.PPREF names.
/// </summary>
public static class PersistentDataManager
{
    public static string GetString(Constants.PPREF key, string defaultValue)
    {
        return PlayerPrefs.GetString(key.ToString(), defaultValue);
    }

    public static void SetString(Constants.PPREF key, string value)
    {
        PlayerPrefs.SetString(key.ToString(), value);
    }

    public static int GetInt(Constants.PPREF key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key.ToString(), defaultValue);
    }

    public static void DeleteKey(Constants.PPREF key)
    {
        PlayerPrefs.DeleteKey(key.ToString());
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Called once storage permission is granted. PlayerPrefs live in the app's own storage, so
    /// there is nothing to reopen.
    /// </summary>
    public static void ResetStoragePermission()
    {
        Logger.Info("Storage permission granted");
    }
}

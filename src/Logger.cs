using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Game-wide logging. Lines at or above MODE go to the console; every line is kept for the bug
/// report (GetAllLogs). Also reloads the game from scratch.
/// </summary>
public class Logger : MonoBehaviour
{
    public enum Level
    {
        DEV = 0,
        INFO = 1,
        WARN = 2,
        ERROR = 3,
        NONE = 4
    }

    public static Level MODE = Level.INFO;

    // Log calls come from worker threads too (event parsing), so the session log is locked.
    private static readonly object logLock = new object();
    private static StringBuilder sessionLog = new StringBuilder();

    public static void Dev(string user, string msg)
    {
        write(Level.DEV, "[" + user + "] " + msg, "", "");
    }

    // method and file are filled in by the compiler at each call site.
    public static void Info(string msg, [CallerMemberName] string method = "", [CallerFilePath] string file = "")
    {
        write(Level.INFO, msg, method, file);
    }

    public static void Log(string msg, [CallerMemberName] string method = "", [CallerFilePath] string file = "")
    {
        write(Level.INFO, msg, method, file);
    }

    public static void Warn(string msg, [CallerMemberName] string method = "", [CallerFilePath] string file = "")
    {
        write(Level.WARN, msg, method, file);
    }

    public static void Error(string msg, [CallerMemberName] string method = "", [CallerFilePath] string file = "")
    {
        write(Level.ERROR, msg, method, file);
    }

    private static void write(Level level, string msg, string method, string file)
    {
        string line = string.Format("{0:HH:mm:ss.fff} {1}: {2}", DateTime.Now, level, msg);
        string where = string.IsNullOrEmpty(method) ? "" : " [" + Path.GetFileName(file) + ":" + method + "]";
        lock (logLock)
        {
            sessionLog.AppendLine(line + where);
        }
        if (level >= MODE)
        {
            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// The whole session's log text, for the bug report upload.
    /// </summary>
    public static string GetAllLogs()
    {
        lock (logLock)
        {
            return sessionLog.ToString();
        }
    }

    /// <summary>
    /// Device facts sent with token and migration requests.
    /// </summary>
    public static Dictionary<string, string> GetSystemDefaults()
    {
        Dictionary<string, string> defaults = new Dictionary<string, string>();
        defaults["device_model"] = SystemInfo.deviceModel;
        defaults["device_type"] = SystemInfo.deviceType.ToString();
        defaults["graphics_device"] = SystemInfo.graphicsDeviceName;
        defaults["system_memory"] = SystemInfo.systemMemorySize.ToString();
        return defaults;
    }

    public static void PrintDefaults()
    {
        foreach (KeyValuePair<string, string> kv in GetSystemDefaults())
        {
            Info(kv.Key + ": " + kv.Value);
        }
        Info("Logger Mode: " + MODE);
    }

    public static string GenerateDiagonosticsStacktrace()
    {
        return new StackTrace(1, true).ToString();
    }

    /// <summary>
    /// Accept callback of the internal error dialog: asks for a bug report on the next start,
    /// then reloads.
    /// </summary>
    public static void SaveRABPref(string s)
    {
        PersistentDataManager.SetString(Constants.PPREF.SHOW_RAB_ON_INIT, true.ToString());
        PersistentDataManager.Save();
        ReloadGame("internal_error_report_a_bug");
    }

    /// <summary>
    /// Restarts from the loading scene with fresh persistent objects, so the whole start chain
    /// (config, token, session) runs again.
    /// </summary>
    public static void ReloadGame(string reason)
    {
        Warn("Reloading Game: " + reason);
        DontDestroyOnLoadComponent.DestroyAllDDOL();
        Screen.orientation = ScreenOrientation.Portrait;
        SceneManager.LoadScene(Constants.GetEnumDescription(Constants.SCENES.LOADING));
    }
}

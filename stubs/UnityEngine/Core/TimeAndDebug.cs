// Stand-in for UnityEngine.Time (the game clock that EngineLoop advances by a fixed step; real time is that clock too)
// and UnityEngine.Debug (prints to the console and raises Application.logMessageReceived).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Time forwards to static fields of EngineLoop; Debug prints each message under one lock, then
    /// passes it to Application.RaiseLog.
    /// </summary>
    public sealed class Time
    {
        public static float time { get { return (float)EngineLoop.s_Time; } }
        public static float deltaTime { get { return EngineLoop.s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return EngineLoop.s_UnscaledDeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)EngineLoop.s_UnscaledTime; } }
        public static int frameCount { get { return EngineLoop.s_FrameCount; } }
        public static float fixedDeltaTime
        {
            get { return EngineLoop.FixedStep; }
            set { if (value > 0f) EngineLoop.FixedStep = value; }
        }
        public static float timeScale
        {
            get { return EngineLoop.s_TimeScale; }
            set { EngineLoop.s_TimeScale = Math.Max(0f, value); }
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public sealed class Debug
    {
        static readonly object s_Lock = new object();

        static void Write(LogType type, string text, string stack)
        {
            string prefix = type == LogType.Warning ? "WARNING: " : type == LogType.Error || type == LogType.Assert ? "ERROR: "
                          : type == LogType.Exception ? "EXCEPTION: " : "";
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
            Application.RaiseLog(text, stack ?? "", type);
        }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message), null); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString(), exception.StackTrace); }
        /// <summary>
        /// Context is ignored here; Unity uses it to link the message to that object.
        /// </summary>
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }
}

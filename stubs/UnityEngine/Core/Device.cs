// Stand-in for UnityEngine's device facades: Application (an Android app; OpenURL prints "OpenURL <url>"),
// Screen (size from env GAME_SCREEN, e.g. "1080x1920"; landscape swaps width and height), SystemInfo (plain values),
// Input (no touches, no mouse, device orientation follows the screen), Profiler (GC figures).
using System;
using System.IO;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public sealed class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LowMemoryCallback lowMemory;
        public static event Action quitting;

        /// <summary>
        /// Always false in this stub, unlike Unity, which returns true while running inside the
        /// Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Taken from GAME_DATA_DIR, or else from a game-data folder under the system temp path,
        /// and that folder is created on every read; Unity instead returns a fixed per-application
        /// path chosen by the platform.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h == null) return;
            try { h(condition, stackTrace, type); } catch (Exception) { }
        }

        internal static void ClearEvents()
        {
            logMessageReceived = null;
            lowMemory = null;
            quitting = null;
        }
    }

    public sealed class Screen
    {
        static int s_Width, s_Height;
        static ScreenOrientation s_Orientation;
        static bool s_Init;

        static void Init()
        {
            if (!s_Init) ResetFromEnvironment();
        }

        internal static void ResetFromEnvironment()
        {
            s_Init = true;
            s_Width = 1080; s_Height = 1920;
            string env = Environment.GetEnvironmentVariable("GAME_SCREEN");
            if (!string.IsNullOrEmpty(env))
            {
                var parts = env.ToLowerInvariant().Split('x');
                if (parts.Length == 2 && int.TryParse(parts[0], out int w) && int.TryParse(parts[1], out int h) && w > 0 && h > 0)
                {
                    s_Width = w; s_Height = h;
                }
            }
            s_Orientation = s_Height >= s_Width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }

        public static int width { get { Init(); return s_Width; } }
        public static int height { get { Init(); return s_Height; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static ScreenOrientation orientation
        {
            get { Init(); return s_Orientation; }
            set
            {
                Init();
                s_Orientation = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && s_Width > s_Height) || (landscape && s_Height > s_Width))
                {
                    int t = s_Width; s_Width = s_Height; s_Height = t;
                    EngineLoop.s_ScreenChanged = true;
                }
            }
        }
    }

    public sealed class SystemInfo
    {
        public static string deviceModel { get { return "Generic Android Device"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        /// <summary>
        /// A fixed 4096 here, whatever the machine has; Unity reports the device's actual memory in
        /// megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static string graphicsDeviceName { get { return "Generic GPU"; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.OpenGLES3; } }
    }

    public sealed class Input
    {
        public static DeviceOrientation deviceOrientation
        {
            get
            {
                switch (Screen.orientation)
                {
                    case ScreenOrientation.Portrait: return DeviceOrientation.Portrait;
                    case ScreenOrientation.PortraitUpsideDown: return DeviceOrientation.PortraitUpsideDown;
                    case ScreenOrientation.LandscapeLeft: return DeviceOrientation.LandscapeLeft;
                    case ScreenOrientation.LandscapeRight: return DeviceOrientation.LandscapeRight;
                    default: return Screen.width > Screen.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
                }
            }
        }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Null = 4, Vulkan = 21, Metal = 16 }
}

namespace UnityEngine.Profiling
{
    // Stand-in for UnityEngine.Profiling.Profiler: memory figures from the .NET GC.
    public sealed class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemoryLong() { return Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false)); }
        public static long GetTotalUnusedReservedMemoryLong() { return Math.Max(0L, GetTotalReservedMemoryLong() - GetTotalAllocatedMemoryLong()); }
    }
}

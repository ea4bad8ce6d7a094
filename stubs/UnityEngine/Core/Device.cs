// Stand-in for UnityEngine's device facades: Application (an Android app; OpenURL prints "OpenURL <url>"),
// Screen (size from env GAME_SCREEN, e.g. "1080x1920"; landscape swaps width and height), SystemInfo (plain values),
// Input (no touches, no mouse, device orientation follows the screen), Profiler (GC figures).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21,
        Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Unknown = 42
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LowMemoryCallback lowMemory;
        public static event Action quitting;

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static string identifier { get { return "com.example.game"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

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
        public static string temporaryCachePath
        {
            get
            {
                string dir = Path.Combine(persistentDataPath, "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL " + url); }

        // Sends OnApplicationQuit to the running behaviours and raises quitting; the host decides when the process ends.
        public static void Quit()
        {
            EngineLoop.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
        }
        public static void Quit(int exitCode) { Quit(); }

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
        public static float dpi { get { return 320f; } }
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

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Init();
            if (width == s_Width && height == s_Height) return;
            s_Width = width; s_Height = height;
            EngineLoop.s_ScreenChanged = true;
        }
    }

    public sealed class SystemInfo
    {
        public static string deviceModel { get { return "Generic Android Device"; } }
        public static string deviceName { get { return "Android"; } }
        public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
        public static int systemMemorySize { get { return 4096; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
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
        public static int touchCount { get { return 0; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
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

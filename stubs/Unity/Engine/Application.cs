// Stand-in for the Unity engine, written for this project: Application, Screen, Input (values come from UnityHost).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string message, string stack, LogType type)
        {
            try { logMessageReceived?.Invoke(message, stack, type); logMessageReceivedThreaded?.Invoke(message, stack, type); }
            catch (Exception e) { if (UnityHost.LogToConsole) Console.Error.WriteLine("logMessageReceived handler failed: " + e); }
        }
        internal static void ClearHandlers() { logMessageReceived = null; logMessageReceivedThreaded = null; }

        public static RuntimePlatform platform => UnityHost.Platform;
        public static bool isMobilePlatform => UnityHost.Platform == RuntimePlatform.Android || UnityHost.Platform == RuntimePlatform.IPhonePlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => UnityHost.Version;
        public static NetworkReachability internetReachability => UnityHost.InternetReachability;
        public static SystemLanguage systemLanguage => UnityHost.SystemLanguage;
        public static string persistentDataPath { get { var p = UnityHost.PersistentDataPath; Directory.CreateDirectory(p); return p; } }
        public static string dataPath => AppContext.BaseDirectory;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// The URL is only recorded in UnityHost.OpenedUrls and logged; unlike in Unity, nothing is
        /// opened.
        /// </summary>
        public static void OpenURL(string url) { UnityHost.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() { UnityHost.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int width => UnityHost.ScreenWidth;
        public static int height => UnityHost.ScreenHeight;
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => UnityHost.DeviceId;
        /// <summary>
        /// These are fixed text here, unlike Unity, which reports the device's own model and name.
        /// </summary>
        public static string deviceModel => "StandIn";
        public static string deviceName => "StandIn";
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public static class Input
    {
        public static Vector3 mousePosition => UnityHost.MousePosition;
        public static bool GetMouseButton(int button) => UnityHost.MouseButtons.Contains(button);
        /// <summary>
        /// Press and release edges are never reported here and touchCount is always 0, unlike
        /// Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKeyDown(KeyCode key) => UnityHost.KeysDownThisFrame.Contains(key);
        public static int touchCount => 0;
    }
}

namespace UnityEngine.UI { internal static class NamespacePlaceholder { } }
namespace UnityEngine.EventSystems { internal static class NamespacePlaceholder { } }

// Stand-in for the Unity engine, written for this project: Application, Screen, Input, SystemInfo (values come from UnityHost).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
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
        public static bool isFocused => true;
        public static string version => UnityHost.Version;
        public static string unityVersion => "5.6.0f3";
        public static string productName => "Lanes";
        public static string companyName => "Lanes";
        public static string identifier => "com.lanes.client";
        public static string bundleIdentifier => identifier;
        public static NetworkReachability internetReachability => UnityHost.InternetReachability;
        public static SystemLanguage systemLanguage => UnityHost.SystemLanguage;
        public static string persistentDataPath { get { var p = UnityHost.PersistentDataPath; Directory.CreateDirectory(p); return p; } }
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "lanes-unity-stand-in", "cache");
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
        public static void OpenURL(string url) { UnityHost.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() { UnityHost.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int width => UnityHost.ScreenWidth;
        public static int height => UnityHost.ScreenHeight;
        public static float dpi => 160f;
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, Mouse0 = 323, Mouse1 = 324 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch { public int fingerId; public Vector2 position, deltaPosition; public TouchPhase phase; public int tapCount; }

    public static class Input
    {
        public static Vector3 mousePosition => UnityHost.MousePosition;
        public static bool GetMouseButton(int button) => UnityHost.MouseButtons.Contains(button);
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => UnityHost.KeysDownThisFrame.Contains(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyDown(string key) => false;
        public static float GetAxis(string axis) => 0f;
        public static bool GetButtonDown(string button) => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
        public static bool multiTouchEnabled { get; set; }
        public static bool anyKeyDown => UnityHost.KeysDownThisFrame.Count > 0;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => UnityHost.DeviceId;
        public static string deviceModel => "StandIn";
        public static string deviceName => "StandIn";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => 4096;
        public static int graphicsMemorySize => 1024;
        public static int processorCount => Environment.ProcessorCount;
    }
}

namespace UnityEngine.UI { internal static class NamespacePlaceholder { } }
namespace UnityEngine.EventSystems { internal static class NamespacePlaceholder { } }

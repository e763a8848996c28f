// Stand-in for the Unity engine, written for this project. UnityHost is NOT a Unity API: it is how the start
// program and the tests play "Unity's part" (scenes, frame loop, settings the real engine would supply).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityHost
    {
        static readonly string defaultRoot = Path.Combine(Path.GetTempPath(), "lanes-unity-stand-in");
        static string prefsPath, dataPath;

        /// <summary>Seconds of game time per Frame() (before Time.timeScale).</summary>
        public static float FrameTime = 0.04f;
        /// <summary>Real milliseconds slept at the end of each frame (lets background network threads answer).</summary>
        public static int RealTimeSleepMs = 0;
        /// <summary>Write Debug.Log output to the console (Application.logMessageReceived is raised regardless).</summary>
        public static bool LogToConsole = true;
        /// <summary>Attach a stack trace to errors/asserts (slower).</summary>
        public static bool LogStackTraces = false;
        /// <summary>Set by Application.Quit(); OnApplicationQuit is sent once at the end of that frame.</summary>
        public static bool QuitRequested { get; internal set; }
        static bool quitSent;

        public static string PlayerPrefsPath { get => prefsPath ?? Path.Combine(defaultRoot, "playerprefs.json"); set { prefsPath = value; PlayerPrefs.Unload(); } }
        public static string PersistentDataPath { get => dataPath ?? Path.Combine(defaultRoot, "persistent"); set => dataPath = value; }
        public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        public static string Version = "1.0";
        /// <summary>SystemInfo.deviceUniqueIdentifier (stable unless a test changes it).</summary>
        public static string DeviceId = "standin-device-0001";
        public static int ScreenWidth = 1280, ScreenHeight = 720;
        public static Vector3 MousePosition;
        public static readonly HashSet<int> MouseButtons = new HashSet<int>();
        /// <summary>Keys reported by Input.GetKeyDown during the next frame only (cleared after it).</summary>
        public static readonly HashSet<KeyCode> KeysDownThisFrame = new HashSet<KeyCode>();
        /// <summary>Answers WWW requests without the network: return the body for a URL, null to use the network,
        /// or throw to make the request fail with the exception's message as WWW.error.</summary>
        public static Func<string, byte[]> WebResponder;
        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        // ---- scenes and assets ----
        /// <summary>Declares a scene: the callback creates its root objects (Awake/OnEnable run after it returns, like a loaded scene).</summary>
        public static void RegisterScene(string sceneName, Action createRootObjects)
        {
            SceneManager.builders[sceneName] = createRootObjects;
            if (!SceneManager.buildOrder.Contains(sceneName)) SceneManager.buildOrder.Add(sceneName);
        }
        /// <summary>Loads a scene immediately, like the player starting.</summary>
        public static void LoadFirstScene(string sceneName) => SceneManager.DoLoad(sceneName);
        /// <summary>A GameObject that lives outside any scene (a prefab): no life cycle, not found by Find*; Instantiate makes live copies.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            Runtime.creatingAssets++;
            try { return new GameObject(name, components); }
            finally { Runtime.creatingAssets--; }
        }
        /// <summary>What Resources.Load(path) returns instead of a placeholder.</summary>
        public static void RegisterResource(string path, Object asset) => Resources.registered[Resources.Normalize(path)] = asset;

        // ---- frame loop ----
        public static void Frame()
        {
            Time.Advance(FrameTime);
            int frameTick = ++Runtime.tick;

            RunStarts();
            while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.timeValue + 1e-5f)
            {
                Time.fixedTimeValue += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try { RunPass("FixedUpdate"); }
                finally { Time.inFixedStep = false; }
                Runtime.RunCoroutines(Runtime.Phase.Fixed, ++Runtime.tick);
            }
            RunPass("Update");
            foreach (var agent in Runtime.agents.ToArray()) if (!agent.destroyed && agent.attachedGameObject != null && !agent.attachedGameObject.isAsset) agent.Step(Time.deltaTime);
            Runtime.RunInvokes();
            Runtime.RunCoroutines(Runtime.Phase.Update, frameTick);
            foreach (var animator in Runtime.animators.ToArray()) if (!animator.destroyed && animator.attachedGameObject != null && !animator.attachedGameObject.isAsset) animator.Step();
            RunPass("LateUpdate");
            Runtime.RunCoroutines(Runtime.Phase.EndOfFrame, ++Runtime.tick);

            Runtime.ProcessDestroys(false);
            SceneManager.ProcessPendingLoad();
            if (QuitRequested && !quitSent) { quitSent = true; Broadcast("OnApplicationQuit"); }
            KeysDownThisFrame.Clear();
            Runtime.Compact();
            if (RealTimeSleepMs > 0) System.Threading.Thread.Sleep(RealTimeSleepMs);
        }
        static void RunStarts()
        {
            var list = Runtime.pendingStart;
            Runtime.pendingStart = new List<MonoBehaviour>();
            foreach (var mb in list)
            {
                if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                var r = Runtime.Call(mb, "Start");
                if (r is System.Collections.IEnumerator e && !mb.destroyed) Runtime.StartCoroutine(mb, e, "Start");
            }
        }
        static void RunPass(string method)
        {
            var list = Runtime.behaviours;
            int n = list.Count;
            for (int i = 0; i < n && i < list.Count; i++)
            {
                var mb = list[i];
                if (!mb.started || mb.destroyed || !mb.enabledFlag || !mb.attachedGameObject.activeInHierarchy) continue;
                if (Runtime.FindCallback(mb.GetType(), method) != null) Runtime.Call(mb, method);
            }
        }
        /// <summary>Runs frames until condition() holds (true) or maxFrames frames ran (false).</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }
        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Sends OnApplicationPause(paused) to every live behaviour.</summary>
        public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);
        /// <summary>Sends OnApplicationFocus(focused) to every live behaviour.</summary>
        public static void Focus(bool focused) => Broadcast("OnApplicationFocus", focused);
        /// <summary>Sends OnApplicationQuit to every live behaviour (once).</summary>
        public static void Quit() { QuitRequested = true; if (!quitSent) { quitSent = true; Broadcast("OnApplicationQuit"); } }
        static void Broadcast(string method, params object[] args)
        {
            foreach (var mb in Runtime.behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Runtime.Call(mb, method, args);
        }

        /// <summary>Destroys everything and forgets scenes, resources, pending work and time (between test runs).</summary>
        public static void Reset()
        {
            foreach (var go in Runtime.LiveObjects().Where(g => g.trans.parentTransform == null).ToArray()) Runtime.DestroyNow(go);
            Runtime.Clear();
            SceneManager.Clear();
            Resources.Clear();
            Time.Reset();
            PlayerPrefs.Unload();
            Application.ClearHandlers();
            QuitRequested = false; quitSent = false;
            FrameTime = 0.04f; RealTimeSleepMs = 0;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            WebResponder = null; MouseButtons.Clear(); KeysDownThisFrame.Clear(); OpenedUrls.Clear(); MousePosition = Vector3.zero;
            Random.InitState(12345);
            UICamera.ResetState();
            UIDragDropItem.draggedItems.Clear();
        }
    }
}

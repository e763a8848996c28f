// Stand-in for the Unity engine, written for this project: scenes are builder callbacks registered through
// UnityHost.RegisterScene; a load takes effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string sceneName;
        internal int index, handleValue;
        public string name => sceneName;
        public int buildIndex => index;
        public int handle => handleValue;
        public bool isLoaded => handleValue != 0;
        public bool IsValid() => handleValue != 0;
        /// <summary>
        /// Returns every live root, DontDestroyOnLoad ones included; Unity keeps those objects in a
        /// separate scene of their own.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Runtime.LiveObjects().Where(g => g.trans.parentTransform == null).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<string> buildOrder = new List<string>();
        internal static Scene active;
        internal static string pendingLoad;
        internal static AsyncOperation pendingOp;
        static int nextHandle;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => active.IsValid() ? 1 : 0;
        public static int sceneCountInBuildSettings => buildOrder.Count;
        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored, so every load replaces all objects not marked DontDestroyOnLoad; in
        /// Unity an Additive load keeps the scenes already loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pendingLoad = sceneName; pendingOp = null; }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex));
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { pendingLoad = sceneName; return pendingOp = new AsyncOperation(); }
        static string NameOf(int index) => index >= 0 && index < buildOrder.Count ? buildOrder[index] : "#" + index;

        internal static void Clear()
        {
            builders.Clear(); buildOrder.Clear(); active = default; pendingLoad = null; pendingOp = null;
            sceneLoaded = null;
        }

        /// <summary>Runs the pending load, if any and if an async load allows activation (end of frame).</summary>
        internal static void ProcessPendingLoad()
        {
            if (pendingLoad == null || (pendingOp != null && !pendingOp.allowSceneActivation)) return;
            var name = pendingLoad; var op = pendingOp;
            pendingLoad = null; pendingOp = null;
            DoLoad(name);
            op?.Complete();
        }
        internal static void DoLoad(string name)
        {
            var old = active;
            foreach (var root in Runtime.LiveObjects().Where(g => g.trans.parentTransform == null && !g.dontDestroyOnLoad).ToArray())
                Runtime.DestroyNow(root);
            Runtime.pendingDestroy.RemoveAll(p => p.Key == null);
            active = new Scene { sceneName = name, index = buildOrder.IndexOf(name), handleValue = ++nextHandle };
            Time.levelLoadTime = Time.timeValue;
            // An unregistered name still clears the old scene and activates an empty one; Unity
            // logs an error and loads nothing.
            if (!builders.TryGetValue(name, out var build))
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered (UnityHost.RegisterScene); loading an empty scene.");
            Runtime.BeginDefer();
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Runtime.EndDefer(); }
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

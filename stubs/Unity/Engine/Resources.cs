// Stand-in for the Unity engine, written for this project: Resources.Load returns what UnityHost.RegisterResource
// registered, else a blank placeholder of the requested type (cached per path, so repeated loads return the same asset).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Hash
    {
        /// <summary>Deterministic string hash (FNV-1a), stable across runs.</summary>
        internal static int Of(string s)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (var c in s ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> placeholders = new Dictionary<(string, Type), Object>();

        internal static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');
        static string LastSegment(string path) { var p = Normalize(path); var i = p.LastIndexOf('/'); return i < 0 ? p : p.Substring(i + 1); }

        /// <summary>Untyped load: the placeholder's type is guessed from the folder (Materials/ → Material,
        /// .../Controllers/ → RuntimeAnimatorController, Powerups/ → Texture2D, else a GameObject prefab).</summary>
        public static Object Load(string path)
        {
            var p = Normalize(path);
            if (registered.TryGetValue(p, out var o) && o != null) return o;
            if (p.StartsWith("Materials/", StringComparison.OrdinalIgnoreCase)) return Load(p, typeof(Material));
            if (p.Contains("Controllers/")) return Load(p, typeof(RuntimeAnimatorController));
            if (p.StartsWith("Powerups/", StringComparison.OrdinalIgnoreCase) || p.StartsWith("Textures/", StringComparison.OrdinalIgnoreCase)) return Load(p, typeof(Texture2D));
            return Load(p, typeof(GameObject));
        }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var p = Normalize(path);
            if (registered.TryGetValue(p, out var o) && o != null && systemTypeInstance.IsInstanceOfType(o)) return o;
            if (registered.TryGetValue(p, out var go) && go is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
            if (placeholders.TryGetValue((p, systemTypeInstance), out var ph) && ph != null) return ph;
            // Where Unity returns null for a path with no asset, this builds a placeholder and
            // caches it. Null comes back only for types MakePlaceholder cannot create, such as
            // abstract ones.
            ph = MakePlaceholder(p, systemTypeInstance);
            if (ph != null) placeholders[(p, systemTypeInstance)] = ph;
            return ph;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var p = Normalize(path);
            var found = registered.Where(kv => (kv.Key == p || kv.Key.StartsWith(p + "/")) && type.IsInstanceOfType(kv.Value)).Select(kv => kv.Value).ToArray();
            if (found.Length > 0) return found;
            // With nothing registered under the path this falls back to a single placeholder,
            // where Unity would give an empty array.
            var one = Load(p, type == typeof(Object) ? typeof(GameObject) : type);
            return one == null ? Array.Empty<Object>() : new[] { one };
        }
        /// <summary>
        /// The operation is already complete when it is returned, while Unity's runs over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        /// <summary>
        /// The body is empty, so nothing is released, unlike Unity, which unloads the asset from
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        internal static void Clear() { registered.Clear(); placeholders.Clear(); }

        static Object MakePlaceholder(string path, Type type)
        {
            var name = LastSegment(path);
            if (type == typeof(GameObject) || type == typeof(Object)) return UnityHost.CreatePrefab(name);
            if (typeof(Component).IsAssignableFrom(type))
                return type.IsAbstract ? null : UnityHost.CreatePrefab(name).AddComponent(type);
            if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(8, 8) { name = name };
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(8, 8) { name = name }, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
            if (type == typeof(TextAsset)) return new TextAsset("") { name = name };
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var obj = (Object)Activator.CreateInstance(type);
            obj.name = name;
            return obj;
        }
    }
}

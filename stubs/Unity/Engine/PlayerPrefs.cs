// Stand-in for the Unity engine, written for this project: PlayerPrefs kept in a JSON file (UnityHost.PlayerPrefsPath),
// loaded lazily and written through on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> values;   // key -> [type ("i"/"f"/"s"), value]
        static string loadedFrom;
        static readonly object gate = new object();

        static Dictionary<string, string[]> Data()
        {
            var path = UnityHost.PlayerPrefsPath;
            if (values != null && loadedFrom == path) return values;
            loadedFrom = path;
            values = new Dictionary<string, string[]>();
            try { if (File.Exists(path)) values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) ?? values; }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message); }
            return values;
        }
        internal static void Unload() { lock (gate) { values = null; loadedFrom = null; } }
        /// <summary>
        /// Each change rewrites the whole file at once, while Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, string type, string value) { lock (gate) { Data()[key] = new[] { type, value }; Save(); } }
        static string[] Get(string key) { lock (gate) return Data().TryGetValue(key, out var v) ? v : null; }

        public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s", value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { var v = Get(key); return v != null && v[0] == "i" && int.TryParse(v[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { var v = Get(key); return v != null && v[0] == "f" && float.TryParse(v[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { var v = Get(key); return v != null && v[0] == "s" ? v[1] : defaultValue; }
        public static bool HasKey(string key) => Get(key) != null;
        public static void DeleteKey(string key) { lock (gate) { if (Data().Remove(key)) Save(); } }
        public static void DeleteAll() { lock (gate) { Data().Clear(); Save(); } }
        public static void Save()
        {
            lock (gate)
            {
                var path = UnityHost.PlayerPrefsPath;
                try
                {
                    var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllText(path, JsonSerializer.Serialize(Data(), new JsonSerializerOptions { WriteIndented = true }));
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + path + ": " + e.Message); }
            }
        }
    }
}

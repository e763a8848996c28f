/*
 * Holds one record's values by name. Set adds or overwrites a value, and each getter casts the
 * stored value to its type or returns the caller's default for a key that was never set.
 */
using System.Collections.Generic;

namespace Persistence
{
    /// <summary>
    /// A stored record: named values, read back with a default for absent keys.
    /// </summary>
    public class DatabaseObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            values[key] = value;
        }

        public string GetString(string key, string defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) ? (string)value : defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            object value;
            // Unboxing needs the exact type, so a long or string stored under this key throws
            // InvalidCastException instead of returning the default.
            return values.TryGetValue(key, out value) ? (int)value : defaultValue;
        }

        public bool GetBool(string key, bool defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) ? (bool)value : defaultValue;
        }
    }
}

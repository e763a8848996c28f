using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// Parameter lists of the content: a cell such as "damage=10;stun_time=1;halt" splits into one
    /// entry per ';'. An entry is "name=value", or a bare name that reads as true.
    /// </summary>
    public static class Parameter
    {
        public static List<string> Split(string text)
        {
            List<string> ret = new List<string>();
            foreach (string part in (text ?? string.Empty).Split(';'))
            {
                if (part.Trim().Length > 0)
                {
                    ret.Add(part.Trim());
                }
            }
            return ret;
        }

        /// <summary>
        /// The value of the first entry with that name: empty for a bare name, null when absent.
        /// </summary>
        public static string FindParameter(List<string> parameters, string name)
        {
            foreach (string entry in parameters)
            {
                int eq = entry.IndexOf('=');
                if ((eq < 0 ? entry : entry.Substring(0, eq).Trim()) == name)
                {
                    return eq < 0 ? string.Empty : entry.Substring(eq + 1).Trim();
                }
            }
            return null;
        }

        public static bool Has(List<string> parameters, string name)
        {
            return FindParameter(parameters, name) != null;
        }

        public static bool ParseBool(List<string> parameters, string name, bool defaultValue)
        {
            string value = FindParameter(parameters, name);
            if (value == null)
            {
                return defaultValue;
            }
            string v = value.ToLowerInvariant();
            return v.Length == 0 || v == "true" || v == "1" || v == "yes" || (v != "false" && v != "0" && v != "no" && defaultValue);
        }

        /// <summary>
        /// A missing or unreadable value gives the default.
        /// </summary>
        public static float ParseFloat(List<string> parameters, string name, float defaultValue)
        {
            float ret;
            string value = FindParameter(parameters, name);
            return value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out ret) ? ret : defaultValue;
        }

        public static int ParseInt(List<string> parameters, string name, int defaultValue)
        {
            int ret;
            string value = FindParameter(parameters, name);
            return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret) ? ret : defaultValue;
        }

        /// <summary>
        /// "25%" reads as 0.25, see ContentParser.ParseFactor.
        /// </summary>
        public static float ParseFactor(List<string> parameters, string name, float defaultValue)
        {
            string value = FindParameter(parameters, name);
            return string.IsNullOrEmpty(value) ? defaultValue : ContentParser.ParseFactor(value);
        }

        public static T ParseEnum<T>(List<string> parameters, string name, T defaultValue) where T : struct
        {
            T ret;
            string value = FindParameter(parameters, name);
            return value != null && Enum.TryParse<T>(value, true, out ret) ? ret : defaultValue;
        }

        /// <summary>
        /// Puts the value in place of the token in every entry of the list itself, and returns it.
        /// </summary>
        public static List<string> Replace(List<string> parameters, float value, string token)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                parameters[i] = parameters[i].Replace(token, value.ToString(CultureInfo.InvariantCulture));
            }
            return parameters;
        }
    }

    /// <summary>
    /// Named string values carried by the game's messenger events.
    /// </summary>
    public class Parameters
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Add(string name, string value)
        {
            values[name] = value;
        }

        public bool Contains(string name)
        {
            return values.ContainsKey(name);
        }

        public string ParseString(string name, string defaultValue)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public int ParseInt(string name, int defaultValue)
        {
            int ret;
            return int.TryParse(ParseString(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out ret) ? ret : defaultValue;
        }

        public bool ParseBool(string name, bool defaultValue)
        {
            bool ret;
            return bool.TryParse(ParseString(name, null), out ret) ? ret : defaultValue;
        }
    }
}

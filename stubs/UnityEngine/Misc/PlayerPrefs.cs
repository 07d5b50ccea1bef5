// Stand-in for Unity's PlayerPrefs, the cursor lock modes and ColorUtility: preferences kept in memory for the session
// (the game here saves none), and colours as HTML hex strings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static string GetString(string key, string defaultValue) => s_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void SetString(string key, string value) => s_values[key] = value;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static partial class ColorUtility
    {
        /// <summary>"RRGGBB" in upper-case hex.</summary>
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}

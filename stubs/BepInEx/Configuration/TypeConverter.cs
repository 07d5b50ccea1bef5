// Stand-in for BepInEx's setting value conversion: how each bound type is written to and read from the .cfg text (invariant culture).
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public static class TypeConverter
    {
        /// <summary>
        /// This accepts fewer types than BepInEx. BepInEx also converts byte, sbyte, short, ushort,
        /// uint, ulong and decimal, as well as Unity's Color, Vector2, Vector3, Vector4 and
        /// Quaternion. Binding any of those throws here.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(float)
            || type == typeof(double) || type == typeof(long) || type.IsEnum || type == typeof(KeyboardShortcut);

        public static string ConvertToString(object value, Type type)
        {
            if (type == typeof(string)) return Escape((string)value ?? "");
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type == typeof(float)) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (type == typeof(double)) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (type == typeof(int)) return ((int)value).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(long)) return ((long)value).ToString(CultureInfo.InvariantCulture);
            if (type.IsEnum) return value.ToString();
            if (type == typeof(KeyboardShortcut)) return ((KeyboardShortcut)value).Serialize();
            throw new InvalidOperationException("Settings of type " + type.Name + " cannot be written to a config file.");
        }

        public static object ConvertToValue(string text, Type type)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            if (type == typeof(string)) return Unescape(text);
            if (type == typeof(bool)) return bool.Parse(text.Trim());
            if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(long)) return long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            throw new InvalidOperationException("Settings of type " + type.Name + " cannot be read from a config file.");
        }

        // A value sits on one line, so line breaks and tabs are written as escapes, and the backslash itself too.
        private static string Escape(string text)
        {
            // Only the backslash, \n, \r and \t are escaped here. BepInEx's converter also escapes
            // quotes and other control characters, such as \0 and \a.
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            if (text.IndexOf('\\') < 0) return text;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char next = text[++i];
                switch (next)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    default: sb.Append(next); break;
                }
            }
            return sb.ToString();
        }
    }
}

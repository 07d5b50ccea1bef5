// Stand-in for BepInEx's KeyboardShortcut: a main key and modifier keys, written as "Main + Mod1 + Mod2", checked against UnityEngine.Input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        // Index 0 is the main key, the rest are the modifiers (sorted, no repeats, never the main key).
        private readonly KeyCode[] _keys;

        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            if (mainKey == KeyCode.None && modifiers != null && modifiers.Any(k => k != KeyCode.None))
                throw new ArgumentException("Can't set modifier keys without a main key", nameof(modifiers));
            var keys = new List<KeyCode> { mainKey };
            if (modifiers != null)
                keys.AddRange(modifiers.Where(k => k != KeyCode.None && k != mainKey).Distinct().OrderBy(k => (int)k));
            _keys = keys.ToArray();
        }

        public KeyCode MainKey => _keys != null && _keys.Length > 0 ? _keys[0] : KeyCode.None;

        public IEnumerable<KeyCode> Modifiers => _keys == null ? Enumerable.Empty<KeyCode>() : _keys.Skip(1);

        /// <summary>True on the frame the main key went down while every modifier is held.</summary>
        public bool IsDown()
        {
            KeyCode main = MainKey;
            return main != KeyCode.None && Input.GetKeyDown(main) && Modifiers.All(Input.GetKey);
        }

        /// <summary>"Main + Mod1 + Mod2", or "None".</summary>
        public string Serialize() => _keys == null || MainKey == KeyCode.None ? "None" : string.Join(" + ", _keys);

        /// <summary>Reads "Main + Mod1 + Mod2"; "None" or nothing gives Empty, a name that is not a key throws.</summary>
        public static KeyboardShortcut Deserialize(string text)
        {
            string[] parts = text.Split('+');
            var keys = new List<KeyCode>();
            foreach (string part in parts)
            {
                string name = part.Trim();
                if (name.Length == 0) continue;
                keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), name, true));
            }
            if (keys.Count == 0 || keys[0] == KeyCode.None) return Empty;
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString() => Serialize();

        public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);

        public override int GetHashCode()
        {
            int hash = (int)MainKey;
            foreach (KeyCode k in Modifiers) hash = hash * 31 + (int)k;
            return hash;
        }
    }
}

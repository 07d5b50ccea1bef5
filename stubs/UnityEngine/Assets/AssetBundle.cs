// Stand-in for Unity's AssetBundle: bundle files cannot be read here, so loading one gives null (with the error Unity
// logs for unreadable data); the host may make a bundle of objects it already has.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        private Dictionary<string, Object> m_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        private AssetBundle() { }

        /// <summary>Null: nothing here reads bundle data (none for no data; an error logged for data).</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length == 0) return null;
            Debug.LogError("Failed to read data for the AssetBundle.");
            return null;
        }

        public string[] GetAllAssetNames()
        {
            var names = new string[m_assets.Count];
            m_assets.Keys.CopyTo(names, 0);
            return names;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>The asset by its full path or its file name without extension (as Unity accepts).</summary>
        public Object LoadAsset(string name, Type type) => Find(name, type);

        private Object Find(string name, Type type)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var pair in m_assets)
            {
                if (!type.IsInstanceOfType(pair.Value) || pair.Value == null) continue;
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(pair.Key), name, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            }
            return null;
        }
    }
}

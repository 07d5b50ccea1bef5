// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: shaders found by any name, materials that keep
// their shader, render queue, keywords and their colour, float, vector and texture properties by name or property id.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>A shader: a name and the properties it declares. Nothing is compiled or drawn.</summary>
    public sealed partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly List<string> s_idNames = new List<string>();

        [NonSerialized] internal readonly List<(string Name, ShaderPropertyType Type)> m_properties = new List<(string, ShaderPropertyType)>();

        private Shader() { }

        /// <summary>The shader of that name, made the first time it is asked for (every name exists here). Every shader
        /// declares the main colour <c>_Color</c> and texture <c>_MainTex</c>, and learns the other properties its
        /// materials are given.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (s_byName.TryGetValue(name, out Shader found) && found != null) return found;
            var shader = new Shader { name = name };
            shader.m_properties.Add(("_Color", ShaderPropertyType.Color));
            shader.m_properties.Add(("_MainTex", ShaderPropertyType.Texture));
            s_byName[name] = shader;
            return shader;
        }

        /// <summary>A number for a property name, the same every time for the same name.</summary>
        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (s_ids)
            {
                if (s_ids.TryGetValue(name, out int id)) return id;
                id = s_idNames.Count + 1;
                s_ids[name] = id;
                s_idNames.Add(name);
                return id;
            }
        }

        internal static string NameOfID(int id)
        {
            lock (s_ids)
                return id >= 1 && id <= s_idNames.Count ? s_idNames[id - 1] : "__id" + id;
        }

        /// <summary>Geometry (2000) for every shader here.</summary>
        public int renderQueue => 2000;

        public int GetPropertyCount() => m_properties.Count;

        public string GetPropertyName(int propertyIndex) => Property(propertyIndex).Name;

        public ShaderPropertyType GetPropertyType(int propertyIndex) => Property(propertyIndex).Type;

        private (string Name, ShaderPropertyType Type) Property(int index)
        {
            if (index < 0 || index >= m_properties.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return m_properties[index];
        }

        internal bool Declares(string property) => m_properties.Exists(p => p.Name == property);

        internal void Learn(string property, ShaderPropertyType type)
        {
            if (!Declares(property)) m_properties.Add((property, type));
        }
    }

    /// <summary>The values a material or a property block holds, by property name.</summary>
    [Serializable]
    internal sealed class PropertySheet
    {
        public Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        public Dictionary<string, float> Floats = new Dictionary<string, float>();
        public Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        public Dictionary<string, Vector2> Scales = new Dictionary<string, Vector2>();
        public Dictionary<string, Vector2> Offsets = new Dictionary<string, Vector2>();

        public bool Has(string name) => Colors.ContainsKey(name) || Floats.ContainsKey(name) || Textures.ContainsKey(name);

        public PropertySheet Copy() => new PropertySheet
        {
            Colors = new Dictionary<string, Color>(Colors),
            Floats = new Dictionary<string, float>(Floats),
            Textures = new Dictionary<string, Texture>(Textures),
            Scales = new Dictionary<string, Vector2>(Scales),
            Offsets = new Dictionary<string, Vector2>(Offsets)
        };
    }

    public partial class Material : Object
    {
        private Shader m_shader;
        private int m_renderQueue = -1;
        private List<string> m_keywords = new List<string>();
        [NonSerialized] internal PropertySheet m_sheet = new PropertySheet();

        private Material() { }

        public Material(Shader shader)
        {
            m_shader = shader;
            name = "";
        }

        /// <summary>A copy of the source material: its shader, queue, keywords and every property value.</summary>
        public Material(Material source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            CopyFrom(source);
            name = source.name;
        }

        private void CopyFrom(Material source)
        {
            m_shader = source.m_shader;
            m_renderQueue = source.m_renderQueue;
            m_keywords = new List<string>(source.m_keywords);
            m_sheet = source.m_sheet.Copy();
        }

        internal override Object CloneAsset()
        {
            var copy = new Material(this);
            return copy;
        }

        public Shader shader
        {
            get => m_shader;
            set => m_shader = value;
        }

        /// <summary>The queue set on the material, or its shader's when none was set.</summary>
        public int renderQueue
        {
            get => m_renderQueue >= 0 ? m_renderQueue : m_shader != null ? m_shader.renderQueue : 2000;
            set => m_renderQueue = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        // ---- keywords ----

        public string[] shaderKeywords
        {
            get => m_keywords.ToArray();
            set
            {
                m_keywords.Clear();
                if (value == null) return;
                foreach (string k in value)
                    if (!string.IsNullOrEmpty(k) && !m_keywords.Contains(k)) m_keywords.Add(k);
            }
        }

        public void EnableKeyword(string keyword)
        {
            if (!string.IsNullOrEmpty(keyword) && !m_keywords.Contains(keyword)) m_keywords.Add(keyword);
        }

        // ---- properties ----

        /// <summary>Whether the shader declares the property or the material holds a value for it.</summary>
        public bool HasProperty(string name) => name != null && (m_sheet.Has(name) || (m_shader != null && m_shader.Declares(name)));

        private void Learn(string name, ShaderPropertyType type) => m_shader?.Learn(name, type);

        public void SetColor(string name, Color value)
        {
            m_sheet.Colors[name] = value;
            Learn(name, ShaderPropertyType.Color);
        }

        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOfID(nameID), value);

        /// <summary>The colour held, or the shader's default (white for <c>_Color</c>, clear otherwise).</summary>
        public Color GetColor(string name)
        {
            if (m_sheet.Colors.TryGetValue(name, out Color c)) return c;
            return name == "_Color" ? Color.white : Color.clear;
        }

        public Color GetColor(int nameID) => GetColor(Shader.NameOfID(nameID));

        public void SetFloat(string name, float value)
        {
            m_sheet.Floats[name] = value;
            Learn(name, ShaderPropertyType.Float);
        }

        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOfID(nameID), value);

        public float GetFloat(string name) => m_sheet.Floats.TryGetValue(name, out float f) ? f : 0f;

        /// <summary>Integers are kept as floats, as Unity does.</summary>
        public void SetInt(string name, int value) => SetFloat(name, value);

        public void SetTexture(string name, Texture value)
        {
            m_sheet.Textures[name] = value;
            Learn(name, ShaderPropertyType.Texture);
        }

        public Texture GetTexture(string name) => m_sheet.Textures.TryGetValue(name, out Texture t) && t != null ? t : null;

        public Vector2 GetTextureScale(string name) => m_sheet.Scales.TryGetValue(name, out Vector2 s) ? s : Vector2.one;

        public Vector2 GetTextureOffset(string name) => m_sheet.Offsets.TryGetValue(name, out Vector2 o) ? o : Vector2.zero;

        /// <summary>The texture properties the shader declares and those the material holds.</summary>
        public string[] GetTexturePropertyNames()
        {
            var names = new List<string>();
            if (m_shader != null)
                foreach (var p in m_shader.m_properties)
                    if (p.Type == ShaderPropertyType.Texture) names.Add(p.Name);
            foreach (string n in m_sheet.Textures.Keys)
                if (!names.Contains(n)) names.Add(n);
            return names.ToArray();
        }
    }

    /// <summary>Per-renderer property values laid over its materials' (kept by the renderer; nothing is drawn).</summary>
    public sealed partial class MaterialPropertyBlock
    {
        internal PropertySheet m_sheet = new PropertySheet();

        public void SetColor(string name, Color value) => m_sheet.Colors[name] = value;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color = 0, Vector = 1, Float = 2, Range = 3, Texture = 4, Int = 5 }

    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6,
        DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
}

// Stand-in for the Unity engine's UnityEngine.Object: identity, lifetime (destroyed objects equal null),
// and Instantiate, which copies a hierarchy with its components and their serializable field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_nextId;
        internal static readonly HashSet<Object> s_live = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        [NonSerialized] private int m_id;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] private string m_name = "";

        public Object()
        {
            m_id = ++s_nextId;
            s_live.Add(this);
        }

        /// <summary>A component's name is its GameObject's.</summary>
        public string name
        {
            get => this is Component c && !(c.m_gameObject is null) ? c.m_gameObject.name : m_name;
            set
            {
                if (this is Component c && !(c.m_gameObject is null)) c.m_gameObject.name = value;
                else m_name = value ?? "";
            }
        }

        public override int GetHashCode() => m_id;

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_destroyed;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.m_destroyed;
            bool yNull = y is null || y.m_destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !(exists is null) && !exists.m_destroyed;

        // ---- lifetime ----

        /// <summary>Destroyed at the end of the current frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored here, so an asset is destroyed like any other object.
        /// Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }

        /// <summary>
        /// Does nothing in this stub. Unity moves the object's root into a scene that is kept when
        /// other scenes load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow()
        {
            if (m_destroyed) return;
            OnDestroyObject();
            m_destroyed = true;
            s_live.Remove(this);
        }

        /// <summary>Runs the script side of a destroy (ScriptableObject's OnDisable/OnDestroy).</summary>
        internal virtual void OnDestroyObject() { }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T o in FindObjectsOfType<T>()) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) list.Add(g);
                foreach (Component c in go.m_components)
                    if (c is T t && !c.m_destroyed) list.Add(t);
            }
            foreach (Object o in s_live)
                if (o is T t && !(o is GameObject) && !(o is Component) && o is ScriptableObject) list.Add(t);
            return list.ToArray();
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneHierarchy(go, parent, worldSpace, position, rotation);
            if (original is Component c)
            {
                GameObject copy = CloneHierarchy(c.gameObject, parent, worldSpace, position, rotation);
                return copy.m_components[c.gameObject.m_components.IndexOf(c)];
            }
            Object clone = original.CloneAsset();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>Copy of a non-scene object: engine assets copy their state, script assets their serialized fields.</summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)Activator.CreateInstance(GetType(), true);
            CopySerialized(this, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            return copy;
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(GameObject src, GameObject dst)>();
            GameObject root = CreateShells(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (src, dst) in pairs)
                for (int i = 0; i < src.m_components.Count; i++)
                    CopySerialized(src.m_components[i], dst.m_components[i], map);

            Transform t = root.transform;
            if (parent != null) t.SetParentSilently(parent);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldSpace)
            {
                t.position = original.transform.position;
                t.rotation = original.transform.rotation;
            }
            if (root.activeInHierarchy) root.Activate();
            return root;
        }

        private static GameObject CreateShells(GameObject src, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform);
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.m_activeSelf = src.m_activeSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            for (int i = 1; i < src.m_components.Count; i++)
            {
                Component c = src.m_components[i];
                map[c] = dst.AddComponentShell(c.GetType());
            }
            pairs.Add((src, dst));
            foreach (Transform child in src.transform.m_children)
            {
                GameObject childCopy = CreateShells(child.gameObject, map, pairs);
                childCopy.transform.SetParentSilently(dst.transform);
            }
            return dst;
        }

        // ---- serialized field copying (what Unity's serializer would carry over) ----

        private static readonly Dictionary<Type, List<FieldInfo>> s_fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static void CopySerialized(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object value = f.GetValue(src);
                if (TryCopyValue(value, f.FieldType, map, depth, out object copy))
                    f.SetValue(dst, copy);
            }
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            lock (s_fieldCache)
            {
                if (s_fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (f.IsDefined(typeof(CompilerGeneratedAttribute), false) && !engine) continue;
                        if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!engine && !IsSerializableType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                s_fieldCache[type] = list;
                return list;
            }
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        private static bool IsSerializableElement(Type t)
        {
            // Any struct counts as serializable here, even one without [Serializable], so such a
            // field keeps its value in a clone. Unity's serializer skips such a struct, so in
            // Unity the field would go back to its default.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t.IsAbstract || t.IsArray || t.IsGenericType) return false;
            return t.IsSerializable;
        }

        private static bool TryCopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object mapped)) copy = mapped;
                return true;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType) return true;
            if (depth > 10) return false;
            if (value is Array array)
            {
                Type elem = t.GetElementType();
                if (array.Rank != 1) return false;
                Array result = Array.CreateInstance(elem, array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopyValue(array.GetValue(i), elem, map, depth + 1, out object e)) result.SetValue(e, i);
                copy = result;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elem = t.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    result.Add(TryCopyValue(item, elem, map, depth + 1, out object e) ? e : null);
                copy = result;
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsSerializable && !(value is IEnumerable))
            {
                object inner = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                CopySerialized(value, inner, map, depth + 1);
                copy = inner;
                return true;
            }
            // Engine-side references to plain objects are shared; script-side ones were filtered out before.
            return t.Assembly == typeof(Object).Assembly;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}

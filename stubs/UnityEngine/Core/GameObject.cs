// Stand-in for Unity's GameObject: a named holder of components with a Transform hierarchy and an active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_activeSelf = true;

        /// <summary>
        /// Any integer is accepted here. Unity only takes layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag is a plain string comparison. Unity
        /// throws when a tag that is not defined is assigned, and CompareTag logs an error for such
        /// a tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            var t = rectTransform ? new RectTransform() : new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
            s_all.Add(this);
        }

        public Transform transform => (Transform)m_components[0];

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) Activate();
            else Deactivate();
        }

        /// <summary>Awake (once) and OnEnable for every component that just became active in the hierarchy.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_components.ToArray())
                if (!c.m_destroyed) c.RunAwakeAndEnable();
            foreach (Transform child in transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) child.m_gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Component c in m_components.ToArray())
                if (!c.m_destroyed) c.RunDisable();
            foreach (Transform child in transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) child.m_gameObject.Deactivate();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentShell(componentType);
            c.RunAdded();
            if (activeInHierarchy) c.RunAwakeAndEnable();
            return c;
        }

        /// <summary>Adds a component without running its Awake (cloning runs it once the copy is complete).</summary>
        internal Component AddComponentShell(Type componentType)
        {
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform))
            {
                if (transform is RectTransform rt) return rt;
                return transform.ReplaceWithRect();
            }
            // RequireComponent attributes are not looked at here, so a script's required
            // components are not added with it. Unity adds them first.
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        internal void ReplaceTransform(Transform t) => m_components[0] = t;

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        private static bool Collect<T>(GameObject go, bool includeInactive, List<T> list, bool first)
        {
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (Component c in go.m_components)
                if (!c.m_destroyed && c is T t)
                {
                    list.Add(t);
                    if (first) return true;
                }
            foreach (Transform child in go.transform.m_children)
                if (Collect(child.m_gameObject, includeInactive, list, first) && first) return true;
            return false;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // ---- finding ----

        /// <summary>An active object by name, or by a path of names ("Root/Child").</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in s_all)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (path.Length == 1 ? go.name == name : go.transform.m_parent == null && go.name == path[0])
                {
                    if (path.Length == 1) return go;
                    Transform found = go.transform.Find(name.Substring(path[0].Length + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
            }
            return null;
        }

        // ---- destroy ----

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (Transform child in transform.m_children.ToArray())
                child.m_gameObject.DestroyNow();
            bool active = activeInHierarchy;
            for (int i = m_components.Count - 1; i >= 1; i--)
                m_components[i].DestroyComponent(active);
            Transform t = transform;
            t.DetachFromParent();
            t.m_destroyed = true;
            s_live.Remove(t);
            s_all.Remove(this);
            base.DestroyNow();
        }
    }
}

// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the script lifecycle (Awake, OnEnable, Start,
// Update…, OnDisable, OnDestroy) run by the engine loop, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        [NonSerialized] internal bool m_awoken;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;

        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        internal virtual void RunAwakeAndEnable()
        {
            if (m_awoken) return;
            m_awoken = true;
            EngineLoop.Call(this, "Awake");
        }

        internal virtual void RunDisable() { }

        /// <summary>Right after AddComponent puts it on its object (active or not): where it adds the components it requires.</summary>
        internal virtual void RunAdded() { }

        internal void DestroyComponent(bool wasActive)
        {
            if (m_destroyed) return;
            if (wasActive) RunDisable();
            if (m_awoken) EngineLoop.Call(this, "OnDestroy");
            m_gameObject.m_components.Remove(this);
            base.DestroyNow();
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted.");
            DestroyComponent(m_gameObject.activeInHierarchy);
        }
    }

    public partial class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] internal bool m_enableCalled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!m_awoken || m_gameObject == null || !m_gameObject.activeInHierarchy) return;
                if (value) RunEnable();
                else RunDisable();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        internal override void RunAwakeAndEnable()
        {
            base.RunAwakeAndEnable();
            if (m_Enabled && !m_destroyed && m_gameObject.activeInHierarchy) RunEnable();
        }

        private void RunEnable()
        {
            if (m_enableCalled) return;
            m_enableCalled = true;
            EngineLoop.Call(this, "OnEnable");
        }

        internal override void RunDisable()
        {
            if (!m_enableCalled) return;
            m_enableCalled = false;
            EngineLoop.Call(this, "OnDisable");
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_started;
        [NonSerialized] internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<EngineLoop.Invocation> m_invokes = new List<EngineLoop.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_coroutines.Add(c);
            EngineLoop.Start(c);
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // Any repeat rate is accepted here. Unity's InvokeRepeating throws for a rate of
            // 0.00001 or below.
            m_invokes.Add(new EngineLoop.Invocation { Method = methodName, Due = Time.time + time, Repeat = repeatRate });
        }

        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(i => i.Method == methodName);

        internal override void RunDisable()
        {
            base.RunDisable();
            if (m_gameObject != null && !m_gameObject.activeInHierarchy || m_destroyed) StopAllCoroutines();
        }
    }
}

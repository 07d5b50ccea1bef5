// Stand-in for Unity's UnityEngine.Events: UnityEvent and its generic forms, with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener saved with the object (in Unity, set up in the editor): a target and a method name.</summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Saved listeners travel with the object when it is copied; runtime listeners do not.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private readonly List<Delegate> m_Calls = new List<Delegate>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].m_MethodName;

        /// <summary>Host: a listener saved with the object, as the editor would add it (called on the target by name).</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName });
        }

        protected void AddCall(Delegate call)
        {
            if (call == null) throw new ArgumentNullException(nameof(call));
            m_Calls.Add(call);
        }

        /// <summary>The runtime listeners as they are now, so a listener may change the list while it runs.</summary>
        protected Delegate[] Snapshot() => m_Calls.ToArray();

        /// <summary>Calls the saved listeners by name on their targets, with the event's arguments when the method takes them.</summary>
        protected void InvokePersistent(object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (PersistentCall p in m_PersistentCalls.ToArray())
            {
                if (p.m_Target == null || string.IsNullOrEmpty(p.m_MethodName)) continue;
                MethodInfo chosen = null;
                for (Type t = p.m_Target.GetType(); t != null && chosen == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(flags))
                    {
                        if (m.Name != p.m_MethodName) continue;
                        int n = m.GetParameters().Length;
                        if (n == args.Length) { chosen = m; break; }
                        if (n == 0) chosen = m;
                    }
                if (chosen == null) continue;
                try
                {
                    chosen.Invoke(p.m_Target, chosen.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }
}

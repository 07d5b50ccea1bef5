// Stand-in for Unity's player loop. The host (stubs/Game, the tests) calls Frame to run one frame:
// Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, OnGUI, end of frame, then the destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class Invocation
        {
            public string Method;
            public float Due;
            public float Repeat;
        }

        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float due)> s_destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();

            List<MonoBehaviour> scripts = ActiveScripts();
            foreach (MonoBehaviour b in scripts)
                if (!b.m_started && b.isActiveAndEnabled && !b.m_destroyed)
                {
                    b.m_started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator e) b.StartCoroutine(e);
                }
            // FixedUpdate runs exactly once per frame here, whatever deltaTime is. Unity instead
            // calls it zero or more times per frame to keep pace with its fixed timestep.
            RunAll(scripts, "FixedUpdate");
            RunAll(scripts, "Update");
            RunInvokes(scripts);
            Resume(false);
            RunAll(scripts, "LateUpdate");
            // OnGUI is called once per frame here. Unity calls it once for each GUI event, which
            // is usually several times per frame.
            RunAll(scripts, "OnGUI");
            Resume(true);
            FlushDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs frames until <paramref name="seconds"/> have passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        private static List<MonoBehaviour> ActiveScripts()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            }
            return list;
        }

        private static void RunAll(List<MonoBehaviour> scripts, string method)
        {
            foreach (MonoBehaviour b in scripts)
                if (b.m_started && b.isActiveAndEnabled && !b.m_destroyed) Call(b, method);
        }

        private static void RunInvokes(List<MonoBehaviour> scripts)
        {
            foreach (MonoBehaviour b in scripts)
            {
                foreach (Invocation i in b.m_invokes.ToArray())
                {
                    if (i.Due > Time.time || b.m_destroyed) continue;
                    if (i.Repeat > 0f) i.Due += i.Repeat;
                    else b.m_invokes.Remove(i);
                    Call(b, i.Method);
                }
            }
        }

        internal static void Start(Coroutine c)
        {
            s_coroutines.Add(c);
            Step(c);
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner == null || !c.m_owner.m_gameObject.activeInHierarchy)
                {
                    c.Stop();
                    continue;
                }
                if (c.Ready(endOfFrame)) Step(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        private static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    return;
                }
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) c.Finish();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.Wait(y);
                return;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroys.Add((obj, Time.time + delay));
        }

        /// <summary>Destroys what Object.Destroy asked for and is due.</summary>
        public static void FlushDestroys()
        {
            foreach (var d in s_destroys.ToArray())
            {
                if (d.due > Time.time + 1e-6f) continue;
                s_destroys.Remove(d);
                if (d.obj != null) d.obj.DestroyNow();
            }
        }

        /// <summary>Calls a script message by name (private ones too), logging what it throws.</summary>
        internal static object Call(object target, string method)
        {
            MethodInfo m = FindMethod(target.GetType(), method);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static MethodInfo FindMethod(Type type, string method)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, method), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[(type, method)] = found;
                return found;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        private object m_wait;
        private float m_resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Wait(object y)
        {
            m_wait = y;
            if (y is WaitForSeconds s) m_resumeAt = Time.time + s.m_Seconds;
            else if (y is WaitForSecondsRealtime r) m_resumeAt = Time.unscaledTime + r.waitTime;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (m_wait)
            {
                case WaitForSeconds _: return Time.time >= m_resumeAt - 1e-5f;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= m_resumeAt - 1e-5f;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case Coroutine other: return other.m_done;
                default: return true;
            }
        }

        internal void Finish()
        {
            m_done = true;
            m_owner?.m_coroutines.Remove(this);
        }

        internal void Stop()
        {
            m_stack.Clear();
            Finish();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        private float m_until = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.unscaledTime + waitTime;
                return Time.unscaledTime < m_until - 1e-5f;
            }
        }
    }
}

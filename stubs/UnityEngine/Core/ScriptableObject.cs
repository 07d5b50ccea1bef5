// Stand-in for Unity's ScriptableObject: a script asset with Awake/OnEnable on creation and OnDisable/OnDestroy on destroy.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Created();
            return so;
        }

        private void Created()
        {
            EngineLoop.Call(this, "Awake");
            EngineLoop.Call(this, "OnEnable");
        }

        internal override Object CloneAsset()
        {
            var copy = (ScriptableObject)base.CloneAsset();
            copy.Created();
            return copy;
        }

        internal override void OnDestroyObject()
        {
            EngineLoop.Call(this, "OnDisable");
            EngineLoop.Call(this, "OnDestroy");
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, assets and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new System.Collections.Generic.List<T>();
            foreach (Object o in Object.s_live)
                if (o is T t && !o.m_destroyed) list.Add(t);
            return list.ToArray();
        }
    }
}

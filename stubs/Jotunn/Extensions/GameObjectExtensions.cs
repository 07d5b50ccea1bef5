// Stand-in for Jotunn's extension methods: the GameObject helper the managers use (the mod imports the namespace but calls none).
using UnityEngine;

namespace Jotunn.Extensions
{
    public static class GameObjectExtensions
    {
        /// <summary>The object's component of type T, added if it has none.</summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}

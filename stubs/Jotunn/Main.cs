// Stand-in for Jotunn's Main: the library's GUID, and its own objects (a root that runs coroutines, a hidden inactive holder for prefabs).
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        private static GameObject s_root;
        private static GameObject s_prefabContainer;

        /// <summary>Jotunn's own active object; its component runs the RPC handlers' coroutines.</summary>
        internal static GameObject RootObject
        {
            get
            {
                if (s_root == null)
                {
                    s_root = new GameObject("_JotunnRoot");
                    Object.DontDestroyOnLoad(s_root);
                    s_root.AddComponent<JotunnRoot>();
                }
                return s_root;
            }
        }

        internal static MonoBehaviour Runner => RootObject.GetComponent<JotunnRoot>();

        /// <summary>The inactive holder of the prefabs Jotunn makes, so their scripts never wake up (as prefabs).</summary>
        internal static Transform PrefabContainer
        {
            get
            {
                if (s_prefabContainer == null)
                {
                    s_prefabContainer = new GameObject("_JotunnPrefabs");
                    s_prefabContainer.SetActive(false);
                    Object.DontDestroyOnLoad(s_prefabContainer);
                }
                return s_prefabContainer.transform;
            }
        }
    }

    /// <summary>The component on Jotunn's root object.</summary>
    internal class JotunnRoot : MonoBehaviour
    {
    }
}

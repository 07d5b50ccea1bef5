// Stand-in for Jotunn's PrefabManager: the "vanilla prefabs available" moment, prefab lookup, cloned prefabs and prefabs added to ZNetScene.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager s_instance;

        public static PrefabManager Instance => s_instance ??= new PrefabManager();

        /// <summary>
        /// Raised when the game's own prefabs are loaded (ZNetScene and ObjectDB hold them), so mods can clone them and
        /// add their content. The host raises it through <see cref="VanillaPrefabsAvailable"/>.
        /// </summary>
        public static event Action OnVanillaPrefabsAvailable;

        // Prefabs made by CreateClonedPrefab or given to AddPrefab, by name.
        private readonly Dictionary<string, GameObject> _created = new Dictionary<string, GameObject>();

        // Prefabs that go into ZNetScene, in the order they were added.
        private readonly List<GameObject> _networked = new List<GameObject>();

        /// <summary>True once the vanilla prefabs were available: content added after that is registered at once.</summary>
        internal bool GameReady { get; private set; }

        /// <summary>
        /// Host API, the game's "prefabs ready" moment (in the game: the main menu's ObjectDB was filled). Call it once
        /// ZNetScene.instance and ObjectDB.instance hold the vanilla prefabs (and piece tables exist): it raises
        /// OnVanillaPrefabsAvailable, then puts every custom prefab into ZNetScene, every item, recipe and status
        /// effect into ObjectDB and every piece into its piece table.
        /// </summary>
        public void VanillaPrefabsAvailable()
        {
            // Each handler runs on its own: one that throws is logged and the others still run.
            foreach (Delegate handler in OnVanillaPrefabsAvailable?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    ((Action)handler)();
                }
                catch (Exception e)
                {
                    Logger.LogError("Exception in a handler of OnVanillaPrefabsAvailable (" + handler.Method.DeclaringType?.Name
                        + "." + handler.Method.Name + "): " + e);
                }
            }
            GameReady = true;
            RegisterAll();
        }

        /// <summary>
        /// Host API: puts all custom content into the game's current ZNetScene, ObjectDB and piece tables (what is
        /// already there is left alone). For a ZNetScene or ObjectDB made after <see cref="VanillaPrefabsAvailable"/>.
        /// </summary>
        public void RegisterAll()
        {
            RegisterInZNetScene(ZNetScene.instance);
            ItemManager.Instance.RegisterInObjectDB(ObjectDB.instance);
            PieceManager.Instance.RegisterInPieceTables();
        }

        /// <summary>
        /// The prefab of that name: one made or added through Jotunn, else the game's (ZNetScene, then ObjectDB);
        /// null when there is none.
        /// </summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_created.TryGetValue(name, out GameObject prefab) && prefab != null) return prefab;
            if (ZNetScene.instance != null)
            {
                prefab = ZNetScene.instance.GetPrefab(name);
                if (prefab != null) return prefab;
            }
            if (ObjectDB.instance != null)
            {
                prefab = ObjectDB.instance.GetItemPrefab(name);
                if (prefab != null) return prefab;
            }
            return null;
        }

        /// <summary>
        /// A copy of the prefab baseName, named name, kept inactive under Jotunn's hidden holder (its scripts do not
        /// wake up; instances made from it do). Null, with a warning, when baseName does not exist.
        /// </summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A cloned prefab needs a name", nameof(name));
            if (_created.TryGetValue(name, out GameObject existing) && existing != null)
            {
                Logger.LogWarning("Prefab " + name + " was already created; the existing one is used.");
                return existing;
            }
            GameObject source = GetPrefab(baseName);
            if (source == null)
            {
                Logger.LogWarning("Failed to clone prefab " + baseName + " as " + name + ": " + baseName + " was not found.");
                return null;
            }
            GameObject clone = UnityEngine.Object.Instantiate(source, Main.PrefabContainer, false);
            clone.name = name;
            _created[name] = clone;
            return clone;
        }

        /// <summary>Adds a prefab to the game's prefabs (ZNetScene), so it can be found and spawned by name.</summary>
        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                Logger.LogWarning("A null prefab cannot be added.");
                return;
            }
            _created[prefab.name] = prefab;
            if (_networked.Contains(prefab)) return;
            _networked.Add(prefab);
            if (GameReady) RegisterInZNetScene(ZNetScene.instance);
        }

        /// <summary>Host API: puts every added prefab (items and pieces included) into that ZNetScene.</summary>
        public void RegisterInZNetScene(ZNetScene scene)
        {
            if (scene == null) return;
            foreach (GameObject prefab in _networked)
            {
                if (prefab == null) continue;
                if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
                scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
    }
}

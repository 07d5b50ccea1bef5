// Stand-in for the game's networked scene (ZNetScene): prefabs by name and hash, live objects, CreateObject, Destroy.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();

    [System.NonSerialized]
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [System.NonSerialized]
    public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    /// <summary>The game's start: indexes every prefab by its name hash and knows the networked objects already made.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) AddNamed(prefab);
        // Networked objects made before the scene are its objects too.
        foreach (ZNetView view in FindObjectsOfType<ZNetView>(true))
            if (view.m_zdo != null) m_instances[view.m_zdo] = view;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void AddNamed(GameObject prefab)
    {
        if (prefab != null) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => name == null ? null : GetPrefab(name.GetStableHashCode());

    /// <summary>The prefab whose name hashes to <paramref name="hash"/>, also among prefabs added after Awake.</summary>
    public GameObject GetPrefab(int hash)
    {
        if (m_namedPrefabs.TryGetValue(hash, out GameObject prefab) && prefab != null) return prefab;
        foreach (GameObject p in m_prefabs)
            if (p != null && p.name.GetStableHashCode() == hash) return Remember(hash, p);
        return null;
    }

    public GameObject Remember(int hash, GameObject prefab)
    {
        m_namedPrefabs[hash] = prefab;
        return prefab;
    }

    /// <summary>A live copy of the named prefab at a place in the world (null for an unknown name).</summary>
    public GameObject CreateObject(string prefabName, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = GetPrefab(prefabName);
        if (prefab == null) return null;
        bool saved = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = false;
        try
        {
            return Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            ZNetView.m_forceDisableInit = saved;
        }
    }

    public void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    public void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo);

    /// <summary>The live object of a ZDO id, or null.</summary>
    public GameObject FindInstance(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance?.GetZDO(id);
        return zdo != null && m_instances.TryGetValue(zdo, out ZNetView view) && view != null ? view.gameObject : null;
    }

    /// <summary>Removes a networked object: its ZDO and the scene object.</summary>
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.m_zdo != null)
        {
            m_instances.Remove(view.m_zdo);
            ZDOMan.instance?.DestroyZDO(view.m_zdo);
        }
        Object.Destroy(go);
    }
}

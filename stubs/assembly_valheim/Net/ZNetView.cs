// Stand-in for the game's network view (ZNetView): links a scene object to its ZDO and answers ownership.
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    /// <summary>While true, new views get no ZDO (prefab templates are being made).</summary>
    public static bool m_forceDisableInit;

    [System.NonSerialized]
    public ZDO m_zdo;

    public void Awake()
    {
        if (m_forceDisableInit) return;
        if (ZDOMan.instance == null) new ZDOMan();
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        ZNetScene.instance?.AddInstance(m_zdo, this);
    }

    public void OnDestroy()
    {
        if (m_zdo != null) ZNetScene.instance?.RemoveInstance(m_zdo);
    }

    public bool IsValid() => m_zdo != null && ZDOMan.instance != null && ZDOMan.instance.GetZDO(m_zdo.m_uid) == m_zdo;

    public ZDO GetZDO() => m_zdo;

    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    /// <summary>Removes the object from the world: its ZDO and the scene object.</summary>
    public void Destroy()
    {
        if (ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
            return;
        }
        if (m_zdo != null) ZDOMan.instance?.DestroyZDO(m_zdo);
        Object.Destroy(gameObject);
    }
}

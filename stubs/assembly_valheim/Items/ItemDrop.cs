// Stand-in for the game's item on the ground (ItemDrop): the item it carries, the list of drops, dropping and picking up.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour, Hoverable, Interactable
{
    /// <summary>Every item lying in the world.</summary>
    public static List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();

    /// <summary>Whether walking over it picks it up.</summary>
    public bool m_autoPickup = true;

    /// <summary>Whether the world removes it by itself after a while.</summary>
    public bool m_autoDestroy = true;

    [System.NonSerialized]
    public ZNetView m_nview;

    [System.NonSerialized]
    public float m_spawnTime;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = Time.time;
        if (m_itemData == null) m_itemData = new ItemData();
        if (m_itemData.m_dropPrefab == null)
        {
            // The prefab this item comes from: ObjectDB's item of the same name, or this object when it is a
            // prefab itself (not a copy).
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject)) : null;
            m_itemData.m_dropPrefab = prefab != null ? prefab : (gameObject.name.Contains("(Clone)") ? null : gameObject);
        }
        if (m_nview != null && m_nview.IsValid()) s_instances.Add(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (m_itemData.m_durability <= 0f && m_itemData.m_shared.m_useDurability && m_itemData.m_shared.m_maxDurability > 0f)
            m_itemData.m_durability = m_itemData.GetMaxDurability();
    }

    public void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));
    }

    public string GetHoverName() => m_itemData.m_shared.m_name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string text = m_itemData.m_shared.m_name;
        if (m_itemData.m_quality > 1) text += "[" + m_itemData.m_quality + "] ";
        if (m_itemData.m_stack > 1) text += " x" + m_itemData.m_stack;
        return text + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup";
    }

    /// <summary>Picking the item up.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        return !hold && user != null && user.Pickup(gameObject, true, false);
    }

    public bool UseItem(Humanoid user, ItemData item) => false;

    /// <summary>Puts <paramref name="amount"/> of <paramref name="item"/> into the world as a drop of its prefab.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        GameObject go;
        if (ZNetScene.instance != null && ZNetScene.instance.GetPrefab(item.m_dropPrefab.name) != null)
        {
            go = ZNetScene.instance.CreateObject(item.m_dropPrefab.name, position, rotation);
        }
        else
        {
            bool saved = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = false;
            try { go = Object.Instantiate(item.m_dropPrefab, position, rotation); }
            finally { ZNetView.m_forceDisableInit = saved; }
        }
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        drop.m_itemData.m_dropPrefab = item.m_dropPrefab;
        return drop;
    }
}

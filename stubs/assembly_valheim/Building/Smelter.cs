// Stand-in for the game's smelter and kiln (Smelter, with its Switch buttons): ore queue and fuel in its ZDO, turned into products over time.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Smelter : MonoBehaviour
{
    [Serializable]
    public partial class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "Smelter";
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 1;
    public float m_secPerProduct = 10f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public Switch m_addOreSwitch;
    public Switch m_addWoodSwitch;
    public Transform m_outputPoint;
    public EffectList m_oreAddedEffects = new EffectList();
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_produceEffects = new EffectList();

    [NonSerialized] public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid()) return;
        if (m_addOreSwitch != null)
        {
            m_addOreSwitch.m_onUse = OnAddOre;
            m_addOreSwitch.m_onHover = OnHoverAddOre;
        }
        if (m_addWoodSwitch != null)
        {
            m_addWoodSwitch.m_onUse = OnAddFuel;
            m_addWoodSwitch.m_onHover = OnHoverAddFuel;
        }
        InvokeRepeating("UpdateSmelter", 1f, 1f);
    }

    // ---- fuel and queue (in the ZDO) ----

    public float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);

    public void SetFuel(float fuel) => m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel);

    public int GetQueueSize() => m_nview.GetZDO().GetInt("queued", 0);

    public string GetQueuedOre() => GetQueueSize() > 0 ? m_nview.GetZDO().GetString("item0", "") : "";

    /// <summary>Puts one ore (by prefab name) at the end of the queue.</summary>
    public void QueueOre(string name, bool effects = true)
    {
        ZDO zdo = m_nview.GetZDO();
        int queued = zdo.GetInt("queued", 0);
        zdo.Set("item" + queued, name);
        zdo.Set("queued", queued + 1);
        if (effects) m_oreAddedEffects.Create(transform.position, transform.rotation);
    }

    public void RemoveOneOre()
    {
        ZDO zdo = m_nview.GetZDO();
        int queued = zdo.GetInt("queued", 0);
        if (queued <= 0) return;
        for (int i = 1; i < queued; i++) zdo.Set("item" + (i - 1), zdo.GetString("item" + i, ""));
        zdo.Set("queued", queued - 1);
    }

    public ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion)
            if (c != null && c.m_from != null && (c.m_from.gameObject.name == itemName || c.m_from.m_itemData.m_shared.m_name == itemName))
                return c;
        return null;
    }

    // ---- switches ----

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddOre()
    {
        return m_name + " (" + GetQueueSize() + "/" + m_maxOre + ")\n[<color=yellow><b>$KEY_Use</b></color>] $piece_smelter_add";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddFuel()
    {
        return m_name + " ($piece_smelter_fuel " + Mathf.CeilToInt(GetFuel()) + "/" + m_maxFuel + ")\n[<color=yellow><b>$KEY_Use</b></color>] $piece_smelter_add "
            + (m_fuelItem != null ? m_fuelItem.m_itemData.m_shared.m_name : "");
    }

    /// <summary>Adds one ore the user carries (the item used, or the first the smelter takes).</summary>
    public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        // The game's Smelter shows the player a message when it is full or when nothing carried
        // can be smelted, and it sends the ore to the ZDO owner through a network call; this stub
        // returns false silently and writes the queue into the ZDO from whoever uses it.
        if (GetQueueSize() >= m_maxOre) return false;
        Inventory inventory = user.GetInventory();
        if (item == null)
            foreach (ItemDrop.ItemData candidate in inventory.GetAllItems())
                if (candidate.m_dropPrefab != null && GetItemConversion(candidate.m_dropPrefab.name) != null)
                {
                    item = candidate;
                    break;
                }
        if (item == null || item.m_dropPrefab == null || GetItemConversion(item.m_dropPrefab.name) == null) return false;
        inventory.RemoveItem(item, 1);
        QueueOre(item.m_dropPrefab.name);
        return true;
    }

    /// <summary>Adds one fuel from the user's inventory.</summary>
    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        // As with ore, the game messages the player when the fuel is full or none is carried and
        // hands the fuel to the owner through a network call; this stub returns false silently and
        // sets the ZDO itself.
        if (m_fuelItem == null || GetFuel() > m_maxFuel - 1) return false;
        string fuel = m_fuelItem.m_itemData.m_shared.m_name;
        Inventory inventory = user.GetInventory();
        if (inventory.CountItems(fuel) < 1) return false;
        inventory.RemoveItem(fuel, 1);
        SetFuel(GetFuel() + 1f);
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
        return true;
    }

    /// <summary>
    /// One step of work: while there is ore and fuel, time accumulates; every m_secPerProduct seconds an ore
    /// becomes its product (dropped at the output) and fuel is spent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSmelter()
    {
        if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
        ZDO zdo = m_nview.GetZDO();
        double now = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time;
        double last = zdo.GetFloat("lastTime", (float)now);
        zdo.Set("lastTime", (float)now);
        float elapsed = (float)Math.Max(0.0, now - last);
        if (GetQueueSize() == 0 || (m_fuelItem != null && GetFuel() < m_fuelPerProduct)) return;
        float work = zdo.GetFloat("accTime", 0f) + elapsed;
        while (work >= m_secPerProduct && GetQueueSize() > 0 && (m_fuelItem == null || GetFuel() >= m_fuelPerProduct))
        {
            work -= m_secPerProduct;
            ItemConversion conversion = GetItemConversion(GetQueuedOre());
            RemoveOneOre();
            if (m_fuelItem != null) SetFuel(GetFuel() - m_fuelPerProduct);
            // The game's Smelter can instead stack finished products until a player empties it;
            // this stub always drops each product at the output as soon as it is made.
            if (conversion?.m_to != null) Spawn(conversion.m_to);
        }
        zdo.Set("accTime", work);
    }

    public void Spawn(ItemDrop product)
    {
        Transform at = m_outputPoint != null ? m_outputPoint : transform;
        ItemDrop.ItemData item = product.m_itemData.Clone();
        item.m_dropPrefab = product.gameObject;
        ItemDrop.DropItem(item, 1, at.position, at.rotation);
        m_produceEffects.Create(at.position, at.rotation);
    }
}

/// <summary>A button on a station (add ore, add fuel): using it runs what its owner set.</summary>
public partial class Switch : MonoBehaviour, Hoverable, Interactable
{
    public string m_hoverText = "";
    public string m_name = "";

    [NonSerialized] public Func<Switch, Humanoid, ItemDrop.ItemData, bool> m_onUse;
    [NonSerialized] public Func<string> m_onHover;

    public bool Interact(Humanoid character, bool hold, bool alt) => !hold && m_onUse != null && m_onUse(this, character, null);

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => m_onUse != null && m_onUse(this, user, item);

    public string GetHoverText() => m_onHover != null ? m_onHover() : m_hoverText;

    public string GetHoverName() => m_name;
}

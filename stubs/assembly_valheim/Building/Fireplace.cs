// Stand-in for the game's fire (Fireplace): fuel kept in its ZDO and burnt over time, refilled from the player, warm while burning.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Fireplace : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Fire";
    public ItemDrop m_fuelItem;
    public float m_maxFuel = 10f;
    public float m_startFuel = 3f;
    public float m_secPerFuel = 3f;
    public bool m_infiniteFuel;
    public bool m_canRefill = true;

    /// <summary>Shown while it burns (its flames and heat area).</summary>
    public GameObject m_enabledObject;

    public EffectList m_fuelAddedEffects = new EffectList();

    [NonSerialized] public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid()) return;
        if (m_nview.GetZDO().GetFloat("lastTime", -1f) < 0f)
        {
            m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
            m_nview.GetZDO().Set("lastTime", (float)Now());
        }
        InvokeRepeating("UpdateFireplace", 0f, 2f);
    }

    public static double Now() => ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : Time.time;

    public float GetFuel() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) : 0f;

    public bool IsBurning() => m_infiniteFuel || GetFuel() > 0f;

    /// <summary>Burns the fuel for the time gone by and shows the fire while there is fuel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFireplace()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        double now = Now();
        if (m_nview.IsOwner())
        {
            float elapsed = (float)Math.Max(0.0, now - zdo.GetFloat("lastTime", (float)now));
            if (!m_infiniteFuel && m_secPerFuel > 0f)
                zdo.Set(ZDOVars.s_fuel, Mathf.Max(0f, GetFuel() - elapsed / m_secPerFuel));
        }
        zdo.Set("lastTime", (float)now);
        if (m_enabledObject != null) m_enabledObject.SetActive(IsBurning());
    }

    public string GetHoverName() => m_name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        if (m_infiniteFuel) return m_name;
        return m_name + " ( $piece_fire_fuel " + Mathf.Ceil(GetFuel()) + "/" + m_maxFuel + " )"
            + (m_canRefill ? "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use " + (m_fuelItem != null ? m_fuelItem.m_itemData.m_shared.m_name : "") : "");
    }

    /// <summary>Adds one fuel from the user's inventory.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_infiniteFuel || !m_canRefill || m_fuelItem == null || user == null) return false;
        string fuel = m_fuelItem.m_itemData.m_shared.m_name;
        Inventory inventory = user.GetInventory();
        if (inventory.CountItems(fuel) < 1)
        {
            (user as Player)?.Message(MessageHud.MessageType.Center, "$msg_outof " + fuel);
            return false;
        }
        if (GetFuel() > m_maxFuel - 1f)
        {
            (user as Player)?.Message(MessageHud.MessageType.Center, "$msg_cantaddmore");
            return false;
        }
        inventory.RemoveItem(fuel, 1);
        // The game's Fireplace sends the added fuel to the ZDO owner through a network call; this
        // stub writes the new fuel into the ZDO from whoever interacts.
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, GetFuel() + 1f));
        m_fuelAddedEffects.Create(transform.position, transform.rotation);
        UpdateFireplace();
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

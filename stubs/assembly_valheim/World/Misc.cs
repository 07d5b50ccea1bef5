// Stand-in for small game parts: ZSFX, CircleProjector, ZSyncTransform, ZSyncAnimation, Trader, Incinerator and the Interactable, Hoverable and IPlaced interfaces.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ZSFX : MonoBehaviour
{
    /// <summary>The random volume range of the sound.</summary>
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
}

public partial class CircleProjector : MonoBehaviour
{
    public float m_radius = 5f;
}

/// <summary>Keeps a networked object's place in its ZDO; here every object lives in this process.</summary>
public partial class ZSyncTransform : MonoBehaviour
{
}

/// <summary>The character's animation state shared over the network: triggers go to its animator and are kept in order.</summary>
public partial class ZSyncAnimation : MonoBehaviour
{
    [NonSerialized] public Animator m_animator;
    [NonSerialized] public List<string> m_triggers = new List<string>();

    public void Awake()
    {
        m_animator = GetComponentInChildren<Animator>();
    }

    public void SetTrigger(string name)
    {
        m_triggers.Add(name);
        if (m_animator != null) m_animator.SetTrigger(name);
    }
}

public partial class Trader : MonoBehaviour
{
    [Serializable]
    public partial class TradeItem
    {
        public ItemDrop m_prefab;
    }

    public List<TradeItem> m_items = new List<TradeItem>();
}

/// <summary>A piece that destroys what is put into its chest.</summary>
public partial class Incinerator : MonoBehaviour
{
}

public partial interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);

    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public partial interface Hoverable
{
    string GetHoverText();

    string GetHoverName();
}

public partial interface IPlaced
{
    void OnPlaced();
}

// Stand-in for the game's piece health (WearNTear): health, hits, repair, support, destruction with the piece's resources.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class WearNTear : MonoBehaviour
{
    public float m_health = 100f;

    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();

    // The looks for the health ranges.
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject m_wet;

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public Piece m_piece;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        UpdateVisual();
    }

    public float GetHealth() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat("health", m_health) : m_health;

    public float GetHealthPercentage() => m_health <= 0f ? 0f : Mathf.Clamp01(GetHealth() / m_health);

    public void SetHealth(float health)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("health", health);
        UpdateVisual();
        if (health <= 0f) Destroy(null, false);
    }

    /// <summary>Brings a damaged piece back to full health; false when it needed none.</summary>
    public bool Repair()
    {
        if (GetHealth() >= m_health) return false;
        SetHealth(m_health);
        return true;
    }

    /// <summary>A hit on the piece lowers its health by the damage.</summary>
    public void Damage(HitData hit)
    {
        if (hit == null) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform);
        SetHealth(GetHealth() - hit.GetTotalDamage());
    }

    /// <summary>Whether something holds the piece up. With no physics here, every piece stands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveSupport() => true;

    /// <summary>Taken down by a player: destroyed, its resources given back.</summary>
    public void Remove()
    {
        Destroy(null, false);
    }

    /// <summary>Destroys the piece: effects, its resources fall (unless <paramref name="blockDrop"/>), the object goes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hitData = null, bool blockDrop = false)
    {
        if (this == null || gameObject == null) return;
        m_destroyedEffect.Create(transform.position, transform.rotation);
        if (!blockDrop && m_piece != null) m_piece.DropResources();
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>The look that fits the health (new above 75%, worn above 25%, broken below): the others are hidden first.</summary>
    public void UpdateVisual()
    {
        float health = GetHealthPercentage();
        GameObject shown = health > 0.75f ? m_new : health > 0.25f ? m_worn : m_broken;
        foreach (GameObject look in new[] { m_new, m_worn, m_broken, m_wet })
            if (look != null && look != shown) look.SetActive(false);
        if (shown != null) shown.SetActive(true);
    }
}

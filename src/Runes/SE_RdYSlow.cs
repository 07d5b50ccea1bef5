using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Lentidão: a vítima anda uma porcentagem mais devagar, e o efeito some aos poucos em 10 s.
/// </summary>
internal class SE_RdYSlow : StatusEffect
{
    public const string EffectName = "RdY_Lento";
    public static readonly int Hash = StringExtensionMethods.GetStableHashCode(EffectName);
    /// <summary>The ceiling Geir's text promises ("max 50%"); Skadi and Ginnungagap ask for it.</summary>
    public const float MaxPercent = 50f;
    public const float Duration = 10f;

    private float _percent;

    /// <summary>Slow still in force: the full percent at the hit, none when the time runs out.</summary>
    private float Current => m_ttl > 0f ? _percent * Mathf.Clamp01(1f - m_time / m_ttl) : 0f;

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        base.SetLevel(itemLevel, skillLevel);
        // The percent arrives as skillLevel, passed by Apply. A renewal keeps whichever slow is
        // stronger now, so a weak hit never lightens a strong slow, and restarts the fade.
        _percent = Mathf.Max(Current, Mathf.Clamp(skillLevel, 0f, MaxPercent));
        m_ttl = Duration;
        m_time = 0f;
    }

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        base.ModifySpeed(baseSpeed, ref speed, character, dir);
        speed *= 1f - Current / 100f;
    }

    public static void Register()
    {
        var se = ScriptableObject.CreateInstance<SE_RdYSlow>();
        se.name = EffectName;
        se.m_name = "$runas_se_slow";
        se.m_ttl = Duration;
        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
    }

    public static void Apply(Character target, float percent)
    {
        // A zero slow (a spear without Geir) does nothing.
        if (percent <= 0f || target == null || target.IsPlayer() || target.IsDead()) return;
        // Passing true for resetTime renews an existing slow instead of stacking a second one.
        target.GetSEMan().AddStatusEffect(Hash, true, 0, percent);
    }
}

/*
 * A status effect sets the holder's health regeneration multiplier to zero for its 5 s lifetime.
 * Register adds it to Jotunn's item manager, keyed by the stable hash of its name. Apply puts it
 * only on living non-player characters and restarts its timer when the effect is already present.
 */
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Ferida: zera a regeneração de vida da vítima por 5 s.
/// </summary>
internal class SE_RdYWound : StatusEffect
{
    public const string EffectName = "RdY_Ferida";
    public static readonly int Hash = StringExtensionMethods.GetStableHashCode(EffectName);

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        base.ModifyHealthRegen(ref regenMultiplier);
        regenMultiplier = 0f;
    }

    public static void Register()
    {
        var se = ScriptableObject.CreateInstance<SE_RdYWound>();
        se.name = EffectName;
        se.m_name = "$runas_se_wound";
        se.m_ttl = 5f;
        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
    }

    public static void Apply(Character target)
    {
        if (target == null || target.IsPlayer() || target.IsDead()) return;
        target.GetSEMan().AddStatusEffect(Hash, true);
    }
}

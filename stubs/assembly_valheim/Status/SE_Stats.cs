// Stand-in for the game's stat-changing status effects: SE_Stats, SE_Wet (wet while it rains) and SE_Rested (comfort from pieces nearby).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public float m_runStaminaDrainModifier;
    public float m_jumpStaminaUseModifier;
    public float m_fallDamageModifier;
    public float m_speedModifier;
    public float m_addMaxCarryWeight;
    public float m_damageModifier = 1f;
    public Skills.SkillType m_skillLevel = Skills.SkillType.None;
    public float m_skillLevelModifier;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();

    public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= m_healthRegenMultiplier;

    public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= m_staminaRegenMultiplier;

    public override void ModifyEitrRegen(ref float eitrRegen) => eitrRegen *= m_eitrRegenMultiplier;

    public override void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir) => drain += baseDrain * m_runStaminaDrainModifier;

    public override void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse) => staminaUse += baseStaminaUse * m_jumpStaminaUseModifier;

    public override void ModifyFallDamage(float baseDamage, ref float damage) => damage = Mathf.Max(0f, damage + baseDamage * m_fallDamageModifier);

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) => speed += baseSpeed * m_speedModifier;

    public override void ModifyMaxCarryWeight(float baseLimit, ref float limit) => limit += m_addMaxCarryWeight;

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        // The skill argument is ignored in this stub, so the factor scales the damage of every
        // attack; the game's SE_Stats scales only attacks of the skill the effect names.
        if (m_damageModifier != 1f) hitData.m_damage.Modify(m_damageModifier);
    }

    public override void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
        if (m_skillLevel != Skills.SkillType.None && skill == m_skillLevel) level += m_skillLevelModifier;
    }

    public override void ModifyDamageMods(ref List<HitData.DamageModPair> modifiers)
    {
        if (m_mods.Count > 0) modifiers.AddRange(m_mods);
    }

    /// <summary>The effect's tooltip followed by one line for each figure it changes.</summary>
    public override string GetTooltipString()
    {
        var sb = new StringBuilder();
        if (!string.IsNullOrEmpty(m_tooltip)) sb.Append(m_tooltip + "\n");
        Percent(sb, "$se_healthregen", m_healthRegenMultiplier - 1f);
        Percent(sb, "$se_staminaregen", m_staminaRegenMultiplier - 1f);
        Percent(sb, "$se_eitrregen", m_eitrRegenMultiplier - 1f);
        Percent(sb, "$se_runstamina", m_runStaminaDrainModifier);
        Percent(sb, "$se_jumpstamina", m_jumpStaminaUseModifier);
        Percent(sb, "$se_falldamage", m_fallDamageModifier);
        Percent(sb, "$item_movement_modifier", m_speedModifier);
        Percent(sb, "$se_damage", m_damageModifier - 1f);
        if (m_addMaxCarryWeight != 0f)
            sb.Append("$se_max_carryweight: <color=orange>" + m_addMaxCarryWeight.ToString("+0;-0") + "</color>\n");
        if (m_skillLevel != Skills.SkillType.None && m_skillLevelModifier != 0f)
            sb.Append("$skill_" + m_skillLevel.ToString().ToLowerInvariant() + ": <color=orange>" + m_skillLevelModifier.ToString("+0;-0") + "</color>\n");
        sb.Append(GetDamageModifiersTooltipString(m_mods));
        return sb.ToString();
    }

    public static void Percent(StringBuilder sb, string token, float fraction)
    {
        if (Mathf.Approximately(fraction, 0f)) return;
        sb.Append(token + ": <color=orange>" + (fraction * 100f).ToString("+0;-0") + "%</color>\n");
    }

    /// <summary>One line per resistance or weakness ("$inventory_fire: $inventory_resistant").</summary>
    public static string GetDamageModifiersTooltipString(List<HitData.DamageModPair> mods)
    {
        if (mods == null || mods.Count == 0) return "";
        var sb = new StringBuilder();
        foreach (HitData.DamageModPair pair in mods)
        {
            if (pair.m_modifier == HitData.DamageModifier.Normal || pair.m_modifier == HitData.DamageModifier.Ignore) continue;
            sb.Append("\n$inventory_dmgmod: <color=orange>$inventory_" + pair.m_modifier.ToString().ToLowerInvariant()
                + "</color> VS <color=orange>$inventory_" + pair.m_type.ToString().ToLowerInvariant() + "</color>");
        }
        return sb.ToString();
    }
}

public partial class SE_Wet : SE_Stats
{
    /// <summary>Rain keeps the character wet: the clock restarts while it falls on them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_character != null && EnvMan.IsWet() && !(m_character is Player p && p.InShelter()))
            m_time = 0f;
    }
}

public partial class SE_Rested : SE_Stats
{
    /// <summary>Seconds of rest one comfort level gives.</summary>
    public float m_TTLPerComfortLevel = 60f;

    public float m_baseTTL = 300f;

    public const float c_ComfortRadius = 10f;

    public override void Setup(Character character)
    {
        base.Setup(character);
        int comfort = character is Player player ? player.GetComfortLevel() : 1;
        m_ttl = m_baseTTL + (comfort - 1) * m_TTLPerComfortLevel;
    }

    /// <summary>
    /// Comfort at a place: 1, plus 1 under a roof, plus the comfort of each piece within reach (pieces of one
    /// comfort group count once, by their best).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int CalculateComfortLevel(bool inShelter, Vector3 position)
    {
        int comfort = 1 + (inShelter ? 1 : 0);
        var best = new Dictionary<Piece.ComfortGroup, int>();
        var loose = 0;
        foreach (Piece piece in Piece.s_allPieces)
        {
            if (piece == null || piece.m_comfort <= 0) continue;
            if (Vector3.Distance(piece.transform.position, position) > c_ComfortRadius) continue;
            if (piece.m_comfortGroup == Piece.ComfortGroup.None)
                loose += piece.m_comfort;
            else if (!best.TryGetValue(piece.m_comfortGroup, out int have) || piece.m_comfort > have)
                best[piece.m_comfortGroup] = piece.m_comfort;
        }
        comfort += loose;
        foreach (int c in best.Values) comfort += c;
        return comfort;
    }
}

// Stand-in for the game's status effect (StatusEffect): a named, timed effect on a character with Modify* hooks.
using System.Collections.Generic;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public string m_tooltip = "";

    /// <summary>Seconds the effect lasts (0: until removed).</summary>
    public float m_ttl;

    /// <summary>Seconds since the effect started.</summary>
    public float m_time;

    public EffectList m_startEffects = new EffectList();

    [System.NonSerialized]
    public Character m_character;

    /// <summary>The effect's id: the hash of its asset name.</summary>
    public int NameHash() => name.GetStableHashCode();

    /// <summary>A copy of this effect for one character (same name, so the same hash).</summary>
    public StatusEffect Clone()
    {
        StatusEffect copy = Object.Instantiate(this);
        copy.name = name;
        return copy;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (character != null) m_startEffects.Create(character.transform.position, Quaternion.identity, character.transform);
    }

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public virtual void ResetTime() => m_time = 0f;

    public virtual void Stop()
    {
    }

    public virtual string GetTooltipString() => m_tooltip;

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
    }

    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
    }

    public virtual void ModifyJumpStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyFallDamage(float baseDamage, ref float damage)
    {
    }

    public virtual void ModifyWalkVelocity(ref Vector3 vel)
    {
    }

    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level)
    {
    }

    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
    }

    public virtual void ModifyDamageMods(ref List<HitData.DamageModPair> modifiers)
    {
    }
}

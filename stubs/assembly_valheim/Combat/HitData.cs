// Stand-in for the game's hit (HitData): damage by type (DamageTypes), push, stagger, backstab, attacker, skill, resistances.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class HitData
{
    [Flags]
    public enum DamageType
    {
        Blunt = 1,
        Slash = 2,
        Pierce = 4,
        Chop = 8,
        Pickaxe = 16,
        Fire = 32,
        Frost = 64,
        Lightning = 128,
        Poison = 256,
        Spirit = 512
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak
    }

    [Serializable]
    public partial struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        /// <summary>Scales every type by <paramref name="multiplier"/>.</summary>
        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        /// <summary>Adds <paramref name="multiplier"/> times <paramref name="other"/>.</summary>
        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
        }

        /// <summary>Scales each type by what <paramref name="modifiers"/> say about it.</summary>
        public void ApplyModifiers(List<DamageModPair> modifiers)
        {
            if (modifiers == null) return;
            foreach (DamageModPair pair in modifiers)
            {
                float f = Factor(pair.m_modifier);
                if ((pair.m_type & DamageType.Blunt) != 0) m_blunt *= f;
                if ((pair.m_type & DamageType.Slash) != 0) m_slash *= f;
                if ((pair.m_type & DamageType.Pierce) != 0) m_pierce *= f;
                if ((pair.m_type & DamageType.Chop) != 0) m_chop *= f;
                if ((pair.m_type & DamageType.Pickaxe) != 0) m_pickaxe *= f;
                if ((pair.m_type & DamageType.Fire) != 0) m_fire *= f;
                if ((pair.m_type & DamageType.Frost) != 0) m_frost *= f;
                if ((pair.m_type & DamageType.Lightning) != 0) m_lightning *= f;
                if ((pair.m_type & DamageType.Poison) != 0) m_poison *= f;
                if ((pair.m_type & DamageType.Spirit) != 0) m_spirit *= f;
            }
        }

        /// <summary>How much of a damage type gets through a modifier.</summary>
        public static float Factor(DamageModifier modifier)
        {
            switch (modifier)
            {
                case DamageModifier.Resistant: return 0.5f;
                case DamageModifier.VeryResistant: return 0.25f;
                case DamageModifier.Weak: return 1.5f;
                case DamageModifier.VeryWeak: return 2f;
                case DamageModifier.Immune:
                case DamageModifier.Ignore: return 0f;
                default: return 1f;
            }
        }

        /// <summary>One line per damage type the hit has.</summary>
        public string GetTooltipString(Skills.SkillType skillType = Skills.SkillType.None)
        {
            // The skillType argument is ignored here, and each damage is printed as a single
            // rounded number; the game's version uses the skill to show each damage with the range
            // the local player's skill level gives it.
            var sb = new StringBuilder();
            Line(sb, "$inventory_damage", m_damage);
            Line(sb, "$inventory_blunt", m_blunt);
            Line(sb, "$inventory_slash", m_slash);
            Line(sb, "$inventory_pierce", m_pierce);
            Line(sb, "$inventory_chop", m_chop);
            Line(sb, "$inventory_pickaxe", m_pickaxe);
            Line(sb, "$inventory_fire", m_fire);
            Line(sb, "$inventory_frost", m_frost);
            Line(sb, "$inventory_lightning", m_lightning);
            Line(sb, "$inventory_poison", m_poison);
            Line(sb, "$inventory_spirit", m_spirit);
            return sb.ToString();
        }

        public static void Line(StringBuilder sb, string token, float value)
        {
            if (value == 0f) return;
            if (sb.Length > 0) sb.Append('\n');
            sb.Append(token + ": <color=orange>" + value.ToString("0.#") + "</color>");
        }
    }

    public DamageTypes m_damage;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public ZDOID m_attacker = ZDOID.None;
    public Skills.SkillType m_skill;

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    }

    /// <summary>The character that made the hit, while it is in the world.</summary>
    public Character GetAttacker()
    {
        if (m_attacker.IsNone() || ZNetScene.instance == null) return null;
        GameObject go = ZNetScene.instance.FindInstance(m_attacker);
        return go != null ? go.GetComponent<Character>() : null;
    }

    public HitData Clone() => (HitData)MemberwiseClone();
}

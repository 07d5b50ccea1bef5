// Stand-in for the game's skills (Skills): skill levels by type, raised by use, read with status effect bonuses.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None,
        Swords,
        Knives,
        Clubs,
        Polearms,
        Spears,
        Blocking,
        Axes,
        Bows,
        ElementalMagic,
        BloodMagic,
        Unarmed,
        Pickaxes,
        WoodCutting,
        Crossbows,
        Jump,
        Sneak,
        Run,
        Swim,
        Fishing,
        Farming
    }

    [Serializable]
    public partial class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public float m_increseStep = 1f;
    }

    public partial class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        /// <summary>Adds use toward the next level; returns true when a level was gained.</summary>
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor;
            float needed = GetNextLevelRequirement();
            if (m_accumulator < needed) return false;
            m_accumulator -= needed;
            m_level = Mathf.Min(100f, Mathf.Floor(m_level) + 1f);
            return true;
        }

        public float GetNextLevelRequirement() => Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
    }

    /// <summary>The skills a character can have (every skill type gets a default definition in Awake).</summary>
    public List<SkillDef> m_skills = new List<SkillDef>();

    [NonSerialized]
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    [NonSerialized]
    public Player m_player;

    public void Awake()
    {
        m_player = GetComponent<Player>();
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
            if (type != SkillType.None && GetSkillDef(type) == null)
                m_skills.Add(new SkillDef { m_skill = type });
    }

    public SkillDef GetSkillDef(SkillType type)
    {
        foreach (SkillDef def in m_skills)
            if (def.m_skill == type) return def;
        return null;
    }

    public Skill GetSkill(SkillType type)
    {
        if (m_skillData.TryGetValue(type, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(type);
        if (def == null) return null;
        skill = new Skill(def);
        m_skillData[type] = skill;
        return skill;
    }

    /// <summary>The skills the character has any level in, in definition order.</summary>
    public List<Skill> GetSkillList()
    {
        var list = new List<Skill>();
        foreach (SkillDef def in m_skills)
            if (m_skillData.TryGetValue(def.m_skill, out Skill skill)) list.Add(skill);
        return list;
    }

    /// <summary>The skill level with the status effects' bonuses.</summary>
    public float GetSkillLevel(SkillType type)
    {
        if (type == SkillType.None) return 0f;
        Skill skill = GetSkill(type);
        float level = skill != null ? skill.m_level : 0f;
        m_player?.GetSEMan()?.ModifySkillLevel(type, ref level);
        return level;
    }

    /// <summary>The skill level as a fraction (0..1).</summary>
    public float GetSkillFactor(SkillType type) => Mathf.Clamp01(GetSkillLevel(type) / 100f);

    public void RaiseSkill(SkillType type, float factor = 1f)
    {
        if (type == SkillType.None) return;
        Skill skill = GetSkill(type);
        if (skill != null && skill.Raise(factor))
            m_player?.OnSkillLevelup(type, skill.m_level);
    }
}

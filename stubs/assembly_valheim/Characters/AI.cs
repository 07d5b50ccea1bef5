// Stand-in for the game's creature minds: BaseAI (sight, hearing, alert, enemies) and MonsterAI (chase and attack).
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    public float m_viewRange = 50f;
    public float m_viewAngle = 90f;
    public float m_hearRange = 20f;

    [NonSerialized] public Character m_character;
    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public bool m_alerted;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
    }

    public void Update()
    {
        if (m_character == null || m_character.IsDead()) return;
        if (m_nview != null && (!m_nview.IsValid() || !m_nview.IsOwner())) return;
        UpdateAI(Time.deltaTime);
    }

    /// <summary>One step of thought; true while the mind runs.</summary>
    public virtual bool UpdateAI(float dt) => true;

    public bool IsAlerted() => m_alerted;

    public void SetAlerted(bool alerted) => m_alerted = alerted;

    /// <summary>Whether two characters fight: different factions, and neither a harmless animal nor a tamed friend of players.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        if (a.m_faction == b.m_faction) return false;
        if (a.m_faction == Character.Faction.AnimalsVeg || b.m_faction == Character.Faction.AnimalsVeg) return true;
        bool aPlayerSide = a.IsPlayer() || a.IsTamed();
        bool bPlayerSide = b.IsPlayer() || b.IsTamed();
        return aPlayerSide != bPlayerSide || !aPlayerSide;
    }

    /// <summary>Whether the character at <paramref name="me"/> sees the target: within range, and in front unless alerted (nothing blocks the view here).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool CanSeeTarget(Transform me, Vector3 eyePoint, float viewRange, float viewAngle, bool isAlerted, bool mistVision, Character target)
    {
        if (me == null || target == null) return false;
        Vector3 to = target.GetCenterPoint() - eyePoint;
        if (to.magnitude > viewRange) return false;
        if (isAlerted) return true;
        Vector3 flat = new Vector3(to.x, 0f, to.z);
        return flat.sqrMagnitude < 0.0001f || Vector3.Angle(me.forward, flat) <= viewAngle / 2f;
    }

    public bool CanSeeTarget(Character target)
    {
        return CanSeeTarget(transform, m_character.GetEyePoint(), m_viewRange, m_viewAngle, m_alerted, false, target);
    }

    /// <summary>Whether the character at <paramref name="me"/> hears the target: within hearing range.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool CanHearTarget(Transform me, float hearRange, Character target)
    {
        return me != null && target != null && Vector3.Distance(me.position, target.transform.position) <= hearRange;
    }

    public bool CanHearTarget(Character target) => CanHearTarget(transform, m_hearRange, target);

    /// <summary>Whether the creature can attack with that weapon.</summary>
    public bool CanUseAttack(ItemDrop.ItemData item)
    {
        return item != null && item.m_shared.m_attack != null && !string.IsNullOrEmpty(item.m_shared.m_attack.m_attackAnimation);
    }
}

public partial class MonsterAI : BaseAI
{
    [NonSerialized] public Character m_targetCreature;
    [NonSerialized] public GameObject m_follow;

    /// <summary>Keeps close to what it follows (a tamed creature its player).</summary>
    public void SetFollowTarget(GameObject go) => m_follow = go;

    /// <summary>Takes <paramref name="attacker"/> as its target (and becomes alert).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTarget(Character attacker)
    {
        if (attacker == null || attacker.IsDead() || !IsEnemy(m_character, attacker)) return;
        m_targetCreature = attacker;
        SetAlerted(true);
    }

    /// <summary>Finds a target it sees or hears, walks toward it, and attacks when in reach.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (m_targetCreature != null && (m_targetCreature.IsDead() || m_targetCreature == null)) m_targetCreature = null;
        if (m_targetCreature == null && m_character.m_faction != Character.Faction.AnimalsVeg)
        {
            foreach (Character c in Character.GetAllCharacters())
                if (c != null && !c.IsDead() && IsEnemy(m_character, c) && (CanSeeTarget(c) || CanHearTarget(c)))
                {
                    SetTarget(c);
                    break;
                }
        }
        if (m_targetCreature == null)
        {
            if (m_follow != null && Vector3.Distance(m_follow.transform.position, transform.position) > 3f)
                m_character.m_moveDir = (m_follow.transform.position - transform.position).normalized;
            else
                m_character.m_moveDir = Vector3.zero;
            return true;
        }
        Vector3 to = m_targetCreature.transform.position - transform.position;
        to.y = 0f;
        m_character.SetLookDir(to);
        Humanoid humanoid = m_character as Humanoid;
        ItemDrop.ItemData weapon = humanoid != null ? humanoid.GetCurrentWeapon() : null;
        // It closes in until its swing reaches (the AI's range or the attack's own, whichever is shorter).
        float reach = weapon != null ? Mathf.Min(weapon.m_shared.m_aiAttackRange, weapon.m_shared.m_attack.m_attackRange) : 2f;
        if (to.magnitude > reach)
        {
            m_character.m_moveDir = to.normalized;
            return true;
        }
        m_character.m_moveDir = Vector3.zero;
        DoAttack(m_targetCreature, false);
        return true;
    }

    /// <summary>Attacks the target with the weapon in hand; true when an attack started.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DoAttack(Character target, bool isFriend)
    {
        if (!(m_character is Humanoid humanoid) || humanoid.InAttack()) return false;
        ItemDrop.ItemData weapon = humanoid.GetCurrentWeapon();
        if (weapon == null || !CanUseAttack(weapon)) return false;
        return humanoid.StartAttack(target, false);
    }
}

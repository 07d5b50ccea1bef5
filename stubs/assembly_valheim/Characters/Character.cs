// Stand-in for the game's living thing (Character): health, level, faction, status effects, damage, healing, death, movement.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned
    }

    /// <summary>Every character in the world.</summary>
    public static List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;

    /// <summary>Health of a one-star character (each level adds as much again).</summary>
    public float m_health = 10f;

    public float m_speed = 4f;
    public float m_runSpeed = 7f;
    public float m_jumpForce = 8f;

    /// <summary>Resistances and weaknesses of the character.</summary>
    public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();

    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();

    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public SEMan m_seman;
    [NonSerialized] public Rigidbody m_body;
    [NonSerialized] public HitData m_lastHit;
    [NonSerialized] public BaseAI m_baseAI;
    [NonSerialized] public int m_level = 1;
    [NonSerialized] public bool m_tamed;
    [NonSerialized] public bool m_dead;
    [NonSerialized] public float m_currentHealth = -1f;
    [NonSerialized] public float m_maxHealth;
    [NonSerialized] public float m_staggerDamage;
    [NonSerialized] public float m_staggerTimer;
    [NonSerialized] public Vector3 m_lookDir = Vector3.forward;
    [NonSerialized] public Vector3 m_moveDir = Vector3.zero;
    [NonSerialized] public bool m_run;
    [NonSerialized] public Vector3 m_pushForce = Vector3.zero;
    [NonSerialized] public float m_verticalSpeed;
    [NonSerialized] public float m_maxAirAltitude;
    [NonSerialized] public bool m_onGround = true;
    [NonSerialized] public float m_regenTimer;

    /// <summary>Called once when the character dies.</summary>
    [NonSerialized] public Action m_onDeath;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_baseAI = GetComponent<BaseAI>();
        m_seman = new SEMan(this, m_nview);
        m_maxHealth = m_health * m_level;
        if (m_currentHealth < 0f) m_currentHealth = m_maxHealth;
        m_maxAirAltitude = transform.position.y;
        if (IsInWorld()) s_characters.Add(this);
    }

    /// <summary>Whether this is an object of the world: it has no network view, or one with a ZDO (a prefab being built has none).</summary>
    public bool IsInWorld() => m_nview == null || m_nview.IsValid();

    public virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public static List<Character> GetAllCharacters() => s_characters;

    public void FixedUpdate()
    {
        if (m_nview != null && !m_nview.IsValid()) return;
        CustomFixedUpdate(Time.deltaTime);
    }

    /// <summary>One physics step: status effects, stagger, push, movement and falling.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float dt)
    {
        if (m_dead) return;
        m_seman.Update(dt);
        if (m_staggerTimer > 0f) m_staggerTimer -= dt;
        m_staggerDamage = Mathf.Max(0f, m_staggerDamage - m_maxHealth * 0.1f * dt);
        if (!IsPlayer()) UpdateRegen(dt);
        UpdateCharacter(dt);
        UpdateMotion(dt);
    }

    /// <summary>A creature heals on its own: each second, 1% of its max health, as much as its status effects let it.</summary>
    public void UpdateRegen(float dt)
    {
        m_regenTimer += dt;
        if (m_regenTimer < 1f) return;
        m_regenTimer -= 1f;
        if (m_currentHealth >= m_maxHealth) return;
        float multiplier = 1f;
        m_seman.ModifyHealthRegen(ref multiplier);
        Heal(m_maxHealth * 0.01f * multiplier, false);
    }

    /// <summary>What a kind of character does in each step before it moves (Humanoid: its attack).</summary>
    public virtual void UpdateCharacter(float dt)
    {
    }

    /// <summary>Walks along the move direction, takes the push, and falls to the ground (fall damage on landing).</summary>
    public virtual void UpdateMotion(float dt)
    {
        Vector3 pos = transform.position;
        if (m_moveDir.sqrMagnitude > 0.0001f && !IsStaggering())
        {
            float baseSpeed = (m_run ? m_runSpeed : m_speed) * GetSpeedFactor();
            float speed = baseSpeed;
            m_seman.ModifySpeed(baseSpeed, ref speed, this, m_moveDir);
            Vector3 vel = m_moveDir.normalized * speed;
            m_seman.ModifyWalkVelocity(ref vel);
            pos += vel * dt;
        }
        if (m_pushForce.sqrMagnitude > 0.0001f)
        {
            pos += m_pushForce * dt;
            m_pushForce = Vector3.Lerp(m_pushForce, Vector3.zero, Mathf.Clamp01(dt * 5f));
        }

        float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(pos) : 0f;
        if (!m_onGround || pos.y > ground + 0.01f || m_verticalSpeed > 0f)
        {
            m_onGround = false;
            m_verticalSpeed -= 20f * dt;
            Vector3 fall = new Vector3(0f, m_verticalSpeed, 0f);
            m_seman.ModifyWalkVelocity(ref fall);
            m_verticalSpeed = fall.y;
            pos.y += m_verticalSpeed * dt;
            m_maxAirAltitude = Mathf.Max(m_maxAirAltitude, pos.y);
            if (pos.y <= ground)
            {
                pos.y = ground;
                m_verticalSpeed = 0f;
                m_onGround = true;
                OnLand(m_maxAirAltitude - ground);
                m_maxAirAltitude = pos.y;
            }
        }
        else
        {
            m_maxAirAltitude = pos.y;
        }
        transform.position = pos;
    }

    /// <summary>A fall from more than 4 m hurts: 8 per metre past that, less what status effects take off.</summary>
    public void OnLand(float height)
    {
        if (height <= 4f) return;
        float baseDamage = Mathf.Min((height - 4f) * 8f, 100f);
        float damage = baseDamage;
        m_seman.ModifyFallDamage(baseDamage, ref damage);
        if (damage <= 0f) return;
        var hit = new HitData { m_point = transform.position, m_dir = Vector3.down };
        hit.m_damage.m_damage = damage;
        Damage(hit);
    }

    public bool IsOnGround() => m_onGround;

    /// <summary>Throws the character: the vertical part lifts it, the rest pushes it.</summary>
    public void ForceJump(Vector3 vel, bool resetFallDamage = true)
    {
        m_verticalSpeed = vel.y;
        m_pushForce += new Vector3(vel.x, 0f, vel.z);
        m_onGround = false;
        if (resetFallDamage) m_maxAirAltitude = transform.position.y;
    }

    // ---- identity ----

    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;

    public SEMan GetSEMan() => m_seman;

    public bool IsPlayer() => this is Player;

    public bool IsBoss() => m_boss;

    public bool IsDead() => m_dead;

    public bool IsTamed() => m_tamed;

    public void SetTamed(bool tamed) => m_tamed = tamed;

    public int GetLevel() => m_level;

    /// <summary>Sets the stars (level 1 is none); health grows with the level.</summary>
    public void SetLevel(int level)
    {
        float fraction = GetHealthPercentage();
        m_level = Mathf.Max(1, level);
        SetMaxHealth(m_health * m_level);
        m_currentHealth = m_maxHealth * fraction;
    }

    public virtual bool InAttack() => false;

    /// <summary>How skilled the character is (0..1); creatures have no skills.</summary>
    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;

    public bool IsStaggering() => m_staggerTimer > 0f;

    /// <summary>Stops what the character is doing for a moment.</summary>
    public void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = 1f;
        m_staggerDamage = 0f;
        OnStagger();
    }

    public virtual void OnStagger()
    {
    }

    // ---- places ----

    public Vector3 GetCenterPoint() => transform.position + Vector3.up * 1f;

    public Vector3 GetTopPoint() => transform.position + Vector3.up * 2f;

    public Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;

    public Vector3 GetLookDir() => m_lookDir;

    /// <summary>The way the character walks (zero: it stands).</summary>
    public void SetMoveDir(Vector3 dir) => m_moveDir = dir;

    public void SetLookDir(Vector3 dir, float transitionTime = 0f)
    {
        dir.y = 0f;
        if (dir.sqrMagnitude < 0.0001f) return;
        m_lookDir = dir.normalized;
        transform.rotation = Quaternion.LookRotation(m_lookDir);
    }

    // ---- health ----

    public float GetHealth() => m_currentHealth;

    public float GetMaxHealth() => m_maxHealth;

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        if (m_currentHealth > m_maxHealth) m_currentHealth = m_maxHealth;
    }

    public void SetHealth(float health)
    {
        if (m_dead) return;
        m_currentHealth = Mathf.Min(health, m_maxHealth);
        if (m_currentHealth <= 0f) OnDeath();
    }

    public float GetHealthPercentage() => m_maxHealth <= 0f ? 0f : m_currentHealth / m_maxHealth;

    public void Heal(float hp, bool showText = true)
    {
        if (m_dead || hp <= 0f) return;
        float before = m_currentHealth;
        m_currentHealth = Mathf.Min(m_currentHealth + hp, m_maxHealth);
        if (showText && m_currentHealth > before && DamageText.instance != null)
            DamageText.instance.ShowText(DamageText.TextType.Heal, GetTopPoint(), m_currentHealth - before, IsPlayer());
    }

    // ---- damage ----

    /// <summary>A hit on this character; the owner of the character takes it (this process).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit == null) return;
        RPC_Damage(ZDOMan.GetSessionID(), hit);
    }

    /// <summary>
    /// Takes a hit: a blocking humanoid may block it, backstab on an unaware target multiplies it, status
    /// effects, resistances and armour reduce it, then it is applied, staggers and pushes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_dead || hit == null) return;
        Character attacker = hit.GetAttacker();
        if (this is Humanoid humanoid && hit.m_blockable && humanoid.IsBlocking())
        {
            if (humanoid.BlockAttack(hit, attacker)) return;
        }
        if (hit.m_backstabBonus > 1f && m_baseAI != null && !m_baseAI.IsAlerted())
            hit.m_damage.Modify(hit.m_backstabBonus);

        var modifiers = new List<HitData.DamageModPair>(GetDamageModifiers());
        m_seman.ModifyDamageMods(ref modifiers);
        hit.m_damage.ApplyModifiers(modifiers);
        float armor = GetBodyArmor();
        if (armor > 0f)
        {
            float damage = hit.m_damage.m_damage;
            hit.m_damage.Modify(100f / (100f + armor));
            hit.m_damage.m_damage = damage;
        }
        m_lastHit = hit;
        if (m_baseAI != null) m_baseAI.SetAlerted(true);
        if (m_baseAI is MonsterAI monster && attacker != null) monster.SetTarget(attacker);
        ApplyDamage(hit, true, true, HitData.DamageModifier.Normal);
        if (m_dead) return;

        m_staggerDamage += hit.GetTotalDamage() * hit.m_staggerMultiplier;
        if (m_staggerDamage > m_maxHealth * 0.4f) Stagger(hit.m_dir);
        if (hit.m_pushForce > 0f) ApplyPushback(hit.m_dir, hit.m_pushForce);
    }

    /// <summary>The resistances of the character (a player adds those of what it wears).</summary>
    public virtual List<HitData.DamageModPair> GetDamageModifiers() => m_damageModifiers;

    /// <summary>Armour against physical and elemental hits (0 for most creatures).</summary>
    public virtual float GetBodyArmor() => 0f;

    /// <summary>Lowers health by the hit's damage, shows the number, and kills at 0.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (m_dead) return;
        float total = hit.GetTotalDamage();
        if (total <= 0f) return;
        m_currentHealth -= total;
        if (showDamageText && DamageText.instance != null)
        {
            DamageText.TextType type = mod == HitData.DamageModifier.Weak || mod == HitData.DamageModifier.VeryWeak
                ? DamageText.TextType.Weak
                : mod == HitData.DamageModifier.Resistant || mod == HitData.DamageModifier.VeryResistant
                    ? DamageText.TextType.Resistant
                    : DamageText.TextType.Normal;
            DamageText.instance.ShowText(type, hit.m_point, total, IsPlayer());
        }
        if (triggerEffects) m_hitEffects.Create(hit.m_point, Quaternion.identity, transform);
        if (m_currentHealth <= 0f) OnDeath();
    }

    /// <summary>Pushes the character away; heavier bodies move less.</summary>
    public void ApplyPushback(Vector3 dir, float pushForce)
    {
        dir.y = 0f;
        if (dir.sqrMagnitude < 0.0001f || pushForce <= 0f) return;
        m_pushForce += dir.normalized * (pushForce / GetMass());
    }

    /// <summary>The body's mass (50 without a body).</summary>
    public float GetMass() => m_body != null ? m_body.mass : 50f;

    /// <summary>What the character's gear does to its speed (1: nothing).</summary>
    public virtual float GetSpeedFactor() => 1f;

    /// <summary>Death: health 0, the death effects, the death callbacks (drops), then what the kind does on death.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        if (m_dead) return;
        m_dead = true;
        m_currentHealth = 0f;
        m_deathEffects.Create(transform.position, transform.rotation, null);
        m_onDeath?.Invoke();
        OnDied();
    }

    /// <summary>What a kind of character does after dying (a creature is removed from the world).</summary>
    public virtual void OnDied()
    {
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

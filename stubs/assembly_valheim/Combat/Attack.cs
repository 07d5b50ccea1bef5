// Stand-in for the game's attack (Attack): costs, timing, melee hits on enemies in front, projectile bursts, thrown weapons.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public partial class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
        TriggerProjectile
    }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "";
    public int m_attackChainLevels = 1;

    // Costs.
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public bool m_attackHealthLowBlockUse = true;
    public float m_attackAdrenaline;

    // Melee.
    public float m_attackRange = 1.5f;
    public float m_attackAngle = 90f;
    public float m_attackHeight = 0.6f;
    public float m_damageMultiplier = 1f;
    public float m_damageMultiplierPerMissingHP;
    public float m_damageMultiplierByTotalHealthMissing;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;

    // Bows and reloading weapons.
    public float m_drawDurationMin;
    public float m_drawStaminaDrain;
    public bool m_requiresReload;
    public float m_reloadTime = 2f;
    public float m_reloadEitrDrain;

    // Projectiles.
    public GameObject m_attackProjectile;
    public int m_projectiles = 1;
    public int m_projectileBursts = 1;
    public float m_burstInterval;
    public bool m_perBurstResourceUsage;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;

    /// <summary>Whether the attack spends the weapon itself (a thrown spear).</summary>
    public bool m_consumeItem;

    // Timing of a swing: when the hit lands, when the attack is over.
    public float m_triggerDelay = 0.3f;
    public float m_duration = 0.6f;

    [NonSerialized] public Humanoid m_character;
    [NonSerialized] public ItemDrop.ItemData m_weapon;
    [NonSerialized] public int m_currentAttackChainLevel;
    [NonSerialized] public int m_nextAttackChainLevel;
    [NonSerialized] public float m_time;
    [NonSerialized] public bool m_triggered;
    [NonSerialized] public bool m_stopped;
    [NonSerialized] public int m_burstsLeft;
    [NonSerialized] public float m_nextBurstTime;

    public Attack Clone() => (Attack)MemberwiseClone();

    /// <summary>Begins the attack for a character and weapon; false when its stamina, eitr or health cost cannot be paid.</summary>
    public bool Start(Humanoid character, ItemDrop.ItemData weapon, Attack previousAttack)
    {
        m_character = character;
        m_weapon = weapon;
        if (previousAttack != null && previousAttack.m_attackAnimation == m_attackAnimation && m_attackChainLevels > 1)
            m_currentAttackChainLevel = previousAttack.m_nextAttackChainLevel;
        m_nextAttackChainLevel = m_attackChainLevels > 1 ? (m_currentAttackChainLevel + 1) % m_attackChainLevels : 0;

        if (character is Player player)
        {
            float stamina = GetAttackStamina();
            if (stamina > 0f && !player.HaveStamina(stamina))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_staminarequired");
                return false;
            }
            float eitr = GetAttackEitr();
            if (eitr > 0f && !player.HaveEitr(eitr))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_eitrrequired");
                return false;
            }
            float health = GetAttackHealth();
            if (health > 0f && player.GetHealth() <= health)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_healthrequired");
                return false;
            }
            player.UseStamina(stamina);
            player.UseEitr(eitr);
            if (health > 0f) player.SetHealth(player.GetHealth() - health);
        }
        m_time = 0f;
        m_triggered = false;
        m_stopped = false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackStamina()
    {
        float stamina = m_attackStamina;
        // The cost is not lowered by the wielder's weapon skill here, as it is in the game's
        // Attack.
        if (m_character is Player player) stamina *= 1f + player.m_equipmentModifierValues[3];
        return Mathf.Max(0f, stamina);
    }

    public float GetAttackEitr() => m_attackEitr;

    public float GetAttackHealth()
    {
        float health = m_attackHealth;
        if (m_attackHealthPercentage > 0f && m_character != null) health += m_character.GetMaxHealth() * m_attackHealthPercentage / 100f;
        return health;
    }

    /// <summary>Advances the attack: the hit lands after m_triggerDelay, bursts follow at their interval.</summary>
    public void Update(float dt)
    {
        if (m_stopped) return;
        m_time += dt;
        // In the game the hit is set off by an animation event, while here it comes only from
        // elapsed time reaching m_triggerDelay, fed by CharacterAnimEvent's fixed update.
        if (!m_triggered && m_time >= m_triggerDelay)
        {
            m_triggered = true;
            OnAttackTrigger();
        }
        if (m_triggered && m_burstsLeft > 0 && m_time >= m_nextBurstTime) FireProjectileBurst();
    }

    public bool IsDone() => m_stopped || m_triggered && m_burstsLeft <= 0 && m_time >= m_duration;

    public void Stop() => m_stopped = true;

    /// <summary>The moment the attack lands: a melee hit, or the first burst of projectiles.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        if (m_character == null || m_character.IsDead()) return;
        switch (m_attackType)
        {
            case AttackType.Horizontal:
            case AttackType.Vertical:
            case AttackType.Area:
                DoMeleeAttack();
                break;
            case AttackType.Projectile:
            case AttackType.TriggerProjectile:
                m_burstsLeft = Mathf.Max(1, m_projectileBursts);
                FireProjectileBurst();
                break;
        }
    }

    /// <summary>Where a melee swing comes from and where it goes: the character and the way it faces.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetMeleeAttackDir(out Transform originJoint, out Vector3 attackDir)
    {
        // The game's Attack swings from the weapon's attack joint and tilts the direction toward
        // the character's aim, but this stub uses the character's root transform and plain facing.
        originJoint = m_character.transform;
        attackDir = m_character.transform.forward;
    }

    /// <summary>Hits every enemy and every piece within the attack's range and angle (all around for an area attack).</summary>
    public void DoMeleeAttack()
    {
        GetMeleeAttackDir(out Transform origin, out Vector3 dir);
        Vector3 center = origin.position + Vector3.up * m_attackHeight;
        dir.y = 0f;
        bool hitAny = false;
        // Targets are found by scanning every character and piece by distance and angle alone,
        // with no colliders or line of sight, unlike the game's sphere casts against physics
        // layers.
        foreach (Character target in Character.GetAllCharacters().ToArray())
        {
            if (target == null || target == m_character || target.IsDead() || !BaseAI.IsEnemy(m_character, target)) continue;
            Vector3 to = target.GetCenterPoint() - center;
            if (!InReach(to, dir)) continue;
            target.Damage(MakeHit(target.GetCenterPoint(), to.normalized));
            m_weapon?.m_shared.m_hitEffect.Create(target.GetCenterPoint(), Quaternion.identity);
            hitAny = true;
        }
        foreach (Piece piece in Piece.s_allPieces.ToArray())
        {
            WearNTear wnt = piece != null ? piece.GetComponent<WearNTear>() : null;
            if (wnt == null) continue;
            Vector3 to = piece.transform.position - center;
            if (!InReach(to, dir)) continue;
            wnt.Damage(MakeHit(piece.transform.position, to.normalized));
            hitAny = true;
        }
        if (hitAny) OnHitSomething();
    }

    /// <summary>Whether something that far from the swing's centre is within its range and angle.</summary>
    private bool InReach(Vector3 to, Vector3 dir)
    {
        if (to.magnitude > m_attackRange + 0.5f) return false;
        Vector3 flat = new Vector3(to.x, 0f, to.z);
        return m_attackType == AttackType.Area || flat.sqrMagnitude <= 0.0001f || dir.sqrMagnitude <= 0.0001f
               || Vector3.Angle(dir, flat) <= m_attackAngle / 2f;
    }

    /// <summary>The hit this attack makes: the weapon's damage, push, backstab and skill, changed by status effects.</summary>
    public HitData MakeHit(Vector3 point, Vector3 dir)
    {
        var hit = new HitData
        {
            m_point = point,
            m_dir = dir,
            m_dodgeable = true,
            m_blockable = true,
            m_staggerMultiplier = m_staggerMultiplier
        };
        if (m_weapon != null)
        {
            hit.m_damage = m_weapon.GetDamage();
            hit.m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier;
            hit.m_backstabBonus = m_weapon.m_shared.m_backstabBonus;
            hit.m_skill = m_weapon.m_shared.m_skillType;
        }
        hit.m_damage.Modify(m_damageMultiplier * DamageFromMissingHealth());
        hit.SetAttacker(m_character);
        m_character.GetSEMan().ModifyAttack(hit.m_skill, ref hit);
        return hit;
    }

    public float DamageFromMissingHealth()
    {
        if (m_character == null) return 1f;
        float missing = m_character.GetMaxHealth() - m_character.GetHealth();
        return 1f + missing * m_damageMultiplierPerMissingHP + (1f - m_character.GetHealthPercentage()) * m_damageMultiplierByTotalHealthMissing;
    }

    /// <summary>Skill and wear after a hit.</summary>
    public void OnHitSomething()
    {
        if (m_weapon == null) return;
        if (m_character is Player player) player.RaiseSkill(m_weapon.m_shared.m_skillType);
        if (m_weapon.m_shared.m_useDurability) m_weapon.m_durability = Mathf.Max(0f, m_weapon.m_durability - m_weapon.m_shared.m_useDurabilityDrain);
    }

    /// <summary>One burst: m_projectiles projectiles along the look direction, faster and truer the more a bow is drawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FireProjectileBurst()
    {
        m_burstsLeft--;
        m_nextBurstTime = m_time + m_burstInterval;
        float draw = m_drawDurationMin > 0f ? m_character.GetAttackDrawPercentage() : 1f;
        float speed = Mathf.Lerp(m_projectileVelMin, m_projectileVel, draw);
        float spread = Mathf.Lerp(m_projectileAccuracyMin, m_projectileAccuracy, draw);
        // Projectiles start at a fixed offset from the eye point here, not at the weapon's attack
        // joint as in the game.
        Vector3 origin = m_character.GetEyePoint() + m_character.transform.forward * 0.5f;
        Vector3 look = m_character.GetLookDir().sqrMagnitude > 0.0001f ? m_character.GetLookDir() : m_character.transform.forward;
        for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
        {
            Quaternion aim = Quaternion.Euler(UnityEngine.Random.Range(-spread, spread) * 0.5f, UnityEngine.Random.Range(-spread, spread) * 0.5f, 0f);
            Vector3 dir = (Quaternion.LookRotation(look) * aim) * Vector3.forward;
            GameObject go;
            if (m_attackProjectile != null)
            {
                bool saved = ZNetView.m_forceDisableInit;
                ZNetView.m_forceDisableInit = false;
                try { go = UnityEngine.Object.Instantiate(m_attackProjectile, origin, Quaternion.LookRotation(dir)); }
                finally { ZNetView.m_forceDisableInit = saved; }
            }
            else
            {
                go = new GameObject("projectile");
                go.transform.position = origin;
            }
            Projectile projectile = go.GetComponent<Projectile>() ?? go.AddComponent<Projectile>();
            HitData hit = MakeHit(origin, dir);
            hit.m_ranged = true;
            // A thrown weapon lands where its projectile hits.
            projectile.m_spawnItem = m_consumeItem && m_weapon != null ? m_weapon.Clone() : null;
            projectile.Setup(m_character, dir * speed, -1f, hit, m_weapon, null);
            if (m_consumeItem) ConsumeItem();
        }
        if (m_character is Player player) player.RaiseSkill(m_weapon != null ? m_weapon.m_shared.m_skillType : Skills.SkillType.None);
    }

    /// <summary>A thrown weapon leaves the thrower: one is taken off the stack (and unequipped when none is left).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeItem()
    {
        if (m_weapon == null || m_character == null) return;
        Inventory inventory = m_character.GetInventory();
        if (!inventory.ContainsItem(m_weapon)) return;
        if (m_weapon.m_stack <= 1) m_character.UnequipItem(m_weapon, false);
        inventory.RemoveItem(m_weapon, 1);
    }
}

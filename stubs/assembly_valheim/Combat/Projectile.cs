// Stand-in for the game's projectile (Projectile): flies, hits the first character it nears or the ground, leaves its item.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Projectile : MonoBehaviour
{
    public float m_ttl = 4f;
    public float m_gravity;
    public float m_rayRadius = 0.1f;
    public EffectList m_hitEffects = new EffectList();

    [NonSerialized] public Character m_owner;
    [NonSerialized] public Vector3 m_vel;
    [NonSerialized] public HitData.DamageTypes m_damage;
    [NonSerialized] public HitData m_hitData;
    [NonSerialized] public ItemDrop.ItemData m_weapon;
    [NonSerialized] public ItemDrop.ItemData m_ammo;
    [NonSerialized] public ItemDrop.ItemData m_spawnItem;
    [NonSerialized] public bool m_didHit;
    [NonSerialized] public float m_age;

    /// <summary>Launches the projectile from its owner with a velocity and the hit it will deal.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitData = hitData;
        m_damage = hitData != null ? hitData.m_damage : default;
        m_weapon = item;
        m_ammo = ammo;
        if (velocity.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(velocity);
    }

    /// <summary>
    /// This stub finds hits by checking the distance to each character's center and the terrain
    /// height only; the game's projectile sphere-casts along its path against colliders.
    /// </summary>
    public void FixedUpdate()
    {
        if (m_didHit) return;
        float dt = Time.deltaTime;
        m_age += dt;
        if (m_age > m_ttl)
        {
            Remove();
            return;
        }
        m_vel += Vector3.down * m_gravity * dt;
        Vector3 pos = transform.position + m_vel * dt;
        transform.position = pos;

        foreach (Character c in Character.GetAllCharacters().ToArray())
        {
            if (c == null || c == m_owner || c.IsDead()) continue;
            if (Vector3.Distance(c.GetCenterPoint(), pos) < 1f + m_rayRadius)
            {
                OnHit(c.GetComponentInChildren<Collider>(), pos, false, -m_vel.normalized);
                return;
            }
        }
        float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(pos) : 0f;
        if (pos.y <= ground) OnHit(null, new Vector3(pos.x, ground, pos.z), false, Vector3.up);
    }

    /// <summary>
    /// Hits something: a character (the collider's, else the one at the point) takes the projectile's damage;
    /// then the item it carries lands and the projectile is gone.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (m_didHit) return;
        m_didHit = true;
        Character target = collider != null ? collider.GetComponentInParent<Character>() : CharacterAt(hitPoint);
        if (target != null && target != m_owner && !target.IsDead())
        {
            HitData hit = m_hitData != null ? m_hitData.Clone() : new HitData();
            hit.m_damage = m_damage;
            hit.m_point = hitPoint;
            hit.m_dir = m_vel.sqrMagnitude > 0.0001f ? m_vel.normalized : -normal;
            hit.m_ranged = true;
            if (m_owner != null) hit.SetAttacker(m_owner);
            target.Damage(hit);
        }
        m_hitEffects.Create(hitPoint, Quaternion.LookRotation(normal.sqrMagnitude > 0.0001f ? normal : Vector3.up));
        if (m_spawnItem != null) ItemDrop.DropItem(m_spawnItem, 0, hitPoint + normal * 0.3f, transform.rotation);
        Remove();
    }

    public Character CharacterAt(Vector3 point)
    {
        Character best = null;
        float bestDistance = 1.5f;
        foreach (Character c in Character.GetAllCharacters())
        {
            if (c == null || c == m_owner) continue;
            float d = Vector3.Distance(c.GetCenterPoint(), point);
            if (d < bestDistance)
            {
                best = c;
                bestDistance = d;
            }
        }
        return best;
    }

    public void Remove()
    {
        if (ZNetScene.instance != null && GetComponent<ZNetView>() != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

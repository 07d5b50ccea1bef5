// Stand-in for the game's character with hands and gear (Humanoid): inventory, equipment slots, use, drop, pickup, attack, block.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Humanoid : Character
{
    /// <summary>Items a creature starts with (equipped when possible).</summary>
    public GameObject[] m_defaultItems = new GameObject[0];

    /// <summary>The weapon used with empty hands.</summary>
    public ItemDrop m_unarmedWeapon;

    public float m_blockStaminaDrain = 10f;
    public float m_perfectBlockStaminaDrain;

    /// <summary>Seconds after raising the shield during which a block is a parry.</summary>
    public float m_perfectBlockInterval = 0.25f;

    public EffectList m_pickupEffects = new EffectList();
    public EffectList m_dropEffects = new EffectList();

    [NonSerialized] public Inventory m_inventory;
    [NonSerialized] public VisEquipment m_visEquipment;
    [NonSerialized] public CharacterAnimEvent m_animEvent;
    [NonSerialized] public ItemDrop.ItemData m_rightItem;
    [NonSerialized] public ItemDrop.ItemData m_leftItem;
    [NonSerialized] public ItemDrop.ItemData m_chestItem;
    [NonSerialized] public ItemDrop.ItemData m_legItem;
    [NonSerialized] public ItemDrop.ItemData m_helmetItem;
    [NonSerialized] public ItemDrop.ItemData m_shoulderItem;
    [NonSerialized] public ItemDrop.ItemData m_utilityItem;
    [NonSerialized] public ItemDrop.ItemData m_trinketItem;
    [NonSerialized] public ItemDrop.ItemData m_ammoItem;
    [NonSerialized] public ItemDrop.ItemData m_hiddenRightItem;
    [NonSerialized] public ItemDrop.ItemData m_hiddenLeftItem;
    [NonSerialized] public Attack m_currentAttack;
    [NonSerialized] public bool m_currentAttackIsSecondary;
    [NonSerialized] public Attack m_previousAttack;
    [NonSerialized] public bool m_blocking;
    [NonSerialized] public float m_blockTimer;
    [NonSerialized] public bool m_attackHold;
    [NonSerialized] public float m_attackDrawTime;
    [NonSerialized] public HashSet<StatusEffect> m_equipmentStatusEffects = new HashSet<StatusEffect>();

    public override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>();
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_inventory.m_onChanged += OnInventoryChanged;
    }

    public void Start()
    {
        if (!IsPlayer()) GiveDefaultItems();
    }

    /// <summary>A creature's starting gear: each default item into the inventory, equipped when it can be.</summary>
    public void GiveDefaultItems()
    {
        foreach (GameObject prefab in m_defaultItems)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) continue;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_durability = item.GetMaxDurability();
            if (m_inventory.AddItem(item) && item.IsEquipable()) EquipItem(item, false);
        }
    }

    /// <summary>Gear that left the inventory is unequipped.</summary>
    public virtual void OnInventoryChanged()
    {
        foreach (ItemDrop.ItemData item in GetEquipment())
            if (!m_inventory.ContainsItem(item)) UnequipItem(item, false);
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>What is worn or held in the game's own slots.</summary>
    public List<ItemDrop.ItemData> GetEquipment()
    {
        var list = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem })
            if (item != null && !list.Contains(item)) list.Add(item);
        return list;
    }

    // ---- weapons ----

    /// <summary>The weapon in hand: the right hand's, else a bow or torch in the left, else the fists.</summary>
    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return m_leftItem;
        if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool) return m_rightItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    /// <summary>What blocks: the shield, else the weapon.</summary>
    public ItemDrop.ItemData GetCurrentBlocker()
    {
        if (m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield) return m_leftItem;
        return GetCurrentWeapon();
    }

    public override bool InAttack() => m_currentAttack != null;

    /// <summary>
    /// Starts an attack with the current weapon (the secondary one when asked). Fails during another attack,
    /// while staggered, or when the attack cannot be paid for.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (IsDead() || InAttack() || IsStaggering()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        Attack template = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (template == null || string.IsNullOrEmpty(template.m_attackAnimation)) return false;
        Attack attack = template.Clone();
        if (!attack.Start(this, weapon, m_previousAttack)) return false;
        m_currentAttack = attack;
        m_currentAttackIsSecondary = secondaryAttack;
        return true;
    }

    /// <summary>How far a bow is drawn (0..1).</summary>
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack attack = weapon?.m_shared.m_attack;
        if (attack == null || attack.m_drawDurationMin <= 0f || !m_attackHold) return 0f;
        return Mathf.Clamp01(m_attackDrawTime / attack.m_drawDurationMin);
    }

    public override void UpdateCharacter(float dt)
    {
        if (m_blocking) m_blockTimer += dt;
        if (m_attackHold) m_attackDrawTime += dt;
        if (m_currentAttack == null) return;
        if (m_animEvent == null) m_currentAttack.Update(dt);
        if (m_currentAttack != null && m_currentAttack.IsDone())
        {
            m_previousAttack = m_currentAttack;
            m_currentAttack = null;
        }
    }

    public override void OnStagger()
    {
        m_currentAttack?.Stop();
        m_currentAttack = null;
    }

    // ---- blocking ----

    public void SetBlocking(bool blocking)
    {
        if (blocking && !m_blocking) m_blockTimer = 0f;
        m_blocking = blocking;
    }

    public bool IsBlocking() => m_blocking && !InAttack() && GetCurrentBlocker() != null;

    /// <summary>
    /// Blocks a hit with the shield or weapon: its block power (raised by the blocking skill, and by the timed
    /// bonus right after raising it) is taken off the damage; costs stamina. True when the hit was blocked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker)
    {
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null) return false;
        bool parry = m_blockTimer <= m_perfectBlockInterval && blocker.m_shared.m_timedBlockBonus > 1f;
        float power = blocker.GetBlockPower(GetSkillFactor(Skills.SkillType.Blocking));
        if (parry) power *= blocker.m_shared.m_timedBlockBonus;
        float stamina = parry && m_perfectBlockStaminaDrain > 0f ? m_perfectBlockStaminaDrain : m_blockStaminaDrain;
        if (this is Player player)
        {
            if (!player.HaveStamina(stamina)) return false;
            player.UseStamina(stamina);
            player.RaiseSkill(Skills.SkillType.Blocking, parry ? 2f : 1f);
        }
        float total = hit.GetTotalDamage();
        if (total > 0f) hit.m_damage.Modify(Mathf.Max(0f, total - power) / total);
        hit.m_pushForce *= parry ? 0f : 0.5f;
        if (parry && attacker != null) attacker.Stagger(-hit.m_dir);
        return true;
    }

    // ---- equipment ----

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        return item != null && (item == m_rightItem || item == m_leftItem || item == m_chestItem || item == m_legItem
            || item == m_helmetItem || item == m_shoulderItem || item == m_utilityItem || item == m_trinketItem || item == m_ammoItem);
    }

    /// <summary>
    /// Puts an item from the inventory into its slot, taking out what was there (and the other hand for
    /// two-handed items). False for items it does not have, broken items and things that are not gear.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable()) return false;
        if (m_inventory != null && !m_inventory.ContainsItem(item)) return false;
        if (IsItemEquiped(item)) return true;
        if (item.m_shared.m_useDurability && item.m_durability <= 0f) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
                if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon) UnequipItem(m_rightItem, false);
                if (m_leftItem != null && IsTwoHandedLeft(m_leftItem)) UnequipItem(m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Torch:
                if (m_rightItem != null && m_leftItem == null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon)
                {
                    m_leftItem = item;
                }
                else
                {
                    UnequipItem(m_rightItem, false);
                    if (m_leftItem != null && IsTwoHandedLeft(m_leftItem)) UnequipItem(m_leftItem, false);
                    m_rightItem = item;
                }
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon) UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_leftItem, false);
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest:
                UnequipItem(m_chestItem, false);
                m_chestItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Legs:
                UnequipItem(m_legItem, false);
                m_legItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Helmet:
                UnequipItem(m_helmetItem, false);
                m_helmetItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shoulder:
                UnequipItem(m_shoulderItem, false);
                m_shoulderItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Utility:
                UnequipItem(m_utilityItem, false);
                m_utilityItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Trinket:
                UnequipItem(m_trinketItem, false);
                m_trinketItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Ammo:
                UnequipItem(m_ammoItem, false);
                m_ammoItem = item;
                break;
            default:
                return false;
        }
        item.m_equipped = true;
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
        return true;
    }

    public static bool IsTwoHandedLeft(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.ItemType t = item.m_shared.m_itemType;
        return t == ItemDrop.ItemData.ItemType.Bow || t == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
    }

    /// <summary>Takes an item out of its slot (it stays in the inventory).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        if (m_hiddenRightItem == item) m_hiddenRightItem = null;
        if (m_hiddenLeftItem == item) m_hiddenLeftItem = null;
        item.m_equipped = false;
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
    }

    public void UnequipAllItems()
    {
        foreach (ItemDrop.ItemData item in GetEquipment()) UnequipItem(item, false);
    }

    /// <summary>The worn item's look and the equipment effects follow what is worn.</summary>
    public virtual void SetupEquipment()
    {
        if (m_visEquipment != null) SetupVisEquipment(m_visEquipment, false);
        UpdateEquipmentStatusEffects();
    }

    /// <summary>Tells the look which item prefab each slot shows (by prefab name hash).</summary>
    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        if (visEq == null) return;
        visEq.SetRightItem(Hash(m_rightItem));
        visEq.SetLeftItem(Hash(m_leftItem));
        visEq.SetRightBackItem(Hash(m_hiddenRightItem));
        visEq.SetLeftBackItem(Hash(m_hiddenLeftItem));
        visEq.SetChestItem(Hash(m_chestItem));
        visEq.SetLegItem(Hash(m_legItem));
        visEq.SetHelmetItem(Hash(m_helmetItem));
        visEq.SetShoulderItem(Hash(m_shoulderItem), m_shoulderItem != null ? m_shoulderItem.m_variant : 0, 0);
        visEq.SetUtilityItem(Hash(m_utilityItem));
        visEq.SetTrinketItem(Hash(m_trinketItem));
    }

    public static int Hash(ItemDrop.ItemData item)
    {
        return item != null && item.m_dropPrefab != null ? item.m_dropPrefab.name.GetStableHashCode() : 0;
    }

    public void TriggerEquipEffect(ItemDrop.ItemData item)
    {
        item?.m_shared.m_equipEffect?.Create(transform.position, Quaternion.identity, transform);
    }

    /// <summary>Whether enough pieces of the item's set are worn for the set effect.</summary>
    public bool HaveSetEffect(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared.m_setStatusEffect == null || string.IsNullOrEmpty(item.m_shared.m_setName) || item.m_shared.m_setSize <= 1)
            return false;
        int worn = 0;
        foreach (ItemDrop.ItemData e in GetEquipment())
            if (e.m_shared.m_setName == item.m_shared.m_setName) worn++;
        return worn >= item.m_shared.m_setSize;
    }

    /// <summary>The status effects of worn gear and complete sets are on; the others off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEquipmentStatusEffects()
    {
        var wanted = new HashSet<StatusEffect>();
        foreach (ItemDrop.ItemData item in GetEquipment())
        {
            if (item.m_shared.m_equipStatusEffect) wanted.Add(item.m_shared.m_equipStatusEffect);
            if (HaveSetEffect(item)) wanted.Add(item.m_shared.m_setStatusEffect);
        }
        foreach (StatusEffect effect in m_equipmentStatusEffects)
            if (!wanted.Contains(effect)) m_seman.RemoveStatusEffect(effect.NameHash(), false);
        foreach (StatusEffect effect in wanted)
            if (!m_equipmentStatusEffects.Contains(effect)) m_seman.AddStatusEffect(effect, false, 0, 0f);
        m_equipmentStatusEffects.Clear();
        m_equipmentStatusEffects.UnionWith(wanted);
    }

    // ---- using, dropping, picking up ----

    /// <summary>Uses an item: food is eaten (players), a potion's effect is taken, gear is put on or taken off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        ItemDrop.ItemData.SharedData shared = item.m_shared;
        if (shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
            {
                if (this is Player player && player.EatFood(item)) inventory.RemoveOneItem(item);
                return;
            }
            if (shared.m_consumeStatusEffect != null)
            {
                m_seman.AddStatusEffect(shared.m_consumeStatusEffect, true);
                inventory.RemoveOneItem(item);
            }
            return;
        }
        if (!item.IsEquipable()) return;
        if (inventory != m_inventory)
        {
            // Gear from another inventory (a chest) comes into our own first.
            if (!m_inventory.CanAddItem(item)) return;
            inventory.RemoveItem(item);
            m_inventory.AddItem(item);
        }
        if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
    }

    /// <summary>Drops <paramref name="amount"/> of an item in front of the character (all of it when 0 or more than the stack).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return false;
        if (amount <= 0 || amount > item.m_stack) amount = item.m_stack;
        if (IsItemEquiped(item) && amount >= item.m_stack) UnequipItem(item);
        Vector3 place = transform.position + transform.forward * 0.5f + Vector3.up;
        ItemDrop drop = ItemDrop.DropItem(item, amount, place, transform.rotation);
        if (drop == null) return false;
        // What the player drops is not picked up again by walking over it.
        drop.m_autoPickup = false;
        inventory.RemoveItem(item, amount);
        m_dropEffects.Create(place, Quaternion.identity, null);
        return true;
    }

    /// <summary>Items whose cell is outside the inventory grid fall to the ground.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropInvalidItems()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToArray())
        {
            Vector2i pos = item.m_gridPos;
            if (pos.x < 0 || pos.y < 0 || pos.x >= m_inventory.GetWidth() || pos.y >= m_inventory.GetHeight())
                DropItem(m_inventory, item, item.m_stack);
        }
    }

    /// <summary>
    /// Picks up an item lying in the world into the inventory (and equips it when asked and the slot is free).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        if (go == null || IsDead()) return false;
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null || (drop.m_nview != null && !drop.m_nview.IsValid())) return false;
        ItemDrop.ItemData item = drop.m_itemData;
        if (!m_inventory.CanAddItem(item)) return false;
        ItemDrop.ItemData taken = item.Clone();
        if (taken.m_dropPrefab == null) taken.m_dropPrefab = item.m_dropPrefab;
        int amount = taken.m_stack; // AddItem may move all of it onto stacks already held
        if (!m_inventory.AddItem(taken)) return false;
        if (autoequip && taken.IsEquipable() && m_inventory.ContainsItem(taken) && !HasItemOfTypeEquipped(taken))
            EquipItem(taken);
        m_pickupEffects.Create(transform.position, Quaternion.identity, null);
        if (this is Player player)
            player.Message(MessageHud.MessageType.TopLeft, "$msg_added " + taken.m_shared.m_name, amount, taken.GetIcon());
        if (drop.m_nview != null) drop.m_nview.Destroy();
        else Destroy(go);
        return true;
    }

    public bool HasItemOfTypeEquipped(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData e in GetEquipment())
            if (e.m_shared.m_itemType == item.m_shared.m_itemType) return true;
        return false;
    }
}

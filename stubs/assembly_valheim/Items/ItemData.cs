// Stand-in for the game's item data (ItemDrop.ItemData, SharedData): one stack of an item and the figures computed from it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class ItemDrop
{
    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Bow,
            Shield,
            Helmet,
            Chest,
            Ammo,
            Legs,
            Hands,
            Trophy,
            TwoHandedWeapon,
            Torch,
            Misc,
            Shoulder,
            Utility,
            Tool,
            Fish,
            TwoHandedWeaponLeft,
            AmmoNonEquipable,
            Trinket
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos = new Vector2i(0, 0);
        public long m_crafterID;
        public string m_crafterName = "";
        public SharedData m_shared = new SharedData();

        /// <summary>Free text the mods keep on an item (a new dictionary for every clone).</summary>
        [NonSerialized]
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        /// <summary>The prefab the item drops as.</summary>
        [NonSerialized]
        public GameObject m_dropPrefab;

        /// <summary>A copy of this stack with its own custom data; the shared data stays shared.</summary>
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = m_customData != null ? new Dictionary<string, string>(m_customData) : new Dictionary<string, string>();
            return copy;
        }

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon:
                case ItemType.Bow:
                case ItemType.Shield:
                case ItemType.Helmet:
                case ItemType.Chest:
                case ItemType.Ammo:
                case ItemType.Legs:
                case ItemType.Hands:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Torch:
                case ItemType.Shoulder:
                case ItemType.Utility:
                case ItemType.Tool:
                case ItemType.Trinket:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.Bow || t == ItemType.TwoHandedWeapon
                || t == ItemType.TwoHandedWeaponLeft || t == ItemType.Torch;
        }

        /// <summary>Same kind of item in the same quality and variant (stacks of it can join).</summary>
        public bool IsSameType(ItemData other)
        {
            return other != null && other.m_shared.m_name == m_shared.m_name && other.m_quality == m_quality
                && other.m_variant == m_variant && other.m_worldLevel == m_worldLevel;
        }

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        /// <summary>Weight of <paramref name="stack"/> items (the whole stack when -1).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWeight(int stack = -1)
        {
            return m_shared.m_weight * (stack < 0 ? m_stack : stack);
        }

        public float GetNonStackedWeight() => m_shared.m_weight;

        public int GetValue() => m_shared.m_value * m_stack;

        public float GetMaxDurability() => GetMaxDurability(m_quality);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetMaxDurability(int quality)
        {
            return m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        }

        public float GetDurabilityPercentage()
        {
            float max = GetMaxDurability();
            return max <= 0f ? 1f : Mathf.Clamp01(m_durability / max);
        }

        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);

        /// <summary>The weapon's damage at a quality: base damage plus the per-level damage for each level above 1.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            // worldLevel is ignored in this stub, so damage grows only with quality; the game's
            // version also raises the damage for a world level above 0.
            HitData.DamageTypes damage = m_shared.m_damages;
            if (quality > 1) damage.Add(m_shared.m_damagesPerLevel, quality - 1);
            return damage;
        }

        public float GetArmor() => GetArmor(m_quality, m_worldLevel);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetArmor(int quality, float worldLevel)
        {
            // worldLevel is ignored here as well, so armour grows only with quality; in the game a
            // higher world level also adds to the armour.
            return m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        }

        public float GetBaseBlockPower() => GetBaseBlockPower(m_quality);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBaseBlockPower(int quality)
        {
            return m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;
        }

        public float GetBlockPower(float skillFactor) => GetBlockPower(m_quality, skillFactor);

        /// <summary>Base block power, raised by up to half again by the blocking skill (0..1).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBlockPower(int quality, float skillFactor)
        {
            float power = GetBaseBlockPower(quality);
            return power + power * skillFactor * 0.5f;
        }

        /// <summary>The block power shown in the tooltip: at the local player's blocking skill (worked out apart from GetBlockPower).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBlockPowerTooltip(int quality)
        {
            Player player = Player.m_localPlayer;
            float skill = player != null ? player.GetSkillFactor(Skills.SkillType.Blocking) : 0f;
            float power = GetBaseBlockPower(quality);
            return power + power * skill * 0.5f;
        }

        public float GetDeflectionForce(int quality)
        {
            return m_shared.m_deflectionForce + Mathf.Max(0, quality - 1) * m_shared.m_deflectionForcePerLevel;
        }

        /// <summary>Seconds a reloading weapon needs to load (0 for weapons that do not reload).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWeaponLoadingTime()
        {
            Attack attack = m_shared.m_attack;
            return attack != null && attack.m_requiresReload ? attack.m_reloadTime : 0f;
        }

        public string GetStatusEffectTooltip(int quality, float skillLevel)
        {
            return m_shared.m_attackStatusEffect != null ? m_shared.m_attackStatusEffect.GetTooltipString() : "";
        }

        public string GetSetStatusEffectTooltip(int quality, float skillLevel)
        {
            return m_shared.m_setStatusEffect != null ? m_shared.m_setStatusEffect.GetTooltipString() : "";
        }

        /// <summary>The attack chain of the weapon (empty when its attack does not chain).</summary>
        public string GetChainTooltip(int quality, float skillLevel)
        {
            Attack attack = m_shared.m_attack;
            return attack != null && attack.m_attackChainLevels > 1
                ? "$item_chainattacks: <color=orange>" + attack.m_attackChainLevels + "</color>"
                : "";
        }

        /// <summary>What the weapon's projectiles do (empty when it shoots none).</summary>
        public string GetProjectileTooltip(int quality)
        {
            Attack attack = m_shared.m_attack;
            if (attack == null || (attack.m_attackType != Attack.AttackType.Projectile && attack.m_attackType != Attack.AttackType.TriggerProjectile))
                return "";
            var sb = new StringBuilder();
            if (attack.m_projectiles > 1) sb.Append("$item_projectiles: <color=orange>" + attack.m_projectiles + "</color>");
            if (attack.m_projectileBursts > 1)
            {
                if (sb.Length > 0) sb.Append('\n');
                sb.Append("$item_bursts: <color=orange>" + attack.m_projectileBursts + "</color>");
            }
            return sb.ToString();
        }

        /// <summary>Minutes and seconds, as food durations show ("5m 30s").</summary>
        public static string GetDurationString(float time)
        {
            int total = Mathf.CeilToInt(time);
            int minutes = total / 60;
            int seconds = total % 60;
            if (minutes <= 0) return seconds + "s";
            return seconds > 0 ? minutes + "m " + seconds + "s" : minutes + "m";
        }

        public string GetTooltip(int stackOverride = -1)
        {
            return GetTooltip(this, m_quality, false, m_worldLevel, stackOverride, true);
        }

        /// <summary>
        /// The item's tooltip, line by line from its own fields: description, then the figures its kind has
        /// (quality, durability, weight, value, food, damage, armour, block).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool showWeight = true)
        {
            // This stub builds only these few lines, so the result is shorter than the game's
            // tooltip, which also lists other figures of the item, such as its movement modifier
            // and set bonus.
            SharedData s = item.m_shared;
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            var sb = new StringBuilder(256);
            sb.Append(s.m_description);
            sb.Append('\n');
            if (s.m_maxQuality > 1 && !crafting)
                sb.Append("\n$item_quality: <color=orange>" + qualityLevel + "</color>");
            if (s.m_useDurability)
            {
                float max = item.GetMaxDurability(qualityLevel);
                float durability = crafting ? max : item.m_durability;
                sb.Append("\n$item_durability: <color=orange>" + Mathf.RoundToInt(max <= 0f ? 100f : durability / max * 100f)
                    + "%</color> <color=yellow>(" + durability.ToString("0") + "/" + max.ToString("0") + ")</color>");
            }
            if (showWeight)
                sb.Append("\n$item_weight: <color=orange>" + item.GetWeight(stack).ToString("0.0") + "</color>");
            if (s.m_value > 0)
                sb.Append("\n$item_value: <color=orange>" + s.m_value * stack + "</color>");
            if (s.m_food > 0f || s.m_foodStamina > 0f || s.m_foodEitr > 0f)
            {
                if (s.m_food > 0f) sb.Append("\n$item_food_health: <color=orange>" + s.m_food + "</color>");
                if (s.m_foodStamina > 0f) sb.Append("\n$item_food_stamina: <color=orange>" + s.m_foodStamina + "</color>");
                if (s.m_foodEitr > 0f) sb.Append("\n$item_food_eitr: <color=orange>" + s.m_foodEitr + "</color>");
                sb.Append("\n$item_food_duration: <color=orange>" + GetDurationString(s.m_foodBurnTime) + "</color>");
                if (s.m_foodRegen > 0f) sb.Append("\n$item_food_regen: <color=orange>" + s.m_foodRegen + " hp/tick</color>");
            }
            HitData.DamageTypes damage = item.GetDamage(qualityLevel, worldLevel);
            if (damage.GetTotalDamage() > 0f)
                sb.Append("\n" + damage.GetTooltipString(s.m_skillType));
            float armor = item.GetArmor(qualityLevel, worldLevel);
            if (armor > 0f)
                sb.Append("\n$item_armor: <color=orange>" + armor.ToString("0") + "</color>");
            float block = item.GetBaseBlockPower(qualityLevel);
            if (block > 0f)
                sb.Append("\n$item_blockarmor: <color=orange>" + block.ToString("0") + "</color> <color=yellow>("
                    + item.GetBlockPowerTooltip(qualityLevel).ToString("0") + ")</color>");
            if (!s.m_teleportable)
                sb.Append("\n<color=orange>$item_noteleport</color>");
            if (!string.IsNullOrEmpty(item.m_crafterName))
                sb.Append("\n$item_crafter: <color=orange>" + item.m_crafterName + "</color>");
            return sb.ToString();
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_questItem;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public StatusEffect m_consumeStatusEffect;
            public StatusEffect m_attackStatusEffect;
            public StatusEffect m_fullAdrenalineSE;

            // Equipment modifiers (added up over what is worn; see Player.s_equipmentModifierSourceFields).
            public float m_movementModifier;
            public float m_runStaminaModifier;
            public float m_jumpStaminaModifier;
            public float m_attackStaminaModifier;
            public float m_eitrRegenModifier;

            // Armour and blocking.
            public float m_armor;
            public float m_armorPerLevel;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public float m_perfectBlockAdrenaline;

            // Weapons.
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_tamedOnly;
            public bool m_projectileToolTip = true;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public float m_aiAttackRange = 2f;
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_hitTerrainEffect = new EffectList();
            public EffectList m_equipEffect = new EffectList();

            /// <summary>The build menu of a build tool (a hammer), or null.</summary>
            public PieceTable m_buildPieces;

            // Durability.
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;

            // Food.
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using RunasDeYggdrasil.Sockets;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>One enhancement level to put on: its kind and the child's tier.</summary>
    internal struct EnhancementPick
    {
        public EnhancementKind Kind;
        public int Tier;

        public EnhancementPick(EnhancementKind kind, int tier) { Kind = kind; Tier = tier; }
    }

    /// <summary>The enhancement's stats and where it takes effect.</summary>
    internal static class EnhancementEffects
    {
        public const float PhysicalStep = 4f;
        public const float DamageStep = 4f;
        public const float MagicStep = 4f;
        public const float SpeedStep = 3f;
        public const float DefenseStep = 4f;

        /// <summary>
        /// Static switch read by every patch through L. It is set only around a second measurement
        /// and always cleared in a finally, so an exception cannot leave enhancements switched off.
        /// </summary>
        private static bool _suppressed;

        /// <summary>
        /// The enhancement's level on the item, or zero while the patches are
        /// switched off to measure the item without it.
        /// </summary>
        private static int L(ItemDrop.ItemData item, EnhancementKind kind)
        {
            // Items with no custom data skip the lookup; this runs inside every GetDamage,
            // GetArmor and GetBaseBlockPower call.
            return !_suppressed && item?.m_customData != null && item.m_customData.Count > 0
                ? Enhancements.LevelOf(item, kind)
                : 0;
        }

        /// <summary>
        /// The percentage the enhancement gives on this item: the sum of each
        /// filled level's step, and each level's step depends on the child's
        /// tier. Zero when the item has no level of it.
        /// </summary>
        public static float Percent(ItemDrop.ItemData item, EnhancementKind kind)
        {
            int levels = L(item, kind);
            if (levels == 0) return 0f;

            List<int> tiers = Enhancements.TiersOf(item, kind);
            float total = 0f;
            // A level with no recorded tier counts as tier 0: three levels with tiers [2] sum
            // StepOf(kind, 2) plus StepOf(kind, 0) twice.
            for (int i = 0; i < levels; i++)
                total += Enhancements.StepOf(kind, i < tiers.Count ? tiers[i] : 0);
            return total;
        }

        /// <summary>The Hugin bonus on the weapon's attack speed, in percent.</summary>
        public static float AttackSpeedBonus(ItemDrop.ItemData weapon)
        {
            return Percent(weapon, EnhancementKind.Hugin);
        }

        private static bool IsArmor(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            return type == ItemDrop.ItemData.ItemType.Chest
                || type == ItemDrop.ItemData.ItemType.Legs
                || type == ItemDrop.ItemData.ItemType.Helmet
                || type == ItemDrop.ItemData.ItemType.Shoulder;
        }

        /// <summary>The stat line of the enhancement on the item.</summary>
        public static string EffectText(EnhancementKind kind, ItemDrop.ItemData item, int level)
        {
            switch (kind)
            {
                // Both kinds share one line token, but each line shows only its own kind's
                // percentage.
                case EnhancementKind.Volund: case EnhancementKind.Brokkr:
                    return Percent_("runas_enh_line_physical");
                case EnhancementKind.Hraesvelgr:
                    return Percent_("runas_enh_line_damage");
                case EnhancementKind.Mimir:
                    return Percent_("runas_enh_line_magic");
                case EnhancementKind.Hugin:
                    return Percent_("runas_enh_speed_line");
                case EnhancementKind.Yggdrasil:
                    return Percent_(item != null && IsArmor(item) ? "runas_enh_line_armor" : "runas_enh_line_block");
                default:
                    return "";
            }

            string Percent_(string token)
            {
                return Text.Texts.T(token, Percent(item, kind).ToString("0.#", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// How much the enhancement added to the item's real damage, per
        /// damage token: the working damage with the enhancement against the
        /// same damage without it, both under the item's own rules (forged,
        /// biome, quality), which is the only place any of the parts is
        /// calculated and was never stored.
        /// </summary>
        public static Dictionary<string, int> DamageBonus(ItemDrop.ItemData item, int quality, float worldLevel)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            void Add(string token, float a, float e)
            {
                // Each side is rounded before subtracting so the bonus matches the whole numbers
                // shown: 10.6 against 8.4 gives 11 − 8 = 3. Zero or negative differences are left
                // out.
                int d = Mathf.RoundToInt(a) - Mathf.RoundToInt(e);
                if (d > 0) result[token] = d;
            }

            // With no level both results would match, so the second GetDamage call is skipped.
            if (Enhancements.TotalLevel(item) == 0) return result;
            // Taken before suppressing, so it carries every enhancement; the second call carries
            // none.
            HitData.DamageTypes on = item.GetDamage(quality, worldLevel);
            _suppressed = true;
            HitData.DamageTypes off;
            try
            {
                off = item.GetDamage(quality, worldLevel);
            }
            finally { _suppressed = false; }

            Add("$inventory_damage", on.m_damage, off.m_damage);
            Add("$inventory_blunt", on.m_blunt, off.m_blunt);
            Add("$inventory_slash", on.m_slash, off.m_slash);
            Add("$inventory_pierce", on.m_pierce, off.m_pierce);
            Add("$inventory_fire", on.m_fire, off.m_fire);
            Add("$inventory_frost", on.m_frost, off.m_frost);
            Add("$inventory_lightning", on.m_lightning, off.m_lightning);
            Add("$inventory_poison", on.m_poison, off.m_poison);
            Add("$inventory_spirit", on.m_spirit, off.m_spirit);
            return result;
        }

        /// <summary>How much Yggdrasil adds to the armour, for the comparison line.</summary>
        public static float ArmorBonus(ItemDrop.ItemData item, int quality, float worldLevel)
        {
            if (L(item, EnhancementKind.Yggdrasil) == 0) return 0f;
            float on = item.GetArmor(quality, worldLevel);
            _suppressed = true;
            // The finally clears the flag after the subtraction, even if GetArmor throws.
            try { return on - item.GetArmor(quality, worldLevel); }
            finally { _suppressed = false; }
        }

        /// <summary>How much Yggdrasil adds to a shield's block power.</summary>
        public static float BlockBonus(ItemDrop.ItemData item, int quality)
        {
            if (L(item, EnhancementKind.Yggdrasil) == 0) return 0f;
            float on = item.GetBaseBlockPower(quality);
            _suppressed = true;
            try { return on - item.GetBaseBlockPower(quality); }
            finally { _suppressed = false; }
        }

        /// <summary>True when the enhancement can still be put on this item.</summary>
        public static bool CanApply(ItemDrop.ItemData item, EnhancementKind kind)
        {
            // The cap of 5 counts levels of all kinds together.
            return item != null && Enhancements.AppliesTo(kind, item)
                && Enhancements.TotalLevel(item) < 5;
        }

        private static void AddLevel(ItemDrop.ItemData item, EnhancementPick pick)
        {
            if (item.m_customData == null)
                item.m_customData = new Dictionary<string, string>();

            int level = Enhancements.LevelOf(item, pick.Kind);
            // The tier list is padded with tier 0 or trimmed to exactly the current level count,
            // so the new tier lands at index level: level 2 with tiers [3] becomes [3, 0, new].
            List<int> tiers = Enhancements.TiersOf(item, pick.Kind);
            while (tiers.Count < level) tiers.Add(0);
            if (tiers.Count > level) tiers.RemoveRange(level, tiers.Count - level);
            tiers.Add(pick.Tier);

            // Level and tiers are kept as strings in the item's custom data, e.g. level "3" with
            // tiers "3,0,1".
            item.m_customData[Enhancements.LevelKeyOf(pick.Kind)] = (level + 1).ToString();
            item.m_customData[Enhancements.TierKeyOf(pick.Kind)] = string.Join(",", tiers);
        }

        /// <summary>
        /// A copy of the item with the picks put on, or null when any of them
        /// cannot be. Nothing on the real item is touched: this is the measure
        /// that drives the mesa's window for the item that is sitting in it.
        /// </summary>
        public static ItemDrop.ItemData PreviewItem(ItemDrop.ItemData item, IEnumerable<EnhancementPick> picks)
        {
            if (item == null) return null;
            ItemDrop.ItemData clone = item.Clone();
            // The clone gets a fresh dictionary, so AddLevel writes never reach the real item's
            // custom data.
            clone.m_customData = new Dictionary<string, string>(item.m_customData ?? new Dictionary<string, string>());
            foreach (EnhancementPick pick in picks)
            {
                // Checked on the clone, so earlier picks in the same call already count toward the
                // cap of 5.
                if (!CanApply(clone, pick.Kind)) return null;
                AddLevel(clone, pick);
            }
            return clone;
        }

        /// <summary>
        /// Puts one level on the item, spending its restoration and the Eitr.
        /// Returns null on success, otherwise what kept it from happening.
        /// </summary>
        public static string Apply(Inventory inventory, ItemDrop.ItemData item, EnhancementPick pick)
        {
            // Empty rather than null, so the caller sees a failure with nothing to show.
            if (inventory == null || item == null) return "";
            int level = Enhancements.TotalLevel(item);
            if (!Enhancements.AppliesTo(pick.Kind, item))
                return Text.Texts.T("runas_mesa_enh_none");
            if (level >= 5)
                return Text.Texts.T("runas_mesa_enh_max", 5);

            string name = Text.Texts.T(Enhancements.NameToken(pick.Kind, pick.Tier));
            // Every check runs before anything is taken, so a refused apply spends neither the
            // restoration nor the Eitr.
            if (AltarStore.Count(Enhancements.RestoredMatch(pick.Kind, pick.Tier)) < 1)
                return Text.Texts.T("runas_mesa_enh_missing", name);

            // The cost is for the level being added, from 1 to 5.
            int cost = Enhancements.ApplyCost(level + 1);
            int eitr = Enhancements.EitrIn(inventory);
            if (eitr < cost)
                return Text.Texts.T("runas_mesa_enh_no_eitr", cost, eitr);

            AltarStore.Take(Enhancements.RestoredMatch(pick.Kind, pick.Tier), 1);
            Enhancements.TakeEitr(inventory, cost);
            AddLevel(item, pick);
            inventory.Changed(false, false);
            return null;
        }

        // --- the item's own damage, and everything that reads it from there ---

        // Covers the player and the display window alike: both read weapon
        // damage through this one entry point. Runs against the result of
        // any earlier patch to the same method.
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage),
            new Type[] { typeof(int), typeof(float) })]
        [HarmonyPriority(Priority.Last)]
        private static class DamagePatch
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
            {
                // Völundr and Brokkr share the "physical damage +X%" stat;
                // their percentages come together.
                float physical = Percent(__instance, EnhancementKind.Volund)
                    + Percent(__instance, EnhancementKind.Brokkr);
                if (physical > 0f)
                {
                    // The two percentages add before multiplying: 8% plus 4% scales blunt, slash
                    // and pierce by 1.12.
                    float m = 1f + physical / 100f;
                    __result.m_blunt *= m;
                    __result.m_slash *= m;
                    __result.m_pierce *= m;
                }

                float magic = Percent(__instance, EnhancementKind.Mimir);
                if (magic > 0f)
                {
                    float m = 1f + magic / 100f;
                    __result.m_fire *= m;
                    __result.m_frost *= m;
                    __result.m_lightning *= m;
                    __result.m_poison *= m;
                    __result.m_spirit *= m;
                }

                // Applied after the physical and magic multipliers, so they compound: 10% physical
                // and 10% Hraesvelgr scale slash by 1.1 × 1.1 = 1.21.
                float all = Percent(__instance, EnhancementKind.Hraesvelgr);
                if (all > 0f)
                {
                    __result.Modify(1f + all / 100f);
                }
            }
        }

        /// <summary>
        /// The armour shown in the inventory and on the hover tooltip.
        /// Yggdrasil only.
        /// </summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), "GetArmor",
            new Type[] { typeof(int), typeof(float) })]
        [HarmonyPriority(Priority.Last)]
        private static class ArmorPatch
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float all = Percent(__instance, EnhancementKind.Yggdrasil);
                // Yggdrasil on a shield leaves armour alone; its bonus goes to block power
                // instead.
                if (all > 0f && IsArmor(__instance))
                    __result *= 1f + all / 100f;
            }
        }

        /// <summary>Shield block power: the one access Yggdrasil has on a shield. Yggdrasil only.</summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBaseBlockPower),
            new Type[] { typeof(int) })]
        private static class BlockPatch
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                float all = Percent(__instance, EnhancementKind.Yggdrasil);
                if (all > 0f && __instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                    __result *= 1f + all / 100f;
            }
        }
    }
}

/*
 * Describes the equipment band appended below the backpack grid: every SlotKind is pinned to a
 * fixed cell in rows 10 to 13, and the helpers translate between slots and grid cells in both
 * directions. Placement rules decide which items a slot accepts, which slot an item goes to by
 * default, and whether a slot holds stacks. For the rings and the extra slots, the helpers report
 * which items currently count as equipped. All lookups go through the one Positions table, so the
 * enum, that table and the group arrays must stay in agreement.
 */
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Items;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment
{
    /// <summary>
    /// Slots do painel:
    ///   fila da mochila (linha 10): [0 elmo][1 capa][2 mochila][3 peito][4 anel1][5 anel2][6 perna][7 cinto]
    ///   fila 11: [0..2] EXTRAS — 3 slots de equipamento, so utilitarios e talismas.
    ///   fila 12: [0..2] comidas · [3..5] pocoes
    ///   fila 13: [0..7] holsters
    /// </summary>
    internal enum SlotKind
    {
        Helmet,
        Cape,
        Bag,
        Chest,
        Ring1,
        Ring2,
        Legs,
        Belt,
        Extra1,
        Extra2,
        Extra3,
        Food1,
        Food2,
        Food3,
        Potion1,
        Potion2,
        Potion3,
        /// <summary>
        /// Alt1 to Alt8 must stay declared next to each other in this order, because IsAlt tests a
        /// range of enum values; a member inserted between them would count as a holster.
        /// </summary>
        Alt1,
        Alt2,
        Alt3,
        Alt4,
        Alt5,
        Alt6,
        Alt7,
        Alt8,
    }

    internal static class EquipSlots
    {
        /// <summary>Linha da fila da mochila onde a banda comeca.</summary>
        public const int FirstRow = 10;

        /// <summary>
        /// Maps each slot to a cell, with x as the column and y as the row. Pos indexes this table
        /// and TryGetSlot scans it, so every SlotKind needs exactly one entry and no two entries
        /// may share a cell. A missing entry makes Pos throw KeyNotFoundException, and a shared
        /// cell makes TryGetSlot return whichever entry it meets first.
        /// </summary>
        private static readonly Dictionary<SlotKind, Vector2i> Positions =
            new Dictionary<SlotKind, Vector2i>
            {
                [SlotKind.Helmet] = new Vector2i(0, 10),
                [SlotKind.Cape] = new Vector2i(1, 10),
                [SlotKind.Bag] = new Vector2i(2, 10),
                [SlotKind.Chest] = new Vector2i(3, 10),
                [SlotKind.Ring1] = new Vector2i(4, 10),
                [SlotKind.Ring2] = new Vector2i(5, 10),
                [SlotKind.Legs] = new Vector2i(6, 10),
                [SlotKind.Belt] = new Vector2i(7, 10),
                [SlotKind.Extra1] = new Vector2i(0, 11),
                [SlotKind.Extra2] = new Vector2i(1, 11),
                [SlotKind.Extra3] = new Vector2i(2, 11),
                [SlotKind.Food1] = new Vector2i(0, 12),
                [SlotKind.Food2] = new Vector2i(1, 12),
                [SlotKind.Food3] = new Vector2i(2, 12),
                [SlotKind.Potion1] = new Vector2i(3, 12),
                [SlotKind.Potion2] = new Vector2i(4, 12),
                [SlotKind.Potion3] = new Vector2i(5, 12),
                [SlotKind.Alt1] = new Vector2i(0, 13),
                [SlotKind.Alt2] = new Vector2i(1, 13),
                [SlotKind.Alt3] = new Vector2i(2, 13),
                [SlotKind.Alt4] = new Vector2i(3, 13),
                [SlotKind.Alt5] = new Vector2i(4, 13),
                [SlotKind.Alt6] = new Vector2i(5, 13),
                [SlotKind.Alt7] = new Vector2i(6, 13),
                [SlotKind.Alt8] = new Vector2i(7, 13),
            };

        /// <summary>
        /// Static initializers run in text order, so this must stay below Positions; above it, the
        /// dictionary would still be null.
        /// </summary>
        public static readonly SlotKind[] All = Positions.Keys.ToArray();
        public static readonly SlotKind[] Extras = new[] { SlotKind.Extra1, SlotKind.Extra2, SlotKind.Extra3 };
        public static readonly SlotKind[] Foods = new[] { SlotKind.Food1, SlotKind.Food2, SlotKind.Food3 };
        public static readonly SlotKind[] Potions = new[] { SlotKind.Potion1, SlotKind.Potion2, SlotKind.Potion3 };
        /// <summary>
        /// Six slots, with the foods first and then the potions. It must stay after Foods and
        /// Potions, since Concat on a still-null array throws during type initialization.
        /// </summary>
        public static readonly SlotKind[] BeltStorage = Foods.Concat(Potions).ToArray();
        public static readonly SlotKind[] Alts = new[]
        {
            SlotKind.Alt1, SlotKind.Alt2, SlotKind.Alt3, SlotKind.Alt4,
            SlotKind.Alt5, SlotKind.Alt6, SlotKind.Alt7, SlotKind.Alt8,
        };

        /// <summary>
        /// Linear scan over the six food and potion slots.
        /// </summary>
        public static bool IsStorage(SlotKind slot) => BeltStorage.Contains(slot);

        /// <summary>
        /// Compares enum values rather than listing the slots, so it holds only while the holsters
        /// are declared contiguously.
        /// </summary>
        public static bool IsAlt(SlotKind slot) =>
            slot >= SlotKind.Alt1 && slot <= SlotKind.Alt8;

        /// <summary>
        /// Cintos, por nome do prefab.
        /// </summary>
        private static readonly HashSet<string> BeltPrefabs = new HashSet<string>(Belts.Prefabs)
        {
            "BeltStrength",
        };

        /// <summary>
        /// True for the six food and potion slots and the eight holsters, and false for the eleven
        /// equipment and extra slots.
        /// </summary>
        public static bool IsStackSlot(SlotKind slot) =>
            IsStorage(slot) || IsAlt(slot);

        /// <summary>
        /// Itens equipados nos slots extras, fora o talisma e o utilitario
        /// que o jogo ja conta.
        /// </summary>
        public static IEnumerable<ItemDrop.ItemData> ActiveExtras(Humanoid humanoid)
        {
            // A null humanoid or inventory yields an empty sequence. This is an iterator, so
            // nothing is read until the caller enumerates it.
            Inventory inventory = humanoid?.m_inventory;
            if (inventory == null)
            {
                yield break;
            }

            foreach (SlotKind slot in Extras)
            {
                Vector2i pos = Pos(slot);
                ItemDrop.ItemData item = inventory.GetItemAt(pos.x, pos.y);
                // An item must be flagged as equipped; an unequipped item that merely sits in an
                // extra cell is skipped. The humanoid's own trinket and utility items are excluded
                // so they are not counted twice.
                if (item != null && item.m_equipped && item != humanoid.m_trinketItem
                    && item != humanoid.m_utilityItem)
                {
                    yield return item;
                }
            }
        }

        public static IEnumerable<ItemDrop.ItemData> ActiveRings(Humanoid humanoid)
        {
            Inventory inventory = humanoid?.m_inventory;
            if (inventory == null)
            {
                yield break;
            }

            // Checks Ring1 and then Ring2, yielding only the equipped items, so the result has
            // zero, one or two entries.
            foreach (SlotKind slot in new[] { SlotKind.Ring1, SlotKind.Ring2 })
            {
                Vector2i pos = Pos(slot);
                ItemDrop.ItemData item = inventory.GetItemAt(pos.x, pos.y);
                if (item != null && item.m_equipped)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gives the position inside the item's own group. For example, Potion2 is not a food, so
        /// the result is Array.IndexOf(Potions, Potion2) = 1. A slot that is neither food nor
        /// potion falls into the potion branch and gets -1.
        /// </summary>
        public static int StorageIndex(SlotKind slot) =>
            IsFood(slot) ? System.Array.IndexOf(Foods, slot) : System.Array.IndexOf(Potions, slot);

        public static bool IsFood(SlotKind slot) => Foods.Contains(slot);

        /// <summary>
        /// An item counts as food only if it is a Consumable with a positive value in at least one
        /// of health, stamina or eitr food.
        /// </summary>
        public static bool IsFoodItem(ItemDrop.ItemData item) =>
            item?.m_shared != null
            && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
            && (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f
                || item.m_shared.m_foodEitr > 0f);

        /// <summary>
        /// Defined as any consumable that is not food, so every consumable satisfies exactly one of
        /// the two checks.
        /// </summary>
        public static bool IsPotionItem(ItemDrop.ItemData item) =>
            item?.m_shared != null
            && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
            && !IsFoodItem(item);

        /// <summary>
        /// Throws KeyNotFoundException only for a value that has no entry in Positions.
        /// </summary>
        public static Vector2i Pos(SlotKind slot)
        {
            return Positions[slot];
        }

        /// <summary>A linha e da banda, nao da fila da mochila?</summary>
        public static bool IsSlotRow(Vector2i pos) => pos.y >= FirstRow;

        /// <summary>
        /// Linear scan over all 25 entries. On a miss the out value is set to Helmet only to
        /// satisfy the compiler, so callers must check the return value before using it.
        /// </summary>
        public static bool TryGetSlot(Vector2i pos, out SlotKind slot)
        {
            foreach (KeyValuePair<SlotKind, Vector2i> entry in Positions)
            {
                if (entry.Value.x == pos.x && entry.Value.y == pos.y)
                {
                    slot = entry.Key;
                    return true;
                }
            }

            slot = SlotKind.Helmet;
            return false;
        }

        public static bool IsExtra(SlotKind slot) =>
            slot == SlotKind.Extra1 || slot == SlotKind.Extra2 || slot == SlotKind.Extra3;

        /// <summary>
        /// Marks the Bag, both Ring slots and the three extras.
        /// </summary>
        public static bool IsModManaged(SlotKind slot) =>
            IsExtra(slot) || slot == SlotKind.Bag || slot == SlotKind.Ring1 || slot == SlotKind.Ring2;

        /// <summary>
        /// Matches the drop prefab's name against Belts.Prefabs plus the one extra name added in
        /// BeltPrefabs. An item with no drop prefab is never a belt.
        /// </summary>
        public static bool IsBelt(ItemDrop.ItemData item) =>
            item?.m_dropPrefab != null && BeltPrefabs.Contains(item.m_dropPrefab.name);

        /// <summary>
        /// Checks only the item type. Bags, rings and belts are Utility items, so they count here
        /// as well.
        /// </summary>
        public static bool IsManaged(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
            {
                return false;
            }

            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Trinket:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// O slot aceita o item?
        /// </summary>
        public static bool Accepts(SlotKind slot, ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
            {
                return false;
            }

            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            // Holsters aceitam qualquer item.
            if (IsAlt(slot))
            {
                return true;
            }

            switch (slot)
            {
                case SlotKind.Helmet:
                    return type == ItemDrop.ItemData.ItemType.Helmet;
                case SlotKind.Chest:
                    return type == ItemDrop.ItemData.ItemType.Chest;
                case SlotKind.Legs:
                    return type == ItemDrop.ItemData.ItemType.Legs;
                case SlotKind.Cape:
                    return type == ItemDrop.ItemData.ItemType.Shoulder;
                case SlotKind.Belt:
                    return type == ItemDrop.ItemData.ItemType.Utility && IsBelt(item);
                case SlotKind.Bag:
                    return Bags.IsBag(item);
                case SlotKind.Ring1:
                case SlotKind.Ring2:
                    return Rings.IsRing(item);
                case SlotKind.Extra1:
                case SlotKind.Extra2:
                case SlotKind.Extra3:
                    // Because belts, bags and rings are excluded, those utilities fit only their
                    // dedicated slots, while other utilities and every trinket fit any extra slot.
                    return (type == ItemDrop.ItemData.ItemType.Utility && !IsBelt(item) && !Bags.IsBag(item) && !Rings.IsRing(item))
                           || type == ItemDrop.ItemData.ItemType.Trinket; // talisma
                case SlotKind.Food1:
                case SlotKind.Food2:
                case SlotKind.Food3:
                    return IsFoodItem(item);
                case SlotKind.Potion1:
                case SlotKind.Potion2:
                case SlotKind.Potion3:
                    return IsPotionItem(item);
                default:
                    return false;
            }
        }

        /// <summary>
        /// O slot fixo de um item. null = guarda na mochila.
        /// </summary>
        public static SlotKind? FixedSlotFor(ItemDrop.ItemData item)
        {
            if (item?.m_shared == null)
            {
                return null;
            }

            // Belts, bags and rings are all Utility, so they are told apart by the checks below. A
            // ring always maps to Ring1, even when Ring1 is occupied. Trinkets and plain utilities
            // return null.
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet:
                    return SlotKind.Helmet;
                case ItemDrop.ItemData.ItemType.Chest:
                    return SlotKind.Chest;
                case ItemDrop.ItemData.ItemType.Legs:
                    return SlotKind.Legs;
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return SlotKind.Cape;
                case ItemDrop.ItemData.ItemType.Utility:
                    if (IsBelt(item))
                    {
                        return SlotKind.Belt;
                    }

                    if (Bags.IsBag(item))
                    {
                        return SlotKind.Bag;
                    }

                    if (Rings.IsRing(item))
                    {
                        return SlotKind.Ring1;
                    }

                    return null;
                default:
                    return null;
            }
        }

        public static ItemDrop.ItemData ItemIn(Inventory inventory, SlotKind slot)
        {
            // The slot is resolved first, so a null inventory still gives null and not an
            // exception.
            Vector2i pos = Pos(slot);
            return inventory?.GetItemAt(pos.x, pos.y);
        }
    }
}

/*
 * Moves items between Valheim inventories by working directly on each Inventory's m_inventory
 * list. The public operations are taking everything from a container, quick-stacking into a chest,
 * restocking partial stacks, sorting in place and deleting. Each operation skips protected items:
 * favorites, which are marked in the item's custom data, and, in the local player's inventory, the
 * hotbar row, rows outside the grid and equipped gear. Transfers go through Put and Take: Put tops
 * up matching stacks and then fills free cells with clones, and Take reduces or removes the
 * source. Every public operation except the favorite toggle ends by calling Changed on the
 * affected inventories so the UI picks up the edits.
 */
using System.Collections.Generic;
using System.Linq;
using RunasDeYggdrasil.Base;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment
{
    /// <summary>
    /// Sort, Quick-Stack e Restock direto no inventario do Valheim.
    /// Nao mexem no que esta equipado nem na barra rapida (linha 0 do
    /// inventario do jogador).
    /// </summary>
    internal static class InventoryActions
    {
        /// <summary>
        /// Favoritar e do mod, nao do jogo.
        /// </summary>
        public const string FavoriteKey = "RdY.Favorito";

        public enum SortMode { Name, Type, Weight }

        /// <summary>
        /// Only the presence of the key matters; the stored value is never read.
        /// </summary>
        public static bool IsFavorite(ItemDrop.ItemData item) =>
            item?.m_customData != null && item.m_customData.ContainsKey(FavoriteKey);

        public static void ToggleFavorite(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return;
            }

            // The dictionary is created on demand. Remove returns false when the key was absent,
            // so that one call both clears an existing mark and detects a missing one, and two
            // toggles restore the original state.
            item.m_customData = item.m_customData ?? new Dictionary<string, string>();
            if (!item.m_customData.Remove(FavoriteKey))
            {
                item.m_customData[FavoriteKey] = "1";
            }
        }

        /// <summary>
        /// Null when there is no local player. In that case FirstRow returns 0 for any non-null
        /// inventory, so nothing is reserved as a hotbar.
        /// </summary>
        private static Inventory PlayerInventory => Player.m_localPlayer?.m_inventory;

        /// <summary>
        /// Linha 0 do jogador e a barra rapida, fica de fora.
        /// </summary>
        private static int FirstRow(Inventory inventory)
        {
            // Returns 1 only for the local player's own inventory, so every scan there starts at
            // row 1 and leaves the hotbar row alone.
            return inventory == PlayerInventory ? 1 : 0;
        }

        /// <summary>
        /// Favoritos, barra do jogador e o que esta equipado.
        /// </summary>
        public static bool IsProtected(Inventory inventory, ItemDrop.ItemData item)
        {
            // A null item is reported as protected, so callers skip it without a separate null
            // check.
            if (item == null || IsFavorite(item))
            {
                return true;
            }

            Player player = Player.m_localPlayer;
            if (player != null && inventory == player.m_inventory)
            {
                // For the player, items in row 0 and items at or beyond GetHeight count as
                // protected. Equipment held in rows past the grid height is therefore never moved
                // or sorted.
                if (item.m_gridPos.y < FirstRow(inventory) || item.m_gridPos.y >= inventory.GetHeight())
                {
                    return true;
                }

                if (player.IsItemEquiped(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two items stack only if they share the name, quality and world level; custom data, such
        /// as the favorite mark, is not compared.
        /// </summary>
        private static bool SameStack(ItemDrop.ItemData a, ItemDrop.ItemData b)
        {
            return a.m_shared.m_name == b.m_shared.m_name
                   && a.m_quality == b.m_quality
                   && a.m_worldLevel == b.m_worldLevel;
        }

        private static Vector2i FreeCell(Inventory inventory, ItemDrop.ItemData item)
        {
            // If the chest has any reservations, ChestReservations picks the cell. Otherwise the
            // plain scan below is used.
            return ChestReservations.Of(inventory).Count > 0
                ? ChestReservations.FreeCellFor(inventory, item, FirstRow(inventory))
                : FreeCell(inventory);
        }

        private static Vector2i FreeCell(Inventory inventory)
        {
            // Scans row by row from the first usable row, skipping cells that BagStorage
            // disallows. It returns (-1, -1) when nothing is free, and callers test x < 0 for that
            // case.
            for (int y = FirstRow(inventory); y < inventory.GetHeight(); y++)
            {
                for (int x = 0; x < inventory.GetWidth(); x++)
                {
                    if (inventory.GetItemAt(x, y) == null && BagStorage.IsCellAllowed(inventory, x, y))
                    {
                        return new Vector2i(x, y);
                    }
                }
            }

            return new Vector2i(-1, -1);
        }

        /// <summary>
        /// Returns how many units were placed and never changes the source item. For example, with
        /// amount 45, maxStack 20 and an existing stack of 15, five units top up that stack, and
        /// the remaining 40 become two new stacks of 20.
        /// </summary>
        private static int Put(Inventory to, ItemDrop.ItemData item, int amount, bool newCells = true)
        {
            if (to == null || amount <= 0)
            {
                return 0;
            }

            // Bolsa dentro de bolsa e barrado aqui.
            if (BagStorage.IsBagInventory(to) && Items.Bags.IsBag(item))
            {
                return 0;
            }

            int remaining = amount;

            if (item.m_shared.m_maxStackSize > 1)
            {
                foreach (ItemDrop.ItemData stack in to.m_inventory)
                {
                    if (remaining <= 0)
                    {
                        break;
                    }

                    // Skips the item itself, for when the source and target are the same list, and
                    // never adds to protected stacks such as favorites.
                    if (stack == item || !SameStack(stack, item) || IsProtected(to, stack))
                    {
                        continue;
                    }

                    int space = stack.m_shared.m_maxStackSize - stack.m_stack;
                    if (space > 0)
                    {
                        int moved = Mathf.Min(space, remaining);
                        stack.m_stack += moved;
                        remaining -= moved;
                    }
                }
            }

            // When newCells is false, only existing stacks are topped up. The loop also stops
            // early once no free cell is left, and the shortfall shows in the returned count.
            while (newCells && remaining > 0)
            {
                Vector2i cell = FreeCell(to, item);
                if (cell.x < 0)
                {
                    break;
                }

                // Each new cell gets a clone, so the source item stays intact until Take removes
                // the units. The clone is marked unequipped because its copied flags may say
                // otherwise.
                ItemDrop.ItemData copy = item.Clone();
                // Max(1, ...) keeps a maxStack of 0 from producing empty clones and looping
                // forever.
                copy.m_stack = Mathf.Min(remaining, Mathf.Max(1, item.m_shared.m_maxStackSize));
                copy.m_gridPos = cell;
                copy.m_equipped = false;

                to.m_inventory.Add(copy);
                remaining -= copy.m_stack;
            }

            return amount - remaining;
        }

        private static void Take(Inventory from, ItemDrop.ItemData item, int amount)
        {
            if (amount <= 0)
            {
                return;
            }

            // Removal happens only when the stack reaches zero or below; a partial take leaves the
            // item in place with a smaller count.
            item.m_stack -= amount;
            if (item.m_stack <= 0)
            {
                from.m_inventory.Remove(item);
            }
        }
        private static int Move(Inventory from, ItemDrop.ItemData item, Inventory to, bool newCells = true)
        {
            // Offers the whole stack, but Take subtracts only what Put actually placed, so a
            // partial move leaves the remainder in the source.
            int moved = Put(to, item, item.m_stack, newCells);
            Take(from, item, moved);
            return moved;
        }

        /// <summary>
        /// Inventory nao avisa a ninguem o que mudou: sem isso a UI nao
        /// mostra o resultado das operacoes.
        /// </summary>
        private static void Changed(params Inventory[] inventories)
        {
            // Skips nulls and duplicates so each inventory is notified exactly once, even when the
            // same one is passed twice.
            foreach (Inventory inventory in inventories.Where(i => i != null).Distinct())
            {
                inventory.Changed();
            }
        }

        /// <summary>
        /// Mochila do chao → jogador. O que nao couber no inventario do
        /// jogador vai para a bag.
        /// </summary>
        public static int TakeAll(Inventory from, Inventory bag)
        {
            Inventory player = PlayerInventory;
            if (from == null || player == null)
            {
                return 0;
            }

            int moved = 0;
            // Iterates a snapshot because Move can remove items from from.m_inventory during the
            // loop.
            foreach (ItemDrop.ItemData item in from.m_inventory.ToList())
            {
                if (IsProtected(from, item))
                {
                    continue;
                }

                moved += Move(from, item, player);

                // Only what the player inventory could not hold goes to the bag. The bag != from
                // check keeps an item from being moved into its own inventory.
                if (item.m_stack > 0 && bag != null && bag != from && from.m_inventory.Contains(item))
                {
                    moved += Move(from, item, bag);
                }
            }

            Changed(from, player, bag);
            return moved;
        }

        /// <summary>
        /// Guarda no bau so o que ele ja guarda ou o que esta reservado nele.
        /// </summary>
        public static int QuickStack(Inventory to, params Inventory[] sources)
        {
            if (to == null)
            {
                return 0;
            }

            int moved = 0;
            // Null sources and the target itself are skipped, so the source and target are always
            // different lists.
            foreach (Inventory source in sources.Where(s => s != null && s != to))
            {
                foreach (ItemDrop.ItemData item in source.m_inventory.ToList())
                {
                    if (IsProtected(source, item))
                    {
                        continue;
                    }

                    // Matches by name only, ignoring quality. Items of a different quality still
                    // pass, but Put will not merge them, so they take new cells instead.
                    if (!to.m_inventory.Any(i => i.m_shared.m_name == item.m_shared.m_name)
                        && !ChestReservations.Wants(to, item))
                    {
                        continue;
                    }

                    moved += Move(source, item, to);
                }
            }

            // Null sources are passed along too, and Changed filters them out.
            Changed(new[] { to }.Concat(sources).ToArray());
            return moved;
        }

        /// <summary>
        /// Restock: cada target completa seus stacks incompletos com o que
        /// achar nos outros inventarios, comecando pelos stacks menores.
        /// </summary>
        public static int Restock(Inventory[] targets, params Inventory[] sources)
        {
            int moved = 0;

            foreach (Inventory to in targets.Where(t => t != null))
            {
                foreach (ItemDrop.ItemData stack in to.m_inventory.ToList())
                {
                    // Favorites and other protected stacks are never topped up, and non-stackable
                    // items are skipped.
                    if (IsProtected(to, stack) || stack.m_shared.m_maxStackSize <= 1)
                    {
                        continue;
                    }

                    foreach (Inventory source in sources.Where(s => s != null && s != to))
                    {
                        // Smallest stacks are drained first so loose leftovers are emptied before
                        // large stacks are broken. For example, with a target at 30/50 and source
                        // stacks of 5 and 40, the 5 is taken whole and then 15 from the 40,
                        // leaving 25.
                        var candidates = source.m_inventory.Where(i => SameStack(i, stack)).OrderBy(i => i.m_stack).ToList();

                        foreach (ItemDrop.ItemData item in candidates)
                        {
                            // Recomputed after every transfer because stack.m_stack grows inside
                            // this loop.
                            int space = stack.m_shared.m_maxStackSize - stack.m_stack;
                            if (space <= 0)
                            {
                                break;
                            }

                            if (IsProtected(source, item))
                            {
                                continue;
                            }

                            int amount = Mathf.Min(space, item.m_stack);
                            stack.m_stack += amount;
                            Take(source, item, amount);
                            moved += amount;
                        }
                    }
                }
            }

            Changed(targets.Concat(sources).ToArray());
            return moved;
        }

        /// <summary>
        /// Sort: amontoa stacks repetidos (respeitando maxStack), ordena pelo
        /// modo (nome, tipo ou peso) e repoe nas celulas livres da frente.
        /// </summary>
        public static void Sort(Inventory inventory, SortMode mode)
        {
            if (inventory == null)
            {
                return;
            }

            // Protected items stay where they are, and items below the grid height are left out.
            // Everything else is lifted out of the list so its cell becomes free again.
            var items = inventory.m_inventory
                .Where(i => !IsProtected(inventory, i) && i.m_gridPos.y < inventory.GetHeight())
                .ToList();
            foreach (ItemDrop.ItemData item in items)
            {
                inventory.m_inventory.Remove(item);
            }

            var merged = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData item in items)
            {
                // Folds each item into earlier entries with the same identity before it is kept.
                // For example, three stacks of 30 with a maxStack of 50 become 50 and 40: the
                // second item gives 20 to the first entry and keeps 10, then the third item gives
                // all 30 to that second entry.
                if (item.m_shared.m_maxStackSize > 1)
                {
                    foreach (ItemDrop.ItemData target in merged)
                    {
                        if (item.m_stack <= 0)
                        {
                            break;
                        }

                        if (!SameStack(target, item))
                        {
                            continue;
                        }

                        int space = target.m_shared.m_maxStackSize - target.m_stack;
                        int amount = Mathf.Min(space, item.m_stack);
                        target.m_stack += amount;
                        item.m_stack -= amount;
                    }
                }

                // Items emptied by merging are dropped; their units now live in earlier entries.
                if (item.m_stack > 0)
                {
                    merged.Add(item);
                }
            }

            IOrderedEnumerable<ItemDrop.ItemData> ordered;
            switch (mode)
            {
                case SortMode.Type:
                    ordered = merged.OrderBy(i => TypeOrder(i)).ThenBy(Name);
                    break;
                case SortMode.Weight:
                    ordered = merged.OrderByDescending(i => i.GetWeight()).ThenBy(Name);
                    break;
                default:
                    ordered = merged.OrderBy(Name);
                    break;
            }

            // After the mode's key, ties are broken by higher quality and then by the larger
            // stack. Each item goes into the first free cell the scan finds, so the order becomes
            // the layout.
            foreach (ItemDrop.ItemData item in ordered.ThenByDescending(i => i.m_quality).ThenByDescending(i => i.m_stack).ToList())
            {
                Vector2i cell = FreeCell(inventory, item);
                if (cell.x < 0)
                {
                    // The reservation-aware search can find nothing even when plain cells are
                    // still free, so the unreserved scan is tried next.
                    cell = FreeCell(inventory);
                }

                // Rara: inventario onde nem isso acha lugar.
                if (cell.x < 0)
                {
                    // As a last resort the item is placed at (0, 0) so it is not lost from the
                    // list, even if that cell is taken.
                    cell = new Vector2i(0, 0);
                }

                item.m_gridPos = cell;
                inventory.m_inventory.Add(item);
            }

            inventory.Changed();
        }

        /// <summary>
        /// Uses the localized name, so the Name order depends on the current language.
        /// </summary>
        private static string Name(ItemDrop.ItemData item) => Localization.instance.Localize(item.m_shared.m_name);

        /// <summary>
        /// Lower numbers sort first. Types not listed here get 8, which places them between
        /// materials (7) and trophies (9).
        /// </summary>
        private static int TypeOrder(ItemDrop.ItemData item)
        {
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return 0;
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    return 1;
                case ItemDrop.ItemData.ItemType.Shield:
                    return 2;
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return 3;
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.Trinket:
                    return 4;
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Tool:
                    return 5;
                case ItemDrop.ItemData.ItemType.Consumable:
                    return 6;
                case ItemDrop.ItemData.ItemType.Material:
                    return 7;
                case ItemDrop.ItemData.ItemType.Trophy:
                    return 9;
                default:
                    return 8;
            }
        }

        /// <summary>Apaga de verdade (itens destruidos).</summary>
        public static int Delete(IEnumerable<ItemDrop.ItemData> items, params Inventory[] inventories)
        {
            int removed = 0;
            // Works on a snapshot, so the caller may pass an inventory's own item list. Each item
            // is removed from the first inventory that contains it, and the return value counts
            // those removals.
            foreach (ItemDrop.ItemData item in items.ToList())
            {
                foreach (Inventory inventory in inventories.Where(i => i != null))
                {
                    if (inventory.m_inventory.Remove(item))
                    {
                        removed++;
                        break;
                    }
                }
            }

            Changed(inventories);
            return removed;
        }
    }
}

using RunasDeYggdrasil.Altar;
using RunasDeYggdrasil.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// The player's inventory extended with containers crafting may take from (e.g. a nearby forge),
    /// plus the altar's vault. The altar counts and spends through this view.
    /// </summary>
    internal static class AltarStore
    {
        /// <summary>
        /// The altar's vault, when one is bound.
        /// </summary>
        public static VaultStorage Storage;

        /// <summary>
        /// The inventories to draw from: the player's first, then the extra crafting containers.
        /// </summary>
        public static List<Inventory> Sources()
        {
            // With no local player there is nothing to draw from, so the list comes back empty.
            List<Inventory> sources = new List<Inventory>();
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return sources;
            }
            // The player's inventory always comes first, so Find and Take use the player's own
            // items before any container's.
            sources.Add(player.GetInventory());
            foreach (Inventory extra in BaseCrafting.Extra(player))
            {
                // A container that appears twice is listed once; otherwise Count would sum its
                // items twice.
                if (extra != null && !sources.Contains(extra))
                {
                    sources.Add(extra);
                }
            }
            return sources;
        }

        private static List<ItemDrop.ItemData> _stored;
        private static int _storedFrame = -1;
        private static int _storedVersion = -1;

        /// <summary>
        /// The vault as ItemData, cached per frame and per mutation — the panel queries it every refresh.
        /// </summary>
        public static List<ItemDrop.ItemData> Stored()
        {
            if (Storage == null || !Storage.Valid)
            {
                // With no vault, or one that is not valid, this returns a fresh empty list that is
                // never cached.
                return new List<ItemDrop.ItemData>();
            }
            // The cache holds only within one frame and one vault version; a change to either
            // rebuilds it. Callers share this list and must not modify it.
            if (_stored != null
                && _storedFrame == Time.frameCount
                && _storedVersion == VaultStorage.Version)
            {
                return _stored;
            }
            _stored = new List<ItemDrop.ItemData>();
            foreach (KeyValuePair<string, int> pair in Storage.All())
            {
                // Names with no item prefab in ObjectDB are skipped, so they are neither counted
                // nor taken.
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(pair.Key) : null;
                ItemDrop.ItemData def = prefab != null ? prefab.GetComponent<ItemDrop>()?.m_itemData : null;
                if (def == null)
                {
                    continue;
                }
                // A clone, so changing the view leaves the prefab's item data alone. Its stack is
                // the whole vault count and may exceed the item's max stack size.
                ItemDrop.ItemData view = def.Clone();
                view.m_dropPrefab = prefab;
                view.m_stack = pair.Value;
                _stored.Add(view);
            }
            _storedFrame = Time.frameCount;
            _storedVersion = VaultStorage.Version;
            return _stored;
        }

        public static IEnumerable<ItemDrop.ItemData> Items()
        {
            return Sources().SelectMany(i => i.GetAllItems()).Concat(Stored());
        }

        public static int Count(Func<ItemDrop.ItemData, bool> match)
        {
            return Items().Where(match).Sum(i => i.m_stack);
        }

        /// <summary>
        /// The item matched by <paramref name="match"/>, claiming its container. The item is not removed.
        /// </summary>
        public static bool Find(Func<ItemDrop.ItemData, bool> match, out Inventory inventory, out ItemDrop.ItemData item)
        {
            foreach (Inventory source in Sources())
            {
                ItemDrop.ItemData found = source.GetAllItems().FirstOrDefault(match);
                // A matching item in a container that is in use by someone else is passed over for
                // the next source.
                if (found != null && Claim(source))
                {
                    inventory = source;
                    item = found;
                    return true;
                }
            }
            // Deposited: move one from the vault into the player's inventory and hand that back.
            ItemDrop.ItemData stored = Stored().FirstOrDefault(match);
            Player player = Player.m_localPlayer;
            // Exactly one unit leaves the vault; a Remove that returns less moves nothing.
            if (stored != null && player != null && Storage.Remove(stored.m_dropPrefab.name, 1) == 1)
            {
                Enhancements.Give(player, stored.m_dropPrefab.name, 1);
                inventory = player.GetInventory();
                item = inventory.GetAllItems().FirstOrDefault(match);
                if (item != null)
                {
                    return true;
                }
            }
            inventory = null;
            item = null;
            return false;
        }

        /// <summary>
        /// Removes up to <paramref name="amount"/> of the matching item, player inventory first.
        /// Returns whether that much was taken.
        /// </summary>
        public static bool Take(Func<ItemDrop.ItemData, bool> match, int amount)
        {
            // A zero or negative amount counts as taken and removes nothing.
            if (amount <= 0)
            {
                return true;
            }
            // Only containers that can be claimed count toward the amount, so nothing is drained
            // unless the whole amount can be taken.
            int available = Sources().Where(s => s.GetAllItems().Any(match) && Claim(s))
                .SelectMany(s => s.GetAllItems()).Concat(Stored()).Where(match).Sum(i => i.m_stack);
            if (available < amount)
            {
                return false;
            }
            foreach (Inventory source in Sources())
            {
                if (amount <= 0)
                {
                    break;
                }
                List<ItemDrop.ItemData> batch = source.GetAllItems().Where(match).ToList();
                if (batch.Count == 0 || !Claim(source))
                {
                    continue;
                }
                foreach (ItemDrop.ItemData item in batch)
                {
                    if (amount <= 0)
                    {
                        break;
                    }
                    // With 7 wanted and stacks of 5 and 4, this takes 5 and then 2.
                    int taken = Math.Min(amount, item.m_stack);
                    source.RemoveItem(item, taken);
                    amount -= taken;
                }
            }
            foreach (ItemDrop.ItemData stored in Stored().Where(match).ToList())
            {
                if (amount <= 0)
                {
                    break;
                }
                // Remove reports how many it took. With 3 wanted and 2 in the vault, amount drops
                // to 1 and the next matching entry is tried.
                amount -= Storage.Remove(stored.m_dropPrefab.name, amount);
            }
            return amount <= 0;
        }

        /// <summary>
        /// Takes ownership of the container <paramref name="inventory"/> belongs to, so a client write reaches the server.
        /// A container in use by someone else is left alone.
        /// </summary>
        public static bool Claim(Inventory inventory)
        {
            Container container = BaseCrafting.ChestOf(inventory);
            // The player's own inventory, a container with no network view and one this client
            // already owns need no claim.
            if (container == null || container.m_nview == null || container.m_nview.IsOwner())
            {
                return true;
            }
            // A container someone else has open is never taken over.
            if (container.IsInUse())
            {
                return false;
            }
            container.m_nview.ClaimOwnership();
            return true;
        }
    }
}

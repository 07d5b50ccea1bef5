using BepInEx.Configuration;
using HarmonyLib;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment
{
    // The belt's slots: how many, what fits into each, and the shortcuts.
    internal static class BeltStorage
    {
        public static bool HasBelt(Player player) => EquipSlots.ItemIn(player?.m_inventory, SlotKind.Belt) != null;
        public static ItemDrop.ItemData Belt(Player player) => EquipSlots.ItemIn(player?.m_inventory, SlotKind.Belt);

        public static int FoodCapacity(Player player) => Belts.FoodSlots(Belt(player));
        public static int PotionCapacity(Player player) => Belts.PotionSlots(Belt(player));

        // With no belt item given, the worn one decides; while switching, the
        // incoming belt is the one the slots must be measured against.
        public static bool IsAvailable(Player player, SlotKind slot, ItemDrop.ItemData belt = null)
        {
            belt = belt ?? Belt(player);
            int capacity = EquipSlots.IsFood(slot) ? Belts.FoodSlots(belt) : Belts.PotionSlots(belt);
            return EquipSlots.StorageIndex(slot) < capacity;
        }

        // Moves part of a stack into the given slot; the source drops the item
        // once nothing of it is left.
        public static bool MoveAmount(Inventory from, Inventory to, ItemDrop.ItemData item, int amount, Vector2i pos)
        {
            amount = Mathf.Min(amount, item.m_stack);
            // Returns what AddItem reports.
            bool full = to.AddItem(item, amount, pos.x, pos.y, true);
            // The stack is read after AddItem: an emptied source loses the item, otherwise it is
            // only marked changed.
            if (item.m_stack <= 0) from.RemoveItem(item);
            else from.Changed();
            return full;
        }

        // Places an item into a slot: same-type stacks join, an occupant of
        // another type swaps places with the dragged item.
        public static bool StoreIntoSlot(Player player, ItemDrop.ItemData item, Inventory from, int amount, SlotKind slot)
        {
            Inventory inventory = player.m_inventory;
            // Refused for an item the slot does not take, or for a belt slot beyond the worn
            // belt's capacity.
            if (!EquipSlots.Accepts(slot, item) || (EquipSlots.IsStorage(slot) && !IsAvailable(player, slot)))
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_wrong"));
                return false;
            }

            Vector2i pos = EquipSlots.Pos(slot);
            ItemDrop.ItemData occupant = inventory.GetItemAt(pos.x, pos.y);
            // Dropped back where it already lies: nothing to do.
            if (occupant == item) return true;                 // the inventory's own move
            if (occupant == null || occupant.IsSameType(item)) // stacks join
            {
                DeathRecovery.ClearTag(item);
                return MoveAmount(from, inventory, item, amount, pos);
            }
            // Swapping needs the whole stack. A partial drag onto another type is refused without
            // a message.
            if (amount < item.m_stack) return false;           // no empty slot to park a split in

            // Swap: the occupant lands in the dragged item's own slot — refused
            // when that slot does not accept the occupant.
            Vector2i origin = item.m_gridPos;
            // The origin is checked only within the player's inventory. An occupant sent back to
            // another inventory is not tested.
            if (from == inventory && EquipSlots.TryGetSlot(origin, out SlotKind originSlot) && !EquipSlots.Accepts(originSlot, occupant))
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_wrong"));
                return false;
            }
            // The lists are edited directly, so no merge or free-tile search moves anything: each
            // item lands exactly on the other's position. Both leave before either is added back.
            from.m_inventory.Remove(item);
            inventory.m_inventory.Remove(occupant);
            occupant.m_gridPos = origin;
            from.m_inventory.Add(occupant);
            item.m_gridPos = pos;
            inventory.m_inventory.Add(item);
            from.Changed();
            inventory.Changed();
            return true;
        }

        // An open chest takes what a smaller belt no longer can; without one
        // open, the grid's own free space. False when some item has nowhere
        // to go.
        public static bool Evacuate(Player player, ItemDrop.ItemData newBelt = null)
        {
            Inventory inventory = player.m_inventory;
            Inventory chest = OpenChest();
            bool done = true;

            foreach (SlotKind k in EquipSlots.BeltStorage)
            {
                ItemDrop.ItemData item = EquipSlots.ItemIn(inventory, k);
                // With a new belt, items that still fit stay put. Without one, every stored item
                // has to leave.
                if (item == null || (newBelt != null && IsAvailable(player, k, newBelt))) continue;

                // The chest is used only when it can take the whole item.
                if (chest != null && chest.CanAddItem(item))
                {
                    inventory.m_inventory.Remove(item);
                    inventory.Changed();
                    chest.AddItem(item);
                    continue;
                }
                // Otherwise a free tile of the player's own grid.
                Vector2i tile = inventory.FindEmptySlot(inventory.TopFirst(item));
                if (tile.x >= 0)
                {
                    item.m_gridPos = tile;
                    inventory.Changed();
                }
                else done = false;
            }
            return done;
        }

        private static Inventory OpenChest()
        {
            InventoryGui gui = InventoryGui.instance;
            // A container counts only while its panel is shown.
            return gui != null && gui.m_currentContainer != null && gui.m_container.gameObject.activeInHierarchy
                ? gui.m_currentContainer.GetInventory()
                : null;
        }

        public static bool CanSwitchBelt(Player player, ItemDrop.ItemData newBelt)
        {
            if (Evacuate(player, newBelt)) return true;
            player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_belt_full"));
            return false;
        }

        public static bool CanRemoveBelt(Player player)
        {
            if (Evacuate(player)) return true;
            player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_belt_full"));
            return false;
        }

        public static void Use(Player player, SlotKind slot)
        {
            // Nothing happens with no player, no belt, or a slot beyond the belt's capacity.
            if (player == null || !HasBelt(player) || !IsAvailable(player, slot)) return;
            ItemDrop.ItemData item = EquipSlots.ItemIn(player.m_inventory, slot);
            if (item != null) player.UseItem(player.m_inventory, item, true);
        }

        public static ConfigEntry<KeyboardShortcut> Shortcut(SlotKind slot)
        {
            ModConfig c = Plugin.Settings;
            switch (slot)
            {
                case SlotKind.Food1: return c.AtalhoComida1;
                case SlotKind.Food2: return c.AtalhoComida2;
                case SlotKind.Food3: return c.AtalhoComida3;
                case SlotKind.Potion1: return c.AtalhoPocao1;
                case SlotKind.Potion2: return c.AtalhoPocao2;
                // Potion3 and any other kind end here.
                default: return c.AtalhoPocao3;
            }
        }

        // The combination as it reads and is typed: 1, Shift+1, Ctrl+1.
        // Keycodes are "Alpha1"…"Alpha0" for numbers; the player never sees those.
        public static string ShortcutText(SlotKind slot)
        {
            KeyboardShortcut k = Shortcut(slot).Value;
            string main = k.MainKey.ToString();
            // "Alpha1" becomes "1". Keys such as F1 are left as they are.
            if (main.StartsWith("Alpha")) main = main.Substring(5);

            var parts = new System.Collections.Generic.List<string>();
            foreach (KeyCode mod in k.Modifiers)
            {
                // LeftShift becomes Shift, and LeftControl becomes Control and then Ctrl.
                string name = mod.ToString().Replace("Left", "").Replace("Right", "");
                if (name == "Control") name = "Ctrl"; // short, as players type it
                parts.Add(name);
            }
            // The main key goes last, giving "Shift+1".
            parts.Add(main);
            return string.Join("+", parts);
        }

        // The keys are the player's own: not in the menus, not while writing a
        // sign or typing in chat.
        private static bool CanUseShortcuts(Player player)
        {
            return player == Player.m_localPlayer && !player.IsDead()
                && (Chat.instance == null || !Chat.instance.HasFocus())
                && !Console.IsVisible()
                && !Menu.IsVisible()
                && !TextInput.IsVisible()
                && !Minimap.IsOpen()
                && !StoreGui.IsVisible();
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        private static class ShortcutsPatch
        {
            private static void Postfix(Player __instance)
            {
                if (Plugin.Settings == null || !CanUseShortcuts(__instance)) return;

                // IsDown fires only on the frame of the press. Several shortcuts can fire in the
                // same frame.
                foreach (SlotKind k in EquipSlots.BeltStorage)
                    if (Shortcut(k).Value.IsDown()) Use(__instance, k);
            }
        }

        // While a modifier of any belt shortcut is held, the number keys belong
        // to the belt and the hotbar does nothing.
        [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
        private static class HotbarPatch
        {
            private static bool Prefix()
            {
                if (Plugin.Settings == null) return true;
                foreach (SlotKind k in EquipSlots.BeltStorage)
                    foreach (KeyCode mod in Shortcut(k).Value.Modifiers)
                        if (Input.GetKey(mod)) return false;
                return true;
            }
        }
    }
}

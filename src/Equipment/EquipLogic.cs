/*
 * Lets the mod's equipment slots hold items that the game treats as worn. It moves items between
 * the player's grid and the slot positions given by EquipSlots, and sets or clears their equipped
 * flag. PlaceIntoSlot is the central path: EquipItemPatch, UseFromContainerPatch,
 * DropFromSlotPatch and DeathRecovery.RestoreTagged all place items through it. TakeOut and
 * ReleaseAll move items back out of the slots. The shared Busy flag is raised around every
 * internal move, so the equip, unequip and drop patches let the game's own calls through instead
 * of redirecting them. The remaining patches count flagged slot items for equipped checks, status
 * effects, modifiers and eitr regeneration, and leave slot items out of free-cell counts.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn;
using RunasDeYggdrasil.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment;

/// Espaços de equipamento do mod: colocar e tirar itens dos espaços, e os ganchos que fazem o jogo
/// tratar os itens desses espaços como vestidos.
internal static class EquipLogic
{
    /// Enquanto nosso código mexe no inventário, as travas de equipamento não interferem.
    internal static bool Busy;

    /// <summary>
    /// Yields null for a null player, so callers check the result rather than the player alone.
    /// </summary>
    private static Inventory InventoryOf(Player player) => player?.m_inventory;

    private static void MoveWithin(Inventory inventory, ItemDrop.ItemData item, Vector2i pos)
    {
        item.m_gridPos = pos;
        inventory.Changed();
    }

    /// <summary>
    /// Edits the raw m_inventory lists directly, so no stacking or merging takes place; Changed is
    /// raised on both sides so each view refreshes.
    /// </summary>
    private static void MoveAcross(Inventory from, Inventory to, ItemDrop.ItemData item, Vector2i pos)
    {
        from.m_inventory.Remove(item);
        from.Changed();
        item.m_gridPos = pos;
        to.m_inventory.Add(item);
        to.Changed();
    }

    private static void Move(Inventory from, Inventory to, ItemDrop.ItemData item, Vector2i pos)
    {
        // Within one inventory only the position changes, which avoids removing and re-adding the
        // item in the same list.
        if (from == to)
            MoveWithin(to, item, pos);
        else
            MoveAcross(from, to, item, pos);
    }

    /// Põe o item no espaço; o que estava lá vai para a posição de origem do item.
    public static bool PlaceIntoSlot(Player player, ItemDrop.ItemData item, Inventory from, SlotKind slot)
    {
        var inventory = InventoryOf(player);
        if (player == null || item == null || from == null || inventory == null)
            return false;
        if (!EquipSlots.Accepts(slot, item))
        {
            player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_wrong"));
            return false;
        }

        var onSlot = EquipSlots.ItemIn(inventory, slot);
        // Placing the item that already fills the slot counts as success and changes nothing.
        if (onSlot == item)
            return true;
        if (slot == SlotKind.Belt && onSlot != null && !BeltStorage.CanSwitchBelt(player, item))
            return false;
        // Only one trinket can be worn; a worn trinket is allowed only when it is the item being
        // displaced from this slot.
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trinket
            && player.m_trinketItem != null && player.m_trinketItem != onSlot)
        {
            player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_one_trinket"));
            return false;
        }

        if (player.InAttack() || player.InDodge())
            return false;
        if (item.m_shared.m_useDurability && item.m_durability <= 0f)
        {
            player.Message(
                MessageHud.MessageType.Center,
                Texts.T("runas_eq_broken")
            );
            return false;
        }

        // originPos is read before any move because the displaced item is sent back to this cell.
        var originPos = item.m_gridPos;
        var originSlot = SlotKind.Helmet;
        // fromRow is true only when the item leaves one of the player's own slots; then the
        // displaced item is swapped into that origin slot, which must accept it. For example, a
        // ring dragged from Ring1 onto an occupied Ring2 sends the other ring to Ring1.
        bool fromRow = from == inventory && EquipSlots.TryGetSlot(originPos, out originSlot);
        if (onSlot != null && fromRow && !EquipSlots.Accepts(originSlot, onSlot))
        {
            player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_wrong"));
            return false;
        }

        // While Busy is set, the UnequipItem and EquipItem calls below skip the redirecting
        // patches instead of moving items again.
        Busy = true;
        try
        {
            if (onSlot != null)
            {
                // The displaced item is unequipped without effects and its flag is cleared,
                // because the game's unequip may not touch items that were only flagged.
                player.UnequipItem(onSlot, false);
                onSlot.m_equipped = false;
                Move(inventory, from, onSlot, originPos);
                // In a swap between slots, the displaced item is worn again in its new slot,
                // silently.
                if (fromRow)
                    Equip(player, onSlot, false);
            }
            Move(from, inventory, item, EquipSlots.Pos(slot));

            // If equipping fails, every step is reversed: the item returns to originPos, and any
            // displaced item goes back into the slot and is re-equipped.
            if (!Equip(player, item, true))
            {
                Move(inventory, from, item, originPos);
                if (onSlot != null)
                {
                    Move(from, inventory, onSlot, EquipSlots.Pos(slot));
                    Equip(player, onSlot, false);
                }
                return false;
            }
            // A placed item loses its death marker, so a later grave restore does not act on it
            // again.
            DeathRecovery.ClearTag(item);
            return true;
        }
        finally { Busy = false; }
    }

    /// Nos espaços do mod (menos totens) o item só é marcado como equipado; o resto passa pelo
    /// EquipItem do jogo.
    private static bool Equip(Player player, ItemDrop.ItemData item, bool effects)
    {
        // Items in mod-managed slots are only flagged. Trinkets still go through the game's
        // EquipItem, which is what fills m_trinketItem.
        bool modSlot = EquipSlots.TryGetSlot(item.m_gridPos, out var slot) && EquipSlots.IsModManaged(slot);
        bool trinket = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trinket;
        if (modSlot && !trinket)
        {
            item.m_equipped = true;
            player.SetupEquipment();
            if (effects)
                player.TriggerEquipEffect(item);
            return true;
        }
        // Callers hold Busy, so EquipItemPatch lets this call through.
        return player.EquipItem(item, effects);
    }

    /// O destino pode ser outro inventário, como o baú aberto.
    public static bool TakeOut(Player player, SlotKind slot, Inventory to = null, Vector2i? target = null)
    {
        var inventory = InventoryOf(player);
        var item = EquipSlots.ItemIn(inventory, slot);
        if (item == null)
            return false;
        // With no target inventory given, the item goes back into the player's own grid.
        to = to ?? inventory;
        if (slot == SlotKind.Belt && !BeltStorage.CanRemoveBelt(player))
            return false;

        // An explicit target cell wins; otherwise the first empty cell is used. x < 0 means none
        // was found, and an occupied target is refused.
        var pos = target ?? to.FindEmptySlot(to.TopFirst(item));
        if (pos.x < 0 || to.GetItemAt(pos.x, pos.y) != null)
        {
            player.Message(MessageHud.MessageType.Center,
                Texts.T(to == inventory ? "runas_eq_no_room" : "runas_eq_no_room_chest"));
            return false;
        }

        Busy = true;
        try
        {
            // Unequip plays effects here; the flag is also cleared directly to cover items that
            // were only flagged.
            player.UnequipItem(item, true);
            item.m_equipped = false;
            Move(inventory, to, item, pos);
            // SetupEquipment is refreshed after the move so the worn set matches the slots.
            player.SetupEquipment();
        }
        finally { Busy = false; }
        return true;
    }

    /// Esvazia todos os espaços ocupados; devolve quantos não couberam.
    public static int ReleaseAll(Player player, bool keepEquipped, out int moved)
    {
        moved = 0;
        // stuck counts items that found no free cell or that TakeOut refused; moved counts those
        // released.
        int stuck = 0;
        var inventory = InventoryOf(player);
        foreach (var slot in EquipSlots.All)
        {
            var item = EquipSlots.ItemIn(inventory, slot);
            if (item == null)
                continue;
            // Each pass searches again, so earlier released items already fill cells. With three
            // occupied slots and two free cells, keepEquipped ends with moved 2 and stuck 1.
            var pos = inventory.FindEmptySlot(inventory.TopFirst(item));
            if (pos.x < 0)
            {
                stuck++;
                continue;
            }
            // keepEquipped moves the item into the grid with its equipped flag unchanged.
            if (keepEquipped)
            {
                Busy = true;
                try { MoveWithin(inventory, item, pos); }
                finally { Busy = false; }
                player.SetupEquipment();
            }
            else if (!TakeOut(player, slot, inventory, pos))
            {
                stuck++;
                continue;
            }
            moved++;
        }
        return stuck;
    }

    /// Espaço de destino: o fixo do item (o segundo anel se o primeiro estiver ocupado), senão o extra
    /// do totem vestido, senão o primeiro extra livre.
    private static SlotKind? TargetSlot(Player player, ItemDrop.ItemData item)
    {
        var slot = EquipSlots.FixedSlotFor(item);
        var inventory = InventoryOf(player);
        // Example: with Ring1 full and Ring2 empty, Ring2 is chosen; with both full, Ring1 is
        // returned and PlaceIntoSlot swaps.
        if (slot == SlotKind.Ring1 && EquipSlots.ItemIn(inventory, SlotKind.Ring1) != null
            && EquipSlots.ItemIn(inventory, SlotKind.Ring2) == null)
            return SlotKind.Ring2;
        if (slot != null)
            return slot;

        // A new trinket targets the extra that holds the worn one. PlaceIntoSlot then sees that
        // trinket as the displaced item and passes its one-trinket check.
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trinket
            && player.m_trinketItem != null)
            // Totens sobrepõem: o novo ocupa o espaço do vestido
            foreach (var extra in EquipSlots.Extras)
                if (EquipSlots.ItemIn(inventory, extra) == player.m_trinketItem)
                    return extra;
        foreach (var extra in EquipSlots.Extras)
            if (EquipSlots.ItemIn(inventory, extra) == null)
                return extra;
        // null means every extra is full; callers show the "extras full" message.
        return null;
    }

    /// <summary>
    /// The capacity patches below apply only to the local player's inventory.
    /// </summary>
    private static bool IsPlayerInventory(Inventory inventory) =>
        Player.m_localPlayer != null && Player.m_localPlayer.m_inventory == inventory;

    /// Conta só os itens dentro da altura da grade.
    private static int VisibleCount(Inventory inventory)
    {
        // Anything at y >= m_height is left out of the count. Example: 8×4 grid, 30 items in rows
        // 0–3 and 5 beyond them give 2 free cells.
        int n = 0;
        foreach (var item in inventory.m_inventory)
            if (item.m_gridPos.y < inventory.m_height)
                n++;
        return n;
    }

    private static int Cells(Inventory inventory) => inventory.m_width * inventory.m_height;

    /// Equipar um item gerenciado o leva para o seu espaço.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    private static class EquipItemPatch
    {
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects, ref bool __result)
        {
            // Internal moves, non-players and unmanaged items keep the game's behaviour.
            if (Busy || __instance is not Player player || !EquipSlots.IsManaged(item))
                return true;
            var inventory = InventoryOf(player);
            // An item outside the player's inventory, such as one in a chest, is left to the game
            // here; UseFromContainerPatch covers use from a chest.
            if (inventory == null || !inventory.ContainsItem(item))
                return true;

            // An item already in a slot that accepts it is equipped where it is. Mod-managed
            // non-trinkets are only flagged; everything else continues to the game's method.
            if (EquipSlots.TryGetSlot(item.m_gridPos, out var slot) && EquipSlots.Accepts(slot, item))
            {
                if (EquipSlots.IsModManaged(slot) && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Trinket)
                {
                    item.m_equipped = true;
                    player.SetupEquipment();
                    __result = true;
                    return false;
                }
                return true;
            }

            var target = TargetSlot(player, item);
            if (target == null)
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_extras_full"));
                __result = false;
                return false;
            }
            // Otherwise the item is moved into its target slot, and the original method is
            // skipped.
            __result = PlaceIntoSlot(player, item, inventory, target.Value);
            return false;
        }
    }

    /// Equipar de dentro de um baú entra no mesmo fluxo: o item vai para seu próprio espaço.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
    private static class UseFromContainerPatch
    {
        private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
        {
            // Acts only on GUI use of an item in an inventory other than the player's own, such as
            // an open chest.
            if (!fromInventoryGui || __instance is not Player player || inventory == null)
                return true;
            var own = InventoryOf(player);
            if (inventory == own || !EquipSlots.IsManaged(item) || !inventory.ContainsItem(item))
                return true;

            // A death marker wins when its slot is empty and accepts the item. For example, a
            // helmet taken from a grave returns to the empty Helmet slot; otherwise TargetSlot
            // chooses.
            var slot = DeathRecovery.TryGetTag(item, out var tagged)
                       && EquipSlots.ItemIn(own, tagged) == null && EquipSlots.Accepts(tagged, item)
                ? tagged
                : TargetSlot(player, item);
            if (slot == null)
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_extras_full"));
                return false;
            }
            // The game's UseItem is skipped whether or not placement succeeds.
            PlaceIntoSlot(player, item, inventory, slot.Value);
            return false;
        }
    }

    /// Item desequipado na linha dos espaços vai para uma célula livre da grade.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
    private static class UnequipItemPatch
    {
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item)
        {
            // Acts only after a real unequip by the game, never during internal moves, which leave
            // the item's new position as set.
            if (Busy || item == null || item.m_equipped || __instance is not Player)
                return;

            var inventory = InventoryOf((Player)__instance);
            if (inventory == null || !inventory.ContainsItem(item) || !EquipSlots.IsSlotRow(item.m_gridPos))
                return;

            var pos = inventory.FindEmptySlot(inventory.TopFirst(item));
            // With no free cell, the unequipped item stays on the slot row.
            if (pos.x >= 0)
                MoveWithin(inventory, item, pos);
        }
    }

    /// Só caem no chão os itens fora da grade que também não estão num espaço do mod.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropInvalidItems))]
    private static class DropInvalidItemsPatch
    {
        /// <summary>
        /// Replaces the game's method. An item outside the grid bounds is dropped unless its
        /// position is a mod slot.
        /// </summary>
        private static bool Prefix(Humanoid __instance)
        {
            if (__instance is not Player player)
                return true;
            var inventory = InventoryOf(player);
            if (inventory == null)
                return true;

            var lost = new List<ItemDrop.ItemData>();
            foreach (var item in inventory.GetAllItems())
            {
                var pos = item.m_gridPos;
                bool inGrid = pos.x >= 0 && pos.y >= 0
                              && pos.x < inventory.GetWidth() && pos.y < inventory.GetHeight();
                if (!inGrid && !EquipSlots.TryGetSlot(pos, out _))
                    lost.Add(item);
            }
            if (lost.Count > 0)
            {
                ZLog.Log($"Dropping {lost.Count} invalid positioned items.");
                foreach (var item in lost)
                    player.DropItem(inventory, item, item.m_stack);
            }
            // Returning false stops the game from dropping slot items itself.
            return false;
        }
    }

    /// O cinto que não pode sair não é largado; enquanto se larga um item, as travas de equipamento
    /// ficam de lado.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropItem))]
    private static class DropItemPatch
    {
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result, out bool __state)
        {
            // __state keeps the earlier Busy value so nested calls keep it; the Finalizer restores
            // it even if DropItem throws.
            __state = Busy;
            // A belt that BeltStorage won't release stays in its slot, and the drop reports false.
            if (!Busy && __instance is Player player && item != null
                && EquipSlots.ItemIn(player.m_inventory, SlotKind.Belt) == item && !BeltStorage.CanRemoveBelt(player))
            {
                __result = false;
                return false;
            }
            // Busy during the drop keeps UnequipItemPatch from moving the item before it leaves.
            Busy = true;
            return true;
        }

        private static void Finalizer(bool __state) => Busy = __state;
    }

    /// Item marcado como equipado num espaço do mod conta como vestido para o jogo.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.IsItemEquiped))]
    private static class IsItemEquipedPatch
    {
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (__result || item == null || !item.m_equipped || __instance is not Player)
                return;
            // The equipped flag alone is not enough: the item must sit in a mod-managed slot of
            // this humanoid's inventory.
            if (EquipSlots.TryGetSlot(item.m_gridPos, out var slot) && EquipSlots.IsModManaged(slot)
                && __instance.m_inventory.ContainsItem(item))
                __result = true;
        }
    }

    /// Efeitos de equipamento: os dos itens vestidos e conjuntos do jogo, mais os dos extras e anéis
    /// ativos.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UpdateEquipmentStatusEffects))]
    private static class StatusEffectsPatch
    {
        private static bool Prefix(Humanoid __instance)
        {
            if (__instance is not Player player)
                return true;

            // The wanted effects are rebuilt each call. The HashSet adds an effect shared by two
            // rings only once.
            var wanted = new HashSet<StatusEffect>();
            foreach (var equipped in new[]
                     {
                         player.m_leftItem, player.m_rightItem, player.m_chestItem, player.m_legItem,
                         player.m_helmetItem, player.m_shoulderItem, player.m_utilityItem, player.m_trinketItem
                     })
            {
                if (equipped != null && equipped.m_shared.m_equipStatusEffect)
                    wanted.Add(equipped.m_shared.m_equipStatusEffect);
            }
            // The set check covers seven fields; the trinket is not among them.
            foreach (var setSlot in new[]
                     {
                         player.m_leftItem, player.m_rightItem, player.m_chestItem, player.m_legItem,
                         player.m_helmetItem, player.m_shoulderItem, player.m_utilityItem
                     })
            {
                if (player.HaveSetEffect(setSlot))
                    wanted.Add(setSlot.m_shared.m_setStatusEffect);
            }
            foreach (var extra in EquipSlots.ActiveExtras(player))
                if (extra.m_shared.m_equipStatusEffect)
                    wanted.Add(extra.m_shared.m_equipStatusEffect);
            foreach (var ring in EquipSlots.ActiveRings(player))
                if (ring.m_shared.m_equipStatusEffect)
                    wanted.Add(ring.m_shared.m_equipStatusEffect);

            var seman = __instance.m_seman;
            // Effects no longer wanted are removed, new ones added, and then the stored set is
            // replaced, so unchanged effects are not restarted.
            foreach (var effect in __instance.m_equipmentStatusEffects)
                if (!wanted.Contains(effect))
                    seman.RemoveStatusEffect(effect.NameHash(), false);
            foreach (var effect in wanted)
                if (!__instance.m_equipmentStatusEffects.Contains(effect))
                    seman.AddStatusEffect(effect, false, 0, 0f);

            __instance.m_equipmentStatusEffects.Clear();
            __instance.m_equipmentStatusEffects.UnionWith(wanted);
            return false;
        }
    }

    /// Os modificadores dos extras ativos entram na soma do equipamento.
    [HarmonyPatch(typeof(Player), nameof(Player.UpdateModifiers))]
    private static class ModifiersPatch
    {
        private static void Postfix(Player __instance)
        {
            var fields = Player.s_equipmentModifierSourceFields;
            // Without the game's field list there is nothing to add.
            if (fields == null)
                return;
            // Index i pairs each modifier field with its matching value, and each active extra
            // adds its own values.
            foreach (var extra in EquipSlots.ActiveExtras(__instance))
                for (int i = 0; i < __instance.m_equipmentModifierValues.Length; i++)
                    __instance.m_equipmentModifierValues[i] += (float)fields[i].GetValue(extra.m_shared);
        }
    }

    /// A regeneração de eitr dos extras ativos entra no modificador do equipamento.
    [HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentEitrRegenModifier))]
    private static class EitrRegenPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            // Each active extra's eitr regeneration adds to the game's total.
            foreach (var extra in EquipSlots.ActiveExtras(__instance))
                __result += extra.m_shared.m_eitrRegenModifier;
        }
    }

    /// Durante a criação do túmulo as travas de equipamento ficam de lado.
    [HarmonyPatch(typeof(Player), nameof(Player.CreateTombStone))]
    private static class TombStonePatch
    {
        /// <summary>
        /// Busy lets DeathRecovery's marking and unequipping run during tombstone creation without
        /// redirects; the Finalizer resets it even on an exception.
        /// </summary>
        private static void Prefix() => Busy = true;

        private static void Finalizer() => Busy = false;
    }

    /// No inventário do jogador, as células livres contam só a grade visível.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.HaveEmptySlot))]
    private static class HaveEmptySlotPatch
    {
        private static void Postfix(Inventory __instance, ref bool __result)
        {
            // The game's answer is replaced by a count over the visible rows alone.
            if (IsPlayerInventory(__instance))
                __result = VisibleCount(__instance) < Cells(__instance);
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetEmptySlots))]
    private static class GetEmptySlotsPatch
    {
        private static void Postfix(Inventory __instance, ref int __result)
        {
            // Example: 32 cells with 30 visible items gives 2.
            if (IsPlayerInventory(__instance))
                __result = Cells(__instance) - VisibleCount(__instance);
        }
    }

    /// Quando o jogo nega, o inventário do jogador aceita se os montes abertos mais as células livres da
    /// grade visível comportarem a quantidade.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.CanAddItem), new[] { typeof(ItemDrop.ItemData), typeof(int) })]
    private static class CanAddItemPatch
    {
        private static void Postfix(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
        {
            if (__result || !IsPlayerInventory(__instance))
                return;
            // A stack of zero or less means the whole stack.
            if (stack <= 0)
                stack = item.m_stack;
            // Example: 10 units of free stack space, 2 spare cells and a max stack of 50 give room
            // for 110, so a stack of 60 fits.
            int spare = Cells(__instance) - VisibleCount(__instance);
            __result = __instance.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel)
                       + spare * item.m_shared.m_maxStackSize >= stack;
        }
    }

    /// Soltar um item arrastado de um espaço do mod: move, troca ou tira conforme o espaço e o alvo.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    private static class DropFromSlotPatch
    {
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
        {
            var player = Player.m_localPlayer;
            var dragged = __instance.m_dragItem;
            if (player == null || !__instance.m_dragGo || dragged == null)
                return true;
            var inventory = InventoryOf(player);
            // Acts only when the drag started in one of the player's own slots.
            if (__instance.m_dragInventory != inventory || !EquipSlots.TryGetSlot(dragged.m_gridPos, out var origin))
                return true;

            var to = grid.GetInventory();
            // For stack slots, an empty or same-type target gets the dragged amount. A different
            // item that the origin slot accepts is stored into that slot from the target's
            // inventory.
            if (EquipSlots.IsStackSlot(origin))
            {
                if (item == null || item.IsSameType(dragged))
                    BeltStorage.MoveAmount(inventory, to, dragged, __instance.m_dragAmount, pos);
                else if (EquipSlots.Accepts(origin, item))
                    BeltStorage.StoreIntoSlot(player, item, to, item.m_stack, origin);
                else
                    player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_wrong"));
            }
            else if (item == null)
                TakeOut(player, origin, to, pos);
            else if (EquipSlots.Accepts(origin, item))
                PlaceIntoSlot(player, item, to, origin);
            else
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_wrong"));

            // The drag ends and the game's handling is skipped even when nothing moved.
            __instance.m_moveItemEffects.Create(__instance.transform.position, Quaternion.identity);
            __instance.SetupDragItem(null, null, 1);
            return false;
        }
    }
}

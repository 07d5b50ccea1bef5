using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace RunasDeYggdrasil.Equipment;

// Subir o nível de um item devolve uma cópia recriada e descarta o original, o que
// tirava ele das bolsas e do cinto. Este patch lembra onde o item estava, suspende a lógica
// de equipamento durante o craft e recoloca a cópia na mesma casa, com os dados
// customizados que o item original guardava.
[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
internal static class UpgradeKeep
{
    /// <summary>
    /// Carries the Prefix snapshot to the Finalizer. Before lists the items held before crafting,
    /// so the upgraded copy is the new item that is not in it.
    /// </summary>
    private sealed class State
    {
        public ItemDrop.ItemData Old;
        public string Prefab;
        public Dictionary<string, string> Data;
        public SlotKind? Slot;
        public HashSet<ItemDrop.ItemData> Before;
    }

    private static void Prefix(InventoryGui __instance, Player player, out State __state)
    {
        __state = null;
        ItemDrop.ItemData old = __instance.m_craftUpgradeItem;
        // Other players and non-upgrade crafts leave the state null, so the Finalizer does nothing
        // for them.
        if (old == null || player == null || player != Player.m_localPlayer) return;

        Inventory inv = player.GetInventory();
        __state = new State
        {
            Old = old,
            Prefab = old.m_dropPrefab != null ? old.m_dropPrefab.name : null,
            Data = old.m_customData != null ? new Dictionary<string, string>(old.m_customData) : null,
            Slot = EquipSlots.TryGetSlot(old.m_gridPos, out SlotKind k) ? k : (SlotKind?)null,
            Before = new HashSet<ItemDrop.ItemData>(inv.GetAllItems()),
        };
        EquipLogic.Busy = true;
    }

    private static void Finalizer(Player player, State __state)
    {
        if (__state == null) return;
        // Busy is cleared first, before any early return, and Harmony runs the Finalizer even when
        // DoCrafting throws, so equipment logic is never left suspended.
        EquipLogic.Busy = false;

        Inventory inv = player.GetInventory();
        if (inv.ContainsItem(__state.Old)) return;   // o craft falhou e o original sobreviveu

        // Takes the first new item with the same prefab name. A new item from another prefab is
        // never picked.
        ItemDrop.ItemData fresh = inv.GetAllItems().FirstOrDefault(i =>
            !__state.Before.Contains(i) && i.m_dropPrefab != null && i.m_dropPrefab.name == __state.Prefab);
        if (fresh == null) return;

        if (__state.Data != null)
            foreach (KeyValuePair<string, string> kv in __state.Data) fresh.m_customData[kv.Key] = kv.Value;
        // Returns the copy to its slot only when that slot is still empty.
        if (__state.Slot.HasValue && EquipSlots.ItemIn(inv, __state.Slot.Value) == null)
            EquipLogic.PlaceIntoSlot(player, fresh, inv, __state.Slot.Value);
    }
}

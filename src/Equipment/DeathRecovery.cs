using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn;

namespace RunasDeYggdrasil.Equipment;

/// Ao morrer, cada item nos espaços de equipamento recebe um marcador com o seu espaço de origem e vai
/// para o túmulo. Ao pegar tudo do túmulo, o item marcado volta ao seu espaço se este estiver livre; o
/// marcador é retirado em todo caso.
internal static class DeathRecovery
{
    public const string Tag = "RdY.EspacoMorte";

    public static bool TryGetTag(ItemDrop.ItemData item, out SlotKind slot)
    {
        slot = SlotKind.Helmet;
        return item?.m_customData != null
            && item.m_customData.TryGetValue(Tag, out var text)
            && System.Enum.TryParse(text, out slot);
    }

    public static void ClearTag(ItemDrop.ItemData item) => item?.m_customData?.Remove(Tag);

    /// Chave global do mundo que mantém o equipamento na morte.
    private static bool KeepEquipOnDeath() => ZoneSystem.instance != null
        && ZoneSystem.instance.GetGlobalKey(GlobalKeys.DeathKeepEquip);

    private static bool IsGrave(Container container) =>
        container != null && container.GetComponent<TombStone>() != null;

    /// Traz os marcados de volta aos espaços de origem; espaço já ocupado só tira o marcador.
    public static void RestoreTagged(Player player, Inventory grave)
    {
        // ToList takes a snapshot because restoring moves items out of the grave during the loop.
        // Slot is read after TryGetTag in the same initializer, so it holds the parsed value.
        var tagged = grave.GetAllItems()
            .Select(i => new { Item = i, Ok = TryGetTag(i, out var slot), Slot = slot })
            .Where(x => x.Ok)
            .OrderBy(x => (int)x.Slot)
            .ToList();
        foreach (var entry in tagged)
        {
            // An occupied slot keeps its item. The tagged one stays in the grave and moves with
            // the normal take-all.
            if (EquipSlots.ItemIn(player.m_inventory, entry.Slot) != null)
            {
                ClearTag(entry.Item);
                continue;
            }
            // Alt slots go straight to belt storage, storage slots need a belt, and the rest are
            // worn slots.
            bool returned = EquipSlots.IsAlt(entry.Slot)
                ? BeltStorage.StoreIntoSlot(player, entry.Item, grave, entry.Item.m_stack, entry.Slot)
                : EquipSlots.IsStorage(entry.Slot)
                    ? BeltStorage.HasBelt(player) && BeltStorage.StoreIntoSlot(player, entry.Item, grave,
                        entry.Item.m_stack, entry.Slot)
                    : EquipLogic.PlaceIntoSlot(player, entry.Item, grave, entry.Slot);
            // The tag is cleared even when the return fails, so a later take-all won't try again.
            ClearTag(entry.Item);
            if (!returned)
                Jotunn.Logger.LogInfo($"Marcador: {entry.Item.m_shared.m_name} não voltou ao espaço {entry.Slot}.");
        }
    }

    /// Antes do túmulo: apaga marcadores antigos, marca cada item com o seu espaço e, sem a chave de
    /// manter o equipamento, desequipa os extras ativos.
    [HarmonyPatch(typeof(Player), nameof(Player.CreateTombStone))]
    private static class TombStonePatch
    {
        /// <summary>
        /// Runs first so the tags exist before the grave is built. Old tags are cleared first so an
        /// item never keeps the slot from an earlier death.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix(Player __instance)
        {
            var inventory = __instance.m_inventory;
            foreach (var item in inventory.GetAllItems())
                ClearTag(item);

            foreach (var slot in EquipSlots.All)
            {
                var item = EquipSlots.ItemIn(inventory, slot);
                if (item != null)
                    item.m_customData[Tag] = slot.ToString();
            }
            if (!KeepEquipOnDeath())
                foreach (var extra in EquipSlots.ActiveExtras(__instance).ToList())
                    extra.m_equipped = false;
        }
    }

    /// Os itens marcados vão para linhas próprias abaixo dos demais itens do túmulo, na ordem dos
    /// espaços; a altura do túmulo cresce para que caibam.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveInventoryToGrave))]
    private static class GravePatch
    {
        private static void Postfix(Inventory __instance)
        {
            var tagged = __instance.m_inventory
                .Where(i => TryGetTag(i, out _))
                .OrderBy(i => {
                    TryGetTag(i, out var slot);
                    return (int)slot;
                })
                .ToList();
            if (tagged.Count == 0)
                return;

            int width = __instance.m_width;
            // Tagged rows start at row 4 at the latest, or just below the lowest untagged item.
            // Example: width 8, height 4 and 10 tagged items put 8 in row 4 and 2 in row 5, and
            // the height becomes 4 + 2 = 6.
            int height = System.Math.Min(__instance.m_height, 4);
            foreach (var item in __instance.m_inventory)
                if (!tagged.Contains(item) && item.m_gridPos.y >= height)
                    height = item.m_gridPos.y + 1;

            for (int i = 0; i < tagged.Count; i++)
                tagged[i].m_gridPos = new Vector2i(i % width, height + i / width);

            __instance.SetHeight(height + (tagged.Count + width - 1) / width);
            __instance.Changed(false, false);
        }
    }

    /// Durante a resposta de pegar tudo de um túmulo, lembra o inventário do túmulo.
    [HarmonyPatch(typeof(Container), nameof(Container.RPC_TakeAllResponse))]
    private static class TakeAllResponsePatch
    {
        private static void Prefix(Container __instance)
        {
            // _grave is set only while a take-all from a grave runs. The finalizer clears it even
            // when the call throws.
            _grave = IsGrave(__instance) ? __instance.GetInventory() : null;
        }

        private static void Finalizer() => _grave = null;
    }

    /// O mesmo pelo botão de pegar tudo.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTakeAll))]
    private static class TakeAllButtonPatch
    {
        private static void Prefix(InventoryGui __instance)
        {
            _grave = IsGrave(__instance.m_currentContainer)
                ? __instance.m_currentContainer.GetInventory()
                : null;
        }

        private static void Finalizer() => _grave = null;
    }

    private static Inventory _grave;

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveAll))]
    private static class MoveAllPatch
    {
        private static void Prefix(Inventory __instance, Inventory fromInventory)
        {
            var player = Player.m_localPlayer;
            if (_grave == null || fromInventory != _grave || player == null
                || __instance != player.m_inventory)
                return;
            // As a prefix, this sends tagged items to their slots before MoveAll moves the rest as
            // usual.
            RestoreTagged(player, fromInventory);
        }
    }

    /// O túmulo cabe quando os itens que não voltam a um espaço livre cabem nas células livres e o peso
    /// somado não passa do limite do jogador.
    [HarmonyPatch(typeof(TombStone), nameof(TombStone.EasyFitInInventory))]
    private static class EasyFitPatch
    {
        private static void Postfix(TombStone __instance, Player player, ref bool __result)
        {
            if (__result || player == null)
                return;

            var grave = __instance.m_container.GetInventory();
            int back = 0;
            // An item needs a free cell only when it can't go back to an empty tagged slot and
            // open stacks can't take its whole stack. The weight check below still counts the
            // whole grave.
            foreach (var item in grave.GetAllItems())
                if ((!TryGetTag(item, out var slot) || EquipSlots.ItemIn(player.m_inventory, slot) != null)
                    && player.m_inventory.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) < item.m_stack)
                    back++;

            bool slots = player.m_inventory.GetEmptySlots() >= back;
            bool weight = player.m_inventory.GetTotalWeight() + grave.GetTotalWeight() <= player.GetMaxCarryWeight();
            __result = slots && weight;
        }
    }
}

/*
 * Keeps the equipped bag's contents as a game Inventory serialized into the bag item's custom
 * data, and patches Inventory methods so that grid respects the bag's capacity and refuses bags.
 * Current builds or reuses a single cached inventory for the equipped bag, loads it from custom
 * data and hooks SaveCurrent to m_onChanged, so each change writes the contents and total weight
 * back to the item. Release saves and unhooks when the bag changes or is removed. Patches on the
 * player's inventory spill items that don't fit into the bag, and the weight patch adds the stored
 * content weight, reduced by the bag, to the bag item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Text;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace RunasDeYggdrasil.Equipment
{
    internal static class BagStorage
    {
        public const string DataKey = "RdY.Bolsa";
        public const string WeightKey = "RdY.BolsaPeso";
        /// <summary>
        /// Grid width; Current derives the row count from the capacity.
        /// </summary>
        public const int Width = 8;

        /// <summary>
        /// Every inventory built by Current is added here so patches on shared Inventory methods
        /// can tell bag grids from others; Release removes it, leaving at most the live one.
        /// </summary>
        private static readonly HashSet<Inventory> BagInventories = new HashSet<Inventory>();

        /// <summary>
        /// The cached pair: Current and Release always set both together or clear both.
        /// </summary>
        private static ItemDrop.ItemData _bag;
        private static Inventory _inventory;

        public static ItemDrop.ItemData Bag(Player player)
        {
            return EquipSlots.ItemIn(player?.m_inventory, SlotKind.Bag);
        }

        public static int Capacity(ItemDrop.ItemData bag)
        {
            return Bags.Capacity(bag);
        }

        public static bool IsBagInventory(Inventory inventory)
        {
            return inventory != null && BagInventories.Contains(inventory);
        }

        // O conteúdo da bolsa equipada vira um inventário do próprio jogo,
        // guardado nos dados do item da bolsa.
        public static Inventory Current(Player player)
        {
            var bag = Bag(player);
            if (bag == null)
            {
                Release();
                return null;
            }
            // The same bag item reuses its grid instead of reloading it from custom data.
            if (bag == _bag && _inventory != null)
            {
                return _inventory;
            }
            Release();
            _bag = bag;
            // Rows are the capacity rounded up to whole rows: capacity 10 gives 2 rows of 8, and
            // IsCellAllowed blocks the 6 extra cells. A capacity of 0 still gets one row.
            var cells = Mathf.Max(1, Capacity(bag));
            _inventory = new Inventory("$" + bag.m_shared.m_name.TrimStart('$'), null, Width, (cells + Width - 1) / Width);
            BagInventories.Add(_inventory);
            // Loading before hooking m_onChanged keeps the fill from saved data from calling
            // SaveCurrent.
            Load(bag, _inventory);
            _inventory.m_onChanged += SaveCurrent;
            return _inventory;
        }

        private static void Release()
        {
            if (_inventory != null)
            {
                // Saves before unhooking, so the last state is written into the outgoing bag item.
                SaveCurrent();
                _inventory.m_onChanged -= SaveCurrent;
                BagInventories.Remove(_inventory);
            }
            _bag = null;
            _inventory = null;
        }

        // As casas que passam da capacidade da bolsa não recebem item.
        public static bool IsCellAllowed(Inventory inventory, int x, int y)
        {
            // Cells are numbered row by row: with capacity 10, (1,1) is index 9 and allowed, (2,1)
            // is index 10 and refused. Other inventories, and bag grids that are no longer
            // current, always pass.
            return !IsBagInventory(inventory) || inventory != _inventory || _bag == null
                || y * Width + x < Capacity(_bag);
        }

        private static void SaveCurrent()
        {
            if (_bag == null || _inventory == null)
            {
                return;
            }
            var pkg = new ZPackage();
            _inventory.Save(pkg);
            // The ZPackage bytes are stored as base64 because m_customData holds strings.
            _bag.m_customData[DataKey] = Convert.ToBase64String(pkg.GetArray());
            _bag.m_customData[WeightKey] = _inventory.GetTotalWeight().ToString(CultureInfo.InvariantCulture);
            // O peso de carga também vive no item do inventário: a mudança das
            // casas chega até ele sem avisar — o cálculo de peso confiaria no
            // número guardado de antes e deixaria o personagem andar além do máximo.
            Player.m_localPlayer?.m_inventory?.Changed(false, false);
        }

        private static void Load(ItemDrop.ItemData bag, Inventory inventory)
        {
            // Without saved data the new grid stays empty; unreadable data only logs a warning, so
            // opening the bag does not throw.
            if (bag.m_customData == null || !bag.m_customData.TryGetValue(DataKey, out var data) || string.IsNullOrEmpty(data))
            {
                return;
            }
            try
            {
                inventory.Load(new ZPackage(Convert.FromBase64String(data)));
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Bolsa: conteúdo ilegível ({ex.Message}).");
            }
        }

        // O peso do conteúdo guardado no item da bolsa.
        public static float ContentWeight(ItemDrop.ItemData bag)
        {
            // A missing or unparsable weight counts as 0.
            if (bag?.m_customData == null || !bag.m_customData.TryGetValue(WeightKey, out var weight))
            {
                return 0f;
            }
            return float.TryParse(weight, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0f;
        }

        private static int FreeCells(Inventory inventory)
        {
            // Counts occupied entries against capacity: capacity 10 with 7 items gives 3, never
            // below 0.
            return Mathf.Max(0, Capacity(_bag) - inventory.m_inventory.Count);
        }

        // Na bolsa, outra bolsa não entra e as casas além da capacidade recusam item.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool))]
        private static class AddAtPatch
        {
            static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int x, int y, ref bool __result)
            {
                // For the positioned overload, a bag item or a cell past capacity sets the result
                // to false and skips the original.
                if (IsBagInventory(__instance)
                    && (Bags.IsBag(item) || !IsCellAllowed(__instance, x, y)))
                {
                    if (Bags.IsBag(item))
                    {
                        Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Texts.T("runas_eq_bag_inside"));
                    }
                    __result = false;
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData))]
        private static class AddPatch
        {
            // Nenhuma bolsa entra dentro da bolsa.
            static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!IsBagInventory(__instance) || !Bags.IsBag(item))
                {
                    return true;
                }
                __result = false;
                return false;
            }

            // O que ficou de fora do inventário (cheio ou sem espaço para o item)
            // entra na bolsa.
            static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                var player = Player.m_localPlayer;
                // Only a failed add of a real stack to the local player's own inventory spills
                // over.
                if (__result || player == null || __instance != player.m_inventory || item == null || item.m_stack <= 0)
                {
                    return;
                }
                var bag = Current(player);
                // The nested AddItem on the bag reaches this postfix again but returns at once,
                // because the bag is not the player's inventory.
                if (bag != null && !Bags.IsBag(item) && bag.CanAddItem(item) && bag.AddItem(item))
                {
                    __result = true;
                }
            }
        }

        // Na bolsa, a casa vazia procurada respeita a capacidade.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.FindEmptySlot))]
        private static class FindEmptySlotPatch
        {
            static bool Prefix(Inventory __instance, ref Vector2i __result)
            {
                if (!IsBagInventory(__instance))
                {
                    return true;
                }
                // Row by row, returns the first allowed empty cell, or (-1,-1) when none is left;
                // the original never runs for bag grids.
                for (int y = 0; y < __instance.GetHeight(); y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        if (IsCellAllowed(__instance, x, y) && __instance.GetItemAt(x, y) == null)
                        {
                            __result = new Vector2i(x, y);
                            return false;
                        }
                    }
                }
                __result = new Vector2i(-1, -1);
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.HaveEmptySlot))]
        private static class HaveEmptySlotPatch
        {
            static void Postfix(Inventory __instance, ref bool __result)
            {
                if (IsBagInventory(__instance) && __instance == _inventory)
                {
                    // Replaces the game's count of grid cells with free cells within capacity.
                    __result = FreeCells(__instance) > 0;
                }
            }
        }

        // A contagem de casas vazias da bolsa respeita a capacidade.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetEmptySlots))]
        private static class GetEmptySlotsPatch
        {
            static void Postfix(Inventory __instance, ref int __result)
            {
                if (IsBagInventory(__instance) && __instance == _inventory)
                {
                    __result = FreeCells(__instance);
                }
            }
        }

        // Na bolsa, o que cabe conta só as casas dentro da capacidade; no
        // inventário do jogador, o que não cabe ainda pode caber na bolsa.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.CanAddItem), typeof(ItemDrop.ItemData), typeof(int))]
        private static class CanAddItemPatch
        {
            static void Postfix(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
            {
                if (IsBagInventory(__instance) && __instance == _inventory)
                {
                    if (Bags.IsBag(item))
                    {
                        __result = false;
                        return;
                    }
                    if (stack <= 0)
                    {
                        // A stack of zero or less means the whole item stack.
                        stack = item.m_stack;
                    }
                    // Room is the spare space on matching stacks plus free cells times the maximum
                    // stack: 5 spare, 2 free cells and a maximum of 50 gives 105, so a stack of
                    // 100 fits.
                    __result = __instance.FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel)
                        + FreeCells(__instance) * item.m_shared.m_maxStackSize >= stack;
                    return;
                }
                var player = Player.m_localPlayer;
                if (__result || player == null || __instance != player.m_inventory || Bags.IsBag(item))
                {
                    return;
                }
                var bag = Current(player);
                // A player inventory that has no room reports room when the bag has it, matching
                // the spill in AddPatch's postfix.
                if (bag != null && bag.CanAddItem(item, stack))
                {
                    __result = true;
                }
            }
        }

        // Os itens guardados na bolsa contam no peso dela, com a redução da bolsa.
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight))]
        private static class WeightPatch
        {
            static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (Bags.IsBag(__instance))
                {
                    // Uses the weight saved by SaveCurrent: content 40 with a 0.25 reduction adds
                    // 30 to the bag.
                    __result += ContentWeight(__instance) * (1f - Bags.WeightReduction(__instance));
                }
            }
        }
    }
}

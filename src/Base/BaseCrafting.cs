using HarmonyLib;
using RunasDeYggdrasil.Equipment;
using System.Collections.Generic;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    // Materiais da bolsa de carga e dos baús da base:
    //   - Crafting e construção: o jogo só conta o inventário do jogador. Os dois patches
    //     andam juntos (CountItems pra liberar e RemoveItem pra gastar), ou um não serve
    //     pra nada.
    static class BaseCrafting
    {
        /// <summary>
        /// Counters, not flags: a patched method can call another patched one, and each Finalizer
        /// lowers its own step even when the original throws, so the count returns to zero.
        /// </summary>
        static int _counting;
        static int _consuming;
        /// <summary>
        /// Set while this class makes its own inventory calls, so those calls are not widened again
        /// and the player's own count stays only the player's.
        /// </summary>
        static bool _inside;
        static float _cacheUntil;

        /// <summary>
        /// Shared list handed straight to callers and refilled on the next refresh; read it, do not
        /// keep or edit it.
        /// </summary>
        static readonly List<Inventory> Sources = new List<Inventory>();
        static readonly List<Container> SourceChests = new List<Container>();

        // Cacheado por uns instantes: CountItems é chamado muito seguido na construção.
        internal static List<Inventory> Extra(Player player)
        {
            // Reused for half a second; setting _cacheUntil to 0 forces the next call to rebuild.
            if (Time.time < _cacheUntil) return Sources;
            _cacheUntil = Time.time + 0.5f;

            Sources.Clear();
            SourceChests.Clear();

            // Bag is added before the chests, so the removal cascade empties the bag first.
            var bag = BagStorage.Current(player);
            if (bag != null) Sources.Add(bag);

            var stations = PlayerBase.At(player.transform.position);
            if (stations.Count > 0)
            {
                var open = InventoryGui.instance != null ? InventoryGui.instance.m_currentContainer : null;
                foreach (var chest in PlayerBase.Chests(stations))
                {
                    // Baú sendo mexido por outro jogador fica de fora; o que o próprio
                    // jogador tem aberto conta normalmente.
                    if (chest != open && chest.IsInUse()) continue;
                    Sources.Add(chest.GetInventory());
                    SourceChests.Add(chest);
                }
            }
            return Sources;
        }

        internal static Container ChestOf(Inventory inventory)
        {
            // Knows only the chests from the latest refresh; any other inventory gives null.
            return SourceChests.Find(c => c.GetInventory() == inventory);
        }

        static bool IsPlayer(Inventory inventory)
        {
            return Player.m_localPlayer != null && inventory == Player.m_localPlayer.m_inventory;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems))]
        static class RecipePatch
        {
            static void Prefix() => _counting++;
            static void Finalizer() => _counting--;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), new[] { typeof(Piece), typeof(Player.RequirementMode) })]
        static class PiecePatch
        {
            static void Prefix() => _counting++;
            static void Finalizer() => _counting--;
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
        static class ScreenPatch
        {
            static void Prefix() => _counting++;

            // Postfix: mostra "necessário/disponível" na linha de cada ingrediente da
            // construção, contando também o que está na base. A fonte encolhe para caber.
            static void Postfix(Transform elementRoot, Piece.Requirement req, Player player, bool craft,
                                int quality, int craftMultiplier, bool __result)
            {
                if (craft || !__result || req?.m_resItem == null || player == null) return;
                var nameTrans = elementRoot.Find("res_amount");
                var text = nameTrans?.GetComponent<TMPro.TMP_Text>();
                if (text == null) return;
                // Example: 5 per unit with multiplier 2 gives need 10; with 1500 owned the line
                // reads "10/999+".
                var need = req.GetAmount(quality) * craftMultiplier;
                // Finalizer runs after Postfix, so _counting is still raised and this count
                // includes the bag and chests.
                var have = player.GetInventory().CountItems(req.m_resItem.m_itemData.m_shared.m_name);
                text.text = need + "/" + (have > 999 ? "999+" : have.ToString());
                if (!text.enableAutoSizing)
                {
                    // Current size becomes the maximum, so auto-size can only shrink, down to 8;
                    // the enableAutoSizing check makes this run once per text.
                    text.fontSizeMax = text.fontSize;
                    text.fontSizeMin = 8;
                    text.enableAutoSizing = true;
                }
            }

            static void Finalizer() => _counting--;
        }

        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
        static class ConsumePatch
        {
            static void Prefix()
            {
                _consuming++;
                // Gasto de verdade: refaz a vistoria na hora para não usar uma lista velha.
                _cacheUntil = 0f;
            }
            static void Finalizer() => _consuming--;
        }

        // Só conta o que os métodos de gasto vão achar depois, para não liberar
        // craft e depois abortar o consumo por falta do item.

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.CountItems), new[] { typeof(string), typeof(int), typeof(bool) })]
        static class CountPatch
        {
            static void Postfix(Inventory __instance, string name, int quality, bool matchWorldLevel, ref int __result)
            {
                // Widens only the local player's inventory, and only inside the requirement checks
                // above.
                if (_counting <= 0 || _inside || !IsPlayer(__instance)) return;
                _inside = true;
                try
                {
                    foreach (var extra in Extra(Player.m_localPlayer))
                        __result += extra.CountItems(name, quality, matchWorldLevel);
                }
                finally { _inside = false; }
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.HaveItem), new[] { typeof(string), typeof(bool) })]
        static class HavePatch
        {
            static void Postfix(Inventory __instance, string name, bool matchWorldLevel, ref bool __result)
            {
                if (__result || _counting <= 0 || _inside || !IsPlayer(__instance)) return;
                _inside = true;
                try
                {
                    foreach (var extra in Extra(Player.m_localPlayer))
                        if (extra.HaveItem(name, matchWorldLevel)) { __result = true; return; }
                }
                finally { _inside = false; }
            }
        }

        // Cascata: o que o próprio inventário não cobre sai da bolsa de carga e depois
        // dos baús da base.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), new[] { typeof(string), typeof(int), typeof(int), typeof(bool) })]
        static class RemovePatch
        {
            static void Prefix(Inventory __instance, string name, ref int amount, int itemQuality, bool worldLevelBased)
            {
                if (_consuming <= 0 || _inside || !IsPlayer(__instance)) return;
                _inside = true;
                try
                {
                    // O próprio inventário gasta só o que tem; o resto sai das outras fontes.
                    var own = __instance.CountItems(name, itemQuality, worldLevelBased);
                    var missing = amount - own;
                    if (missing <= 0) return;
                    // Example: 10 needed, 4 owned: the original removes 4 and the loop takes the
                    // other 6 from the sources.
                    amount = own;

                    var sources = Extra(Player.m_localPlayer);
                    // Stops when missing reaches zero or the sources run out.
                    for (var i = 0; i < sources.Count && missing > 0; i++)
                    {
                        var inv = sources[i];
                        var have = inv.CountItems(name, itemQuality, worldLevelBased);
                        if (have <= 0) continue;

                        var chest = SourceChests.Find(c => c.GetInventory() == inv);
                        // A chest without a network view, or already owned here, is taken from
                        // directly.
                        if (chest != null && chest.m_nview != null && !chest.m_nview.IsOwner())
                        {
                            // Baú de outro jogador: se está aberto por ele, pula para o
                            // próximo; senão a posse é tomada antes de tirar o item.
                            if (chest.IsInUse()) continue;
                            chest.m_nview.ClaimOwnership();
                        }

                        var use = Mathf.Min(have, missing);
                        inv.RemoveItem(name, use, itemQuality, worldLevelBased);
                        missing -= use;
                    }
                }
                finally { _inside = false; }
            }
        }
    }
}

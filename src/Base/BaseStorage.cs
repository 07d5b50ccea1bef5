/*
 * Runs a base-wide quick stack or restock. A key press or a call to Run finds the workbenches
 * around the local player, collects the player-placed chests in their range, and calls StackAll on
 * each chest. The Inventory.StackAll prefix intercepts every stack from the player's inventory.
 * While the static mode and its time window are set, it either restocks or quick-stacks and adds
 * each result to a shared total instead of showing a message. A coroutine reports that total
 * shortly after, so Run must set the mode, window and counters before it loops over the chests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using RunasDeYggdrasil.Equipment;
using RunasDeYggdrasil.Text;
using RunasDeYggdrasil.UI;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    /// <summary>
    /// As caixas da base de uma vez: guarda nelas o que já tiverem, ou traz de volta pro inventário.
    /// Diferente do guardar tudo do jogo, atravessa as bancadas vizinhas — a base tem mais de uma.
    /// </summary>
    internal static class BaseStorage
    {
        private enum Mode { None, Stack, Restock }
        /// <summary>O que o próximo empilhar vai fazer. Vale uma janela curta: outros caminhos de código podem empilhar depois.</summary>
        private static Mode _mode = Mode.None;
        /// <summary>
        /// Time.time deadline for the batch. Once it has passed, the prefix resets _mode to None.
        /// </summary>
        private static float _until;
        /// <summary>
        /// Items moved across all chests in the current batch, summed by the prefix and read by
        /// Report.
        /// </summary>
        private static int _total;
        /// <summary>
        /// Number of chests in the current batch, passed to the report text together with _total.
        /// </summary>
        private static int _chests;

        /// <summary>
        /// True while the console, a text field, minimap text entry, the menu, focused chat or the
        /// inventory search has focus, so key presses belong to that input.
        /// </summary>
        private static bool Typing()
        {
            if (Console.IsVisible() || TextInput.IsVisible() || Minimap.InTextInput() || Menu.IsVisible())
            {
                return true;
            }
            return Chat.instance != null && Chat.instance.HasFocus() || InventoryButtons.SearchFocused;
        }

        /// <param name="restock">true: o inverso — tudo o que tiver nas caixas e couber aqui.</param>
        public static bool Run(bool restock)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return false;
            }

            // Includes benches reached through chains of touching ranges, not only those covering
            // the player.
            List<CraftingStation> benches = PlayerBase.At(player.transform.position);
            // No base here returns false, while a base without chests returns true after its
            // message.
            if (benches.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_base_none"));
                return false;
            }

            List<Container> chests = PlayerBase.Chests(benches);
            if (chests.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("runas_base_nochests"));
                return true;
            }

            // Each chest.StackAll goes through StackAllPatch, which reads this state, so it must
            // be set before the loop.
            _mode = restock ? Mode.Restock : Mode.Stack;
            // A three-second window; any StackAll after it is treated as an ordinary stack.
            _until = Time.time + 3f;
            _total = 0;
            _chests = chests.Count;
            foreach (Container chest in chests)
            {
                chest.StackAll();
            }

            player.StartCoroutine(Report(player, restock));
            return true;
        }

        /// <summary>Quantidade de cada coisa nos inventários, antes de mexer.</summary>
        private static Dictionary<GameObject, int> Snapshot(params Inventory[] inventories)
        {
            Dictionary<GameObject, int> snapshot = new Dictionary<GameObject, int>();
            foreach (Inventory inventory in inventories)
            {
                if (inventory == null)
                {
                    continue;
                }
                foreach (ItemDrop.ItemData item in inventory.m_inventory)
                {
                    if (item.m_dropPrefab != null)
                    {
                        // Sums stacks per drop prefab, so stacks of 20 and 30 of one item give 50.
                        // Items without a drop prefab are not counted.
                        snapshot[item.m_dropPrefab] = snapshot.TryGetValue(item.m_dropPrefab, out int n) ? n + item.m_stack : item.m_stack;
                    }
                }
            }
            return snapshot;
        }

        /// <summary>O que efetivamente entrou no baú vira ícone voando até ele — um por tipo.</summary>
        private static void Fly(Player player, Inventory chestInventory, Dictionary<GameObject, int> before, Dictionary<GameObject, int> after)
        {
            Container chest = ChestReservations.ContainerOf(chestInventory);
            if (chest == null)
            {
                return;
            }
            // At most four icons per chest, each started 0.12 s after the previous one (0, 0.12,
            // 0.24, 0.36).
            int shown = 0;
            foreach (KeyValuePair<GameObject, int> entry in before)
            {
                if (shown >= 4)
                {
                    break;
                }
                // Only prefabs whose count fell are shown. For example, 50 before and 30 after
                // flies an icon, and a prefab absent from after counts as 0.
                if ((after.TryGetValue(entry.Key, out int now) ? now : 0) >= entry.Value)
                {
                    continue;
                }
                FlyingItem.Play(entry.Key, player.transform.position + Vector3.up * 1.2f,
                    chest.transform.position + Vector3.up * 0.6f, chest, shown * 0.12f);
                shown++;
            }
        }

        private static IEnumerator Report(Player player, bool restock)
        {
            // Waits 0.8 s before reading _total and _chests.
            yield return new WaitForSeconds(0.8f);
            // Unity's null check catches a player destroyed during the wait.
            if (player == null)
            {
                yield break;
            }
            // The key depends on the direction and on whether anything moved. Both counts are
            // passed as format arguments.
            string key = restock
                ? (_total > 0 ? "runas_base_restocked" : "runas_restock_none")
                : (_total > 0 ? "runas_base_stored" : "runas_qs_none");
            player.Message(MessageHud.MessageType.Center, Texts.T(key, _total, _chests));
        }

        [HarmonyPatch(typeof(Player), "Update")]
        private static class KeyPatch
        {
            private static void Postfix(Player __instance)
            {
                // Only the local player's Update handles the key, and never while a text input has
                // focus.
                if (__instance != Player.m_localPlayer || Typing())
                {
                    return;
                }
                // A missing setting or KeyCode.None disables the hotkey. The key always starts a
                // store (restock false).
                if (Plugin.Settings?.TeclaGuardarBase?.Value is KeyCode key && key != KeyCode.None && Input.GetKeyDown(key))
                {
                    Run(false);
                }
            }
        }

        /// <summary>O empilhar comum: entre as caixas da base em vez de só a do lado.</summary>
        [HarmonyPatch(typeof(Inventory), "StackAll")]
        private static class StackAllPatch
        {
            private static bool Prefix(Inventory __instance, Inventory fromInventory, bool message, ref int __result)
            {
                Player player = Player.m_localPlayer;
                // Stacks not started from the local player's inventory fall through to the game's
                // own method.
                if (player == null || fromInventory != player.m_inventory)
                {
                    return true;
                }

                // The bag is a second source next to the main inventory. Snapshot skips it when
                // null.
                Inventory bag = BagStorage.Current(player);
                // Em lote só dentro da janela aberta pela tecla; fora dela, volta ao empilhar comum.
                bool batched = _mode != Mode.None && Time.time < _until;
                // An expired window clears the mode, so later ordinary stacks do not reuse a stale
                // batch.
                if (!batched)
                {
                    _mode = Mode.None;
                }

                if (_mode == Mode.Restock)
                {
                    __result = InventoryActions.Restock(new[] { player.m_inventory, bag }, new[] { __instance });
                }
                else
                {
                    Dictionary<GameObject, int> before = Snapshot(player.m_inventory, bag);
                    __result = InventoryActions.QuickStack(__instance, new[] { player.m_inventory, bag });
                    // Icons are computed only when something moved, by comparing snapshots taken
                    // before and after.
                    if (__result > 0)
                    {
                        Fly(player, __instance, before, Snapshot(player.m_inventory, bag));
                    }
                }

                // In a batch the count goes to Report instead of showing one message per chest.
                if (batched)
                {
                    _total += __result;
                }
                else if (message)
                {
                    player.Message(MessageHud.MessageType.Center, Texts.T(__result > 0 ? "runas_qs_done" : "runas_qs_none", __result));
                }
                // Returning false skips the game's StackAll. __result carries the moved count.
                return false;
            }
        }
    }
}

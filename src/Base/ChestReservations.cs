using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    // Baús com reserva: cada célula marcada guarda o prefab escolhido. O item desse
    // tipo vai para a célula marcada e outros tipos não ocupam ela. As marcações
    // ficam no ZDO do baú.
    static class ChestReservations
    {
        /// <summary>
        /// ZDO text such as "0,1=X;2,0=Y": cells split by ';', column and row by ',', prefab name
        /// after '='.
        /// </summary>
        const string Key = "RdY.Reservas";

        // Inventory não guarda quem é o baú: a ligação sai de Container.Awake.
        static readonly Dictionary<Inventory, Container> Owners = new Dictionary<Inventory, Container>();

        public static Container ContainerOf(Inventory inventory)
        {
            if (inventory == null || !Owners.TryGetValue(inventory, out var c)) return null;
            if (c == null) { Owners.Remove(inventory); return null; }
            return c;
        }

        public static bool Allowed(Container c) => PlayerBase.IsStorage(c);

        // Decodificar a cada consulta fica caro rapido.
        // Só refaz quando o texto guardado muda.
        static readonly Dictionary<string, Dictionary<Vector2i, string>> Parsed = new Dictionary<string, Dictionary<Vector2i, string>>();
        /// <summary>
        /// Shared empty result; never add to it.
        /// </summary>
        static readonly Dictionary<Vector2i, string> None = new Dictionary<Vector2i, string>();

        public static Dictionary<Vector2i, string> Of(Container c)
        {
            if (c == null || c.m_nview == null || !c.m_nview.IsValid()) return None;
            var raw = c.m_nview.GetZDO().GetString(Key, "");
            if (string.IsNullOrEmpty(raw)) return None;
            if (Parsed.TryGetValue(raw, out var cached)) return cached;

            var map = new Dictionary<Vector2i, string>();
            foreach (var part in raw.Split(';'))
            {
                var kv = part.Split('=');
                var xy = kv.Length == 2 ? kv[0].Split(',') : null;
                // Malformed entries are skipped instead of failing the whole text.
                if (xy == null || xy.Length != 2) continue;
                if (int.TryParse(xy[0], out var x) && int.TryParse(xy[1], out var y))
                    map[new Vector2i(x, y)] = kv[1];
            }
            // Clearing drops only cached parses; the next read parses again from the ZDO.
            if (Parsed.Count > 512) Parsed.Clear(); // nunca esvazia por conta
            Parsed[raw] = map;
            return map;
        }

        public static Dictionary<Vector2i, string> Of(Inventory inventory) => Of(ContainerOf(inventory));

        static void Save(Container c, Dictionary<Vector2i, string> map)
        {
            var raw = string.Join(";", map.Select(kv => kv.Key.x + "," + kv.Key.y + "=" + kv.Value));
            c.m_nview.GetZDO().Set(Key, raw);
            // Signals an inventory change, since the marks alone do not touch the item list.
            c.GetInventory().Changed(false, false);
        }

        // Devolve o prefab agora marcado naquela célula (null = destravada)
        public static string Toggle(Container c, Vector2i pos, ItemDrop.ItemData itemAt)
        {
            if (!Allowed(c)) return null;
            // Ownership is taken before writing the ZDO.
            if (!c.m_nview.IsOwner()) c.m_nview.ClaimOwnership();

            var map = new Dictionary<Vector2i, string>(Of(c));
            var current = map.TryGetValue(pos, out var raw) ? raw : null;
            var clicked = itemAt?.m_dropPrefab != null ? itemAt.m_dropPrefab.name : null;
            // An item of another type sets that type; the same type or an empty cell clears the
            // mark.
            if (clicked != null && clicked != current)
                map[pos] = clicked;
            else
                map.Remove(pos);

            Save(c, map);
            return map.TryGetValue(pos, out var now) ? now : null;
        }

        public static string ReservedAt(Inventory inventory, int x, int y)
        {
            var map = Of(inventory);
            return map.Count > 0 && map.TryGetValue(new Vector2i(x, y), out var p) ? p : null;
        }

        static string PrefabOf(ItemDrop.ItemData item) =>
            item?.m_dropPrefab != null ? item.m_dropPrefab.name : null;

        // O baú tem célula marcada para este tipo? Quem recolhe do mundo usa isso para
        // preferir o baú reservado mesmo quando ele ainda está vazio.
        public static bool Wants(Inventory inventory, ItemDrop.ItemData item)
        {
            var map = Of(inventory);
            var prefab = PrefabOf(item);
            return map.Count > 0 && prefab != null && map.Values.Contains(prefab);
        }

        // Primeira célula do baú marcada para esse tipo e ainda vazia, linha por linha
        // de cima para baixo, da esquerda: (-1,-1) se não há nenhuma.
        public static Vector2i ReservedEmptyCell(Inventory inventory, ItemDrop.ItemData item)
        {
            var map = Of(inventory);
            var prefab = PrefabOf(item);
            if (map.Count > 0 && prefab != null)
                foreach (var kv in map.OrderBy(k => k.Key.y).ThenBy(k => k.Key.x))
                    if (kv.Value == prefab && inventory.GetItemAt(kv.Key.x, kv.Key.y) == null)
                        return kv.Key;
            return new Vector2i(-1, -1);
        }

        // Primeira vaga onde o item pode cair: marcada para ele se houver, depois em
        // qualquer lugar livre que não seja marcação de outro tipo.
        public static Vector2i FreeCellFor(Inventory inventory, ItemDrop.ItemData item, int firstRow = 0)
        {
            var cell = ReservedEmptyCell(inventory, item);
            if (cell.x >= 0) return cell;

            var map = Of(inventory);
            // firstRow limits only this general search; reserved cells are searched in every row.
            for (var y = firstRow; y < inventory.GetHeight(); y++)
                for (var x = 0; x < inventory.GetWidth(); x++)
                    if (inventory.GetItemAt(x, y) == null && !map.ContainsKey(new Vector2i(x, y)))
                        return new Vector2i(x, y);
            return new Vector2i(-1, -1);
        }

        [HarmonyPatch(typeof(Container), nameof(Container.Awake))]
        static class RegisterPatch
        {
            static void Postfix(Container __instance)
            {
                if (__instance.m_inventory != null) Owners[__instance.m_inventory] = __instance;
            }
        }

        // Célula marcada só aceita o tipo dela.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) })]
        static class PlaceAtPatch
        {
            static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int x, int y, ref bool __result)
            {
                var reserved = ReservedAt(__instance, x, y);
                // Inventories without a known chest have no marks and pass straight through.
                if (reserved == null || reserved == PrefabOf(item)) return true;
                // Skipping the original with false refuses the placement.
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData) })]
        static class AddPatch
        {
            // Sem pilha livre do mesmo tipo, o item vai direto para a célula marcada vazia.
            [HarmonyPriority(Priority.VeryHigh)]
            static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (item == null || Of(__instance).Count == 0) return true;
                // An existing stack with room wins, so the game's own path fills it.
                if (__instance.FindFreeStackItem(item.m_shared.m_name, item.m_quality, item.m_worldLevel) != null) return true;

                var cell = ReservedEmptyCell(__instance, item);
                if (cell.x < 0) return true;

                item.m_gridPos = cell;
                // Writes the list directly with the grid position set, skipping the original
                // AddItem.
                __instance.m_inventory.Add(item);
                __instance.Changed(false, false);
                __result = true;
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.FindEmptySlot))]
        static class EmptySlotPatch
        {
            // A vaga que o jogo achou está marcada para outro tipo: procura a próxima
            // livre e sem marcação, na mesma ordem que o jogo usou.
            static void Postfix(Inventory __instance, bool topFirst, ref Vector2i __result)
            {
                var map = Of(__instance);
                // Acts only when the game's pick is a marked cell; (-1,-1) means none was found.
                if (map.Count == 0 || __result.x < 0 || !map.ContainsKey(__result)) return;
                // Stays (-1,-1) if every free cell is marked.
                __result = new Vector2i(-1, -1);
                for (int i = 0; i < __instance.GetHeight(); i++)
                {
                    var y = topFirst ? i : __instance.GetHeight() - 1 - i;
                    for (int x = 0; x < __instance.GetWidth(); x++)
                    {
                        if (__instance.GetItemAt(x, y) != null) continue;
                        var cell = new Vector2i(x, y);
                        if (map.ContainsKey(cell)) continue;
                        __result = cell;
                        return;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.CanAddItem), new[] { typeof(ItemDrop.ItemData), typeof(int) })]
        static class CanAddPatch
        {
            // Cabe numa célula marcada vazia mesmo com o resto do baú cheio.
            static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                // Pairs with AddPatch, which puts the item in that cell.
                if (!__result && item != null && ReservedEmptyCell(__instance, item).x >= 0)
                    __result = true;
            }
        }
    }
}

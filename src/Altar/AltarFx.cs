using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Logger = Jotunn.Logger;
using UnityEngine;

namespace RunasDeYggdrasil.Altar
{
    /// Som nas ações do ritual. Cada ação toca efeitos que já existem no jogo, tirados das
    /// prefabs vanilla (armas, construções e estações de trabalho).
    internal static class AltarFx
    {
        /// <summary>
        /// The log built on first spawn lists actions in this declaration order.
        /// </summary>
        public enum Action { Carve, Engrave, Enhance, Extract, Restore, Combine, Reforge, Activate, Reactivate }

        /// <summary>
        /// Get reads the game prefabs when called, not when Options is built, so nothing is looked
        /// up before the world has loaded. Name, such as "forge.craftDone", is used only for the
        /// log and for de-duplication in the report.
        /// </summary>
        private sealed class Part
        {
            public string Name;
            public Func<EffectList> Get;
        }

        // Cada ação escolhe, em ORDEM, UM de seus grupos: o primeiro em que TODOS os efeitos
        // existem e algum deles tem som é o que toca — resolvido UMA VEZ e guardado.
        private static readonly Dictionary<Action, Part[][]> Options = new Dictionary<Action, Part[][]>
        {
            // Relevar: o golpe da espada de ferro somado ao golpe na parede de madeira.
            [Action.Carve] = new[]
            {
                new[] { Weapon("SwordIron", s => s.m_hitEffect, "hit"),
                        Building("woodwall", w => w.m_hitEffect, "hit") },
                new[] { Weapon("SwordIron", s => s.m_hitTerrainEffect, "hitTerrain"),
                        Building("woodwall", w => w.m_hitEffect, "hit") },
            },
            [Action.Engrave] = new[]
            {
                new[] { Building("iron_grate",
                                 w => w.m_destroyedEffect,
                                 "destroyed") },
                new[] { Building("iron_grate",
                                 w => w.m_hitEffect,
                                 "hit") },
            },
            // "craftDone" vem primeiro porque a ordem daqui é a escolhida na prática.
            [Action.Enhance] = new[]
            {
                new[] { Station("piece_magetable", s => s.m_craftItemDoneEffects, "craftDone") },
                new[] { Station("piece_magetable", s => s.m_craftItemEffects, "craft") },
            },
            [Action.Extract] = new[]
            {
                new[] { Station("piece_magetable", s => s.m_craftItemEffects, "craft") },
                new[] { Station("piece_magetable", s => s.m_craftItemDoneEffects, "craftDone") },
            },
            [Action.Restore] = new[]
            {
                new[] { Station("forge", s => s.m_craftItemDoneEffects, "craftDone") },
                new[] { Station("forge", s => s.m_craftItemEffects, "craft") },
            },
            [Action.Combine] = new[]
            {
                new[] { Station("piece_artisanstation", s => s.m_craftItemDoneEffects, "craftDone") },
                new[] { Station("piece_artisanstation", s => s.m_craftItemEffects, "craft") },
                new[] { Station("piece_workbench", s => s.m_craftItemDoneEffects, "craftDone") },
            },
            [Action.Reforge] = new[]
            {
                new[] { Station("blackforge", s => s.m_craftItemDoneEffects, "craftDone") },
                new[] { Station("forge", s => s.m_craftItemDoneEffects, "craftDone") },
            },
            [Action.Activate] = new[]
            {
                new[] { Station("piece_magetable", s => s.m_craftItemDoneEffects, "craftDone") },
                new[] { Station("piece_magetable", s => s.m_craftItemEffects, "craft") },
            },
            [Action.Reactivate] = new[]
            {
                new[] { Station("blackforge", s => s.m_craftItemDoneEffects, "craftDone") },
                new[] { Station("forge", s => s.m_craftItemDoneEffects, "craftDone") },
            },
        };

        /// <summary>
        /// A null value is cached on purpose: it means no group of that action has a sound, and
        /// Play does not try again.
        /// </summary>
        private static readonly Dictionary<Action, List<EffectList>> Chosen = new Dictionary<Action, List<EffectList>>();

        /// <summary>
        /// Toca, na posição dada, os efeitos escolhidos para a ação.
        /// </summary>
        public static void Play(Action action, Vector3 position)
        {
            // Any failure in resolving or spawning is only logged, so the ritual goes on without
            // sound. If Resolve throws, nothing is cached and the next call tries again.
            try
            {
                if (!Chosen.TryGetValue(action, out var list))
                {
                    list = Resolve(action, out var name);
                    if (list == null)
                    {
                        Logger.LogWarning($"Efeito da ação {action}: nenhuma das opções tem som no jogo.");
                    }
                    // The choice is stored once per action; the first-spawn report later
                    // overwrites every entry.
                    Chosen[action] = list;
                }
                if (list == null)
                {
                    return;
                }
                foreach (var el in list)
                {
                    el.Create(position, Quaternion.identity);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"Efeito da ação {action}: {e.Message}");
            }
        }

        /// <summary>Toca o efeito da ação no altar; sem altar, na posição do jogador local.</summary>
        public static void AtAltar(Action action, CraftingStation altar)
        {
            // Falls back from the altar, to the local player, to the world origin.
            var position = altar != null ? altar.transform.position
                : Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero;
            Play(action, position);
        }

        /// Todos os GRUPOS da ação em ordem — o primeiro COMPLETO (todas as peças) com som é o
        /// escolhido; os demais são reserva, nunca misturados.
        private static List<EffectList> Resolve(Action action, out string name)
        {
            name = null;
            if (!Options.TryGetValue(action, out var groups))
            {
                return null;
            }
            foreach (var group in groups)
            {
                // One missing part rejects the whole group, so parts from different groups are
                // never combined. For example, Carve needs both SwordIron.hit and woodwall.hit,
                // and either one may carry the sound.
                var list = group.Select(p => p.Get()).ToList();
                // Todas as peças do grupo precisam existir e ter efeitos, e ao menos uma com som.
                if (!list.All(l => l != null && l.HasEffects()) || !list.Any(HasSound))
                {
                    continue;
                }
                // For example "SwordIron.hit + woodwall.hit"; name stays null when no group
                // qualifies.
                name = string.Join(" + ", group.Select(p => p.Name));
                return list;
            }
            return null;
        }

        /// <summary>
        /// Only enabled entries with a prefab count. Inactive children are searched too, and "==
        /// true" turns a null list into false.
        /// </summary>
        private static bool HasSound(EffectList list) =>
            list?.m_effectPrefabs?.Any(e => e != null && e.m_enabled && e.m_prefab != null
                && (e.m_prefab.GetComponentInChildren<ZSFX>(true) != null
                    || e.m_prefab.GetComponentInChildren<AudioSource>(true) != null)) == true;

        private static Part Station(string prefab, Func<CraftingStation, EffectList> pick, string what) =>
            new Part
            {
                Name = prefab + "." + what,
                Get = () =>
                {
                    // Null when the scene is not ready, the prefab is absent or it has no
                    // CraftingStation; the group is then skipped.
                    var station = Prefab(prefab)?.GetComponent<CraftingStation>();
                    return station != null ? pick(station) : null;
                },
            };

        private static Part Building(string prefab, Func<WearNTear, EffectList> pick, string what) =>
            new Part
            {
                Name = prefab + "." + what,
                Get = () =>
                {
                    var piece = Prefab(prefab)?.GetComponent<WearNTear>();
                    return piece != null ? pick(piece) : null;
                },
            };

        private static Part Weapon(string prefab, Func<ItemDrop.ItemData.SharedData, EffectList> pick, string what) =>
            new Part
            {
                Name = prefab + "." + what,
                Get = () =>
                {
                    // Items come from ObjectDB, not ZNetScene, so weapons need ObjectDB to be
                    // loaded.
                    var item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                    var shared = item != null ? item.GetComponent<ItemDrop>()?.m_itemData?.m_shared : null;
                    return shared != null ? pick(shared) : null;
                },
            };

        private static GameObject Prefab(string name) =>
            ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;

        /// <summary>Quando o jogador local nasce: escolhe, para cada ação, o primeiro grupo
        /// COMPLETO e com som e o registra no log. Para as ações sem som, lista também os
        /// efeitos encontrados em cada opção.</summary>
        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class ReportPatch
        {
            /// <summary>
            /// Never reset, so the report and the re-resolution run once per process; later spawns
            /// keep these choices.
            /// </summary>
            private static bool _done;

            private static void Postfix(Player __instance)
            {
                // OnSpawned also fires for other players; only the local one triggers this.
                if (_done || __instance != Player.m_localPlayer)
                {
                    return;
                }
                _done = true;
                var lines = new List<string>();
                foreach (Action action in Enum.GetValues(typeof(Action)))
                {
                    var list = Resolve(action, out var name);
                    // Replaces any choice Play cached before the prefabs were available.
                    Chosen[action] = list;
                    lines.Add($"{action} = {name ?? "SEM SOM"}");
                    if (list == null && Options.TryGetValue(action, out var groups))
                    {
                        // The same part can sit in several groups, such as woodwall.hit in both
                        // Carve groups, so each name is listed once.
                        foreach (var part in groups.SelectMany(g => g).GroupBy(p => p.Name).Select(g => g.First()))
                        {
                            var el = part.Get();
                            // "não encontrada" covers a missing prefab, component or list;
                            // otherwise disabled entries are listed too.
                            var s = el?.m_effectPrefabs == null ? "não encontrada"
                                : string.Join(", ", el.m_effectPrefabs.Where(e => e?.m_prefab != null).Select(e => e.m_prefab.name));
                            lines.Add("  " + part.Name + ": [" + s + "]");
                        }
                    }
                }
                Logger.LogInfo("Sons do Altar: " + string.Join("; ", lines));
            }
        }
    }
}

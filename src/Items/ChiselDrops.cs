using HarmonyLib;
using RunasDeYggdrasil.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Where the two chisels come from: bosses, two-star monsters and dungeon chests. They are
    /// added to the drops as they are generated, so the prefabs' own drop tables are untouched.
    /// </summary>
    internal static class ChiselDrops
    {
        /// <summary>
        /// A TreasureChest above this height counts as a dungeon chest whether or not it is in the
        /// configured list.
        /// </summary>
        private const float DungeonHeight = 3000f;

        private static GameObject Prefab(bool dvalin)
        {
            // Returns null when ObjectDB is not ready or the prefab is missing; callers then add
            // nothing.
            return ObjectDB.instance?.GetItemPrefab(dvalin ? "RdY_CinzelDvalin" : "RdY_CinzelEntalhador");
        }

        private static bool Roll(float percent)
        {
            // percent of 100: Random.value runs 0..1 inclusive, so scale before comparing.
            return UnityEngine.Random.value * 100f < percent;
        }

        /// <summary>
        /// The Cinzel Dvalin chance comes off the boss roll itself — each boss chisel is either a Chisel
        /// or a Dvalin, never both. The monster roll is separate and adds the Chisel.
        /// </summary>
        [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
        private static class CreatureDropPatch
        {
            private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
            {
                Character character = __instance.m_character;
                // Tamed creatures never drop chisels.
                if (character == null || __result == null || character.IsTamed())
                {
                    return;
                }
                ModConfig settings = Plugin.Settings;

                if (character.IsBoss())
                {
                    // One roll per chisel. A failed Dvalin roll still yields the plain chisel, so
                    // a boss drops CinzeisPorChefe chisels whenever the prefabs exist.
                    for (int i = 0; i < settings.CinzeisPorChefe.Value; i++)
                    {
                        GameObject prefab = Prefab(Roll(settings.ChanceDvalinChefe.Value));
                        if (prefab != null)
                        {
                            __result.Add(new KeyValuePair<GameObject, int>(prefab, 1));
                        }
                    }
                    // Bosses stop here and never take the two-star roll below.
                    return;
                }

                // Two-star only. GetLevel() is 2 for one-star and 3 for two-star.
                if (character.GetLevel() >= 3 && Roll(settings.ChanceMonstroDuasEstrelas.Value))
                {
                    GameObject prefab = Prefab(false);
                    if (prefab != null)
                    {
                        __result.Add(new KeyValuePair<GameObject, int>(prefab, 1));
                    }
                }
            }
        }

        /// <summary>
        /// The Cinzel Entalhador chance is rolled when a dungeon chest fills its default items.
        /// </summary>
        [HarmonyPatch(typeof(Container), nameof(Container.AddDefaultItems))]
        private static class DungeonChestPatch
        {
            private static void Postfix(Container __instance)
            {
                if (!IsDungeonChest(__instance))
                {
                    return;
                }
                if (!Roll(Plugin.Settings.ChanceBauMasmorra.Value))
                {
                    return;
                }
                GameObject prefab = Prefab(false);
                if (prefab != null)
                {
                    __instance.GetInventory().AddItem(ModItems.Create(prefab, 1));
                }
            }

            private static bool IsDungeonChest(Container chest)
            {
                if (chest == null)
                {
                    return false;
                }
                // Cloned chests carry "(Clone)" in their name, so it is stripped before comparing
                // with the configured names.
                string name = chest.gameObject.name.Replace("(Clone)", string.Empty).Trim();
                // The TreasureChest prefix ignores case, but matching against the configured list
                // is exact and case-sensitive.
                return name.StartsWith("TreasureChest", StringComparison.OrdinalIgnoreCase)
                    && (chest.transform.position.y > DungeonHeight || ItemClassifier.SplitList(Plugin.Settings.BausDeMasmorra.Value).Contains(name));
            }
        }
    }
}

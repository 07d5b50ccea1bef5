/*
 * Rewrites the fuel rules on prefabs when ZNetScene awakes, by scanning every registered prefab.
 * Smelters that both produce Coal and accept common Wood lose each conversion whose input counts
 * as noble wood. Fireplaces whose fuel item is noble wood are switched to the common Wood prefab.
 * Every change is collected and logged in a single line. Any exception is logged as a warning so
 * scene startup continues.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RunasDeYggdrasil.Base
{
    /// <summary>
    /// Madeira só comum no fogo: fogueiras e fornos que queimavam madeira nobre passam a queimar a
    /// comum, e os fornos de carvão deixam de aceitar madeira nobre.
    /// </summary>
    internal static class WoodFuel
    {
        private const string CommonWood = "Wood";

        /// <summary>
        /// Noble means a name ending in Wood other than Wood itself, or RoundLog, any name
        /// containing Timber, or Blackwood. Null is not noble.
        /// </summary>
        private static bool IsNobleWood(ItemDrop item)
        {
            if (item == null)
            {
                return false;
            }
            string name = item.gameObject.name;
            if (name == CommonWood)
            {
                return false;
            }
            return name.EndsWith(CommonWood) || name == "RoundLog" || name.Contains("Timber") || name == "Blackwood";
        }

        private static void Apply(ZNetScene scene)
        {
            // When the Wood prefab is missing this is null: fireplaces are left unchanged, but
            // smelters are still filtered.
            ItemDrop commonWood = scene.GetPrefab(CommonWood)?.GetComponent<ItemDrop>();
            System.Collections.Generic.List<string> changed = new System.Collections.Generic.List<string>();
            // Components are edited on the prefabs themselves, so objects instantiated from them
            // afterwards carry the changes.
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab == null)
                {
                    continue;
                }
                // Nos fornos que fazem carvão e aceitam madeira comum, cada madeira nobre sai
                // das entradas.
                foreach (Smelter smelter in prefab.GetComponentsInChildren<Smelter>(true))
                {
                    int before = smelter.m_conversion.Count;
                    // Both checks must pass. A Coal-making smelter with no common-Wood input keeps
                    // its noble-wood conversions.
                    if (!smelter.m_conversion.Any(c => c?.m_to != null && c.m_to.gameObject.name == "Coal"))
                    {
                        continue;
                    }

                    if (!smelter.m_conversion.Any(c => c?.m_from != null && c.m_from.gameObject.name == CommonWood))
                    {
                        continue;
                    }
                    // A null conversion entry passes null to IsNobleWood and is therefore kept.
                    smelter.m_conversion.RemoveAll(c => IsNobleWood(c?.m_from));
                    if (smelter.m_conversion.Count != before)
                    {
                        // Records how many entries were removed; for example, 5 before and 3 after
                        // logs 2.
                        changed.Add($"{prefab.name} ({before - smelter.m_conversion.Count} madeiras nobres fora)");
                    }
                }
                // Fogo que queima madeira nobre passa a queimar a comum.
                foreach (Fireplace fireplace in prefab.GetComponentsInChildren<Fireplace>(true))
                {
                    // A fireplace already burning Wood is untouched, because IsNobleWood rejects
                    // that exact name.
                    if (commonWood != null && IsNobleWood(fireplace.m_fuelItem))
                    {
                        changed.Add($"{prefab.name} (combustível {fireplace.m_fuelItem.gameObject.name} → Wood)");
                        fireplace.m_fuelItem = commonWood;
                    }

                }
            }
            if (changed.Count > 0)
            {
                Jotunn.Logger.LogInfo("Madeira só comum no fogo: " + string.Join(", ", changed) + ".");
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class ScenePatch
        {
            private static void Postfix(ZNetScene __instance)
            {
                // Only the exception message is logged, and the remaining prefabs after a failure
                // are not processed.
                try
                {
                    Apply(__instance);
                }
                catch (Exception e)
                {
                    Jotunn.Logger.LogWarning("Combustível de madeira: " + e.Message);
                }
            }
        }
    }
}

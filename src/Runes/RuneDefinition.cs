/*
 * Holds the data for one rune, maps elements to display colours, and adds rune items to creature
 * loot. RuneDefinition derives prefab names and localization tokens from Id, and gives a tier's
 * strength either from its own three values or from configuration. RuneDrops runs as a Harmony
 * postfix on the creature drop list. It chooses a config row by the biome where the creature died
 * and parses its "chance ; weights" text, then makes two independent weighted rolls: first the
 * rune by DropWeight among enabled catalogue entries, then the tier from the row's weights. The
 * config text is re-read and parsed on every kill.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>One rune: identity, element, valid targets, per-tier values and its texts in both languages.</summary>
    internal sealed class RuneDefinition
    {
        public string Id;
        public string DisplayName;
        public RuneElement Element;
        public RuneTarget Targets;
        public float[] CustomValues;
        public string PropertyEn;
        public string PropertyPt;
        public string TargetsEn;
        public string TargetsPt;
        public string QuoteEn;
        public string QuotePt;
        public string SourceEn;
        public string SourcePt;
        public bool Enabled = true;
        /// <summary>
        /// Relative share in the rune roll. A rune with 0 or less is never picked.
        /// </summary>
        public float DropWeight = 1f;

        /// <summary>
        /// Formats the enum member name, so Bál at Menor becomes "RdY_Runa_Bal_Menor". RuneDrops
        /// looks items up in ObjectDB by exactly this string.
        /// </summary>
        public string PrefabName(RuneTier tier) => string.Format("RdY_Runa_{0}_{1}", Id, tier);

        /// <summary>
        /// Per-tier name token such as "runas_rune_Bal_Comum". The desc, prop and targets tokens
        /// below are per rune, not per tier.
        /// </summary>
        public string NameToken(RuneTier tier) => string.Format("runas_rune_{0}_{1}", Id, tier);

        public string DescToken => "runas_rune_" + Id + "_desc";

        public string PropertyToken => "runas_rune_" + Id + "_prop";

        public string TargetsToken => "runas_rune_" + Id + "_targets";

        /// <summary>Per-rune values when set, otherwise the configured tier values.</summary>
        public float Value(RuneTier tier)
        {
            // Only a full three-value array counts, and any other length falls back to config. For
            // example, Ulf at tier index 2 gives 2.5, while Bál at Comum reads ValorComum.
            if (CustomValues != null && CustomValues.Length == 3) return CustomValues[(int)tier];
            ModConfig c = Plugin.Settings;
            switch (tier)
            {
                case RuneTier.Menor: return c.ValorMenor.Value;
                case RuneTier.Comum: return c.ValorComum.Value;
                // Any tier other than Menor and Comum gets the Superior value.
                default: return c.ValorSuperior.Value;
            }
        }

        public Color Color => RuneColors.Of(Element);
    }

    /// <summary>Display colour per element.</summary>
    internal static class RuneColors
    {
        public static Color Of(RuneElement element)
        {
            switch (element)
            {
                case RuneElement.Fire:      return Hex(0xFF6A3D);
                case RuneElement.Frost:     return Hex(0xDFF5FF);
                case RuneElement.Lightning: return Hex(0xFFD84A);
                case RuneElement.Poison:    return Hex(0x6FDC5A);
                case RuneElement.Earth:     return Hex(0xC48C4C);
                case RuneElement.Spirit:    return Hex(0xEADBA2);
                // None, and any element not listed, gets the default blue.
                default:                    return Hex(0x5AA2FF);
            }
        }

        public static string HexString(RuneElement element) => "#" + ColorUtility.ToHtmlStringRGB(Of(element));

        /// <summary>
        /// Splits a 0xRRGGBB integer into bytes scaled to 0..1, with alpha 1. For example, 0xFF6A3D
        /// gives red 1, green 106/255 ≈ 0.416 and blue 61/255 ≈ 0.239.
        /// </summary>
        private static Color Hex(int rgb) => new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
    }

    /// <summary>
    /// Creature drop table, editable in config as "chance% ; lesser,common,superior".
    /// </summary>
    internal static class RuneDrops
    {
        // Meadows, Black Forest, Swamp, Mountains, Plains, Mistlands, Ashlands (+Ocean -> Swamp, Deep North -> Ashlands).
        private static int BiomeIndex(Heightmap.Biome biome)
        {
            // Ocean shares the Swamp row and DeepNorth the Ashlands row. Any other value uses the
            // Meadows row.
            switch (biome)
            {
                case Heightmap.Biome.Meadows: return 0;
                case Heightmap.Biome.BlackForest: return 1;
                case Heightmap.Biome.Swamp: return 2;
                case Heightmap.Biome.Ocean: return 2;
                case Heightmap.Biome.Mountain: return 3;
                case Heightmap.Biome.Plains: return 4;
                case Heightmap.Biome.Mistlands: return 5;
                case Heightmap.Biome.AshLands: return 6;
                case Heightmap.Biome.DeepNorth: return 6;
                default: return 0;
            }
        }

        private static DropRow Row(int index)
        {
            ModConfig c = Plugin.Settings;
            string raw;
            switch (index)
            {
                case 0: raw = c.DropPrado.Value; break;
                case 1: raw = c.DropFlorestaNegra.Value; break;
                case 2: raw = c.DropPantano.Value; break;
                case 3: raw = c.DropMontanha.Value; break;
                case 4: raw = c.DropPlanicies.Value; break;
                case 5: raw = c.DropNevoas.Value; break;
                // Index 6 and anything above read the Ashlands entry.
                default: raw = c.DropAshlands.Value; break;
            }
            return Parse(raw);
        }

        /// <summary>
        /// Defaults are chance 0 with all weight on the lesser tier. They stay in place whenever
        /// the text leaves a part out or a number fails to parse.
        /// </summary>
        private sealed class DropRow { public float Chance; public float[] Weights = { 100f, 0f, 0f }; }

        private static DropRow Parse(string raw)
        {
            DropRow row = new DropRow();
            string[] halves = (raw ?? string.Empty).Split(';');
            // The chance accepts a decimal comma, so "2,5 ; 70,25,5" gives chance 2.5. A chance
            // that fails to parse is left at 0, so that row never drops.
            if (halves.Length > 0) float.TryParse(halves[0].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out row.Chance);
            if (halves.Length > 1)
            {
                // Weights are split on commas, so a fractional weight needs a dot. Entries past
                // the third are ignored, unparseable ones keep their default, and negative ones
                // become 0.
                string[] weights = halves[1].Split(',');
                for (int i = 0; i < 3 && i < weights.Length; i++)
                {
                    float w;
                    if (float.TryParse(weights[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out w))
                        row.Weights[i] = Math.Max(0f, w);
                }
            }
            return row;
        }

        private static RuneTier RollTier(float[] weights)
        {
            float total = weights[0] + weights[1] + weights[2];
            // All-zero weights fall back to the lesser tier.
            if (total <= 0f) return RuneTier.Menor;
            // With weights 70, 25, 5, a roll of 80 passes the first slice (80 − 70 = 10), then 10
            // − 25 < 0 gives Comum.
            float roll = UnityEngine.Random.value * total;
            if ((roll -= weights[0]) < 0f) return RuneTier.Menor;
            if ((roll -= weights[1]) < 0f) return RuneTier.Comum;
            return RuneTier.Superior;
        }

        private static GameObject RandomRunePrefab(float[] weights)
        {
            float total = 0f;
            // The total counts enabled runes. The pick below also skips runes whose weight is 0 or
            // less.
            foreach (RuneDefinition r in RuneCatalog.All) if (r.Enabled) total += r.DropWeight;
            if (total <= 0f) return null;
            float roll = UnityEngine.Random.value * total;
            RuneDefinition chosen = null;
            foreach (RuneDefinition r in RuneCatalog.All)
            {
                if (!r.Enabled || r.DropWeight <= 0f) continue;
                // chosen is set before the test, so if rounding leaves roll non-negative after the
                // last slice, the last eligible rune is kept.
                chosen = r;
                if ((roll -= r.DropWeight) < 0f) break;
            }
            // The result is null when ObjectDB is not ready or no item has the generated name, and
            // Add ignores nulls.
            return chosen == null ? null : ObjectDB.instance?.GetItemPrefab(chosen.PrefabName(RollTier(weights)));
        }

        // ------------------------------------------------------------------ Creature side

        [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
        private static class CreatureDropPatch
        {
            private static void Postfix(CharacterDrop __instance, List<KeyValuePair<GameObject, int>> __result)
            {
                Character killed = __instance.m_character;
                if (killed == null || __result == null || killed.IsTamed()) return;
                ModConfig c = Plugin.Settings;
                // The biome is taken at the death position. Without a world generator the Meadows
                // row is used.
                int biome = BiomeIndex(WorldGenerator.instance != null ? WorldGenerator.instance.GetBiome(killed.transform.position) : Heightmap.Biome.Meadows);

                if (killed.IsBoss())
                {
                    // Bosses skip the chance roll and use the next biome's tier weights. A
                    // Mistlands boss (index 5) reads the Ashlands row, and an Ashlands boss stays
                    // on it.
                    DropRow biomeRow = Row(Math.Min(biome + 1, 6)); // +1 biome level, Ashlands ceiling
                    // Each boss rune is a separate rune-and-tier roll, so duplicates are possible,
                    // and a count of 0 or less gives none.
                    for (int i = 0; i < c.RunasPorChefe.Value; i++) Add(__result, RandomRunePrefab(biomeRow.Weights));
                    return;
                }

                DropRow row = Row(biome);
                int stars = killed.GetLevel();
                // Level 1 gets no scaling, level 2 uses the one-star multiplier, and level 3 and
                // above use the two-star one.
                float multiplier = stars >= 3 ? c.MultDuasEstrelas.Value : stars == 2 ? c.MultUmaEstrela.Value : 1f;
                // With chance 5 and a multiplier of 2, the rune drops when the roll is under 10,
                // which is 10%. A product above 100 always drops.
                if (UnityEngine.Random.value * 100f < row.Chance * multiplier)
                    Add(__result, RandomRunePrefab(row.Weights));
            }

            private static void Add(List<KeyValuePair<GameObject, int>> list, GameObject prefab)
            {
                if (prefab != null) list.Add(new KeyValuePair<GameObject, int>(prefab, 1));
            }
        }

    }
}

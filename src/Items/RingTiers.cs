using System;
using System.Linq;
using RunasDeYggdrasil.Runes;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// O faixão de cada anel: sorteado entre 1/4 e 1/3 do dano de referência do nível, tirado
    /// do dano dos machados do jogo (ou dos valores da configuração).
    ///
    /// Os níveis sem machado são calculados pela inclinação média da própria curva, que é
    /// tratada como aproximadamente exponencial.
    /// </summary>
    internal static class RingTiers
    {
        /// <summary>
        /// Index 0 is the weakest tier (9) and index 9 the strongest (0). Null entries are tiers
        /// with no axe, and Calcular fills them in from the average ratio.
        /// </summary>
        private static readonly string[] Axes = { "AxeStone", "AxeFlint", "AxeBronze", "AxeIron", null, "AxeBlackMetal", "AxeJotunBane", "AxeBerzerkr", null, null };
        /// <summary>
        /// Used per axe when its prefab or damage can't be read. The zeros sit under null axes and
        /// are never read.
        /// </summary>
        private static readonly float[] Fallback = { 15f, 20f, 30f, 40f, 0f, 55f, 70f, 90f, 0f, 0f };

        private static float[] _reference;

        /// <summary>
        /// Dano de referência do nível tier (0–9): o 9 é o mais baixo, o 0 o mais alto.
        /// </summary>
        public static float Reference(int tier)
        {
            // Computed once and kept. Later config changes are not picked up, nor is ObjectDB if
            // the first call ran before it existed and used Fallback.
            if (_reference == null)
                Calcular();
            // Out-of-range tiers are clamped, so tier 12 reads tier 9 and tier -1 reads tier 0.
            return _reference[9 - Mathf.Clamp(tier, 0, 9)];
        }

        /// <summary>
        /// Example: a reference of 90 rolls between 22.5 and 30.
        /// </summary>
        public static float Min(int tier) => Reference(tier) / 4f;
        public static float Max(int tier) => Reference(tier) / 3f;

        /// <summary>
        /// Sorteia o valor entre Min e Max do nível. Runas com valores próprios
        /// (CustomValues) recebem a metade. Arredondado a uma casa, no mínimo 0,1.
        /// </summary>
        public static float Roll(int tier, RuneDefinition rune)
        {
            var valor = UnityEngine.Random.Range(Min(tier), Max(tier));
            if (rune.CustomValues != null)
                valor *= 0.5f;
            return Mathf.Max(0.1f, (float)Math.Round(valor, 1));
        }

        private static void Calcular()
        {
            var curva = new float[10];
            if (Plugin.Settings?.AnelValoresTiers?.Value is string manual)
            {
                var valores = manual.Split(',')
                    .Select(p => float.TryParse(p.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : -1f)
                    .ToArray();

                // Manual entry i is tier i's reference. It needs exactly ten positive numbers. An
                // unparsable entry becomes -1, and then the whole list is ignored in favour of the
                // axes.
                if (valores.Length == 10 && valores.All(v => v > 0f))
                {
                    for (int i = 0; i < 10; i++)
                        curva[9 - i] = valores[i];
                    _reference = curva;
                    return;
                }
            }

            for (int i = 0; i < 10; i++)
                curva[i] = Axes[i] != null ? AxeDamage(Axes[i], Fallback[i]) : 0f;

            var ratios = new System.Collections.Generic.List<float>();
            for (int i = 0; i + 1 < 10; i++)
                if (curva[i] > 0f && curva[i + 1] > 0f)
                    ratios.Add(curva[i + 1] / curva[i]);

            // This is the geometric mean of the ratios between adjacent known axes. With the
            // Fallback damages it is about 1.343.
            var ratio = ratios.Count > 0 ? Mathf.Exp(ratios.Average(r => Mathf.Log(r))) : 1.3f;

            // machados faltantes: calculados a partir dos vizinhos com a melhoria média
            curva[4] = (curva[3] * ratio + curva[5] / ratio) / 2f;
            // With the Fallback damages and ratio 1.343, tier 5 gets (40·1.343 + 55/1.343)/2 ≈
            // 47.3, tier 1 ≈ 120.9 and tier 0 ≈ 162.4.
            curva[8] = curva[7] * ratio;
            curva[9] = curva[8] * ratio;
            _reference = curva;

            Jotunn.Logger.LogInfo("Anéis: referência dos tiers (dano dos machados), do 9 ao 0: " +
                string.Join(", ", curva.Select(v => v.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture))) +
                string.Format("; melhoria média {0:0.###}.", ratio));
        }

        private static float AxeDamage(string prefab, float fallback)
        {
            var go = ObjectDB.instance?.GetItemPrefab(prefab);
            var item = go?.GetComponent<ItemDrop>();
            if (item == null)
                return fallback;
            var damage = item.m_itemData.GetDamage(1, 0f).GetTotalDamage();
            // A weapon reporting zero damage counts as unreadable.
            return damage > 0f ? damage : fallback;
        }
    }
}

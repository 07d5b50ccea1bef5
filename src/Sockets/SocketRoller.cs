/*
 * Rolls how many sockets an item gets, using per-count weights read from settings, and turns the
 * same weights into percentages for display. Weights is shared by both: it yields one weight per
 * count from 1 to max.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RunasDeYggdrasil.Sockets
{
    /// <summary>
    /// Sorteio da quantidade de espaços ponderado pela configuração ("1, 2, 3, 4"): cada valor
    /// carrega um peso.
    /// </summary>
    internal static class SocketRoller
    {
        private static readonly Random Rng = new Random();

        /// <summary>
        /// Draws only from the counts minimum through max, each weighted by weights[count − 1].
        /// Example: weights 50, 30, 15, 5 with minimum 1 sum to 100; a pick of 65 passes 1 (65 − 50
        /// = 15) and lands on 2 (15 − 30 &lt; 0). With minimum 3 only 15 and 5 are summed. If the
        /// allowed range has zero total weight, the count is chosen uniformly.
        /// </summary>
        public static int Roll(SocketGroup group, int minimum = 1, int max = -1)
        {
            if (max < 0)
            {
                max = ItemClassifier.MaxSockets(group);
            }

            if (max <= 0)
            {
                return 0;
            }

            double[] weights = Weights(group, max);
            minimum = Math.Max(1, Math.Min(minimum, max));   // nunca abaixo de 1 nem acima do máximo

            double total = 0;
            for (int i = minimum; i <= max; i++)
            {
                total += weights[i - 1];
            }

            if (total <= 0)
            {
                return Rng.Next(minimum, max + 1);
            }

            double pick = Rng.NextDouble() * total;
            for (int i = minimum; i <= max; i++)
            {
                pick -= weights[i - 1];
                if (pick < 0)
                {
                    return i;
                }
            }

            // Returned only when rounding leaves pick at or above zero after the last weight.
            return max;
        }

        /// <summary>Chances (0-100) de cada quantidade para um grupo, para mostrar em tela.</summary>
        public static double[] Chances(SocketGroup group, int max = -1)
        {
            if (max < 0)
            {
                max = ItemClassifier.MaxSockets(group);
            }

            double[] w = Weights(group, max);
            double total = w.Sum();
            // The percentages cover counts 1 to max and ignore any minimum. When all weights are
            // zero, each count gets 100 / max.
            return w.Select(x => total > 0 ? x * 100.0 / total : 100.0 / Math.Max(1, max)).ToArray();
        }

        private static double[] Weights(SocketGroup group, int max)
        {
            ModConfig c = Plugin.Settings;
            string text;
            switch (group)
            {
                case SocketGroup.Pequeno: text = c.PesosPequeno.Value; break;
                case SocketGroup.Grande: text = c.PesosGrande.Value; break;
                // Groups other than small and large get no weight text, so all of their counts are
                // equally likely.
                default: text = string.Empty; break;
            }

            var parsed = new List<double>();
            foreach (string part in (text ?? string.Empty).Split(new[] { ',', ';', '/' },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                if (double.TryParse(part.Trim(),
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out double w))
                {
                    // Entries that fail to parse are dropped, so later entries move up one place;
                    // negative values become 0.
                    parsed.Add(Math.Max(0, w));
                }
            }

            var weights = new double[max];
            for (int i = 0; i < max; i++)
            {
                // Sem configuração válida: todos igualmente prováveis. Faltando entradas: as demais são 0.
                weights[i] = parsed.Count == 0 ? 1 : (i < parsed.Count ? parsed[i] : 0);
            }

            return weights;
        }
    }
}

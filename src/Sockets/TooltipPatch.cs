/*
 * Adds socket and rune details to item tooltips through a Harmony postfix on GetTooltip. A loose
 * rune gets a section with its element, tier, effect and targets. An item in the excluded group
 * keeps its tooltip unchanged, and an item without sockets shows how many it could get. A carved
 * item lists its runeword if it has one, its socket count against its limit, and one line per
 * socket coloured by that socket's state.
 */
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Text;

namespace RunasDeYggdrasil.Sockets
{
    /// <summary>
    /// Mostra os espaços e as runas abaixo das estatísticas do item; numa runa solta, o que ela faz.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
        new System.Type[]
        {
            typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool),
        })]
    internal static class TooltipPatch
    {
        private const string Blue = "#7EA9FF";
        private const string Muted = "#9AA6B8";
        private const string Gold = "#FFBD52";
        private const string Reduced = "#E8A065";
        private const string EmptySocket = "◇";
        private const string FilledSocket = "◆";

        private static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            // A própria runa, no inventário (aplicada ela fica na casa do item e o tooltip é dele).
            if (RuneItems.TryGetRune(item, out RuneDefinition rune, out RuneTier tier))
            {
                __result += RuneSection(rune, tier);
                return;
            }

            // Classification happens only after the rune check, so rune items never show socket
            // details.
            SocketGroup group = ItemClassifier.Classify(item);
            if (group == SocketGroup.Excluido)
            {
                return;
            }

            int max = ItemClassifier.MaxSockets(group, item);
            int count = SocketData.GetSocketCount(item);
            var sb = new StringBuilder(__result);
            sb.Append("\n\n");

            if (count == 0)
            {
                // A limit of one or less uses the single-socket text; otherwise the range text is
                // given max.
                string range = max <= 1 ? Texts.T("runas_tt_one") : Texts.T("runas_tt_range", max);
                sb.Append($"<color={Muted}>{Texts.T("runas_tt_none", range)}</color>");
                __result = sb.ToString();
                return;
            }

            List<string> carved = SocketData.GetRunes(item);
            string name = RuneInsertion.GetRuneword(item);
            RunewordDefinition word = name == null ? null : RunewordCatalog.Find(name);
            if (word != null)
            {
                sb.Append($"<color={Gold}>{Texts.T("runas_tt_word", Texts.T(word.NameToken))}</color>\n");
            }

            sb.Append($"<color={Blue}>{Texts.T("runas_tt_sockets", count, max)}</color>");

            // Quanto cada espaço dá de fato neste item e quais valores ficaram reduzidos.
            float[] perSocket = RuneEffects.EffectivePerSocket(item, out bool[] corrected);

            // perSocket and corrected are read at the same index as the socket list, so each
            // filled socket shows its own effective value, in orange with a reduced note when that
            // value was corrected.
            for (int i = 0; i < carved.Count; i++)
            {
                string encoded = carved[i];
                sb.Append('\n');
                if (RuneSocket.TryDecode(encoded, out RuneDefinition packed, out RuneTier packedTier))
                {
                    // Cada runa na cor do seu elemento.
                    string color = RuneColors.HexString(packed.Element);
                    sb.Append($"<color={color}>{FilledSocket} {packed.DisplayName} " +
                              $"({Texts.T("runas_tier_" + packedTier)})</color> ");

                    string line = Texts.T(packed.PropertyToken, Format(perSocket[i]));
                    sb.Append(corrected[i] ? $"<color={Reduced}>{line} ({Texts.T("runas_tt_reduced")})</color>" : line);
                }
                else if (encoded == "~")
                {
                    // A socket holding "~" is shown as sealed; any other text that does not
                    // decode, including an empty one, is shown as an empty socket.
                    sb.Append($"<color={Muted}>× {Texts.T("runas_tt_sealed")}</color>");
                }
                else
                {
                    sb.Append($"<color={Muted}>{EmptySocket}</color>");
                }
            }

            __result = sb.ToString();
        }

        /// <summary>A runa no chão/inventário: tier, o que faz e onde se aplica.</summary>
        private static string RuneSection(RuneDefinition rune, RuneTier tier)
        {
            string color = RuneColors.HexString(rune.Element);
            var sb = new StringBuilder("\n\n");
            sb.Append($"<color={color}>{Texts.T("runas_el_" + rune.Element)} · " +
                      $"{Texts.T("runas_tier_" + tier)}</color>\n");
            sb.Append(Texts.T(rune.PropertyToken, Format(rune.Value(tier))));
            sb.Append($"\n<color={Muted}>{Texts.T("runas_tt_targets", Texts.T(rune.TargetsToken))}</color>");
            return sb.ToString();
        }

        // Formats with up to two decimals and drops trailing zeros, so 12.50 becomes "12.5" and 3
        // becomes "3", using the current culture's decimal separator.
        private static string Format(float value)
        {
            return value.ToString("0.##");
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RunasDeYggdrasil.Items;
using RunasDeYggdrasil.Sockets;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Aplica os valores das runas às stats do jogador e a diminuição de retorno por repetição: cada coluna vale 100%
/// até <c>RunasComValorCheio</c>; as colunas excedentes valem <c>FatorDeReducao</c>^excedente, do mais valioso
/// para o menos.
/// </summary>
internal static class RuneEffects {
    private static string _capsText;
    private static Dictionary<string, float> _caps = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Bônus efetivo de uma runa no item: as colunas que ele tiver aplicadas em conjunto à diminuição de retorno,
    /// mais o bônus de anéis para a arma — e, se ele estiver equipado e a equipagem inteira passar do teto da
    /// runa, reduzido proporcionalmente ao teto.
    /// </summary>
    public static float Value(ItemDrop.ItemData item, string runeId) {
        float local = LocalValue(item, runeId) + Rings.WeaponBonus(item, runeId);
        if (local <= 0f || !Plugin.Settings.TetoGlobalAtivado.Value) return local;
        Player player = Player.m_localPlayer;
        if (player == null || !item.m_equipped) return local;

        float equipped = player.GetInventory().GetEquippedItems().Sum(i => LocalValue(i, runeId));
        float cap = Cap(runeId);
        // The sum includes this item itself, since only equipped items get this far, and it counts
        // socket and affix values but not the ring weapon bonus.
        return equipped > cap && equipped > 0f ? local * cap / equipped : local;
    }

    /// <summary>
    /// Teto de uma runa: o da lista de tetos por runa nas configurações; sem entrada nela, o valor "Superior" da
    /// runa multiplicado por <c>TetoEmSuperiores</c>.
    /// </summary>
    public static float Cap(string runeId) {
        ModConfig cfg = Plugin.Settings;
        // The parsed table is rebuilt only when the configured text changes, so repeated calls
        // reuse it.
        if (_capsText != cfg.TetosPorRuna.Value) {
            _capsText = cfg.TetosPorRuna.Value;
            _caps = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            foreach (string entry in ItemClassifier.SplitList(_capsText)) {
                int sep = entry.IndexOf(':');
                // A comma is read as a decimal point, so "1,5" parses as 1.5; entries with an
                // empty id, a negative value or no colon are skipped, and a later duplicate id
                // overwrites an earlier one.
                if (sep > 0 && float.TryParse(entry.Substring(sep + 1).Trim().Replace(',', '.'), NumberStyles.Float,
                            CultureInfo.InvariantCulture, out float v) && v >= 0f) {
                    _caps[entry.Substring(0, sep).Trim()] = v;
                }
            }
        }
        if (_caps.TryGetValue(runeId, out float cap)) return cap;
        RuneDefinition rune = RuneCatalog.All.FirstOrDefault(r => string.Equals(r.Id, runeId, StringComparison.OrdinalIgnoreCase));
        // An id not in the catalog falls back to the configured Superior value.
        return (rune?.Value(RuneTier.Superior) ?? cfg.ValorSuperior.Value) * cfg.TetoEmSuperiores.Value;
    }

    /// <summary>
    /// Valor de uma runa só no próprio item (só os seus encaixes de runa, com a diminuição de retorno aplicada
    /// neles — mais o valor do afixo, no caso de anéis).
    /// </summary>
    public static float LocalValue(ItemDrop.ItemData item, string runeId) {
        if (item == null) return 0f;
        float affix = Rings.AffixValue(item, runeId);
        // An item without sockets still contributes its affix value.
        if (SocketData.GetSocketCount(item) == 0) return affix;
        var values = new List<float>();
        foreach (string entry in SocketData.GetRunes(item)) {
            if (RuneSocket.TryDecode(entry, out RuneDefinition def, out RuneTier tier)
                    && string.Equals(def.Id, runeId, StringComparison.OrdinalIgnoreCase))
                values.Add(def.Value(tier));
        }
        return ApplyRepetition(values) + affix;
    }

    /// <summary>
    /// Valor efetivo de cada runa de um item (já com a diminuição de retorno aplicada quando a runa repete além
    /// das colunas cheias), na ordem dos encaixes; <c>reduced[i]</c> marca as que receberam desconto — para o
    /// lembrete visual.
    /// </summary>
    public static float[] EffectivePerSocket(ItemDrop.ItemData item, out bool[] reduced) {
        List<string> runes = SocketData.GetRunes(item);
        var effective = new float[runes.Count];
        reduced = new bool[runes.Count];
        // At least one column always keeps its full value, even if the setting is zero or
        // negative.
        int full = Math.Max(1, Plugin.Settings.RunasComValorCheio.Value);
        float factor = Plugin.Settings.FatorDeReducao.Value;
        var byId = new Dictionary<string, List<KeyValuePair<int, float>>>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < runes.Count; i++) {
            if (RuneSocket.TryDecode(runes[i], out RuneDefinition def, out RuneTier tier)) {
                // Entries that fail to decode keep an effective value of 0 and are not marked
                // reduced.
                if (!byId.TryGetValue(def.Id, out var list)) byId[def.Id] = list = new List<KeyValuePair<int, float>>();
                list.Add(new KeyValuePair<int, float>(i, def.Value(tier)));
            }
        }
        foreach (List<KeyValuePair<int, float>> list in byId.Values) {
            List<KeyValuePair<int, float>> ordered =
                list.OrderByDescending(p => p.Value).ThenBy(p => p.Key).ToList();
            for (int pos = 0; pos < ordered.Count; pos++) {
                bool over = pos >= full;
                float mult = over ? (float)Math.Pow(factor, pos - full + 1) : 1f;
                effective[ordered[pos].Key] = ordered[pos].Value * mult;
                reduced[ordered[pos].Key] = over;
            }
        }
        return effective;
    }

    /// <summary>
    /// Soma com diminuição de retorno: as <c>RunasComValorCheio</c> maiores valem por inteiro, as demais
    /// valem <c>FatorDeReducao</c>^(posição além do cheio).
    /// </summary>
    public static float ApplyRepetition(List<float> values) {
        if (values.Count == 0) return 0f;
        int full = Math.Max(1, Plugin.Settings.RunasComValorCheio.Value);
        float factor = Plugin.Settings.FatorDeReducao.Value;
        float total = 0f;
        int position = 0;
        foreach (float value in values.OrderByDescending(v => v)) {
            // With two full columns and factor 0.5, the values 10, 8, 6 and 4 sum to 10 + 8 + 6 *
            // 0.5 + 4 * 0.25 = 22.
            total += position < full ? value : value * (float)Math.Pow(factor, position - full + 1);
            position++;
        }
        return total;
    }
}

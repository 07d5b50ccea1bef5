using System;
using System.Collections.Generic;
using System.Linq;

namespace RunasDeYggdrasil.Sockets
{
    /// <summary>
    /// Metadados de entalhe gravados no estado (customData) do ItemData. Não cria item novo:
    /// o número de espaços fica no próprio save do personagem.
    /// </summary>
    internal static class SocketData
    {
        /// <summary>
        /// These keys are stored in saved items; renaming them makes existing sockets and runes
        /// unreadable.
        /// </summary>
        private const string KeySockets = "RdY.Espacos";
        private const string KeyRunes = "RdY.Runas";
        private const char RuneSeparator = '|';

        public static int GetSocketCount(ItemDrop.ItemData item)
        {
            // A missing or non-numeric value counts as 0 sockets, and a negative one is clamped to
            // 0.
            if (item?.m_customData != null
                && item.m_customData.TryGetValue(KeySockets, out string raw)
                && int.TryParse(raw, out int v))
            {
                return Math.Max(0, v);
            }

            return 0;
        }

        public static bool IsCarved(ItemDrop.ItemData item)
        {
            return GetSocketCount(item) > 0;
        }

        /// <summary>Runas de cada casa (texto vazio para as casas vazias).</summary>
        public static List<string> GetRunes(ItemDrop.ItemData item)
        {
            // The list always has exactly socket-count entries. Example: count 3 with stored "A|"
            // gives ["A", "", ""]; stored parts beyond the count are ignored.
            int count = GetSocketCount(item);
            var runes = Enumerable.Repeat(string.Empty, count).ToList();

            if (count == 0 || item.m_customData == null
                || !item.m_customData.TryGetValue(KeyRunes, out string raw))
            {
                return runes;
            }

            string[] parts = raw.Split(RuneSeparator);
            for (int i = 0; i < count && i < parts.Length; i++)
            {
                runes[i] = parts[i];
            }

            return runes;
        }

        public static bool HasAnyRune(ItemDrop.ItemData item)
        {
            return GetRunes(item).Any(r => r.Length > 0);
        }

        /// <summary>Grava a runa numa casa (texto vazio para esvaziar).</summary>
        public static bool SetRune(ItemDrop.ItemData item, int index, string encodedRune)
        {
            // A null item or an item without sockets gives an empty list, so this returns false
            // without writing anything.
            List<string> runes = GetRunes(item);
            if (index < 0 || index >= runes.Count)
            {
                return false;
            }

            runes[index] = encodedRune ?? string.Empty;
            // An encoded rune must not contain '|', or it splits into extra slots and moves every
            // later rune.
            item.m_customData[KeyRunes] = string.Join(RuneSeparator.ToString(), runes);
            return true;
        }

        /// <summary>Grava o número de espaços. Zero remove o estado (item volta a ser comum).</summary>
        public static void SetSocketCount(ItemDrop.ItemData item, int count)
        {
            if (item == null)
            {
                return;
            }

            item.m_customData ??= new Dictionary<string, string>();

            if (count <= 0)
            {
                // Sem casas, as runas também não cabem.
                item.m_customData.Remove(KeySockets);
                item.m_customData.Remove(KeyRunes);
                return;
            }

            // Muda a quantidade de casas ⇒ as runas ajustam-se para a nova quantidade.
            List<string> runes = GetRunes(item);
            // Runes are read before the new count is written, because GetRunes trims to the stored
            // count.
            item.m_customData[KeySockets] = count.ToString();

            while (runes.Count < count)
            {
                runes.Add(string.Empty);
            }

            // Shrinking drops the highest slots. Example: going from 3 to 1 keeps only slot 0.
            if (runes.Count > count)
            {
                runes.RemoveRange(count, runes.Count - count);
            }

            item.m_customData[KeyRunes] = string.Join(RuneSeparator.ToString(), runes);
        }

    }
}

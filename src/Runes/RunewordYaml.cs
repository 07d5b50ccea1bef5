using System.Collections.Generic;
using System.Linq;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// The runeword table palavras_runicas.yaml in the config folder: per runeword Id, whether it
    /// is enabled. Written from the catalogue when absent; the server's table replaces the local
    /// one on its clients. The catalogue is checked after every table.
    /// </summary>
    internal static class RunewordYaml
    {
        public const string FileName = "palavras_runicas.yaml";

        /// <summary>One runeword. Name, Kind and Sequence are written for the reader only.</summary>
        private sealed class Entry
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Kind { get; set; }
            public string Sequence { get; set; }
            public bool Enabled { get; set; } = true;
        }

        private const string Header =
            "# Runas de Yggdrasil: runeword table. Enabled: false keeps a runeword from forming.\n" +
            "# Name, Kind and Sequence are for reading only. On a server, the server's table is the one used.\n";

        /// <summary>The local table's text as read or written, or null when there is none.</summary>
        public static string LocalText { get; private set; }

        /// <summary>The catalogue's own flags, before any table was applied.</summary>
        private static List<bool> _defaults;

        public static void LoadLocal()
        {
            Snapshot();
            LocalText = RuneYaml.ReadOrWrite(FileName, () => Header + RuneYaml.Writer.Serialize(RunewordCatalog.All.Select(w => new Entry
            {
                Id = w.Id,
                Name = w.NameEn,
                Kind = w.Kind.ToString(),
                Sequence = string.Join(" ", w.Sequence),
                Enabled = w.Enabled,
            }).ToList()));
            if (LocalText == null || !Apply(LocalText, FileName))
            {
                // No table: the catalogue stands, and is still checked.
                LocalText = null;
                RunewordCatalog.Validate();
            }
        }

        /// <summary>
        /// The server's table. An empty text means the server has none and runs on the catalogue's
        /// values, so those come back here too.
        /// </summary>
        public static void ApplyFromServer(string text)
        {
            Snapshot();
            if (string.IsNullOrEmpty(text) || !Apply(text, "servidor"))
            {
                Restore();
                RunewordCatalog.Validate();
            }
        }

        private static void Snapshot()
        {
            _defaults ??= RunewordCatalog.All.Select(w => w.Enabled).ToList();
        }

        private static void Restore()
        {
            for (int i = 0; i < RunewordCatalog.All.Count; i++) RunewordCatalog.All[i].Enabled = _defaults[i];
        }

        private static bool Apply(string text, string source)
        {
            List<Entry> entries = RuneYaml.Parse<Entry>(text, FileName + " (" + source + ")");
            if (entries == null) return false;
            // A runeword the table leaves out keeps the catalogue's flag.
            Restore();
            foreach (Entry e in entries)
            {
                RunewordDefinition word = RunewordCatalog.Find(e.Id);
                if (word == null)
                {
                    Jotunn.Logger.LogWarning(FileName + ": palavra rúnica desconhecida '" + e.Id + "'.");
                    continue;
                }
                word.Enabled = e.Enabled;
            }
            Jotunn.Logger.LogInfo(FileName + " (" + source + "): " + entries.Count + " palavras rúnicas, " +
                RunewordCatalog.All.Count(w => !w.Enabled) + " desativadas.");
            RunewordCatalog.Validate();
            return true;
        }
    }
}

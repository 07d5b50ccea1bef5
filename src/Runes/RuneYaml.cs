using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// The rune table runas.yaml in the config folder: per rune Id, whether it is enabled, its drop
    /// weight and its own per-tier values. Written from the catalogue when absent, so the Ids can
    /// be read there. The server's table replaces the local one on its clients.
    /// </summary>
    internal static class RuneYaml
    {
        public const string FileName = "runas.yaml";

        /// <summary>
        /// One rune. Name and Element are written for the reader only and are not applied.
        /// CustomValues are the lesser, common and superior values; without them the configured
        /// tier values apply.
        /// </summary>
        private sealed class Entry
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Element { get; set; }
            public bool Enabled { get; set; } = true;
            public float DropWeight { get; set; } = 1f;
            public float[] CustomValues { get; set; }
        }

        private const string Header =
            "# Runas de Yggdrasil: rune table. Enabled: false keeps a rune out of drops and sockets;\n" +
            "# DropWeight: its share in the drop pick; CustomValues: lesser, common and superior values\n" +
            "# (without them the configured tier values apply). Name and Element are for reading only.\n" +
            "# On a server, the server's table is the one used.\n";

        /// <summary>The local table's text as read or written, or null when there is none.</summary>
        public static string LocalText { get; private set; }

        /// <summary>The catalogue's own values, before any table was applied.</summary>
        private static List<(bool Enabled, float DropWeight, float[] CustomValues)> _defaults;

        public static void LoadLocal()
        {
            Snapshot();
            LocalText = ReadOrWrite(FileName, () => Header + Writer.Serialize(RuneCatalog.All.Select(r => new Entry
            {
                Id = r.Id,
                Name = r.DisplayName,
                Element = r.Element.ToString(),
                Enabled = r.Enabled,
                DropWeight = r.DropWeight,
                CustomValues = r.CustomValues,
            }).ToList()));
            // A table that does not parse is not handed to clients either.
            if (LocalText != null && !Apply(LocalText, FileName)) LocalText = null;
        }

        /// <summary>
        /// The server's table. An empty text means the server has none and runs on the catalogue's
        /// values, so those come back here too.
        /// </summary>
        public static void ApplyFromServer(string text)
        {
            Snapshot();
            if (string.IsNullOrEmpty(text) || !Apply(text, "servidor")) Restore();
        }

        private static void Snapshot()
        {
            _defaults ??= RuneCatalog.All.Select(r => (r.Enabled, r.DropWeight, r.CustomValues)).ToList();
        }

        private static void Restore()
        {
            for (int i = 0; i < RuneCatalog.All.Count; i++)
            {
                RuneDefinition r = RuneCatalog.All[i];
                (r.Enabled, r.DropWeight, r.CustomValues) = _defaults[i];
            }
        }

        /// <summary>
        /// Starts from the catalogue's values, so a rune the table leaves out keeps its own.
        /// False, with the values untouched, when the text does not parse.
        /// </summary>
        private static bool Apply(string text, string source)
        {
            List<Entry> entries = Parse<Entry>(text, FileName + " (" + source + ")");
            if (entries == null) return false;
            Restore();
            foreach (Entry e in entries)
            {
                RuneDefinition rune = RuneCatalog.Find(e.Id);
                if (rune == null)
                {
                    Jotunn.Logger.LogWarning(FileName + ": runa desconhecida '" + e.Id + "'.");
                    continue;
                }
                rune.Enabled = e.Enabled;
                rune.DropWeight = Math.Max(0f, e.DropWeight);
                // Anything but three values falls back to the configured tier values, as
                // RuneDefinition.Value does.
                rune.CustomValues = e.CustomValues != null && e.CustomValues.Length == 3 ? e.CustomValues : null;
            }
            Jotunn.Logger.LogInfo(FileName + " (" + source + "): " + entries.Count + " runas, " +
                RuneCatalog.All.Count(r => !r.Enabled) + " desativadas.");
            return true;
        }

        // — shared with RunewordYaml —

        internal static readonly ISerializer Writer = new SerializerBuilder()
            .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
            .Build();

        private static readonly IDeserializer Reader = new DeserializerBuilder()
            .IgnoreUnmatchedProperties()
            .Build();

        /// <summary>
        /// The file's text from the config folder. When it is absent it is written from
        /// <paramref name="make"/> first. Null when it can be neither read nor written.
        /// </summary>
        internal static string ReadOrWrite(string fileName, Func<string> make)
        {
            string path = Path.Combine(Paths.ConfigPath, fileName);
            try
            {
                if (File.Exists(path)) return File.ReadAllText(path);
                string text = make();
                Directory.CreateDirectory(Paths.ConfigPath);
                File.WriteAllText(path, text);
                Jotunn.Logger.LogInfo(fileName + " criado em " + path + ".");
                return text;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Jotunn.Logger.LogWarning(fileName + ": " + ex.Message + " Valem os valores do catálogo.");
                return null;
            }
        }

        /// <summary>The table's entries, or null (with a warning) when the text is not valid.</summary>
        internal static List<T> Parse<T>(string text, string what)
        {
            try
            {
                // An empty document deserializes to null: a table with no entries.
                return Reader.Deserialize<List<T>>(text) ?? new List<T>();
            }
            catch (YamlException ex)
            {
                Jotunn.Logger.LogWarning(what + " inválido (linha " + ex.Start.Line + "): " + ex.Message + " Valem os valores do catálogo.");
                return null;
            }
        }
    }
}

/*
 * Holds BagFit.Ajuste fit tables by key, built lazily from an embedded TSV and then overridden key
 * by key from a file in the config directory. Lookups go through Find, which falls back to a
 * prefix match, and both Get and Set pass entries through Clone. Edits stay in memory until Save
 * writes the whole merged table to the local file, which the next load reads as overrides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using RunasDeYggdrasil.Items;

namespace RunasDeYggdrasil.Equipment
{
    // Ajustes por chave: tabela embutida no assembly, sobreposta pelo arquivo
    // local em config/.
    internal static class BagPointsStore
    {
        private const string Resource = "RunasDeYggdrasil.modelos.alca_pontos.tsv";
        /// <summary>
        /// Null until Data is first read; after that it is reused, so later edits to the local file
        /// are not reread during the session.
        /// </summary>
        private static Dictionary<string, BagFit.Ajuste> _data;

        public static string LocalFile => Path.Combine(Paths.ConfigPath, "RunasDeYggdrasil.alca_pontos.tsv");

        private static Dictionary<string, BagFit.Ajuste> Data
        {
            get
            {
                if (_data != null)
                {
                    return _data;
                }
                // Embedded rows are read first; a missing resource leaves only the local file's
                // entries.
                _data = new Dictionary<string, BagFit.Ajuste>();
                using (var stream = typeof(BagPointsStore).Assembly.GetManifestResourceStream(Resource))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            Parse(reader.ReadToEnd(), _data);
                        }
                    }
                }
                if (File.Exists(LocalFile))
                {
                    // The local file is parsed into its own dictionary and merged by key, so a
                    // local key replaces the whole embedded Ajuste rather than single groups.
                    var local = new Dictionary<string, BagFit.Ajuste>();
                    Parse(File.ReadAllText(LocalFile), local);
                    foreach (var par in local)
                    {
                        _data[par.Key] = par.Value;
                    }
                }
                return _data;
            }
        }

        public static BagFit.Ajuste Get(string key)
        {
            return Find(key)?.Clone();
        }

        public static bool Has(string key)
        {
            return Find(key) != null;
        }

        // Sem ajuste exato, vale o primeiro (pela ordem das chaves) com o mesmo
        // prefixo até o '+'.
        private static BagFit.Ajuste Find(string key)
        {
            if (Data.TryGetValue(key, out var exato))
            {
                return exato;
            }
            // The prefix runs through the first '+': with no exact match, "a+b" takes the smallest
            // key starting with "a+". Keys with no '+', a leading '+', or starting with "-+" give
            // null.
            var plus = key.IndexOf('+');
            if (plus <= 0 || key.StartsWith("-+"))
            {
                return null;
            }
            var chest = key.Substring(0, plus + 1);
            return Data.Where(kv => kv.Key.StartsWith(chest))
                .OrderBy(kv => kv.Key).Select(kv => kv.Value).FirstOrDefault();
        }

        public static void Set(string key, BagFit.Ajuste a)
        {
            // Null removes the key, so Save drops it from the local file, but an embedded entry
            // with the same key comes back on the next load.
            if (a == null)
            {
                Data.Remove(key);
                return;
            }
            Data[key] = a.Clone();
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var par in Data.OrderBy(k => k.Key))
            {
                // Writes groups O, F and T in that order, one row per index: key, group letter,
                // index, pull rounded to one decimal, and flag as 1 or 0.
                foreach (var grupo in "OFT")
                {
                    var g = par.Value.Group(grupo);
                    for (int i = 0; i < g.Count; i++)
                    {
                        sb.Append(par.Key).Append('\t').Append(grupo).Append('\t')
                          .Append(i.ToString(CultureInfo.InvariantCulture)).Append('\t')
                          .Append(g[i].Item1.ToString("0.0", CultureInfo.InvariantCulture)).Append('\t')
                          .Append(g[i].Item2 ? '1' : '0').Append('\n');
                    }
                }
            }
            // Creates the config directory if it is absent, so the write cannot fail for that
            // reason.
            Directory.CreateDirectory(Path.GetDirectoryName(LocalFile));
            File.WriteAllText(LocalFile, sb.ToString());
        }

        private static void Parse(string text, Dictionary<string, BagFit.Ajuste> into)
        {
            foreach (var linha in text.Split('\n'))
            {
                var c = linha.Trim('\r').Split('\t');
                // Rows with fewer than five columns, a group name longer than one character, or a
                // non-numeric index or pull are skipped silently; extra columns are ignored.
                if (c.Length >= 5 && c[1].Length == 1
                    && int.TryParse(c[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
                    && float.TryParse(c[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var puxa))
                {
                    if (!into.TryGetValue(c[0], out var a))
                    {
                        into[c[0]] = a = new BagFit.Ajuste();
                    }
                    var g = a.Group(c[1][0]);
                    // Pads missing indices with (0, false), so row order does not matter: a first
                    // row with index 3 gives four entries.
                    while (g.Count <= i)
                    {
                        g.Add((0f, false));
                    }
                    // A later duplicate row for the same key, group and index overwrites the
                    // earlier one.
                    g[i] = (puxa, c[4] == "1");
                }
            }
        }
    }
}

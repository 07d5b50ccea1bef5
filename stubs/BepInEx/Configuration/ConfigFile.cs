// Stand-in for BepInEx's ConfigFile: binds settings, and reads and writes them as a plain text .cfg file ([Section], "Key = value", "#" comments).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly object _ioLock = new object();
        private readonly BepInPlugin _ownerMetadata;

        // Bound entries, in the order they were bound.
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly List<ConfigDefinition> _order = new List<ConfigDefinition>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            _ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Read();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>Save after every Bind that adds a setting and after every value change.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Values found in the file for settings nobody has bound (yet); Save writes them back.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        /// <summary>Raised after any bound setting of this file changes value.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator()
        {
            List<KeyValuePair<ConfigDefinition, ConfigEntryBase>> copy;
            lock (_ioLock) copy = _order.Select(d => new KeyValuePair<ConfigDefinition, ConfigEntryBase>(d, _entries[d])).ToList();
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The setting under this section and key: the one already bound, or a new one whose value is the file's
        /// (when the file holds it) or the default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
            => Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            bool save;
            ConfigEntry<T> entry;
            lock (_ioLock)
            {
                if (_entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
                {
                    if (existing is ConfigEntry<T> same) return same;
                    throw new InvalidOperationException("Setting " + configDefinition + " is already bound with type "
                        + existing.SettingType.Name);
                }
                entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                _entries[configDefinition] = entry;
                _order.Add(configDefinition);
                if (OrphanedEntries.TryGetValue(configDefinition, out string text))
                {
                    entry.SetSerializedValue(text);
                    OrphanedEntries.Remove(configDefinition);
                }
                save = SaveOnConfigSet;
            }
            if (save) Save();
            return entry;
        }

        /// <summary>Reads the file: bound settings take the file's values, the others are kept as orphans.</summary>
        private void Read()
        {
            // Reading happens here only once, from the constructor. BepInEx's ConfigFile offers it
            // as the public Reload, which also raises its ConfigReloaded event.
            lock (_ioLock)
            {
                OrphanedEntries.Clear();
                string section = string.Empty;
                foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    string key = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    ConfigDefinition definition;
                    try
                    {
                        definition = new ConfigDefinition(section, key);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }
                    if (_entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                    else OrphanedEntries[definition] = value;
                }
            }
        }

        /// <summary>Writes every bound setting (with its description) and every orphan to the file, sections in name order.</summary>
        public void Save()
        {
            lock (_ioLock)
            {
                string dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

                var writer = new StringWriter();
                writer.NewLine = "\n";
                if (_ownerMetadata != null)
                {
                    writer.WriteLine("## Settings file was created by plugin " + _ownerMetadata.Name + " v" + _ownerMetadata.Version);
                    writer.WriteLine("## Plugin GUID: " + _ownerMetadata.GUID);
                    writer.WriteLine();
                }

                var bySection = new SortedDictionary<string, List<ConfigDefinition>>(StringComparer.Ordinal);
                foreach (ConfigDefinition d in _order.Concat(OrphanedEntries.Keys.OrderBy(k => k.Key, StringComparer.Ordinal)))
                {
                    if (!bySection.TryGetValue(d.Section, out List<ConfigDefinition> list))
                        bySection[d.Section] = list = new List<ConfigDefinition>();
                    list.Add(d);
                }

                foreach (KeyValuePair<string, List<ConfigDefinition>> section in bySection)
                {
                    writer.WriteLine("[" + section.Key + "]");
                    foreach (ConfigDefinition d in section.Value)
                    {
                        writer.WriteLine();
                        if (_entries.TryGetValue(d, out ConfigEntryBase entry))
                        {
                            entry.WriteDescription(writer);
                            writer.WriteLine(d.Key + " = " + entry.GetSerializedValue());
                        }
                        else
                        {
                            writer.WriteLine(d.Key + " = " + OrphanedEntries[d]);
                        }
                    }
                    writer.WriteLine();
                }

                File.WriteAllText(ConfigFilePath, writer.ToString(), new UTF8Encoding(false));
            }
        }

        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (SaveOnConfigSet) Save();
            // Here an exception from one handler stops the handlers after it and reaches whoever
            // set the value. BepInEx instead calls each handler on its own and logs what it
            // throws.
            SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));
        }
    }
}

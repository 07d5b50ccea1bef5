// Stand-in for Jotunn's SynchronizationManager: whether the local player is admin, and the server's admin-only settings applied to this client.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Utils;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private static SynchronizationManager s_instance;

        public static SynchronizationManager Instance => s_instance ??= new SynchronizationManager();

        /// <summary>
        /// Raised after a server's admin-only settings were applied here: first on joining (InitialSynchronization), then
        /// on every later change the server sends. The host raises it through <see cref="SynchronizeConfiguration"/>.
        /// </summary>
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        /// <summary>True when the game says the local player is admin: this process is the server, or its player is in the admin list.</summary>
        public bool PlayerIsAdmin => ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost();

        /// <summary>
        /// Host API, a configuration sync from the server: every loaded plugin's admin-only setting
        /// (ConfigurationManagerAttributes.IsAdminOnly in its description's tags) takes the server's value, without
        /// writing it to the local file, then OnConfigurationSynchronized is raised. This process is its own server, so
        /// the server's values are its own settings' values, except those given in serverValues (section and key to the
        /// value's text), which replace the admin-only settings so named in every plugin.
        /// </summary>
        public void SynchronizeConfiguration(bool initialSynchronization, IDictionary<ConfigDefinition, string> serverValues = null)
        {
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                ConfigFile config = info.Instance != null ? info.Instance.Config : null;
                if (config == null) continue;
                bool saveOnSet = config.SaveOnConfigSet;
                config.SaveOnConfigSet = false;
                try
                {
                    foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in config)
                    {
                        if (!IsAdminOnly(pair.Value)) continue;
                        // What the server would send: its value's text (its own unless the caller gives another).
                        string text = serverValues != null && serverValues.TryGetValue(pair.Key, out string given)
                            ? given : pair.Value.GetSerializedValue();
                        pair.Value.SetSerializedValue(text);
                    }
                }
                finally
                {
                    config.SaveOnConfigSet = saveOnSet;
                }
            }
            OnConfigurationSynchronized?.Invoke(this, new ConfigurationSynchronizationEventArgs(initialSynchronization));
        }

        private static bool IsAdminOnly(ConfigEntryBase entry) =>
            entry.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(a => a.IsAdminOnly);
    }
}

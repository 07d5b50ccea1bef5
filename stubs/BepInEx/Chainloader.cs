// Stand-in for BepInEx's chain loader: the table of loaded plugins (filled by the host as it loads them) and their info.
using System.Collections.Generic;

namespace BepInEx
{
    /// <summary>What the loader knows of one loaded plugin.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }

        /// <summary>The path of the assembly the plugin came from.</summary>
        public string Location { get; set; }

        public override string ToString() => Metadata == null ? "(no metadata)" : Metadata.Name + " " + Metadata.Version;
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Loaded plugins by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

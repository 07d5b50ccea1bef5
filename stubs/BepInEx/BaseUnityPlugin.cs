// Stand-in for BepInEx's BaseUnityPlugin: the plugin's component, with its own config file made when it is created.
using System;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (metadata == null)
                throw new InvalidOperationException("Plugin type " + GetType().FullName + " has no BepInPlugin attribute.");
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        /// <summary>The plugin's settings, in BepInEx/config/&lt;GUID&gt;.cfg.</summary>
        public ConfigFile Config { get; }
    }
}

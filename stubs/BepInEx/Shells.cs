// Type shells for the loader stand-in, to be filled from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public partial class BepInDependency : Attribute
    {
    }
    [AttributeUsage(AttributeTargets.Class)] public partial class BepInPlugin : Attribute
    {
    }
    public partial class PluginInfo
    {
    }
    public static partial class Paths
    {
    }
}

namespace BepInEx.Configuration
{
    public abstract partial class ConfigEntryBase
    {
    }
    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
    }
    public partial class ConfigFile
    {
    }
    public partial class ConfigDefinition
    {
    }
    public abstract partial class AcceptableValueBase
    {
    }
    public partial struct KeyboardShortcut
    {
    }
    public partial class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
    }
    public partial class ConfigDescription
    {
    }
}

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
    }
}

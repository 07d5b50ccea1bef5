// Type shells for the modding-library stand-in, to be filled from the callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jotunn.Entities
{
    public abstract partial class ConsoleCommand
    {
    }
    public partial class CustomRPC
    {
    }
    public partial class CustomLocalization
    {
    }
    public partial class CustomItem
    {
    }
    public partial class CustomPiece
    {
    }
    public partial class CustomStatusEffect
    {
    }
}

namespace Jotunn.Configs
{
    public partial class RequirementConfig
    {
    }
    public partial class ItemConfig
    {
    }
    public partial class PieceConfig
    {
    }
}

namespace Jotunn.Utils
{
    [AttributeUsage(AttributeTargets.Class)] public partial class NetworkCompatibilityAttribute : Attribute
    {
    }
    public enum CompatibilityLevel
    {
    }
    public enum VersionStrictness
    {
    }
}

namespace Jotunn.Managers
{
    public partial class CommandManager
    {
    }
    public partial class PrefabManager
    {
    }
    public partial class ItemManager
    {
    }
    public partial class PieceManager
    {
    }
    public partial class LocalizationManager
    {
    }
    public partial class SynchronizationManager
    {
    }
    public partial class NetworkManager
    {
    }
    public partial class GUIManager
    {
    }
}

namespace Jotunn
{
    public static partial class Logger
    {
    }
    public static partial class Main
    {
    }
}

namespace Jotunn.Extensions
{
    public static partial class ExtensionsPlaceholder
    {
    }
}

public partial class ConfigurationManagerAttributes
{
}

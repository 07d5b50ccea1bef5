// Stand-in for BepInEx's plugin attributes: BepInPlugin (GUID, name, version) and BepInDependency.
using System;

namespace BepInEx
{
    /// <summary>Marks a plugin class and names it; the loader lists it under its GUID.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version parsed) ? parsed : null;
        }

        public string GUID { get; }
        public string Name { get; }

        /// <summary>The version text parsed, or null when it is not a version number.</summary>
        public Version Version { get; }
    }

    /// <summary>Names another plugin this one needs (hard) or can use (soft).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }
}

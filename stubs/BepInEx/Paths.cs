// Stand-in for BepInEx's Paths: the loader's folders, under a "BepInEx" folder in the current working directory.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        private static string s_root;

        /// <summary>The "BepInEx" folder: by default under the current working directory.</summary>
        public static string BepInExRootPath => s_root ?? Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");

        /// <summary>Where the plugins' .cfg files and other settings go.</summary>
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");

        /// <summary>Where plugins keep files they can rebuild.</summary>
        public static string CachePath => Path.Combine(BepInExRootPath, "cache");
    }
}

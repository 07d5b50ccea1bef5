using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// PNGs compiled into the DLL, loaded lazily and cached. Keeps the mod's
    /// icons and decorations deployable as a single mods/*.dll with no
    /// sprites folder to forget.
    /// </summary>
    internal static class EmbeddedSprites
    {
        /// <summary>
        /// Misses are cached as null too, so a missing or undecodable resource is looked up only
        /// once.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

        /// <summary>The icon a runed catalyst borrows is embedded under its prefab's name.</summary>
        public static Sprite ItemIcon(string prefab) { return Load("RunasDeYggdrasil.icones.itens." + prefab + ".png"); }

        public static Sprite Load(string resource)
        {
            Sprite cached;
            if (Cache.TryGetValue(resource, out cached)) return cached;

            Sprite result = null;
            using (Stream stream = typeof(EmbeddedSprites).Assembly.GetManifestResourceStream(resource))
            {
                if (stream != null)
                {
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    // The 2×2 size is a placeholder; LoadImage replaces it with the PNG's own
                    // size.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // The (Texture2D, byte[], bool) overload of LoadImage lives in
                    // UnityEngine.ImageConversionModule and is resolved through reflection.
                    MethodInfo load = typeof(ImageConversion).GetMethod("LoadImage",
                        new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) });
                    // The false is markNonReadable, so the texture's pixels stay readable from
                    // script.
                    if (load != null && (bool)load.Invoke(null, new object[] { texture, data, false }))
                    {
                        texture.filterMode = FilterMode.Bilinear;
                        // Pivot at the centre, 100 pixels per world unit.
                        result = Sprite.Create(texture,
                            new Rect(0, 0, texture.width, texture.height),
                            new Vector2(0.5f, 0.5f), 100f);
                    }
                }
            }

            Cache[resource] = result;
            return result;
        }
    }
}

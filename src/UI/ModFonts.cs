using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using Jotunn;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace RunasDeYggdrasil.UI;

/// <summary>
/// Fonts bundled with the mod (Alegreya for titles, Roboto for body text).
///
/// A runtime font is made with TMP_FontAsset.CreateFontAsset from an extracted copy, with the game's own
/// font as fallback so symbols and accented characters not in the new font are still drawn.
/// </summary>
internal static class ModFonts
{
    /// <summary>
    /// These names are the file names inside the embedded resource folder and under BepInEx/cache,
    /// and they are also the cache keys.
    /// </summary>
    public const string Title = "Alegreya.ttf";
    public const string Body = "Roboto.ttf";
    public const string BodyBold = "Roboto-Bold.ttf";

    private static readonly Dictionary<string, TMP_FontAsset> Cache = new();

    /// <summary>Returns the bundled font, or <paramref name="fallback"/> if it cannot be loaded.</summary>
    public static TMP_FontAsset Get(string file, TMP_FontAsset fallback = null)
    {
        // A failed load is cached as null too, so it is not retried. The fallback passed on the
        // first call is the one that stays attached.
        if (Cache.TryGetValue(file, out TMP_FontAsset font))
        {
            return font ?? fallback;
        }

        TMP_FontAsset made = null;
        try
        {
            string path = Extract(file);
            if (path != null)
            {
                // Face 0, sampled at 90 points with 9 px padding, into a 1024x1024 SDF atlas.
                made = TMP_FontAsset.CreateFontAsset(path, 0, 90, 9, GlyphRenderMode.SDFAA, 1024, 1024);
                if (made != null)
                {
                    // The RdY_ prefix tells these assets apart from the game's own fonts of the
                    // same family.
                    made.name = "RdY_" + Path.GetFileNameWithoutExtension(file);
                    if (fallback != null)
                    {
                        made.fallbackFontAssetTable ??= new List<TMP_FontAsset>();
                        made.fallbackFontAssetTable.Add(fallback);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Jotunn.Logger.LogWarning($"Fonte {file} não carregou; usando a fonte do jogo. {ex.Message}");
            made = null;
        }

        Cache[file] = made;
        return made ?? fallback;
    }

    /// <summary>
    /// Creates a TMP object in its own inactive container first. TMP reads the font in OnEnable, so
    /// assigning it on an already active object makes the first call run with the previous font or with
    /// none at all. Valheim faults on that first call (NullReferenceException in
    /// TMP_ElementStorageArray).
    /// </summary>
    public static TextMeshProUGUI NewText(Transform parent, TMP_FontAsset font)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
        if (font == null)
        {
            // This is resolved once. If the bundled body font fails, any TMP font already loaded
            // is used. If none is loaded, the text keeps TMP's default.
            _anyFont ??= Get(Body, null) ?? Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
            font = _anyFont;
        }

        if (font != null)
        {
            text.font = font;
        }

        // Activate only after the font is set, so OnEnable sees it.
        go.SetActive(true);
        return text;
    }

    private static TMP_FontAsset _anyFont;

    /// <summary>
    /// Extracts the embedded font to BepInEx/cache and returns its path. CreateFontAsset reads the font
    /// from a file, so the file has to exist on disk.
    /// </summary>
    private static string Extract(string file)
    {
        // The resource name is the assembly's fontes folder prefix plus the file name, and it must
        // match exactly. If no resource has that name, Get falls back.
        string resource = "RunasDeYggdrasil.fontes." + file;
        using Stream source = typeof(ModFonts).Assembly.GetManifestResourceStream(resource);
        if (source == null)
        {
            return null;
        }

        string dir = Path.Combine(Paths.CachePath, "RunasDeYggdrasil");
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, file);

        // The file is rewritten only when it is missing or its size differs. A same-sized file
        // with other contents is kept.
        if (!File.Exists(path) || new FileInfo(path).Length != source.Length)
        {
            using FileStream target = File.Create(path);
            source.CopyTo(target);
        }

        return path;
    }
}

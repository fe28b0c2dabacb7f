using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Il2CppInterop.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace MegabonkArabic;

/// <summary>
/// Megabonk only ships Latin font assets, so Arabic glyphs are missing and TMP
/// draws empty boxes. Build an Arabic TMP font from a system font file ourselves
/// and add it as a fallback to every TMP font the game uses.
/// </summary>
internal static class FontInstaller
{
    /// <summary>
    /// Pointers of font assets that already have the Arabic fallback, so each asset is patched once
    /// per session even though the scan repeats every tick.
    /// </summary>
    private static readonly HashSet<nint> Patched = new();
    private static TMP_FontAsset _arabic;
    private static bool _failed;
    private static bool _refreshAfterInstall;

    public static void Tick()
    {
        // Set once every configured font has failed; stops retrying file loads on each tick for
        // the rest of the session.
        if (_failed)
        {
            return;
        }
        if (_arabic == null)
        {
            if (!Create())
            {
                return;
            }
            // The font is new, so labels that were translated earlier this
            // session have to be redrawn with it.
            _refreshAfterInstall = true;
        }

        var defaults = TMP_Settings.fallbackFontAssets;
        // Guards against adding the Arabic font twice to the global fallback list, since this runs
        // on every tick.
        if (defaults != null && !defaults.Contains(_arabic))
        {
            defaults.Add(_arabic);
        }

        // Font assets can appear when scenes load, so the whole set is rescanned each tick and
        // already patched ones are skipped.
        var all = Resources.FindObjectsOfTypeAll(Il2CppType.Of<TMP_FontAsset>());
        for (int i = 0; i < all.Length; i++)
        {
            var f = all[i].TryCast<TMP_FontAsset>();
            // Skips the Arabic asset itself so it never becomes its own fallback.
            if (f == null || f.Pointer == _arabic.Pointer || Patched.Contains(f.Pointer))
            {
                continue;
            }
            Patched.Add(f.Pointer);

            var table = f.fallbackFontAssetTable;
            if (table == null)
            {
                table = new Il2CppSystem.Collections.Generic.List<TMP_FontAsset>();
                f.fallbackFontAssetTable = table;
            }
            if (!table.Contains(_arabic))
            {
                // Inserted at index 0 so Arabic glyphs are looked up before any existing fallback
                // that might hold a few Arabic characters.
                table.Insert(0, _arabic);
            }
        }

        if (_refreshAfterInstall)
        {
            _refreshAfterInstall = false;
            RefreshArabicLabels();
        }
    }

    /// <summary>Every character an Arabic menu can contain: shaped presentation forms, the Arabic block, plus digits and symbols.</summary>
    private static string AllArabicCharacters()
    {
        var sb = new StringBuilder();
        // U+FE70 to U+FEFC is 141 characters, the shaped forms the shaper emits; without them
        // joined letters would show as boxes.
        for (char c = (char)0xFE70; c <= (char)0xFEFC; c++) sb.Append(c); // shaped presentation forms B
        for (char c = (char)0x0600; c <= (char)0x06FF; c++) sb.Append(c); // arabic
        sb.Append("0123456789 .,:;!?%/+-()[]«»…"); // digits and symbols
        return sb.ToString();
    }

    /// <summary>Redraws active labels that contain Arabic so they pick up the newly added font.</summary>
    public static void RefreshArabicLabels()
    {
        var all = Resources.FindObjectsOfTypeAll(Il2CppType.Of<TMP_Text>());
        for (int i = 0; i < all.Length; i++)
        {
            try
            {
                var t = all[i].TryCast<TMP_Text>();
                if (t == null || !t.isActiveAndEnabled || !ArabicShaper.ContainsArabic(t.text))
                {
                    continue;
                }
                // Only labels already showing Arabic are rebuilt; the try keeps one failing label
                // from stopping the rest of the pass.
                t.ForceMeshUpdate(true, true);
            }
            catch { }
        }
    }

    private static bool Create()
    {
        // Paths are tried in the order given, and the first one that loads wins; empty entries and
        // spaces around ';' are dropped.
        foreach (var path in Plugin.FontFiles.Value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!File.Exists(path))
            {
                continue;
            }
            try
            {
                const int samplingPoint = 72;
                const int padding = 7;
                var font = TMP_FontAsset.CreateFontAsset(
                    path, 0, samplingPoint, padding,
                    GlyphRenderMode.SDFAA,
                    2048, 2048,
                    AtlasPopulationMode.Dynamic,
                    true);
                if (font == null)
                {
                    continue;
                }

                font.name = "Arabic (" + Path.GetFileNameWithoutExtension(path) + ")";
                // HideAndDontSave plus DontDestroyOnLoad keep the runtime asset alive across scene
                // loads and out of unloads, so the stored reference stays valid.
                font.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(font);

                // Populates from the face. Doing this now also prevents glyphs
                // from being rasterised one frame at a time during gameplay.
                font.TryAddCharacters(AllArabicCharacters(), out string missing, false);
                // Missing characters are only logged; the font is still used and the lacking
                // glyphs fall through to other fallbacks.
                if (!string.IsNullOrEmpty(missing))
                {
                    Plugin.Logger.LogDebug($"Font lacks {missing.Length} Arabic characters.");
                }

                _arabic = font;
                Plugin.Logger.LogInfo($"Arabic font ready: {path}");
                return true;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning($"Could not load font {path}: {e.Message}");
            }
        }

        // Reached only when no path exists or every load returned null or threw.
        _failed = true;
        Plugin.Logger.LogError("No Arabic font could be loaded. Set [Font] FontFiles in the config to an Arabic .ttf file.");
        return false;
    }
}

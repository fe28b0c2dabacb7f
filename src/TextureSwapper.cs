using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MegabonkArabic;

/// <summary>Arabic level words drawn from the game's sprite atlas.
///
/// This watches for materials that use the game's atlas texture (named
/// "atlas_emojis_PSD") and points them at an Arabic version of that atlas,
/// loaded from "atlas_emojis_ar.png" beside the plugin or from the embedded
/// resource.</summary>
internal static class TextureSwapper
{
    private const string AtlasName = "atlas_emojis_PSD";

    private static Texture2D? _arabicAtlas;
    private static Il2CppStructArray<byte>? _pngBytes; // keep alive: no ref counting on this side
    private static bool _failed;

    static float _nextScan;

    // Material pointers already handled.
    private static readonly HashSet<IntPtr> Swapped = new();

    public static void Tick()
    {
        // After any load failure the swapper stops for the rest of the session; the scan otherwise
        // runs at most once a second.
        if (_failed || Time.unscaledTime < _nextScan) return;
        _nextScan = Time.unscaledTime + 1f;

        if (_arabicAtlas == null && !Create()) return;

        foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<Material>()))
        {
            var mat = o.TryCast<Material>();
            if (mat == null || Swapped.Contains(mat.Pointer)) continue;
            try
            {
                bool any = false;
                Il2CppStringArray names = mat.GetTexturePropertyNames();
                for (int i = 0; i < names.Count; i++)
                {
                    Texture? current = mat.GetTexture(names[i]);
                    // Matching is by texture name only, so any texture named like the game atlas
                    // is replaced.
                    if (current == null || current.name != AtlasName) continue;
                    mat.SetTexture(names[i], _arabicAtlas!);
                    any = true;
                }
                if (any)
                {
                    // A material is remembered only after a swap, so one that gets the atlas later
                    // is checked again on the next scan.
                    Swapped.Add(mat.Pointer);
                    Plugin.Logger.LogInfo($"Arabic: popup words on material {mat.name}.");
                }
            }
            catch
            {
                Swapped.Add(mat.Pointer); // not worth retrying
            }
        }
    }

    private static bool Create()
    {
        try
        {
            byte[]? data = LoadResource("atlas_emojis_ar.png");
            if (data == null) { _failed = true; return false; }

            _pngBytes = data;
            // The 2×2 size is a placeholder; LoadImage resizes the texture to the PNG's
            // dimensions.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: true);
            // Passing false keeps the texture readable after upload.
            if (!ImageConversion.LoadImage(tex, _pngBytes, false)) { _failed = true; return false; }
            tex.name = "atlas_emojis_PSD_ar";
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave plus DontDestroyOnLoad keep the atlas alive across scene loads so
            // swapped materials never point at a destroyed texture.
            tex.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(tex);
            _arabicAtlas = tex;
            return true;
        }
        catch (Exception e)
        {
            _failed = true;
            Plugin.Logger.LogWarning($"Arabic popup words disabled: {e.Message}");
            return false;
        }
    }

    /// <summary>Next to the plugin first (shipped), embedded copy as fallback.</summary>
    private static byte[]? LoadResource(string name)
    {
        string beside = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            name);
        // A file beside the plugin takes precedence, so the shipped atlas can be replaced without
        // rebuilding.
        if (File.Exists(beside)) return File.ReadAllBytes(beside);

        using Stream? s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        if (s == null) return null;
        using var ms = new MemoryStream();
        s.CopyTo(ms);
        return ms.ToArray();
    }
}

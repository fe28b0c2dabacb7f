// Stand-in for TextMeshPro (TMPro) and the engine's glyph-rendering enum: labels that hold their
// text and layout settings, and font assets with fallback lists. Nothing is rasterised or drawn.
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH = 4121, SDFAA = 4169 }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, BottomRight = 1028,
        BaselineLeft = 2049, BaselineRight = 2052,
        MidlineLeft = 4097, MidlineRight = 4100,
        CaplineLeft = 8193, CaplineRight = 8196,
    }

    public enum AtlasPopulationMode { Static, Dynamic }

    public class TMP_Text : MonoBehaviour
    {
        private string _text = "";

        public virtual string text
        {
            get => _text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _text = value;
        }

        // Like TMP's own, both overloads store the text without going through the text setter.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetText(string sourceText) => _text = sourceText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetText(string sourceText, bool syncTextInputBox) => _text = sourceText;

        public bool isRightToLeftText { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;

        /// <summary>Rebuilds the label's mesh in TMP; here there is no mesh to build.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TMP_FontAsset : Object
    {
        public Il2CppSystem.Collections.Generic.List<TMP_FontAsset>? fallbackFontAssetTable { get; set; }

        /// <summary>A font asset for a font file that exists, else null.</summary>
        public static TMP_FontAsset? CreateFontAsset(string fontFilePath, int faceIndex, int samplingPointSize, int atlasPadding,
            GlyphRenderMode renderMode, int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode, bool enableMultiAtlasSupport)
            => File.Exists(fontFilePath) ? new TMP_FontAsset { name = Path.GetFileNameWithoutExtension(fontFilePath) } : null;

        /// <summary>Adds the characters' glyphs in TMP; this stand-in has every glyph, so nothing is missing.</summary>
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures)
        {
            missingCharacters = "";
            return true;
        }
    }

    public static class TMP_Settings
    {
        public static Il2CppSystem.Collections.Generic.List<TMP_FontAsset> fallbackFontAssets { get; } = new();
    }
}

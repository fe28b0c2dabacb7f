/*
 * Binds every config entry on the plugin's static fields, then, only when Enabled is set, loads
 * the translations, applies the Harmony patches, attaches ArabicBehaviour and, if allowed, starts
 * the update checker. The other classes read these fields each tick, so ReplaceMode, ArabicOn and
 * the Debug switches are only usable after Load has bound them. When the plugin is disabled, Load
 * returns after binding, and nothing is patched or attached.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace MegabonkArabic;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BasePlugin
{
    public const string Guid = "arabic.megabonk";
    public const string Name = "Megabonk Arabic";
    public const string Version = "1.2.0";

    internal static ManualLogSource Logger;
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<string> ReplaceLocale;
    internal static ConfigEntry<bool> LastLanguageArabic;
    internal static ConfigEntry<bool> CheckForUpdates;
    internal static UpdateChecker Updates;
    internal const bool Verbose = false;

    /// <summary>
    /// Any non-whitespace code counts, so "en" turns replace mode on, while "" or "  " leaves
    /// Arabic as its own language.
    /// </summary>
    internal static bool ReplaceMode => !string.IsNullOrWhiteSpace(ReplaceLocale.Value);
    /// <summary>
    /// This is true in either mode: always when replacing a language, or when ArabicLocale reports
    /// itself active.
    /// </summary>
    internal static bool ArabicOn => ReplaceMode || ArabicLocale.Active;

    /// <summary>Arabic string as it must be drawn in a LEFT-TO-RIGHT renderer (the IMGUI window): shaped, then order reversed.</summary>
    internal static string Visual(string s)
    {
        // A null input is treated as empty, so it returns "" rather than throwing.
        var t = ArabicShaper.Shape(s ?? "").ToCharArray();
        // IMGUI lays characters out left to right, so the shaped text is reversed to read right to
        // left. For example, shaped characters ABC are returned as CBA.
        System.Array.Reverse(t);
        return new string(t);
    }

    internal static ConfigEntry<string> FontFiles;
    internal static ConfigEntry<bool> RightAlign;

    internal static ConfigEntry<bool> DebugNoTextHook;
    internal static ConfigEntry<bool> DebugNoSkinHook;
    internal static ConfigEntry<bool> DebugNoTables;
    internal static ConfigEntry<bool> DebugNoFont;
    internal static ConfigEntry<bool> DebugNoPopupWords;

    public override void Load()
    {
        Logger = Log;

        Enabled = Config.Bind("General", "Enabled", true, "Turn the Arabic translation on or off.");
        ReplaceLocale = Config.Bind("General", "ReplaceLanguageInstead", "",
            "Leave empty: Arabic is added to the game's language list as its own language. " +
            "Or put a language code (e.g. en) to replace that language with Arabic instead, the old way.");
        LastLanguageArabic = Config.Bind("State", "ArabicSelected", false, "Remembers that you picked Arabic. Set automatically.");

        CheckForUpdates = Config.Bind("General", "CheckForUpdates", true,
            "Once per launch, ask Nexus if a newer Megabonk Arabic is out and show a small notice in the menus. Nothing is downloaded.");

        // FontInstaller tries these paths in order and uses the first file that exists and loads.
        // If none loads, it stops trying for the rest of the session.
        FontFiles = Config.Bind("Font", "FontFiles",
            @"C:\Windows\Fonts\segoeuib.ttf;C:\Windows\Fonts\tahomabd.ttf;C:\Windows\Fonts\arialbd.ttf",
            "Arabic font files to try, in order (separated by ;). The first one that exists is used.");
        RightAlign = Config.Bind("Layout", "MoveLeftAlignedTextRight", false,
            "Move left-aligned Arabic text to the right edge. Off by default: many window titles have corner decorations on the right, so moving text there clips it. Arabic stays readable in the game's original layout.");

        DebugNoTextHook = Config.Bind("Troubleshooting", "DisableTextShaping", false,
            "Turn off Arabic letter joining / right-to-left on game text.");
        DebugNoSkinHook = Config.Bind("Troubleshooting", "DisableSkinNameOrder", false,
            "Turn off the skin-name word order fix.");
        DebugNoTables = Config.Bind("Troubleshooting", "DisableTranslation", false, "Keep the game's English text tables.");
        DebugNoFont = Config.Bind("Troubleshooting", "DisableArabicFont", false, "Don't add the Arabic font.");
        DebugNoPopupWords = Config.Bind("Troubleshooting", "DisablePopupWords", false,
            "Keep the English popup-word pictures (CRIT, LEVEL UP...).");

        if (!Enabled.Value)
        {
            Log.LogInfo($"{Name} is disabled in the config.");
            return;
        }

        Translations.Load();
        // The Harmony instance is keyed by the plugin Guid.
        TextPatches.Apply(new Harmony(Guid));

        // ArabicBehaviour's Update keeps the translation applied and, every half second, retries
        // font setup, popup words and the fixed-label scan.
        AddComponent<ArabicBehaviour>();

        if (CheckForUpdates.Value)
        {
            // ArabicOn and Visual are passed as delegates, so they are evaluated when the checker
            // calls them. When updates are off, Updates stays null, and ArabicBehaviour.OnGUI
            // skips it.
            Updates = new UpdateChecker(Name, 193, Version, 1,
                () => Plugin.ArabicOn, Plugin.Visual);
            Updates.Start(msg => Log.LogInfo(msg));
        }
        Log.LogInfo($"{Name} {Version} loaded with {Translations.Count} translated lines.");
    }
}

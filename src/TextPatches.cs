using HarmonyLib;
using TMPro;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Object = UnityEngine.Object;

namespace MegabonkArabic;

internal static class TextPatches
{
    /// <summary>
    /// Group 1 is the entry key and group 2 the table collection, matching the argument order
    /// GetLocalizedString takes below.
    /// </summary>
    private static readonly Regex MissingRx = new(
        @"^\s*No translation found for '(.+?)' in (.+?)\s*$",
        RegexOptions.IgnoreCase);

    private static readonly Regex LevelRx = new(@"^\s*LVL\s*(\d+)\s*$");

    // Labels whose original text must be restored when the menu switches away
    // from Arabic, so returning starts from a clean English string.
    private static readonly Dictionary<IntPtr, string> FixedOriginal = new();

    private const int CacheLimit = 4096;
    private static readonly Dictionary<string, string> Cache = new();

    // Last text assigned to each label: the raw input and its presentation form.
    // When the game appends to the already-displayed presentation form, the raw
    // text is rebuilt from the stored pair so it is not shaped twice.
    private static readonly Dictionary<IntPtr, (string raw, string shaped)> LastSet = new();

    // Earliest time ScanFixedLabels runs again; it looks at the labels at most
    // once a second.
    private static float _nextScan;

    private const string Level = "مستوى";

    /// <summary>Right-to-left labels whose alignment we changed.</summary>
    private static readonly Dictionary<IntPtr, TextAlignmentOptions> OriginalAlignment = new();

    /// <summary>Labels we have marked right-to-left, keyed by pointer.</summary>
    private static readonly HashSet<IntPtr> RtlLabels = new();

    public static void Apply(Harmony harmony)
    {
        if (!Plugin.DebugNoTextHook.Value)
        {
            Patch(harmony, AccessTools.PropertySetter(typeof(TMP_Text), nameof(TMP_Text.text)));
            Patch(harmony, AccessTools.Method(typeof(TMP_Text), nameof(TMP_Text.SetText), new[] { typeof(string), typeof(bool) }));
            Patch(harmony, AccessTools.Method(typeof(TMP_Text), nameof(TMP_Text.SetText), new[] { typeof(string) }));
        }

        // SkinData.GetName builds "<Skin> <Character>"; put the character name
        // first after it is assembled.
        if (!Plugin.DebugNoSkinHook.Value)
        {
            PatchPostfix(harmony, AccessTools.Method(typeof(SkinData), nameof(SkinData.GetName)));
        }
    }

    private static void PatchPostfix(Harmony harmony, MethodInfo? target)
    {
        if (target is null) return;
        try
        {
            harmony.Patch(target, postfix: new HarmonyMethod(typeof(TextPatches), nameof(FixNameOrder)));
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"Could not hook {target.DeclaringType?.Name}.{target.Name}: {e.Message}");
        }
    }

    private static void FixNameOrder(ref string __result)
    {
        if (!Plugin.ArabicOn) return;
        try
        {
            __result = Translations.FixSkinOrder(__result);
        }
        catch
        {
        }
    }

    private static void Patch(Harmony harmony, MethodInfo? target)
    {
        if (target is null) return;
        try
        {
            harmony.Patch(target, prefix: new HarmonyMethod(typeof(TextPatches), nameof(BeforeSetText)));
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning($"Could not hook {target.Name}: {e.Message}");
        }
    }

    private static void BeforeSetText(TMP_Text __instance, ref string __0)
    {
        try
        {
            string text = __0;
            if (string.IsNullOrEmpty(text) || __instance == null) return;
            IntPtr id = __instance.Pointer;

            // Only a strict extension of the stored presentation form counts as an append; an
            // equal or shorter text is treated as a fresh assignment.
            if (LastSet.TryGetValue(id, out var last) && text.Length > last.shaped.Length
                && text.StartsWith(last.shaped, StringComparison.Ordinal))
            {
                // Appending to a label we already shaped.
                text = last.raw + text.Substring(last.shaped.Length);
            }

            // The game sometimes asks for a key the Arabic tables do not carry;
            // show the English value instead of the missing-translation message.
            if (TryRecoverMissing(text, out string recovered))
            {
                text = recovered;
            }

            if (Plugin.ArabicOn)
            {
                text = TranslateLabel(__instance, text);
            }

            __0 = text;

            // NeedsShaping runs on the translated text, so an English label with an exact
            // translation is shaped in the same call.
            if (ArabicShaper.NeedsShaping(text))
            {
                // LastSet keeps the pre-shaping text as raw, so a later append rebuilds from
                // Arabic logical order, not from the reversed presentation form.
                __0 = ShapeCached(text);
                // The map is emptied wholesale at the limit rather than trimmed; a label that
                // loses its entry is only unable to have an append recognised once.
                if (LastSet.Count >= CacheLimit) LastSet.Clear();
                LastSet[id] = (text, __0);
                MakeRightToLeft(__instance);
            }
            else
            {
                LastSet.Remove(id);
                // Only labels that were right-to-left are touched, so plain English labels never
                // have their alignment or direction written.
                if (RtlLabels.Contains(id) || __instance.isRightToLeftText)
                {
                    // A label we shaped is being written again without Arabic
                    // — put its layout back.
                    if (!ArabicShaper.ContainsArabic(text)) MakeLeftToRight(__instance);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Logger.LogDebug($"Arabic text hook: {e.Message}");
        }
    }

    private static bool TryRecoverMissing(string text, out string recovered)
    {
        // Left null when false is returned; callers read it only on success.
        recovered = null!;
        Match m = MissingRx.Match(text);
        if (!m.Success) return false;

        try
        {
            Locale en = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier("en"));
            string value = LocalizationSettings.StringDatabase.GetLocalizedString(
                m.Groups[2].Value, m.Groups[1].Value, en);
            // A lookup that returns another missing-translation message is rejected, so the
            // recovered text never feeds the same message back.
            if (!string.IsNullOrEmpty(value) && !MissingRx.IsMatch(value))
            {
                recovered = value;
                return true;
            }
        }
        catch
        {
        }

        // Multiplayer keys without any value fall back to a fixed title.
        if (m.Groups[1].Value.IndexOf("MULTIPLAYER", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            recovered = "MULTIPLAYER";
            return true;
        }

        return false;
    }

    private static string TranslateLabel(TMP_Text label, string text)
    {
        string trimmed = text.Trim();

        // Exact labels.
        if (Translations.TryGetExact(trimmed, out string exact))
        {
            // Labels of four characters or fewer are treated as short mode/title words whose
            // Arabic form may be wider than the box.
            if (trimmed.Length <= 4) FitToBox(label);
            // The untrimmed text is kept, so restoring English reproduces any surrounding
            // whitespace exactly.
            FixedOriginal[label.Pointer] = text;
            return exact;
        }

        // Character skin in the menu: the game writes "<Skin> <Character>";
        // Arabic wants the character first.  Catalog data only — never an
        // arbitrary English name.
        if (Translations.FixSkinOrderIfCharacter(text, out string skinFixed))
            return skinFixed;

        // One level tier on the stage card.
        Match lvl = LevelRx.Match(text);
        if (lvl.Success)
        {
            FitToBox(label);
            FixedOriginal[label.Pointer] = text;
            // "LVL 12" becomes the Arabic level word followed by "12"; the digits are kept as they
            // came.
            return Level + " " + lvl.Groups[1].Value;
        }

        // Text that already carries the Arabic level word: keep it fitted.
        if (text.StartsWith(Level + " ", StringComparison.Ordinal))
        {
            FitToBox(label);
        }

        return text;
    }

    /// <summary>Called when the language changes.  Leaving Arabic while the menu
    /// stays open has to show English again, so every label we translated gets
    /// its original text and font size back.</summary>
    public static void OnLanguageChanged(bool arabic)
    {
        LastSet.Clear();
        // Resetting the scan time lets ScanFixedLabels run on the very next call after a language
        // switch.
        _nextScan = 0f;
        if (arabic) return;

        foreach (Object o in Object.FindObjectsOfType(Il2CppType.Of<TMP_Text>()))
        {
            var l = o.TryCast<TMP_Text>();
            if (l == null) continue;
            IntPtr id = l.Pointer;
            // Undoes FitToBox: fontSizeMax still holds the size the label had before auto-sizing.
            if (Fitted.Remove(id)) { l.enableAutoSizing = false; l.fontSize = l.fontSizeMax; }

            if (FixedOriginal.TryGetValue(id, out string orig)) l.text = orig;
        }
        // Both sets are cleared after the loop so labels not found in the scene are not restored
        // later by stale pointers.
        FixedOriginal.Clear();
        Fitted.Clear();
    }

    /// <summary>Safety net for labels whose text was set by a path we do not
    /// hook: labels with an exact translation (while Arabic is on) and labels
    /// showing a missing-translation message are assigned again.</summary>
    public static void ScanFixedLabels()
    {
        if (Time.unscaledTime < _nextScan) return;
        _nextScan = Time.unscaledTime + 1f;
        foreach (Object o in Object.FindObjectsOfType(Il2CppType.Of<TMP_Text>()))
        {
            var l = o.TryCast<TMP_Text>();
            string cur = l?.text;
            if (string.IsNullOrEmpty(cur)) continue;

            // The 40-character limit skips long texts before the dictionary lookup; a
            // missing-translation message is re-asserted whether or not Arabic is on.
            if (Plugin.ArabicOn && cur.Length <= 40 && Translations.TryGetExact(cur.Trim(), out _)
                || MissingRx.IsMatch(cur))
                l!.text = cur; // re-assert: BeforeSetText shapes and fits it again
        }
    }

    private static readonly HashSet<IntPtr> Fitted = new();

    /// <summary>Scale a mode/title label so the Arabic word never overruns its panel.</summary>
    private static void FitToBox(TMP_Text label)
    {
        // Runs once per label; a second call would record the already-shrunk size as the new
        // maximum.
        if (!Fitted.Add(label.Pointer)) return;
        float size = label.fontSize;
        label.enableWordWrapping = false;
        label.fontSizeMax = size;
        // Auto-sizing may shrink the label to 40% of its size, e.g. 30 down to 12.
        label.fontSizeMin = size * 0.4f;
        label.enableAutoSizing = true;
    }

    private static string ShapeCached(string text)
    {
        if (Cache.TryGetValue(text, out string? cached)) return cached;

        string shaped = ArabicShaper.Shape(text);

        // At the limit the whole cache is dropped instead of evicting entries, keeping it at most
        // 4096 strings.
        if (Cache.Count >= CacheLimit) Cache.Clear();
        Cache[text] = shaped;
        return shaped;
    }

    /// <summary>Mark a label right-to-left and, when right alignment is enabled,
    /// mirror its left alignment to the right.  The original alignment is kept
    /// so it can be restored.</summary>
    private static void MakeRightToLeft(TMP_Text label)
    {
        IntPtr id = label.Pointer;
        if (!label.isRightToLeftText) label.isRightToLeftText = true;
        RtlLabels.Add(id);

        if (!Plugin.RightAlign.Value) return;                 // setting off → no re-layout
        // Fitted labels keep their alignment so the shrunk word stays where the panel expects it.
        if (Fitted.Contains(id)) return;                      // single-word fit labels: leave geometry alone
        if (OriginalAlignment.ContainsKey(id)) return;        // already adjusted

        TextAlignmentOptions current = label.alignment;
        TextAlignmentOptions mirrored = Flip(current);
        // Flip returns centred, right and justified alignments unchanged, so those are never
        // recorded or altered.
        if (mirrored == current) return;                      // not a left alignment

        OriginalAlignment[id] = current;
        label.alignment = mirrored;
    }

    /// <summary>Undo the RTL handling for a label that stopped carrying Arabic.
    /// Restores the alignment it had before we mirrored it.</summary>
    private static void MakeLeftToRight(TMP_Text label)
    {
        IntPtr id = label.Pointer;
        label.isRightToLeftText = false;
        RtlLabels.Remove(id);
        if (OriginalAlignment.TryGetValue(id, out var original))
        {
            label.alignment = original;
            OriginalAlignment.Remove(id);
        }
    }

    /// <summary>Left→Right flip that keeps the original's top/bottom/midline.</summary>
    private static TextAlignmentOptions Flip(TextAlignmentOptions a)
    {
        return a switch
        {
            TextAlignmentOptions.TopLeft => TextAlignmentOptions.TopRight,
            TextAlignmentOptions.Left => TextAlignmentOptions.Right,
            TextAlignmentOptions.BottomLeft => TextAlignmentOptions.BottomRight,
            TextAlignmentOptions.BaselineLeft => TextAlignmentOptions.BaselineRight,
            TextAlignmentOptions.MidlineLeft => TextAlignmentOptions.MidlineRight,
            TextAlignmentOptions.CaplineLeft => TextAlignmentOptions.CaplineRight,
            _ => a,
        };
    }
}

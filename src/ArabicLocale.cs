using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using StringTable = UnityEngine.Localization.Tables.StringTable;

namespace MegabonkArabic;

/// <summary>
/// Add mode: Arabic is its own entry in the game's language list. The game ships no Arabic
/// tables, so each table Localization loads for Arabic is filled from ar.json.
/// </summary>
internal static class ArabicLocale
{
    private const string Code = "ar";

    /// <summary>Tables already filled, so each is visited once, as TableSwapper does.</summary>
    private static readonly HashSet<IntPtr> Filled = new();
    private static Locale _locale;
    private static bool _started;

    /// <summary>Arabic is the selected language.</summary>
    public static bool Active { get; private set; }

    public static void Tick()
    {
        var locales = LocalizationSettings.AvailableLocales;
        if (_locale == null)
        {
            _locale = Locale.CreateLocale(new LocaleIdentifier(Code));
            _locale.LocaleName = "العربية";
            locales.AddLocale(_locale);
        }

        // The pick is remembered across launches, so the first tick makes it again.
        if (!_started)
        {
            _started = true;
            if (Plugin.LastLanguageArabic.Value) LocalizationSettings.SelectedLocale = _locale;
        }

        bool arabic = LocalizationSettings.SelectedLocale?.Identifier.Code == Code;
        if (arabic != Active)
        {
            Active = arabic;
            Plugin.LastLanguageArabic.Value = arabic;
            TextPatches.OnLanguageChanged(arabic);
        }
        if (!Active) return;

        bool filled = false;
        foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<StringTable>()))
        {
            var tbl = o.TryCast<StringTable>();
            if (tbl == null || tbl.LocaleIdentifier.Code != Code || !Filled.Add(tbl.Pointer)) continue;
            if (!Translations.TryGetTable(tbl.TableCollectionName, out var table)) continue;
            foreach (var (key, value) in table) tbl.AddEntry(key, value);
            filled = true;
        }

        // Labels resolved before their table was filled show English (see TextPatches'
        // missing-translation recovery) until they are refreshed.
        if (filled)
            TableSwapper.RefreshVisibleText();
    }
}

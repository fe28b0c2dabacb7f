using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.Localization.Components;
using StringTable = UnityEngine.Localization.Tables.StringTable;

namespace MegabonkArabic;

internal static class TableSwapper
{
    private static readonly HashSet<IntPtr> Done = new();

    public static void Tick()
    {
        // Labels already on screen keep the values they were built from, so
        // refresh them once after any table was changed.
        bool replaced = false;
        string lang = Plugin.ReplaceLocale.Value;

        foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<StringTable>()))
        {
            var tbl = o.TryCast<StringTable>();
            if (tbl == null) continue;
            IntPtr id = tbl.Pointer;
            // Each table is visited once; its pointer is recorded before the lookup so a table
            // with no section in ar.json is not checked every tick.
            if (Done.Contains(id)) continue;
            if (!string.Equals(tbl.LocaleIdentifier.Code, lang, StringComparison.OrdinalIgnoreCase))
                continue;
            Done.Add(id);
            if (!Translations.TryGetTable(tbl.TableCollectionName, out var table)) continue;
            int n = 0;
            foreach (var (key, value) in table)
            {
                var existing = tbl.GetEntry(key);
                // Only entries already in the table are overwritten; ids the table lacks are
                // skipped, not added.
                if (existing is not null) { existing.Value = value; n++; }
            }
            if (n > 0)
            {
                replaced = true;
                Plugin.Logger.LogDebug($"Arabic: {tbl.TableCollectionName} ({n} lines)");
            }
        }

        // Refreshing every string event is costly, so it runs only on ticks that changed at least
        // one entry.
        if (replaced)
            RefreshVisibleText();
    }

    /// <summary>Re-resolve every LocalizeStringEvent so labels already on screen
    /// pick up the replaced values, then let FontInstaller refresh the Arabic
    /// labels.</summary>
    public static void RefreshVisibleText()
    {
        foreach (var o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<LocalizeStringEvent>()))
        {
            // One failing event must not stop the rest from refreshing.
            try { o.TryCast<LocalizeStringEvent>()?.RefreshString(); } catch { }
        }
        FontInstaller.RefreshArabicLabels();
    }
}

// Stand-in for Unity Localization: locales, the string database with one table per collection
// and locale, and the component that binds a label to a table entry.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
    }

    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; private set; }
        public string LocaleName { get; set; } = "";

        public static Locale CreateLocale(LocaleIdentifier identifier)
            => new() { Identifier = identifier, LocaleName = identifier.Code, name = identifier.Code };
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        public string Value { get; set; } = "";
    }

    public class StringTable : Object
    {
        private readonly Dictionary<long, StringTableEntry> _entries = new();

        public StringTable(string collection, LocaleIdentifier locale) { TableCollectionName = collection; LocaleIdentifier = locale; }

        public string TableCollectionName { get; }
        public LocaleIdentifier LocaleIdentifier { get; }

        public StringTableEntry? GetEntry(long id) => _entries.TryGetValue(id, out var e) ? e : null;

        public StringTableEntry AddEntry(long id, string value)
        {
            if (!_entries.TryGetValue(id, out var e)) _entries[id] = e = new StringTableEntry();
            e.Value = value;
            return e;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new();

        public Locale? GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Code == id.Code);

        public void AddLocale(Locale locale) => Locales.Add(locale);
    }

    public class LocalizedStringDatabase
    {
        /// <summary>The entry's value, or Localization's own message when the table of that
        /// collection and locale lacks the key. Asking in a locale with no table for the collection
        /// makes an empty one, as loading a table that was never authored does.</summary>
        public string GetLocalizedString(string tableReference, string tableEntryReference, Locale locale)
        {
            var table = Resources.FindObjectsOfTypeAll(Il2CppInterop.Runtime.Il2CppType.Of<StringTable>()).Cast<StringTable>()
                .FirstOrDefault(t => t.TableCollectionName == tableReference && t.LocaleIdentifier.Code == locale.Identifier.Code)
                ?? new StringTable(tableReference, locale.Identifier);
            var entry = long.TryParse(tableEntryReference, out long id) ? table.GetEntry(id) : null;
            return entry?.Value ?? $"No translation found for '{tableEntryReference}' in {tableReference}";
        }
    }

    public static class LocalizationSettings
    {
        private static Locale? _selected;

        public static LocalesProvider AvailableLocales { get; } = new();
        public static LocalizedStringDatabase StringDatabase { get; } = new();

        /// <summary>Setting it is the player's pick: every label bound to a table entry is re-resolved.</summary>
        public static Locale? SelectedLocale
        {
            get => _selected;
            set
            {
                _selected = value;
                foreach (var e in Resources.FindObjectsOfTypeAll(Il2CppInterop.Runtime.Il2CppType.Of<LocalizeStringEvent>()))
                    ((LocalizeStringEvent)e).RefreshString();
            }
        }
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>Binds a label to a table entry (here given by collection and entry id).</summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        private readonly TMP_Text _label;
        private readonly string _table;
        private readonly long _entryId;

        public LocalizeStringEvent(TMP_Text label, string table, long entryId) { _label = label; _table = table; _entryId = entryId; }

        public void RefreshString() => _label.text = Settings.LocalizationSettings.StringDatabase
            .GetLocalizedString(_table, _entryId.ToString(), Settings.LocalizationSettings.SelectedLocale!);
    }
}

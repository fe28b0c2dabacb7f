using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace MegabonkArabic;

/// <summary>English → Arabic lookup built from ar.json.
///
/// The "_exact" section maps whole English labels to Arabic; every other
/// section holds the Arabic values of one string-table collection keyed by
/// entry id.  Anything not in the JSON gets shaped but not translated.</summary>
internal static class Translations
{
    private static Dictionary<string, Dictionary<long, string>> _tables = new();
    private static Dictionary<string, string> _exact = new();

    /// <summary>Single-word skin names from the "Skins" table, which can prefix
    /// a character's name when the game assembles "<SkinName> <Character>".</summary>
    public static HashSet<string> SkinWords { get; private set; } = new();

    /// <summary>Character display names from the "Characters" table.</summary>
    public static HashSet<string> CharacterNames { get; private set; } = new();

    public static int Count { get; private set; }

    public static bool TryGetExact(string text, out string arabic)
        => _exact.TryGetValue(text, out arabic!);

    /// <summary>"<SkinWord> <Character>" → "<Character> <SkinWord>".
    /// Only when the first word is a known skin word and the rest is a known
    /// character name.</summary>
    public static bool FixSkinOrderIfCharacter(string text, out string fixedText)
    {
        fixedText = text;
        if (string.IsNullOrEmpty(text)) return false;
        int sp = text.IndexOf(' ');
        if (sp <= 0) return false;
        string head = text.Substring(0, sp);
        if (!SkinWords.Contains(head)) return false;
        // The tail is trimmed before lookup, so extra spaces between the words still match.
        string tail = text.Substring(sp + 1).Trim();
        if (!CharacterNames.Contains(tail)) return false;
        fixedText = tail + " " + head;
        return true;
    }

    /// <summary>Put the character name first when the game produced
    /// "<SkinWord> <Character>" (see SkinWords).
    /// Returns the input unchanged otherwise.</summary>
    public static string FixSkinOrder(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        int sp = name.IndexOf(' ');
        if (sp <= 0) return name;
        string head = name.Substring(0, sp);
        if (!SkinWords.Contains(head))
            return name;
        // Unlike FixSkinOrderIfCharacter, the rest of the name is not checked against
        // CharacterNames.
        return name.Substring(sp + 1) + " " + head;
    }

    /// <summary>Arabic values per string-table collection, keyed by entry id.
    /// Applied by TableSwapper.</summary>
    public static bool TryGetTable(string collection, out Dictionary<long, string> table)
        => _tables.TryGetValue(collection, out table!);

    /// <summary>Load ar.json, from beside the plugin or from the embedded copy.</summary>
    public static void Load()
    {
        string? data = null;
        string file = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
            "ar.json");
        if (File.Exists(file))
        {
            data = File.ReadAllText(file);
            Plugin.Logger.LogInfo($"Using translation file {file}");
        }
        else
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ar.json");
            if (stream != null) data = new StreamReader(stream).ReadToEnd();
        }
        if (data == null)
        {
            Plugin.Logger.LogError("No translation found.");
            return;
        }
        var sections = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(data)!;

        var tbl = new Dictionary<string, Dictionary<long, string>>();

        int n = 0;
        if (sections.TryGetValue("_exact", out var ex))
            _exact = new Dictionary<string, string>(ex);

        // Outside replace mode the "English" entry is dropped, so the language option keeps its
        // English label.
        if (!Plugin.ReplaceMode)
            _exact.Remove("English");

        foreach (var (section, entries) in sections)
        {
            // Sections starting with "_" are not tables; only their "_exact" entry is read above.
            if (section.StartsWith("_")) continue;

            var t = new Dictionary<long, string>();
            foreach (var (key, value) in entries)
            {
                // Non-numeric keys and empty values are skipped, so an empty string never
                // overwrites a table entry.
                if (long.TryParse(key, out long k) && !string.IsNullOrEmpty(value))
                {
                    t[k] = value;
                    n++;
                }
            }
            tbl[section] = t;
        }
        _tables = tbl;
        Count = n;

        CharacterNames = tbl.TryGetValue("Characters", out var chars)
            ? new HashSet<string>(chars.Values.Where(v => v.Length < 25))
            : new HashSet<string>();
        SkinWords = tbl.TryGetValue("Skins", out var skinNames)
            ? new HashSet<string>(skinNames.Values.Where(v => !v.Contains(' ')))
            : new HashSet<string>();
    }
}

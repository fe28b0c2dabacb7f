/*
 * Checks a default run and a replace-mode run of the example; each runs once and its output is
 * shared by the tests that read it. DefaultRun uses a kept folder so its config file can be read
 * back afterwards. ReplaceRun passes extra texts, which show up in order as labels Text1 to Text5.
 */
using System.Text.Json;
using MegabonkArabic;
using static Tests.Host;

namespace Tests;

public class MenuTests
{
    private static readonly string DefaultFolder = NewFolder();
    /// <summary>
    /// Lazy starts the example only on first use and at most once, so every test reading DefaultRun
    /// sees the same process's output.
    /// </summary>
    private static readonly Lazy<string> DefaultRun = new(() => Run(DefaultFolder, "", NoApi));

    // Replace mode, with labels of the tests' own set through text.
    private static readonly Lazy<string> ReplaceRun = new(() => Launch("[General]\nReplaceLanguageInstead = en\n",
        "Back", "LVL 7", "No translation found for '3' in Menu", "No translation found for 'MULTIPLAYER_HOST' in Menu", "ظلي الفارس"));

    [Fact]
    public void Loading_writes_every_config_entry_and_logs_the_lines_loaded()
    {
        var sections = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(
            typeof(Plugin).Assembly.GetManifestResourceStream("ar.json")!)!;
        // Sections whose names start with an underscore are left out, so {"Menu": 3 entries, "_x":
        // 2 entries} counts 3 lines.
        int lines = sections.Where(s => !s.Key.StartsWith('_')).Sum(s => s.Value.Count);
        Assert.Contains($"loaded with {lines} translated lines.", DefaultRun.Value);

        string config = File.ReadAllText(ConfigPath(DefaultFolder));
        // The newline prefix ties each entry to the start of a line; for entries ending in "= "
        // only the key is checked, not the value.
        foreach (var key in new[] { "Enabled = true", "ReplaceLanguageInstead = ", "CheckForUpdates = true", "ArabicSelected = false",
                     "FontFiles = ", "MoveLeftAlignedTextRight = false", "DisableTextShaping = false", "DisableSkinNameOrder = false",
                     "DisableTranslation = false", "DisableArabicFont = false", "DisablePopupWords = false" })
            Assert.Contains("\n" + key, config);
    }

    [Fact]
    public void A_disabled_plugin_patches_and_adds_nothing()
    {
        string output = Launch("[General]\nEnabled = false\nReplaceLanguageInstead = en\n", "مرحبا");
        Assert.Contains("is disabled in the config.", output);
        Assert.Equal("[ltr TopLeft]: مرحبا", Label(output, "Text1"));
        Assert.Equal("[ltr TopLeft]: Settings", Label(output, "Menu/2"));
        // The material keeps its own atlas, without the _ar suffix that
        // Popup_words_get_the_Arabic_atlas looks for.
        Assert.Contains("_MainTex = atlas_emojis_PSD\n", output);
    }

    [Fact]
    public void Popup_words_get_the_Arabic_atlas()
    {
        Assert.Contains("popup words on material PopupWords.", DefaultRun.Value);
        Assert.Contains("_MainTex = atlas_emojis_PSD_ar", DefaultRun.Value);
    }

    [Fact]
    public void Replace_mode_puts_the_Arabic_values_into_the_English_tables()
    {
        Assert.Equal("[rtl TopLeft]: " + Shape("الإعدادات"), Label(ReplaceRun.Value, "Menu/2"));
        Assert.Equal("[ltr TopLeft]: Credits", Label(ReplaceRun.Value, "Menu/9"));
        // The language entry printed when languages are listed in the other mode must not appear
        // here.
        Assert.DoesNotContain("العربية", ReplaceRun.Value);
    }

    [Fact]
    public void Labels_are_translated_fitted_and_recovered()
    {
        Assert.Equal("[rtl TopLeft fitted]: " + Shape("رجوع"), Label(ReplaceRun.Value, "Text1"));
        Assert.Equal("[rtl TopLeft fitted]: " + Shape("مستوى 7"), Label(ReplaceRun.Value, "Text2"));
        // Text3 holds the missing-translation message for key 3, and it shows Quit, which is the
        // tests' game's Menu value for that key.
        Assert.Equal("[ltr TopLeft]: Quit", Label(ReplaceRun.Value, "Text3"));
        // Text4 names MULTIPLAYER_HOST, which the tests' game does not have, and shows
        // MULTIPLAYER.
        Assert.Equal("[ltr TopLeft]: MULTIPLAYER", Label(ReplaceRun.Value, "Text4"));
    }

    [Fact]
    public void Skin_names_put_the_character_first()
    {
        // The words of the passed skin name come back swapped, in the printed name, on the skin
        // card and on Text5.
        Assert.Contains("Skin name: الفارس ظلي\n", ReplaceRun.Value);
        Assert.Equal("[rtl TopLeft]: " + Shape("الفارس ظلي"), Label(ReplaceRun.Value, "SkinCard"));
        Assert.Equal("[rtl TopLeft]: " + Shape("الفارس ظلي"), Label(ReplaceRun.Value, "Text5"));
    }
}

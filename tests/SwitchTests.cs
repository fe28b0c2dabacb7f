/*
 * Runs the example with a font list and with each troubleshooting switch, then checks the printed
 * fallbacks, labels and atlas name. FontConfig writes an empty font file and lists it after a path
 * that does not exist. The first test shows that the empty file becomes the fallback.
 */
using static Tests.Host;

namespace Tests;

public class SwitchTests
{
    private static string FontConfig(string folder)
    {
        string font = Path.Combine(folder, "arabic.ttf");
        File.WriteAllBytes(font, new byte[0]);
        return $"[General]\nReplaceLanguageInstead = en\n[Font]\nFontFiles = /no/such/font.ttf; {font}\n";
    }

    [Fact]
    public void The_first_font_file_that_loads_becomes_the_first_fallback()
    {
        string folder = NewFolder();
        string output = Run(folder, FontConfig(folder), NoApi);
        Assert.Contains("Font GameFont fallbacks: Arabic (arabic), Symbols\n", output);
        Assert.Contains("Global fallbacks: Arabic (arabic)\n", output);

        string none = Launch("[Font]\nFontFiles = /no/such/font.ttf\n");
        // Assert.Single requires the warning to be printed exactly once.
        Assert.Single(none.Split('\n'), l => l.Contains("No Arabic font could be loaded"));
        Assert.Contains("Font GameFont fallbacks: Symbols\n", none);
    }

    [Theory]
    [InlineData("DisableTextShaping")]
    [InlineData("DisableSkinNameOrder")]
    [InlineData("DisableTranslation")]
    [InlineData("DisableArabicFont")]
    [InlineData("DisablePopupWords")]
    public void Each_switch_turns_off_just_its_part(string name)
    {
        string folder = NewFolder();
        string output = Run(folder, FontConfig(folder) + $"[Troubleshooting]\n{name} = true\n", NoApi, "مرحبا");
        var on = new Dictionary<string, bool>
        {
            ["DisableTextShaping"] = Label(output, "Text1") == "[rtl TopLeft]: " + Shape("مرحبا"),
            ["DisableSkinNameOrder"] = !output.Contains("Skin name: ظلي الفارس"),
            ["DisableTranslation"] = Label(output, "Menu/3") != "[ltr TopLeft]: Quit",
            ["DisableArabicFont"] = output.Contains("Global fallbacks: Arabic (arabic)"),
            ["DisablePopupWords"] = output.Contains("atlas_emojis_PSD_ar"),
        };
        // Each entry in on tells whether that part still shows in the output, and every part but
        // the named one must show. For DisableTranslation that means all the other four keys; both
        // sequences come from the same dictionary, so their order matches.
        Assert.Equal(on.Keys.Where(k => k != name), on.Keys.Where(k => on[k]));
    }
}

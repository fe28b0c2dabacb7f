/*
 * Runs the example with the --language switch or a saved config, then checks the printed label
 * states and the ArabicSelected entry written back to the config. Run writes no config file when
 * given an empty one, so a second run in the same folder reads the file the first run left.
 */
using static Tests.Host;

namespace Tests;

public class LanguageTests
{
    [Fact]
    public void Picking_Arabic_turns_the_menu_Arabic_and_English_brings_it_back()
    {
        string folder = NewFolder();
        string arabic = Run(folder, "", NoApi, "--language", "ar", "Back");
        Assert.Contains("ar العربية (selected)", arabic);
        Assert.Equal("[rtl TopLeft]: " + Shape("الإعدادات"), Label(arabic, "Menu/2"));
        // Ar.json lacks this entry: the English value shows instead of the missing-translation message.
        Assert.Equal("[ltr TopLeft]: Credits", Label(arabic, "Menu/9"));
        // Set before Arabic was picked, so only the scan can translate it.
        Assert.Equal("[rtl TopLeft fitted]: " + Shape("رجوع"), Label(arabic, "Text1"));
        Assert.Contains("ArabicSelected = true", File.ReadAllText(ConfigPath(folder)));

        // Same folder and an empty config, so the Arabic run's saved choice is still in place and
        // picking English must clear it.
        string english = Run(folder, "", NoApi, "--language", "en", "Back");
        Assert.Equal("[ltr TopLeft]: Settings", Label(english, "Menu/2"));
        Assert.Equal("[ltr TopLeft]: Back", Label(english, "Text1"));
        Assert.Contains("ArabicSelected = false", File.ReadAllText(ConfigPath(folder)));
    }

    [Fact]
    public void A_launch_after_picking_Arabic_starts_in_Arabic()
    {
        string output = Launch("[State]\nArabicSelected = true\n");
        Assert.Contains("ar العربية (selected)", output);
        Assert.Equal("[rtl TopLeft]: " + Shape("الإعدادات"), Label(output, "Menu/2"));
    }

    [Fact]
    public void Right_alignment_is_mirrored_for_Arabic_and_restored_for_English()
    {
        string folder = NewFolder();
        string config = "[State]\nArabicSelected = true\n[Layout]\nMoveLeftAlignedTextRight = true\n";
        Assert.Equal("[rtl TopRight]: " + Shape("الإعدادات"), Label(Run(folder, config, NoApi), "Menu/2"));
        // The empty config keeps the first run's file, so this run starts with Arabic selected and
        // right alignment on, and picking English must bring TopLeft back.
        Assert.Equal("[ltr TopLeft]: Settings", Label(Run(folder, "", NoApi, "--language", "en"), "Menu/2"));
    }
}

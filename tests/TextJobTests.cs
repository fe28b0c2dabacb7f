using MegabonkArabic;
using TMPro;

namespace Tests;

/// <summary>The one test that loads the plug-in into the test process, as the loader does.</summary>
public class TextJobTests
{
    [Fact]
    public void A_label_set_to_Arabic_is_shaped_right_to_left_and_appends_are_rebuilt()
    {
        Environment.CurrentDirectory = Host.NewFolder();
        Directory.CreateDirectory(Path.GetDirectoryName(Host.ConfigPath("."))!);
        File.WriteAllText(Host.ConfigPath("."), "[General]\nCheckForUpdates = false\n");
        new Plugin().Load();

        var label = new TMP_Text();
        label.text = "مرحبا";
        Assert.Equal(ArabicShaper.Shape("مرحبا"), label.text);
        Assert.True(label.isRightToLeftText);

        // Shaping the shown text again would leave "12" in logical order.
        label.text += " 12";
        Assert.Equal(ArabicShaper.Shape("مرحبا 12"), label.text);

        label.SetText("Hello");
        Assert.Equal("Hello", label.text);
        Assert.False(label.isRightToLeftText);
    }
}

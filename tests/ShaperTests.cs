using MegabonkArabic;

namespace Tests;

public class ShaperTests
{
    [Fact]
    public void Letters_take_the_form_their_neighbours_call_for()
    {
        // Alef joins only to the letter before it, so the beh after it stands alone; yeh between
        // two joining letters is medial.
        Assert.Equal("\uFE91\uFE8E\uFE8F \uFE91\uFEF4\uFE96", ArabicShaper.Shape("باب بيت"));
        // Lam then alef is one ligature, final when the seen before it joins on.
        Assert.Equal("\uFEFB", ArabicShaper.Shape("لا"));
        Assert.Equal("\uFEB3\uFEFC\uFEE1", ArabicShaper.Shape("سلام"));
        // A fatha stays where it is and does not break the join between the two behs.
        Assert.Equal("\uFE91\u064E\uFE90", ArabicShaper.Shape("بَب"));
    }

    [Fact]
    public void Left_to_right_runs_keep_their_reading_order()
    {
        // The run "12 HP" is reversed in place; a right-to-left label reverses it back.
        Assert.Equal("\uFED3\uFEF2 PH 21", ArabicShaper.Shape("في 12 HP"));
        Assert.Equal("Level 12", ArabicShaper.Shape("Level 12"));
        // The update banner's left-to-right window gets the whole line in visual order.
        Assert.Equal(".1.2.0 \uFED9\uFEAA\uFEE8\uFECB", Plugin.Visual("عندك 1.2.0."));
    }

    [Fact]
    public void Shaped_text_is_Arabic_but_needs_no_more_shaping()
    {
        string shaped = ArabicShaper.Shape("مرحبا");
        Assert.True(ArabicShaper.NeedsShaping("مرحبا"));
        Assert.False(ArabicShaper.NeedsShaping(shaped));
        Assert.True(ArabicShaper.ContainsArabic(shaped));
        Assert.False(ArabicShaper.ContainsArabic("Play"));
        Assert.False(ArabicShaper.ContainsArabic(null!));
    }
}

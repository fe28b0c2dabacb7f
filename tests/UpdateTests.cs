using static Tests.Host;

namespace Tests;

public class UpdateTests
{
    private static (string example, string server) Check(string version, params string[] args)
    {
        var (server, url) = StartApi($$"""[{ "gameId": 7674, "modId": 193, "version": "{{version}}" }]""");
        try
        {
            return (Run(NewFolder(), "", url, args), server.StandardOutput.ReadLine() ?? "");
        }
        finally { server.Kill(); }
    }

    [Fact]
    public void A_newer_version_shows_a_banner_whose_click_opens_the_mod_page()
    {
        // The banner is 420 by 60 units, 20 from the right edge of a 1920 by 1080 screen, at y 160.
        var (output, _) = Check("1.3.0", "--click", "1600,190");
        // The click at 1600,190 is inside the banner, since it spans x 1480 to 1900 and y 160 to
        // 220.
        Assert.Contains(" 1.3.0 is out on Nexus\n", output);
        Assert.Contains("[GUI] You have 1.2.0. Click here to open the mod page.\n", output);
        Assert.Matches(@"\[OpenURL\] https://\S+/mods/193\?tab=files\n", output);
    }

    [Fact]
    public void The_same_release_with_a_part_missing_is_not_newer()
    {
        var (output, served) = Check("1.2.0.0");
        Assert.Contains("\"version\":\"1.2.0.0\"", served);
        Assert.DoesNotContain("[GUI]", output);
    }
}

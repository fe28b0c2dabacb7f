using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MegabonkArabic;

namespace Tests;

/// <summary>Runs the example, the plug-in's start here, in a folder of its own and returns what it printed.</summary>
internal static class Host
{
    // The tests' own game: other ids and labels than the example's game.json.
    private const string Game = """
        { "Menu": { "2": "Settings", "3": "Quit", "9": "Credits" }, "Characters": { "2": "Knight" }, "Skins": { "2": "Shadow" } }
        """;

    // Nothing listens on the discard port, so the update check fails at once.
    public const string NoApi = "http://127.0.0.1:9/";

    public static string NewFolder() => Directory.CreateTempSubdirectory("arabic-").FullName;

    public static string ConfigPath(string folder) => Path.Combine(folder, "BepInEx", "config", "arabic.megabonk.cfg");

    public static string Run(string folder, string config, string api, params string[] args)
    {
        if (config != "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(folder))!);
            File.WriteAllText(ConfigPath(folder), config);
        }
        File.WriteAllText(Path.Combine(folder, "game.json"), Game);
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        foreach (var a in new[] { "--game", "game.json" }.Concat(args)) start.ArgumentList.Add(a);
        start.Environment["NEXUS_API_URL"] = api;
        using var p = Process.Start(start)!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output;
    }

    public static string Launch(string config, params string[] args) => Run(NewFolder(), config, NoApi, args);

    /// <summary>The printed state of one label: "[rtl TopLeft]: text".</summary>
    public static string Label(string output, string name)
        => output.Split('\n').Single(l => l.StartsWith($"Label {name} [")).TrimEnd()[$"Label {name} ".Length..];

    public static string Shape(string s) => ArabicShaper.Shape(s);

    /// <summary>Starts the mod site's stand-in on a free loopback port, serving the given mods file.</summary>
    public static (Process server, string url) StartApi(string modsJson)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string mods = Path.Combine(NewFolder(), "mods.json");
        File.WriteAllText(mods, modsJson);
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "NexusApi.dll"), port.ToString(), mods }) start.ArgumentList.Add(a);
        var server = Process.Start(start)!;
        server.StandardOutput.ReadLine(); // "Listening on ..."
        return (server, $"http://127.0.0.1:{port}/");
    }
}

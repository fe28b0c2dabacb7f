// Stand-in for the mod site's GraphQL endpoint: answers the legacyMods version query from the
// mods listed in mods.json (or the file given after the port), on 127.0.0.1 only.
// Usage: dotnet run --project stubs/NexusApi -- PORT [MODS.json]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

// A query naming one game and mod id pair gets the versions of every matching entry, with no match
// giving an empty nodes list; any other body gets status 400.
int port = int.Parse(args[0]);
string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "mods.json");
var mods = JsonSerializer.Deserialize<Mod[]>(File.ReadAllText(file))!;
var query = new Regex(@"legacyMods\s*\(\s*ids:\s*\[\s*\{\s*gameId:\s*(\d+)\s*,\s*modId:\s*(\d+)\s*\}\s*\]\s*\)");

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Listening on http://127.0.0.1:{port}/");

while (true)
{
    var ctx = listener.GetContext();
    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
    Match? m = null;
    try { m = query.Match(JsonDocument.Parse(body).RootElement.GetProperty("query").GetString() ?? ""); }
    catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException) { }

    if (m is not { Success: true })
    {
        Console.WriteLine("Refused a request it can't parse");
        ctx.Response.StatusCode = 400;
        ctx.Response.Close();
        continue;
    }
    int gameId = int.Parse(m.Groups[1].Value), modId = int.Parse(m.Groups[2].Value);
    var nodes = mods.Where(x => x.gameId == gameId && x.modId == modId).Select(x => new { x.version });
    var answer = JsonSerializer.Serialize(new { data = new { legacyMods = new { nodes } } });
    Console.WriteLine($"legacyMods {gameId}/{modId}: {answer}");
    ctx.Response.ContentType = "application/json";
    ctx.Response.Close(Encoding.UTF8.GetBytes(answer), false);
}

record Mod(int gameId, int modId, string version);

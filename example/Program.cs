// The host example: plays the mod loader's part (loads the plug-in) and the game's (builds a menu
// from a game file, runs frames, takes the player's language pick and a click), then prints what
// the menu shows.
// Usage: dotnet run --project example -- [--game FILE] [--language CODE] [--click X,Y] [TEXT ...]
using System.Text.Json;
using MegabonkArabic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

string gameFile = Path.Combine(AppContext.BaseDirectory, "game.json");
string? language = null;
Vector2? click = null;
var texts = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--game": gameFile = args[++i]; break;
        case "--language": language = args[++i]; break;
        case "--click":
            var xy = args[++i].Split(',').Select(float.Parse).ToArray();
            click = new Vector2(xy[0], xy[1]);
            break;
        default: texts.Add(args[i]); break;
    }
}

// The loader: construct the plug-in and load it.
new Plugin().Load();

// The game: an English locale, its string tables and a label bound to each entry.
var english = Locale.CreateLocale(new LocaleIdentifier("en"));
english.LocaleName = "English";
LocalizationSettings.AvailableLocales.AddLocale(english);
LocalizationSettings.SelectedLocale = english;

var labels = new List<TMP_Text>();
TMP_Text Label(string name) { var l = new TMP_Text { name = name }; labels.Add(l); return l; }

var tables = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(gameFile))!;
foreach (var (collection, entries) in tables)
{
    var table = new StringTable(collection, english.Identifier);
    foreach (var (id, value) in entries)
    {
        table.AddEntry(long.Parse(id), value);
        new LocalizeStringEvent(Label($"{collection}/{id}"), collection, long.Parse(id)).RefreshString();
    }
}
var skin = new SkinData(long.Parse(tables["Skins"].Keys.First()), long.Parse(tables["Characters"].Keys.First()));
var skinCard = Label("SkinCard");
skinCard.text = skin.GetName();
for (int i = 0; i < texts.Count; i++) Label($"Text{i + 1}").text = texts[i];

var gameFont = new TMP_FontAsset { name = "GameFont", fallbackFontAssetTable = new() };
gameFont.fallbackFontAssetTable.Add(new TMP_FontAsset { name = "Symbols" });
var popupWords = new Material { name = "PopupWords" };
popupWords.SetTexture("_MainTex", new Texture2D(2, 2) { name = "atlas_emojis_PSD" });

// Frames half a second apart, in real time too, so that the update check can answer.
const int frames = 4;
for (int frame = 1; frame <= frames; frame++)
{
    if (frame > 1) Thread.Sleep(500);
    if (frame == frames && click is Vector2 at)
        Event.current = new Event { type = EventType.MouseDown, button = 0, mousePosition = at };
    EngineLoop.Frame(0.5f);
    Event.current = new Event();
    // The game redraws the skin card every frame.
    skinCard.text = skin.GetName();
    if (frame == 1 && language != null)
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(language));
}

Console.WriteLine("Languages: " + string.Join(", ", LocalizationSettings.AvailableLocales.Locales.Select(
    l => $"{l.Identifier.Code} {l.LocaleName}" + (l == LocalizationSettings.SelectedLocale ? " (selected)" : ""))));
Console.WriteLine($"Skin name: {skin.GetName()}");
foreach (var l in labels)
    Console.WriteLine($"Label {l.name} [{(l.isRightToLeftText ? "rtl" : "ltr")} {l.alignment}{(l.enableAutoSizing ? " fitted" : "")}]: {l.text}");
string Names(Il2CppSystem.Collections.Generic.List<TMP_FontAsset> list) => string.Join(", ", Enumerable.Range(0, list.Count).Select(i => list[i].name));
Console.WriteLine($"Font {gameFont.name} fallbacks: {Names(gameFont.fallbackFontAssetTable!)}");
Console.WriteLine($"Global fallbacks: {Names(TMP_Settings.fallbackFontAssets)}");
var properties = popupWords.GetTexturePropertyNames();
Console.WriteLine($"Material {popupWords.name} textures: " + string.Join(", ", Enumerable.Range(0, properties.Count)
    .Select(i => $"{properties[i]} = {popupWords.GetTexture(properties[i])!.name}")));

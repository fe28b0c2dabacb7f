using System;
using System.Text;
using UnityEngine;

namespace MegabonkArabic
{
    /// <summary>
    /// Checks Nexus for a newer release of one of these mods and, if found, shows a small
    /// clickable banner in the top-right corner that opens the mod's Nexus page.
    ///
    /// Deliberately does NOT download or install anything.
    ///
    /// No Nexus API key is needed - v2's GraphQL endpoint serves legacy mod metadata anonymously.
    /// The request runs on a background thread so a slow or dead network can never stall the game.
    /// </summary>
    internal sealed class UpdateChecker
    {
        private const int MegabonkGameId = 7674;
        private static readonly string Api = Environment.GetEnvironmentVariable("NEXUS_API_URL") ?? "https://api.nexusmods.com/v2/graphql";

        private readonly string _modName;
        private readonly int _modId;
        private readonly string _current;
        private readonly int _slot;           // banner stacking position
        private readonly Func<bool> _arabic;
        private readonly Func<string, string> _visual;

        /// <summary>
        /// Written once by the worker and read every frame by OnGUI. Volatile makes the new value
        /// visible without a lock. It stays null unless a strictly newer version was found.
        /// </summary>
        private volatile string _latest;      // set from the worker thread
        private bool _dismissed;

        private GUIStyle _style;
        private GUIStyle _close;
        private Texture2D _bg;

        public UpdateChecker(string modName, int modId, string currentVersion, int slot,
                             Func<bool> arabic, Func<string, string> visual)
        {
            _modName = modName;
            _modId = modId;
            _current = currentVersion;
            _slot = slot;
            _arabic = arabic;
            _visual = visual;
        }

        private string Url { get { return "https://www.nexusmods.com/megabonk/mods/" + _modId + "?tab=files"; } }

        /// <summary>Fire and forget. Never throws and never blocks the caller.</summary>
        public void Start(Action<string> log)
        {
            var t = new System.Threading.Thread(delegate ()
            {
                try
                {
                    // A short timeout, so a hung connection never lingers for long.
                    using (var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                    {
                        http.DefaultRequestHeaders.UserAgent.ParseAdd(_modName.Replace(" ", "") + "/" + _current);

                        // One GraphQL query, no API key.
                        var query = "{\"query\":\"{ legacyMods(ids: [{gameId: " + MegabonkGameId
                                  + ", modId: " + _modId + "}]) { nodes { version } } }\"}";
                        using (var resp = http.PostAsync(Api,
                            new System.Net.Http.StringContent(query, Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                        using (var doc = System.Text.Json.JsonDocument.Parse(
                            resp.Content.ReadAsStringAsync().GetAwaiter().GetResult()))
                        {
                            // A response without this exact shape throws here, and the catch below
                            // turns that into a log line instead of a banner.
                            var nodes = doc.RootElement.GetProperty("data").GetProperty("legacyMods").GetProperty("nodes");
                            // An empty list ends the thread quietly, with no banner and no log
                            // line.
                            if (nodes.GetArrayLength() == 0) return;   // unknown mod id - say nothing
                            var latest = nodes[0].GetProperty("version").GetString();

                            if (IsNewer(latest, _current))
                            {
                                _latest = latest;
                                log(_modName + " " + latest + " is available on Nexus (you have " + _current + ").");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log("Update check skipped: " + ex.Message);
                }
            }) { IsBackground = true, Name = "UpdateChecker" };
            t.Start();
        }

        /// <summary>Versions seen in the wild: "8.7.5", "v1.2.0", "1.1". Any parse failure means
        /// "not newer" rather than a wrong banner.</summary>
        private static bool IsNewer(string latest, string current)
        {
            System.Version Parse(string v)
            {
                // Anything that fails to parse, including null, empty or a label like "1.2-beta"
                // cut to "1.2", yields null here, and null on either side makes IsNewer false, so
                // no banner appears.
                v = (v ?? "").Trim().TrimStart('v', 'V');
                var cut = v.IndexOfAny(new[] { '-', '+', ' ' });
                // Cuts at the first '-', '+' or space, so "1.2.0-beta" compares as "1.2.0". A cut
                // at index 0 is ignored, and that string then fails to parse.
                if (cut > 0) v = v.Substring(0, cut);
                // System.Version ranks a missing part below zero, so missing parts are made 0:
                // "1.2.0.0" and "1.2" are then the same release as "1.2.0".
                return System.Version.TryParse(v, out var ver)
                    ? new System.Version(ver.Major, ver.Minor, Math.Max(ver.Build, 0), Math.Max(ver.Revision, 0)) : null;
            }
            var a = Parse(latest);
            var b = Parse(current);
            return a != null && b != null && a > b;
        }

        /// <summary>Called once per frame while the menu is on screen.</summary>
        public void OnGUI(bool show)
        {
            // This runs every frame, so the check must stay cheap. The banner stays hidden until
            // the worker reports a newer version, and once dismissed it stays hidden for the life
            // of this object.
            if (_latest == null || _dismissed || !show) return;
            EnsureStyles();

            // Layout is done in 1080p units. For example, on a 2160-pixel screen the scale is 2,
            // so the 420-wide banner covers 840 real pixels. The clamp keeps very small or very
            // large screens readable.
            var scale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2.5f);
            var prev = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
            try
            {
                // The width is divided back into layout units so the banner lines up with the
                // right edge after the matrix scales it.
                var w = Screen.width / scale;
                // Each slot moves the banner down 70 units, which is its 60-unit height plus a
                // 10-unit gap, so several mods can stack banners without overlapping.
                var r = new Rect(w - 440f, 90f + _slot * 70f, 420f, 60f);

                var arabic = _arabic();
                var text = arabic
                    ? "تحديث جديد: " + _modName + " " + _latest
                    : _modName + " " + _latest + " is out on Nexus";
                var hint = arabic
                    ? "عندك " + _current + ". اضغط هنا لفتح صفحة المود."
                    : "You have " + _current + ". Click here to open the mod page.";

                var ev = Event.current;
                // The close box sits inside the banner rect, so it must be tested before the
                // general click that opens the page.
                var closeR = new Rect(r.xMax - 30f, r.y + 6f, 24f, 24f);

                // Own the event when it lands on the banner, so a click stops at the banner and
                // never reaches the menu buttons behind it. The X dismisses; anywhere else
                // opens the page.
                if (ev.type == EventType.MouseDown && ev.button == 0 && r.Contains(ev.mousePosition))
                {
                    if (closeR.Contains(ev.mousePosition)) _dismissed = true;
                    else { Application.OpenURL(Url); _dismissed = true; }
                    ev.Use();
                }

                GUI.DrawTexture(r, _bg);
                var textR = new Rect(r.x + 12f, r.y + 6f, r.width - 50f, 24f);
                // The style is shared by both labels, so its colour and weight are set again
                // before each one.
                _style.alignment = arabic ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
                _style.fontStyle = FontStyle.Bold;
                _style.normal.textColor = new Color(1f, 0.82f, 0.25f);
                GUI.Label(textR, arabic ? _visual(text) : text, _style);
                _style.fontStyle = FontStyle.Normal;
                _style.normal.textColor = Color.white;
                GUI.Label(new Rect(textR.x, textR.y + 24f, textR.width, 24f),
                          arabic ? _visual(hint) : hint, _style);

                GUI.Label(closeR, "x", _close);
            }
            finally { GUI.matrix = prev; }
        }

        private void EnsureStyles()
        {
            // Both objects are checked because the texture can be destroyed while the style
            // survives. A lost texture then rebuilds everything.
            if (_style != null && _bg != null) return;
            // HideAndDontSave keeps the texture alive across scene loads, so it is not unloaded
            // while the banner still uses it.
            _bg = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
            _bg.SetPixel(0, 0, new Color(0.07f, 0.08f, 0.1f, 0.92f));
            _bg.Apply();

            _style = new GUIStyle(GUI.skin.label) { fontSize = 15, wordWrap = false, richText = false };
            _close = new GUIStyle(GUI.skin.label) { fontSize = 20, alignment = TextAnchor.MiddleCenter };
            _close.normal.textColor = new Color(0.8f, 0.8f, 0.85f);
        }
    }
}

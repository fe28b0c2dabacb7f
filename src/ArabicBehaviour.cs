using UnityEngine;

namespace MegabonkArabic;

/// <summary>
/// Keeps the translation applied, and every half second retries font setup and
/// walks the hardcoded label list which the game has no hook for.
/// </summary>
public class ArabicBehaviour : MonoBehaviour
{
    private float _next;

    public ArabicBehaviour(System.IntPtr ptr) : base(ptr) { }

    public void OnGUI()
    {
        // Update notice, drawn with IMGUI on top of the game while in the menus.
        bool inGame;
        // If the check throws, the game is assumed running so the notice stays hidden.
        try { inGame = GameManager.Instance != null; } catch { inGame = true; }
        try { Plugin.Updates?.OnGUI(!inGame); } catch { }
    }

    public void Update()
    {
        // Add mode translates every frame; replace mode does so only in the first 20 seconds, then
        // on the half-second tick below.
        if (Time.realtimeSinceStartup < 20f || !Plugin.ReplaceMode)
        {
            Translate();
        }

        // Unscaled time keeps the half-second cadence working while the game is paused with a time
        // scale of zero.
        if (Time.unscaledTime < _next)
        {
            return;
        }
        _next = Time.unscaledTime + 0.5f;

        if (!Plugin.DebugNoFont.Value)
        {
            // Errors are caught separately so a failing font setup does not stop translation or
            // the label scan.
            try { FontInstaller.Tick(); }
            catch (System.Exception e) { Plugin.Logger.LogWarning($"Font setup error: {e.Message}"); }
        }

        if (!Plugin.DebugNoPopupWords.Value)
        {
            try { TextureSwapper.Tick(); }
            catch (System.Exception e) { Plugin.Logger.LogWarning($"Popup words error: {e.Message}"); }
        }

        if (Plugin.ReplaceMode)
        {
            Translate();
        }

        if (!Plugin.DebugNoTextHook.Value)
        {
            try { TextPatches.ScanFixedLabels(); }
            catch (System.Exception e) { Plugin.Logger.LogDebug($"Fixed label scan: {e.Message}"); }
        }
    }

    private static void Translate()
    {
        if (Plugin.DebugNoTables.Value) return;
        try { if (Plugin.ReplaceMode) TableSwapper.Tick(); else ArabicLocale.Tick(); }
        catch (System.Exception e) { Plugin.Logger.LogWarning($"Translation error: {e.Message}"); }
    }
}

// Stand-in for the Unity engine (UnityEngine): objects that stay findable, behaviours driven by a
// host-side frame loop, textures, materials and the IMGUI calls the update notice makes. Nothing
// is rendered: GUI.Label and Application.OpenURL print what they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object : Il2CppObjectBase
    {
        private static readonly List<Object> All = new();

        public Object() { lock (All) All.Add(this); }

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>Every object of the type, active or not.</summary>
        internal static Object[] OfType(Il2CppSystem.Type type)
        {
            lock (All) return All.Where(type.Managed.IsInstanceOfType).ToArray();
        }

        /// <summary>The active objects of the type: behaviours that are enabled, and every other object.</summary>
        public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type)
            => new(OfType(type).Where(o => o is not MonoBehaviour b || b.isActiveAndEnabled).ToArray());

        public static void DontDestroyOnLoad(Object target) { }
    }

    public static class Resources
    {
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type) => new(Object.OfType(type));
    }

    public class MonoBehaviour : Object
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) { }

        /// <summary>Host side: a disabled behaviour is left out of FindObjectsOfType.</summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled;
    }

    /// <summary>Host side, not a Unity API: the game's frame loop.</summary>
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new();

        public static void Add(MonoBehaviour behaviour) => Behaviours.Add(behaviour);

        /// <summary>Advances the clock by the given seconds, then calls Update and OnGUI on every added behaviour.</summary>
        public static void Frame(float seconds)
        {
            Time.Now += seconds;
            foreach (var b in Behaviours) b.GetType().GetMethod("Update")?.Invoke(b, null);
            foreach (var b in Behaviours) b.GetType().GetMethod("OnGUI")?.Invoke(b, null);
        }
    }

    public static class Time
    {
        internal static float Now;
        public static float realtimeSinceStartup => Now;
        public static float unscaledTime => Now;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Keeps its size only: nothing is drawn, so pixels are not stored.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixel(int x, int y, Color color) { }

        public void Apply() { }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Accepts PNG data and sizes the texture from its IHDR header; anything else is refused.</summary>
        public static bool LoadImage(Texture2D tex, Il2CppStructArray<byte> data, bool markNonReadable)
        {
            var bytes = data.Items;
            if (bytes.Length < 24 || !bytes.Take(8).SequenceEqual(PngSignature)) return false;
            int BigEndian(int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
            tex.width = BigEndian(16);
            tex.height = BigEndian(20);
            return true;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new();

        public Il2CppStringArray GetTexturePropertyNames() => new(_textures.Keys.ToArray());
        public Texture? GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    /// <summary>Carries no numbers: nothing is drawn, so the GUI transform has no effect.</summary>
    public struct Matrix4x4
    {
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => default;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    /// <summary>The screen size in pixels; the host may set it.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine($"[OpenURL] {url}");
    }

    public enum EventType { MouseDown = 0, Repaint = 7, Used = 12 }

    /// <summary>The current GUI event; the host sets it, a mouse click for instance, before a frame.</summary>
    public class Event
    {
        public static Event current { get; set; } = new();

        public EventType type { get; set; } = EventType.Repaint;
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }

        public void Use() => type = EventType.Used;
    }

    public enum TextAnchor { UpperLeft = 0, UpperRight = 2, MiddleCenter = 4 }
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }

        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; } = new();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new();
        public static Matrix4x4 matrix { get; set; }

        public static void DrawTexture(Rect position, Texture image) { }

        public static void Label(Rect position, string text, GUIStyle style) => Console.WriteLine($"[GUI] {text}");
    }
}

// Stand-in for the mod loader (BepInEx 6, IL2CPP flavour): the plug-in attribute, the plug-in
// base class, the config file and the log source, with only the members the plug-in uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();

        /// <summary>Makes the behaviour through its IntPtr constructor and hands it to the frame loop.</summary>
        public T AddComponent<T>() where T : MonoBehaviour
        {
            // No type is registered with IL2CPP and no game object is made here, unlike BepInEx,
            // which registers the type in IL2CPP and attaches the component to a game object; the
            // IntPtr.Zero pointer is discarded by the MonoBehaviour stub.
            var behaviour = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)!;
            EngineLoop.Add(behaviour);
            return behaviour;
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string Section = "", Key = "", Description = "";
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T value) { _file = file; _value = value; }

        public T Value
        {
            get => _value;
            set { _value = value; _file.Save(); }
        }

        internal override string Text => _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture) ?? "";
    }

    /// <summary>An INI-like file of `[Section]`, `## description` and `Key = value` lines.</summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _read = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    _read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = _read.TryGetValue((section, key), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            // Binding the same section and key twice adds a second entry, which Save then writes
            // as well, unlike BepInEx, which returns the entry already bound.
            var entry = new ConfigEntry<T>(this, value) { Section = section, Key = key, Description = description };
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            using var w = new StreamWriter(_path);
            // Keys read from the file but never bound are dropped on save, unlike BepInEx, which
            // writes such orphaned entries back.
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                w.WriteLine($"[{group.Key}]");
                foreach (var e in group) w.WriteLine($"\n## {e.Description}\n{e.Key} = {e.Text}");
                w.WriteLine();
            }
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level} : {SourceName}] {data}");
    }
}

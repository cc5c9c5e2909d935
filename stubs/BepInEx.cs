// Stand-in for BepInEx 5, the mod loader that hosts the plug-in: plugin attributes, the chain
// loader that creates each plugin on a GameObject, a plain-text config file and a console log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        /// <summary>
        /// Keeps only the GUID here. BepInEx also keeps the name and the version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => GUID = guid;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// The arguments are dropped here, so nothing checks or orders dependencies. BepInEx loads
        /// a plug-in's dependencies first and skips it when a hard dependency is missing.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    /// <summary>
    /// Settable here, with a temp-folder default. In BepInEx the path is read-only and comes from
    /// its install folder.
    /// </summary>
    public static class Paths { public static string ConfigPath { get; set; } = Path.Combine(Path.GetTempPath(), "BepInEx", "config"); }

    public sealed class PluginInfo { public BaseUnityPlugin Instance { get; internal set; } }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Logger = new ManualLogSource(guid);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"));
        }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        /// <summary>Creates each plugin in order on the manager object, as the loader does at boot.</summary>
        public static UnityEngine.GameObject Start(params Type[] plugins)
        {
            var manager = new UnityEngine.GameObject("BepInEx_Manager");
            // Loads exactly the given types in the given order. BepInEx instead finds plug-ins in
            // its plugins folder and sorts them by dependency.
            foreach (var type in plugins)
            {
                var info = new PluginInfo();
                PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
            return manager;
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;
        public override bool Equals(object other) => Equals(other as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; internal set; }
        public string Description { get; internal set; }
        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads "[Section]" headers and "Key = Value" lines; Bind keeps a value found in the file and
    /// otherwise writes the default back.
    /// </summary>
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<ConfigDefinition, string> stored = new();
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new();
        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Contains('=') && !line.StartsWith("#"))
                    stored[new ConfigDefinition(section, line.Split('=')[0].Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            var definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T> { Definition = definition, Description = description, Value = defaultValue };
            if (stored.TryGetValue(definition, out var text))
                try { entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is ArgumentException) { }
            entries[definition] = entry;
            Save();
            return entry;
        }
        public bool TryGetEntry<T>(ConfigDefinition key, out ConfigEntry<T> entry)
        {
            entry = entries.TryGetValue(key, out var found) ? found as ConfigEntry<T> : null;
            return entry != null;
        }
        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.Values.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + group.Key + "]");
                foreach (var e in group) { lines.Add("# " + e.Description); lines.Add(e.Definition.Key + " = " + e.Text); }
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;
        public static readonly List<string> Written = new();
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        void Write(string level, object data) { var line = $"[{level,-7}:{source}] {data}"; Written.Add(line); Console.Error.WriteLine(line); }
    }
}

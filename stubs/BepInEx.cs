// Stand-in for BepInEx, the plug-in loader: the plug-in attributes, the chainloader's table of
// loaded plug-ins (the host fills it), config files and log sources.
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
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub, so nothing is checked; the BepInEx chainloader
        /// uses them to skip a plug-in whose dependency is missing or older than the minimum
        /// version.
        /// </summary>
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
    }

    /// <summary>A plug-in's Config and Logger are made from its own BepInPlugin attribute.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            // The path is relative to the working directory in this stub, whereas BepInEx places
            // the file under its own config folder, Paths.ConfigPath.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A file of [Section] headers and Key = Value lines; a key bound but missing is written with its default.</summary>
    public sealed class ConfigFile
    {
        readonly string path;
        readonly List<string> lines;

        public ConfigFile(string path)
        {
            this.path = path;
            lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            string current = null;
            int end = -1;
            for (int index = 0; index < lines.Count; index++)
            {
                string line = lines[index].Trim();
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && !line.StartsWith("#") && line.Contains("=") && line.Split('=')[0].Trim() == key)
                    return new ConfigEntry<T>(configDescription.Clamp(Parse(line.Substring(line.IndexOf('=') + 1).Trim(), defaultValue)));
                if (current == section) end = index + 1;
            }
            var added = new List<string> { "## " + configDescription.Description, key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture), "" };
            if (end < 0) { added.Insert(0, "[" + section + "]"); end = lines.Count; }
            lines.InsertRange(end, added);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<T>(defaultValue);
        }

        static T Parse<T>(string text, T fallback)
        {
            try { return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { return fallback; }
            catch (OverflowException) { return fallback; }
        }
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }
        /// <summary>
        /// Value is read-only in this stub and fixed at Bind; in BepInEx it can also be set, which
        /// raises SettingChanged and can save the file.
        /// </summary>
        public T Value { get; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        internal T Clamp<T>(T value) { return AcceptableValues == null ? value : (T)AcceptableValues.Clamp(value); }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;
        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
        public override object Clamp(object value)
        {
            var typed = (T)value;
            return typed.CompareTo(min) < 0 ? min : typed.CompareTo(max) > 0 ? max : typed;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes each entry as one line on standard output with its level and source name.</summary>
    public sealed class ManualLogSource
    {
        readonly string sourceName;
        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }
        void Log(string level, object data) { Console.WriteLine("[" + level + ": " + sourceName + "] " + data); }
    }
}

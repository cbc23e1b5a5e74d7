/*
 * Stand-in for the BepInEx mod loader: the plug-in attribute, BaseUnityPlugin with its Logger and
 * Config, a log source that prints to the console, and a config file that takes the values written
 * in BepInEx/config/<GUID>.cfg under the working folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The Version argument is dropped here, while BepInEx keeps it as the plug-in's Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // "Section.Key" to the text written after '=' in the file.
        private readonly Dictionary<string, string> written = new Dictionary<string, string>();

        /// <summary>
        /// Here the file is only read if it already exists; BepInEx also writes the file and saves
        /// bound entries and changed values to it.
        /// </summary>
        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#")) written[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public event EventHandler SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Each call makes a new entry here, while BepInEx hands back the entry already bound under
        /// the same section and key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (written.TryGetValue(section + "." + key, out var text))
                value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            return new ConfigEntry<T>(this, configDescription.AcceptableValues, value);
        }

        /// <summary>
        /// Handlers get EventArgs.Empty here, whereas BepInEx raises SettingChanged with
        /// SettingChangedEventArgs naming the changed entry.
        /// </summary>
        internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly AcceptableValueBase acceptable;
        private T value;

        internal ConfigEntry(ConfigFile file, AcceptableValueBase acceptable, T value)
        {
            this.file = file;
            this.acceptable = acceptable;
            this.value = Clamp(value);
        }

        public T Value
        {
            get => value;
            set
            {
                value = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                file.OnSettingChanged();
            }
        }

        private T Clamp(T v) => acceptable == null ? v : (T)acceptable.Clamp(v);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }
}

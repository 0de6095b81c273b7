// Stand-in for the mod loader (BepInEx): the plug-in attribute and base class, a log source that
// writes to the console and a config file kept as "Section.Key = value" lines. It is not the loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        // The config lives under the current folder, in BepInEx/config/<GUID>.cfg.
        protected BaseUnityPlugin() {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Console.WriteLine("[Info   :" + source + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + source + "] " + data);
    }
}

namespace BepInEx.Configuration {
    public class ConfigFile {
        readonly string path;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path) {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path)) {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            string id = section + "." + key;
            T value = values.TryGetValue(id, out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            // Each Bind makes a new entry and drops the description; BepInEx returns the entry
            // already bound to the same section and key.
            return new ConfigEntry<T>(value, v => Save(id, v));
        }

        // Every setting is written back as soon as it is set.
        void Save(string id, object value) {
            values[id] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, values.Select(p => p.Key + " = " + p.Value));
        }
    }

    public class ConfigEntry<T> {
        T value;
        readonly Action<T> save;
        internal ConfigEntry(T value, Action<T> save) { this.value = value; this.save = save; }
        /// <summary>
        /// Every set rewrites the file, even when the value is unchanged, which BepInEx skips.
        /// </summary>
        public T Value { get => value; set { this.value = value; save(value); } }
    }
}

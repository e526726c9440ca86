// Stand-in for the plug-in loader's config (BepInEx.Configuration.ConfigFile, ConfigEntry<T>): a plug-in's
// settings in its .cfg file in the loader's plain format, for the mod's calls; not the loader. The file has
// "[Section]" headers, "## description" and "# Setting type / Default value" comment lines and "Key = Value"
// lines. Bind reads an entry's value from the file when it is there, and the file is written again (with the
// defaults of entries it lacked) on every Bind and every change of a Value.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal string section;
        internal string key;
        internal string description;
        internal object defaultValue;
        internal Type settingType;

        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            this.file = file;
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                // Every set writes the file, even a set to the value already held. BepInEx ignores
                // a set that changes nothing and raises SettingChanged on a real change.
                this.value = value;
                file.Save();
            }
        }

        internal override object BoxedValue => value;
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        // What the file said, by "section\nkey", for entries not bound yet.
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(configPath))
                {
                    string line = raw.Trim();
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (line.Length > 0 && !line.StartsWith("#") && equals > 0)
                    {
                        read[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            foreach (ConfigEntryBase old in entries)
            {
                if (old.section == section && old.key == key)
                {
                    return (ConfigEntry<T>)old;
                }
            }
            T value = defaultValue;
            if (read.TryGetValue(section + "\n" + key, out string text))
            {
                try
                {
                    value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    value = defaultValue;
                }
            }
            var entry = new ConfigEntry<T>(this, value)
            {
                section = section,
                key = key,
                description = description,
                defaultValue = defaultValue,
                settingType = typeof(T),
            };
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            var text = new StringBuilder();
            var sections = new List<string>();
            // Only bound entries are written, so a setting that was read from the file but not yet
            // bound loses its line at the first save. BepInEx keeps such orphaned entries in the
            // file.
            foreach (ConfigEntryBase entry in entries)
            {
                if (!sections.Contains(entry.section))
                {
                    sections.Add(entry.section);
                }
            }
            sections.Sort(StringComparer.Ordinal);
            foreach (string section in sections)
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase entry in entries)
                {
                    if (entry.section != section)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(entry.description))
                    {
                        text.Append("## ").Append(entry.description.Replace("\n", "\n## ")).Append('\n');
                    }
                    text.Append("# Setting type: ").Append(entry.settingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(Write(entry.defaultValue)).Append('\n');
                    text.Append(entry.key).Append(" = ").Append(Write(entry.BoxedValue)).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static string Write(object value)
        {
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

// Stands in for the game's settings file reader: a plain INI file of [SECTION] and key=value lines.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GTA
{
    public class ScriptSettings
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private ScriptSettings(string path) => this.path = path;

        /// <summary>Reads the file when it exists; a Windows path's backslashes become this platform's separator.</summary>
        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings(filename.Replace('\\', Path.DirectorySeparatorChar));
            if (!File.Exists(settings.path)) return settings;
            string section = "";
            // Lines starting with ; or // are not skipped here, so one holding = becomes a key,
            // unlike ScriptHookVDotNet, which ignores them as comments.
            foreach (string line in File.ReadAllLines(settings.path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (equals > 0) settings.SetValue(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
            }
            return settings;
        }

        /// <summary>The value converted to T, or defaultvalue when it is missing or does not convert.</summary>
        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            if (!sections.TryGetValue(section, out var keys) || !keys.TryGetValue(name, out string value)) return defaultvalue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }

        public void SetValue<T>(string section, string name, T value)
        {
            if (!sections.TryGetValue(section, out var keys)) sections[section] = keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            keys[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This stub returns nothing and lets write errors throw, unlike ScriptHookVDotNet, whose
        /// Save returns false when writing fails.
        /// </summary>
        public void Save()
        {
            File.WriteAllLines(path, sections.SelectMany(s => new[] { "[" + s.Key + "]" }
                .Concat(s.Value.Select(k => k.Key + "=" + k.Value)).Concat(new[] { "" })));
        }
    }
}

// A plain stand-in for the BepInEx 5 plugin loader, which cannot be had here. It holds only the
// members that the plugins call: the plugin attribute, the plugin base class, its settings file
// and its log.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
            // The settings file is BepInEx/config/<GUID>.cfg under the game folder, the parent of
            // the data folder.
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            string gameRootPath = Path.GetDirectoryName(Application.dataPath);
            Config = new ConfigFile(Path.Combine(gameRootPath, "BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string _path;

        public ConfigFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// A value already in the file is read and used. A missing one is written under its
        /// section with its description and default, so that a player can change it there.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            List<string> lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            int sectionLine = lines.IndexOf("[" + section + "]");

            for (int i = sectionLine + 1; sectionLine >= 0 && i < lines.Count && !lines[i].StartsWith("["); i++)
            {
                string[] parts = lines[i].Split('=', 2);
                if (parts.Length == 2 && parts[0].Trim() == key)
                    return new ConfigEntry<T> { Value = (T)converter.ConvertFromInvariantString(parts[1].Trim()) };
            }

            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                sectionLine = lines.Count - 1;
            }

            var entry = new List<string>();
            foreach (string line in description.Split('\n'))
                entry.Add("## " + line);
            entry.Add(key + " = " + converter.ConvertToInvariantString(defaultValue));
            entry.Add("");
            lines.InsertRange(sectionLine + 1, entry);

            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data)
        {
            Console.WriteLine($"[{level,-7}:{_sourceName,10}] {data}");
        }
    }
}

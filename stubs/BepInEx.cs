// Stand-in for BepInEx, the mod loader that starts the plugin: a plain replacement with only the members this
// project calls. Settings are kept in memory; logs go to the console.
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }
        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = Logging.Logger.CreateLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
        }

        public ConfigFile Config { get; } = new ConfigFile();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>
        /// Every call makes a new entry at its default, ignoring section, key and description;
        /// BepInEx returns the entry already bound for that key and loads its saved value from the
        /// config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        T value;
        internal ConfigEntry(T value) { this.value = value; }

        public event EventHandler SettingChanged;

        /// <summary>Setting another value raises SettingChanged.</summary>
        public T Value
        {
            get { return value; }
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + SourceName + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + SourceName + "] " + data); }
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) { return new ManualLogSource(sourceName); }
    }
}

// Stand-in for the plug-in loader BepInEx (BaseUnityPlugin, PluginInfo, BepInPlugin, BepInDependency,
// Bootstrap.Chainloader, Logging.ManualLogSource): loading a plug-in as the loader does, its logger and its
// config file, for the mod and its host; not the loader. Chainloader.LoadPlugin(dllPath) makes a GameObject
// with the plug-in component (so its Awake runs), its Info.Location the DLL, its Config
// BepInEx/config/<GUID>.cfg under the working folder, its Logger writing "[Info   : <name>] message" lines to
// Console.Out.
using System;
using System.IO;
using System.Linq;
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
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // The plug-in being made by the loader: its constructor takes it, as the loader's does.
        internal static PluginInfo loading;

        protected BaseUnityPlugin()
        {
            Info = loading ?? new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>() };
            Info.Instance = this;
            string guid = Info.Metadata?.GUID ?? GetType().FullName;
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", guid + ".cfg"), true);
            Logger = new ManualLogSource(Info.Metadata?.Name ?? GetType().Name);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Loads the DLL (or takes it when already loaded) and starts its plug-in: a GameObject with the plug-in
        // component, whose Awake runs at once.
        public static BaseUnityPlugin LoadPlugin(string dllPath)
        {
            string full = Path.GetFullPath(dllPath);
            string name = AssemblyName.GetAssemblyName(full).Name;
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                ?? Assembly.LoadFrom(full);
            Type type = assembly.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BepInPlugin>() != null);
            BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
            var holder = new GameObject(metadata.GUID);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            BaseUnityPlugin.loading = new PluginInfo { Metadata = metadata, Location = full };
            try
            {
                return (BaseUnityPlugin)holder.AddComponent(type);
            }
            finally
            {
                BaseUnityPlugin.loading = null;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = 63,
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            Console.Out.WriteLine($"[{level,-7}: {SourceName}] {data}");
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}

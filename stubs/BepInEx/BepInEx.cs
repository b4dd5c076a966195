// Stand-in for BepInEx 5: BepInPlugin, BaseUnityPlugin with its Logger, ManualLogSource, and a chainloader
// that loads plug-in classes from assemblies: one manager GameObject kept across scenes, each [BepInPlugin]
// class added to it as a component; of several classes with one GUID only the first is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// If the class has no [BepInPlugin], the log source takes the type name here, whereas
        /// BepInEx's BaseUnityPlugin throws InvalidOperationException when the attribute is
        /// missing.
        /// </summary>
        protected BaseUnityPlugin() { Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name); }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void LogMessage(object data) => Log("Message", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        /// <summary>
        /// Writes straight to the console, whereas BepInEx's ManualLogSource raises its LogEvent
        /// and leaves the registered log listeners to write it out.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        public static readonly Dictionary<string, BaseUnityPlugin> Plugins = new Dictionary<string, BaseUnityPlugin>();
        public static GameObject ManagerObject { get; private set; }

        public static void Start(params string[] pluginPaths)
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            foreach (string path in pluginPaths)
            {
                string name = AssemblyName.GetAssemblyName(path).Name;
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
                foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null) continue;
                    if (Plugins.ContainsKey(meta.GUID))
                    {
                        Log.LogWarning("Skipping [" + meta.Name + " " + meta.Version + "] (" + type.FullName + "): a plug-in with GUID " + meta.GUID + " is already loaded");
                        continue;
                    }
                    Log.LogInfo("Loading [" + meta.Name + " " + meta.Version + "] (" + type.FullName + ")");
                    Plugins[meta.GUID] = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                }
            }
            Log.LogMessage("Chainloader startup complete");
        }
    }
}

// Stand-in for the BepInEx 6 IL2CPP loader's API: the plug-in base, its attribute, logging and coroutine wrapping.
using System;
using System.Collections.Generic;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public abstract void Load();
    }
}

namespace BepInEx.Unity.IL2CPP.Utils.Collections
{
    public static class CollectionExtensions
    {
        public static Il2CppSystem.Collections.IEnumerator WrapToIl2Cpp(this System.Collections.IEnumerator self) => new(self);
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// This stub has three levels numbered 0 to 2. BepInEx's LogLevel is a flags enum with more
    /// levels, where Error is 2, Message 8 and Debug 32.
    /// </summary>
    public enum LogLevel { Error, Message, Debug }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        /// <summary>A message reaches the console only from a source in Logger.Sources.</summary>
        public void Log(LogLevel level, object data)
        {
            if (Logger.Sources.Contains(this)) Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        }

        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static ICollection<ManualLogSource> Sources { get; } = new List<ManualLogSource>();
    }
}

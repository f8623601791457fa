// Stand-in for the two modding libraries: GTFO.API (asset table and events, network events) and MTFO (the custom data folder).
using System;
using System.Collections.Generic;
using SNetwork;

namespace GTFO.API
{
    public static class AssetAPI
    {
        internal static readonly Dictionary<string, UnityEngine.Object> s_Assets = new(StringComparer.OrdinalIgnoreCase);

        public static event Action OnImplReady;
        public static event Action OnStartupAssetsLoaded;

        internal static void RaiseImplReady() => OnImplReady?.Invoke();
        internal static void RaiseStartupAssetsLoaded() => OnStartupAssetsLoaded?.Invoke();

        public static T GetLoadedAsset<T>(string path) where T : UnityEngine.Object =>
            s_Assets.TryGetValue(path, out var asset) ? asset as T : null;
    }

    public static class NetworkAPI
    {
        public record SentEvent(string Name, object Payload, SNet_ChannelType Channel);

        internal static readonly Dictionary<string, Delegate> s_Handlers = new();
        /// <summary>What this client sent to the others, oldest first.</summary>
        public static List<SentEvent> Sent { get; } = new();

        public static bool IsEventRegistered(string name) => s_Handlers.ContainsKey(name);

        public static void RegisterEvent<T>(string name, Action<ulong, T> onReceive) where T : struct => s_Handlers[name] = onReceive;

        /// <summary>Goes to the other clients only: the sender's own handler is not called.</summary>
        public static void InvokeEvent<T>(string name, T payload, SNet_ChannelType channel = SNet_ChannelType.GameOrderCritical) where T : struct =>
            Sent.Add(new SentEvent(name, payload, channel));

        internal static void Receive<T>(ulong sender, string name, T payload) => ((Action<ulong, T>)s_Handlers[name])(sender, payload);
    }
}

namespace MTFO.Managers
{
    public static class ConfigManager
    {
        public static string CustomPath =>
            Environment.GetEnvironmentVariable("CUSTOM_PATH") is { Length: > 0 } path ? path : System.IO.Path.Combine(AppContext.BaseDirectory, "Custom");
    }
}

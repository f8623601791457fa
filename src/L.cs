/*
 * Sends all mod log output through one BepInEx log source named GSGOCore, which the static
 * constructor creates and registers once.
 */
using BepInEx.Logging;

#nullable enable annotations

namespace GTFOGlobalOffensive;
internal static class L
{
    private static readonly ManualLogSource _logger;

    static L()
    {
        _logger = new ManualLogSource("GSGOCore");
        global::BepInEx.Logging.Logger.Sources.Add(_logger);
    }
    /// <summary>
    /// A null message throws here, because ToString is called on it.
    /// </summary>
    private static string Format(object msg) => msg.ToString();

    public static void Info(object data) => _logger.LogMessage(Format(data));
    public static void Verbose(object data) { }
    public static void Debug(object data) => _logger.LogDebug(Format(data));
    public static void Error(object data) => _logger.LogError(Format(data));
}

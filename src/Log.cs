using BepInEx.Logging;

namespace ElementalistMod
{
    /// <summary>
    /// The mod's log, written through the plug-in's logger. The plug-in hands the logger over first
    /// thing in Awake, before the survivor's setup logs anything.
    /// </summary>
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Info(string data) => logSource.LogInfo(data);
        internal static void Warning(string data) => logSource.LogWarning(data);
        internal static void Error(string data) => logSource.LogError(data);
    }
}

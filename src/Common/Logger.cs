namespace Common
{
    /// <summary>
    /// The rules' log, shared with the game server. Log and LogInfo are chatter (Medium unless told), printed only
    /// when Verbosity reaches their level; warnings and errors always print.
    /// </summary>
    public static class Logger
    {
        public enum Level
        {
            Low,
            Medium,
            Paranoid,
        }

        public static Level Verbosity = Level.Low;

        public static void Log(object message, Level level = Level.Medium)
        {
            if (level <= Verbosity)
            {
                UnityEngine.Debug.Log(message);
            }
        }

        public static void LogInfo(object message)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}

namespace Common
{
    /// <summary>
    /// The rules' log, shared with the game server: messages below the chosen level are left out.
    /// </summary>
    public static class Logger
    {
        public enum Level
        {
            Low,
            Medium,
            Paranoid,
        }

        public static Level MaxLevel = Level.Low;

        public static void Log(object message, Level level = Level.Low)
        {
            if (level <= MaxLevel)
            {
                UnityEngine.Debug.Log(message);
            }
        }

        public static void LogInfo(object message)
        {
            UnityEngine.Debug.Log(message);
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

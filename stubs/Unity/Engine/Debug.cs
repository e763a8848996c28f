// Stand-in for the Unity engine, written for this project: Debug logging (console + Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Always true here, unlike Unity, which gives true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => true;

        internal static void Write(LogType type, string message, string stack)
        {
            if (UnityHost.LogToConsole)
            {
                var prefix = type == LogType.Log ? "" : "[" + type + "] ";
                if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(prefix + message);
                else Console.Error.WriteLine(prefix + message + (string.IsNullOrEmpty(stack) ? "" : "\n" + stack));
            }
            Application.RaiseLog(message, stack ?? "", type);
        }
        static string Str(object o) => o == null ? "Null" : o.ToString();
        static string Stack() => UnityHost.LogStackTraces ? new StackTrace(2, true).ToString() : "";

        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, Str(message), Stack());
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Stack()); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message), Stack()); }
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which shows the line in the Scene view;
        /// DrawRay below is likewise empty.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

// Stand-in for the Unity engine (UnityEngine): Debug — log lines go to standard error and to Application.logMessageReceived;
// drawing calls draw nothing.
using System;

namespace UnityEngine
{

    public static class Debug
    {
        /// <summary>Lowest level written to stderr (Log by default; set UNITY_LOG_LEVEL=Warning/Error/None to quiet it).</summary>
        static readonly int s_Level = ParseLevel(Environment.GetEnvironmentVariable("UNITY_LOG_LEVEL"));

        static int ParseLevel(string v)
        {
            switch ((v ?? "").ToLowerInvariant()) { case "warning": return 1; case "error": return 2; case "none": return 3; default: return 0; }
        }
        static void Write(int level, string prefix, object message, LogType type)
        {
            if (level >= s_Level) Console.Error.WriteLine(prefix + (message ?? "Null"));
            Application.RaiseLog((message ?? "Null").ToString(), (message as Exception)?.StackTrace ?? "", type);
        }

        public static void Log(object message) { Write(0, "", message, LogType.Log); }
        /// <summary>
        /// The context argument is ignored here; in Unity it ties the console entry to that object
        /// so the editor can highlight it.
        /// </summary>
        public static void Log(object message, Object context) { Write(0, "", message, LogType.Log); }
        public static void LogWarning(object message) { Write(1, "Warning: ", message, LogType.Warning); }
        public static void LogError(object message) { Write(2, "Error: ", message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(2, "Error: ", message, LogType.Error); }
        public static void LogException(Exception exception) { Write(2, "Exception: ", exception, LogType.Exception); }
        public static void LogException(Exception exception, Object context) { Write(2, "Exception: ", exception, LogType.Exception); }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}

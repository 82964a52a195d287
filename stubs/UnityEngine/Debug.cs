// Stand-in for the Unity engine (UnityEngine): Debug — log lines go to standard error; drawing calls draw nothing.
using System;

namespace UnityEngine
{

    public static class Debug
    {
        /// <summary>Lowest level written to stderr (Log by default; set UNITY_LOG_LEVEL=Warning/Error/None to quiet it).</summary>
        static readonly int s_Level = ParseLevel(Environment.GetEnvironmentVariable("UNITY_LOG_LEVEL"));
        public static bool isDebugBuild { get { return false; } }

        static int ParseLevel(string v)
        {
            switch ((v ?? "").ToLowerInvariant()) { case "warning": return 1; case "error": return 2; case "none": return 3; default: return 0; }
        }
        static void Write(int level, string prefix, object message)
        {
            if (level >= s_Level) Console.Error.WriteLine(prefix + (message ?? "Null"));
        }

        public static void Log(object message) { Write(0, "", message); }
        public static void Log(object message, Object context) { Write(0, "", message); }
        public static void LogFormat(string format, params object[] args) { Write(0, "", string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(0, "", string.Format(format, args)); }
        public static void LogWarning(object message) { Write(1, "Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write(1, "Warning: ", message); }
        public static void LogError(object message) { Write(2, "Error: ", message); }
        public static void LogError(object message, Object context) { Write(2, "Error: ", message); }
        public static void LogException(Exception exception) { Write(2, "Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write(2, "Exception: ", exception); }
        public static void Assert(bool condition) { if (!condition) Write(2, "Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write(2, "Assertion failed: ", message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(2, "Assertion failed: ", message); }
        public static void Assert(bool condition, Object context) { if (!condition) Write(2, "Assertion failed", ""); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
    }
}

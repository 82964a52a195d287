// Stand-in for the Unity engine (UnityEngine): Application, Screen, Cursor, QualitySettings — the player's settings,
// kept as values; paths point at folders on this machine.
using System;
using System.IO;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Confined }

    public static class Application
    {
        static string s_PersistentDataPath;
        static string s_DataPath;
        static string s_StreamingAssetsPath;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Where save files go; the host may set it. Default: a folder under the temp dir (or UNITY_PERSISTENT_DATA_PATH).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                        ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }
        /// <summary>The game's data folder; the host may set it. Default: the program's folder.</summary>
        public static string dataPath
        {
            get { return s_DataPath ?? AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
            set { s_DataPath = value; }
        }
        /// <summary>StreamingAssets; the host may set it. Default: UNITY_STREAMING_ASSETS_PATH, else dataPath/StreamingAssets.</summary>
        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH") ?? Path.Combine(dataPath, "StreamingAssets"); }
            set { s_StreamingAssetsPath = value; }
        }

        public static event Action quitting;

        /// <summary>True once Quit was called; the host ends its frame loop on it.</summary>
        public static bool IsQuitRequested { get; private set; }

        public static void Quit() { Quit(0); }
        public static void Quit(int exitCode)
        {
            if (IsQuitRequested) return;
            IsQuitRequested = true;
            EngineLoop.SendApplicationQuit();
            quitting?.Invoke();
        }

        /// <summary>Opens nothing (no browser here); the URL is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void ResetState() { IsQuitRequested = false; }

        /// <summary>Raised for each line the game logs, as the engine's log callback is.</summary>
        public static event LogCallback logMessageReceived;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }


    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine.Device
{
    /// <summary>The device view of UnityEngine.Application: src/ names it in a using alias and reads nothing through it.</summary>
    public static class Application
    {
    }
}

// Stand-in for the Unity engine (UnityEngine): Time — the stand-in's clock, advanced by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime;

        public static float time { get { return EngineLoop.InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return EngineLoop.InFixed ? fixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get { return s_FixedTime; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Here this is the sum of the deltas passed to BeginFrame, not wall-clock time as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }

        internal static void BeginFrame(float unscaledDelta)
        {
            if (unscaledDelta < 0f) unscaledDelta = 0f;
            frameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            s_DeltaTime = System.Math.Min(unscaledDelta, maximumDeltaTime) * timeScale;
            s_Time += s_DeltaTime;
        }
        internal static void AdvanceFixed() { s_FixedTime += fixedDeltaTime; }
        internal static void ResetClock()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }
}

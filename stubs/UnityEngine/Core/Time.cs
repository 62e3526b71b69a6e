// Stand-in for UnityEngine.Time (Unity engine): frame clock advanced by PlayerLoop.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrameRealtime = -1;

        public static float time => (float)timeAsDouble;
        public static double timeAsDouble { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Same as deltaTime here; Unity returns a smoothed value over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.33333334f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Equals time here; Unity's fixedTime advances in steps of fixedDeltaTime.
        /// </summary>
        public static float fixedTime => time;

        // When above zero, each frame advances the clock by exactly this much, whatever the real time (as in Unity).
        public static float captureDeltaTime { get; set; }
        public static int captureFramerate
        {
            get => captureDeltaTime > 0f ? Mathf.RoundToInt(1f / captureDeltaTime) : 0;
            set => captureDeltaTime = value > 0 ? 1f / value : 0f;
        }

        private static float s_LevelLoadTime;

        internal static void MarkLevelLoad() => s_LevelLoadTime = time;

        internal static void BeginFrame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float delta;
            if (captureDeltaTime > 0f) delta = captureDeltaTime;
            else if (s_LastFrameRealtime < 0) delta = 0.02f;
            else delta = Mathf.Min((float)(now - s_LastFrameRealtime), maximumDeltaTime);
            s_LastFrameRealtime = now;
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            timeAsDouble += deltaTime;
        }
    }
}

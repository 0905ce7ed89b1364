// Stand-in for Unity's Time: a fixed 1/60 s a frame, scaled by timeScale, so runs repeat exactly.
namespace UnityEngine {

    public static class Time {
        public const float FrameLength = 1f / 60f;
        static float s_time, s_unscaled, s_levelLoad, s_fixed = FrameLength;
        static int s_frame;
        internal static bool s_inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int captureFramerate { get; set; }

        public static float deltaTime { get { return (s_inFixed ? s_fixed : FrameLength) * timeScale; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledDeltaTime { get { return FrameLength; } }
        public static float fixedDeltaTime { get { return s_fixed; } set { s_fixed = value; } }
        public static float fixedUnscaledDeltaTime { get { return s_fixed; } }
        public static float time { get { return s_time; } }
        public static float fixedTime { get { return s_time; } }
        public static float unscaledTime { get { return s_unscaled; } }
        public static float realtimeSinceStartup { get { return s_unscaled; } }
        public static float timeSinceLevelLoad { get { return s_time - s_levelLoad; } }
        public static int frameCount { get { return s_frame; } }

        internal static void BeginFrame() {
            s_frame++;
            s_time += FrameLength * timeScale;
            s_unscaled += FrameLength;
        }

        internal static void LevelLoaded() { s_levelLoad = s_time; }

        internal static void ResetTime() {
            s_time = s_unscaled = s_levelLoad = 0;
            s_frame = 0;
            s_fixed = FrameLength;
            timeScale = 1f;
        }
    }
}

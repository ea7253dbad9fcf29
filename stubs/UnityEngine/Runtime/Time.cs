// Stand-in for the Unity engine (Time): time advances by a fixed step each frame of the stand-in's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        private static double time_, fixedTime_, unscaledTime_;
        private static float deltaTime_ = 0.02f;
        private static bool inFixedStep;

        public static float time => (float)timeAsDouble;
        internal static double timeAsDouble => inFixedStep ? fixedTime_ : time_;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : deltaTime_;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => (float)fixedTime_;
        public static float unscaledTime => (float)unscaledTime_;
        public static float unscaledDeltaTime { get; private set; } = 0.02f;
        /// <summary>
        /// Here this is the sum of the frame times given to BeginFrame, unlike Unity, whose
        /// realtimeSinceStartup reads the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTime_;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            deltaTime_ = frameTime * timeScale;
            time_ += deltaTime_;
            unscaledTime_ += frameTime;
        }

        /// <summary>Enters the next fixed step due by now; false when the fixed time has caught up.</summary>
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0 || fixedTime_ + fixedDeltaTime > time_ + 1e-9) { inFixedStep = false; return false; }
            fixedTime_ += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps() => inFixedStep = false;

        internal static void Reset()
        {
            time_ = fixedTime_ = unscaledTime_ = 0;
            deltaTime_ = unscaledDeltaTime = 0.02f;
            inFixedStep = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}

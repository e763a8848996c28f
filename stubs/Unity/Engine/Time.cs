// Stand-in for the Unity engine, written for this project: Time, advanced only by UnityHost.Frame (no wall clock).
namespace UnityEngine
{
    public static class Time
    {
        internal static float frameDelta, unscaledFrameDelta, timeValue, unscaledTimeValue, fixedTimeValue, realtime, levelLoadTime;
        internal static int frames;
        internal static bool inFixedStep;
        static float scale = 1f, fixedDelta = 0.02f;

        public static float deltaTime => inFixedStep ? fixedDelta : frameDelta;
        public static float unscaledDeltaTime => unscaledFrameDelta;
        public static float fixedDeltaTime { get => fixedDelta; set => fixedDelta = value > 0.0001f ? value : 0.0001f; }
        public static float time => inFixedStep ? fixedTimeValue : timeValue;
        public static float unscaledTime => unscaledTimeValue;
        public static float fixedTime => fixedTimeValue;
        public static float realtimeSinceStartup => realtime;
        public static float timeSinceLevelLoad => timeValue - levelLoadTime;
        public static int frameCount => frames;
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }

        internal static void Reset()
        {
            frameDelta = unscaledFrameDelta = timeValue = unscaledTimeValue = fixedTimeValue = realtime = levelLoadTime = 0f;
            frames = 0; inFixedStep = false; scale = 1f; fixedDelta = 0.02f;
        }
        internal static void Advance(float dt)
        {
            frames++;
            unscaledFrameDelta = dt;
            // No upper limit is applied to the scaled delta; Unity caps Time.deltaTime at
            // Time.maximumDeltaTime.
            frameDelta = dt * scale;
            timeValue += frameDelta;
            unscaledTimeValue += dt;
            realtime += dt;
        }
    }
}

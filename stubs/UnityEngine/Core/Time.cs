// Stand-in for Unity's Time (UnityEngine): advanced by Engine.Frame; timeScale scales deltaTime and time, not the
// unscaled/realtime values (realtime is the sum of the frames' unscaled delta times).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_Realtime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        public static float realtimeSinceStartup => (float)s_Realtime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            s_Time += deltaTime;
            s_Unscaled += dt;
            s_Realtime += dt;
        }

        internal static void ResetTime()
        {
            s_Time = s_Unscaled = s_Realtime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}

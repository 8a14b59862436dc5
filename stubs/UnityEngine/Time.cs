// Stand-in for Unity's Time (UnityEngine): simulated; the player loop advances it each frame.
namespace UnityEngine
{
    public static class Time
    {
        static float m_TimeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return m_TimeScale; }
            set { m_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            // Unity caps deltaTime at Time.maximumDeltaTime. This stub uses the given step
            // uncapped.
            deltaTime = unscaled * m_TimeScale;
            time += deltaTime;
            realtimeSinceStartup += unscaled;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f;
            frameCount = 0;
            m_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}

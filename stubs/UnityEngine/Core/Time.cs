// Stand-in for Unity's Time: the clock follows the frames the host runs (EngineLoop.Frame).
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Unity also caps deltaTime at Time.maximumDeltaTime; this stub never does.
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}

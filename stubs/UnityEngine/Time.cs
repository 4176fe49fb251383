// Stand-in for the game engine's Time: the stand-in's clock, advanced by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; internal set; }
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => deltaTime;
        public static float realtimeSinceStartup => time;

        internal static void Advance(float seconds)
        {
            time += seconds;
            deltaTime = seconds;
            frameCount++;
        }
    }
}

// A plain stand-in for the Unity engine, not the engine: game time, advanced by one fixed step
// (EngineHost.FrameDuration) at the end of each EngineHost.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        static double elapsed;

        /// <summary>Seconds from the first frame to the start of the current frame.</summary>
        public static float time
        {
            get { return (float)elapsed; }
        }

        /// <summary>Seconds the current frame lasts.</summary>
        public static float deltaTime { get; private set; } = EngineHost.DefaultFrameDuration;

        internal static void BeginFrame(float frameDuration)
        {
            deltaTime = frameDuration;
        }

        internal static void EndFrame()
        {
            elapsed += deltaTime;
        }

        internal static void ResetTime()
        {
            elapsed = 0;
            deltaTime = EngineHost.FrameDuration;
        }
    }
}

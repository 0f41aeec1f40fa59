// Stand-in for the Unity engine's Time (UnityEngine.dll): all clocks run on game time, advanced by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_Unscaled, s_Delta = 0.05f, s_UnscaledDelta = 0.05f, s_Scale = 1f;
        static int s_Frame;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_Delta; } }
        public static float fixedTime { get { return s_Time; } }
        public static float unscaledTime { get { return s_Unscaled; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
        public static float realtimeSinceStartup { get { return s_Unscaled; } }
        public static int frameCount { get { return s_Frame; } }
        public static float timeScale { get { return s_Scale; } set { s_Scale = value < 0f ? 0f : value; } }

        // True once game time has reached t (float steps add up with rounding, so a hair early counts).
        internal static bool Reached(float t) { return s_Time >= t - 1e-4f; }

        internal static void Advance(float frame)
        {
            s_Frame++;
            s_UnscaledDelta = frame;
            s_Unscaled += frame;
            s_Delta = frame * s_Scale;
            s_Time += s_Delta;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = 0f; s_Frame = 0; s_Scale = 1f;
            s_Delta = s_UnscaledDelta = EngineLoop.FrameTime;
        }
    }
}

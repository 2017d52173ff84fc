// Stand-in for UnityEngine.Time (Unity engine): simulated time. A frame is 1/60 s of unscaled time; time moves only when the
// host or a test steps frames (UnityEngine.StandIn.Player), so runs are repeatable.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;

        private static double scaledTime;
        private static double levelLoadTime;
        private static float scale = 1f;

        public static float time => (float)scaledTime;

        public static double timeAsDouble => scaledTime;

        public static float deltaTime { get; private set; }

        public static float timeSinceLevelLoad => (float)(scaledTime - levelLoadTime);

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        internal static void AdvanceFrame()
        {
            frameCount++;
            deltaTime = (float)(FrameSeconds * scale);
            scaledTime += FrameSeconds * scale;
        }

        internal static void MarkLevelLoaded()
        {
            levelLoadTime = scaledTime;
        }

        internal static void Reset()
        {
            scaledTime = 0;
            levelLoadTime = 0;
            scale = 1f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }
}

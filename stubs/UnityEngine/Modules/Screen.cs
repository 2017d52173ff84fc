// Stand-in for UnityEngine.Screen (Unity engine): a fixed 1920x1080 landscape display at 96 dpi and 60 Hz; orientation and
// full-screen mode keep what the app sets.
namespace UnityEngine
{
    public static class Screen
    {
        private static ScreenOrientation requestedOrientation = ScreenOrientation.LandscapeLeft;

        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 96f;

        // Setting AutoRotation lets the device choose; this display then stays in landscape.
        public static ScreenOrientation orientation
        {
            get => requestedOrientation == ScreenOrientation.AutoRotation ? ScreenOrientation.LandscapeLeft : requestedOrientation;
            set => requestedOrientation = value;
        }

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }
}

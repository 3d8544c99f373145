// Stand-in for UnityEngine.Screen (Unity engine): the window size (1920x1080 by default; SetResolution changes it),
// full-screen flag and sleep timeout, all held values.
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;
        private static int s_refreshRate = 60;

        public static int width => s_width;

        public static int height => s_height;

        public static bool fullScreen { get; set; } = true;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution => new Resolution { width = s_width, height = s_height, refreshRate = s_refreshRate };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen);
            if (preferredRefreshRate > 0)
            {
                s_refreshRate = preferredRefreshRate;
            }
        }

        /// <summary>Back to the defaults (for host/tests).</summary>
        internal static void ResetToDefaults()
        {
            s_width = 1920;
            s_height = 1080;
            s_refreshRate = 60;
            fullScreen = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}

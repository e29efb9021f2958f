// Stand-in for UnityEngine.Screen, ScreenOrientation and SleepTimeout (Unity engine): a screen size the host sets.
namespace UnityEngine
{
    public static class Screen
    {
        static int w = 1280, h = 720;

        public static int width { get { return w; } }
        public static int height { get { return h; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>
        /// The fullscreen argument is ignored, whereas Unity also switches the fullscreen mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            w = width < 1 ? 1 : width;
            h = height < 1 ? 1 : height;
        }
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, Landscape = 3, AutoRotation = 5 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}

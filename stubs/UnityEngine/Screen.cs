// Stand-in for Unity's Screen and Cursor: a 1920x1080 display at 96 dpi whose settings keep what the
// code sets; nothing is shown.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
    public enum FullScreenMode { FullScreenWindow, Windowed }
    public enum CursorMode { Auto }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value { get { return denominator == 0 ? 0 : (double)numerator / denominator; } }
        public override string ToString() { return value.ToString(); }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRateRatio + "Hz"; }
    }

    public static class Screen
    {
        static readonly RefreshRate rate = new RefreshRate { numerator = 60, denominator = 1 };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get { return 96f; } }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static bool fullScreen
        {
            get { return fullScreenMode != FullScreenMode.Windowed; }
            set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        /// <summary>The display's own mode, which window size changes leave as it is.</summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080, refreshRateRatio = rate }; } }

        public static Resolution[] resolutions
        {
            get
            {
                return new[] { new Resolution { width = 1280, height = 720, refreshRateRatio = rate }, new Resolution { width = 1600, height = 900, refreshRateRatio = rate }, currentResolution };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed, rate);
        }

        /// <summary>
        /// Here preferredRefreshRate is ignored and the sizes and mode are only stored; Unity asks
        /// the display to use that rate.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class Cursor
    {
        /// <summary>
        /// Does nothing here; Unity switches the cursor to the given texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}

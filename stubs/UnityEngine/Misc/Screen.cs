// Stand-in for Unity's Screen and Resolution (UnityEngine): a fixed 1080x1920 portrait phone screen.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
    }
}

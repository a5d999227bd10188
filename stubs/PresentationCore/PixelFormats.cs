// Stand-in for WPF's System.Windows.Media.PixelFormats under Mono (runtime only): the pixel layouts that the image core's pixel structs name.
namespace System.Windows.Media
{
    /// <summary>
    /// Only these ten formats exist in this stub; WPF defines many more, such as Indexed1, Rgba64
    /// and Cmyk32.
    /// </summary>
    public static class PixelFormats
    {
        public static PixelFormat BlackWhite { get { return new PixelFormat("BlackWhite", 1); } }

        public static PixelFormat Indexed8 { get { return new PixelFormat("Indexed8", 8); } }

        public static PixelFormat Gray8 { get { return new PixelFormat("Gray8", 8); } }

        public static PixelFormat Gray16 { get { return new PixelFormat("Gray16", 16); } }

        public static PixelFormat Gray32Float { get { return new PixelFormat("Gray32Float", 32); } }

        public static PixelFormat Bgr24 { get { return new PixelFormat("Bgr24", 24); } }

        public static PixelFormat Bgr32 { get { return new PixelFormat("Bgr32", 32); } }

        public static PixelFormat Bgra32 { get { return new PixelFormat("Bgra32", 32); } }

        public static PixelFormat Pbgra32 { get { return new PixelFormat("Pbgra32", 32); } }

        public static PixelFormat Rgb48 { get { return new PixelFormat("Rgb48", 48); } }
    }
}

// Stand-in for WPF's System.Windows.Media.Imaging.BitmapSource under Mono (runtime only): the base of bitmaps (colour strips of the display settings), with their size in pixels.
using System.Windows;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : Freezable
    {
        public abstract int PixelWidth { get; }

        public abstract int PixelHeight { get; }
    }
}

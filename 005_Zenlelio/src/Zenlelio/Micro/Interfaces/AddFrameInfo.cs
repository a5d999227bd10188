/*
 * Bundles one video frame's bitmap, timestamp and resize mode into a value type; the constructor
 * assigns all three public fields as given.
 */
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Interfaces
{
    public struct AddFrameInfo
    {
        public BitmapSource BitmapSource;
        public ulong Timestamp;
        public MovieResizeMode ResizeMode;

        public AddFrameInfo(BitmapSource bitmapSource, ulong timeStamp, MovieResizeMode resizeMode)
        {
            this.BitmapSource = bitmapSource;
            this.Timestamp = timeStamp;
            this.ResizeMode = resizeMode;
        }
    }
}

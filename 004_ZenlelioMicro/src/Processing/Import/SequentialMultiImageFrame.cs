/*
 * Extends ImageFileInfo with one decoded frame, so each frame of a multi-page file carries its own
 * dimension indices.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System.IO;
    using System.Windows.Media.Imaging;

    public class SequentialMultiImageFrame : ImageFileInfo
    {
        public SequentialMultiImageFrame(FileInfo file)
            : base(file)
        {
        }

        public BitmapSource Frame { get; set; }
    }
}

// Stand-in for the AVI (M-JPEG) movie writer of the export, which encodes through the Video for Windows M-JPEG codec of Windows, absent on this platform: the writer factory asks IsAvailable and lists no such writer.
namespace Zenlelio.Micro.Processing
{
    internal class ExportImageWriterMovieMJPEG
    {
        /// <summary>The encoder is not installed here.</summary>
        public static bool IsAvailable()
        {
            return false;
        }
    }
}

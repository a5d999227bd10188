// Stand-in for the WMF (Windows Media) movie writer of the export, which encodes through the Windows Media Format encoder of Windows, absent on this platform: the writer factory asks IsAvailable and lists no such writer.
namespace Zenlelio.Micro.Processing
{
    internal class ExportImageWriterWindowsMedia
    {
        /// <summary>The encoder is not installed here.</summary>
        public static bool IsAvailable()
        {
            return false;
        }
    }
}

// Stand-in for the AVI (MS-Video1) movie writer of the export, which encodes through the Video for Windows MS-Video1 codec of Windows, absent on this platform: the writer factory asks IsAvailable and lists no such writer.
namespace Zenlelio.Micro.Processing
{
    internal class ExportImageWriterMSVideo1
    {
        /// <summary>The encoder is not installed here.</summary>
        public static bool IsAvailable()
        {
            return false;
        }
    }
}

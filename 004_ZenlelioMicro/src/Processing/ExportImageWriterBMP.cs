namespace Zenlelio.Micro.Processing
{
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Class for exporting an image into a bmp file.
    /// </summary>
    internal class ExportImageWriterBMP : WICExportImageWriterZip<BmpBitmapEncoder>
    {
    }
}

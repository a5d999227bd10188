/*
 * Writes each image as a JPEG through WIC, inherits the optional ZIP packing, and supplies JPEG
 * options whose quality value sets the encoder's quality level.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Class for exporting an image into a jpeg file.
    /// </summary>
    internal class ExportImageWriterJPEG : WICExportImageWriterZip<JpegBitmapEncoder>
    {
        protected override ExportImageWriterOptions GetOptionsCore()
        {
            return new ExportImageWriterOptionsJPEG();
        }

        protected override void ConfigEncoder(BitmapEncoder enc)
        {
            // With options of any other type, the encoder keeps its default quality.
            ExportImageWriterOptionsJPEG jpegOptions = this.InitOptions.Options as ExportImageWriterOptionsJPEG;
            if (jpegOptions != null)
            {
                JpegBitmapEncoder jpegEncoder = enc as JpegBitmapEncoder;

                int inputQualityLevel = jpegOptions.Quality;
                // Values outside 1..100 are clamped here: 0 becomes 1 and 150 becomes 100.
                inputQualityLevel = inputQualityLevel > 100 ? 100 : inputQualityLevel < 1 ? 1 : inputQualityLevel; //The quality should be from 1-100
                jpegEncoder.QualityLevel = inputQualityLevel;
            }
        }
    }
}

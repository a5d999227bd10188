/*
 * Configures the TIFF writer on the shared WIC encoder base. InitializeCapabilities takes the
 * accepted pixel formats from the TIFF options in InitOptions. GetOptionsCore supplies defaults
 * with LZW compression, and ConfigEncoder copies the chosen compression onto the TIFF encoder.
 * Both option reads accept a missing or foreign options type: the pixel list then stays at the
 * basic formats, and the encoder's compression is left untouched.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>Writes images as TIFF.</summary>
    /// <remarks>
    /// Limitations:
    /// - CMYK is not supported
    /// 
    /// Issues:
    /// - RGB48 images are saved with 16 bits per channels, but only 12 bits are used.
    ///   Refer to PT 1698.
    /// </remarks>
    internal class ExportImageWriterTIFF : WICExportImageWriterZip<TiffBitmapEncoder>
    {

        //// ----------------------------------------------------------------------------------

        /// <summary>Initialize the capabilities.</summary>
        protected override void InitializeCapabilities()
        {
            // Starts from the default value; only the pixel formats and extension are set before
            // publishing.
            ImageWriterCapabilities capa = default(ImageWriterCapabilities);

            // Capacity 4 covers the two basic formats plus the two optional wide ones.
            List<PixelFormat> pixelFmts = new List<PixelFormat>(4);

            pixelFmts.Add(PixelFormats.Bgr24);
            pixelFmts.Add(PixelFormats.Gray8);

            ExportImageWriterOptionsTiff tiffOpt = InitOptions.Options as ExportImageWriterOptionsTiff;
            // A missing or different options type is accepted here and keeps the list at Bgr24 and
            // Gray8.
            if (tiffOpt != null && tiffOpt.AllowFormatsOtherThanRGB24orGray8)
            {
                pixelFmts.Add(PixelFormats.Rgb48);
                pixelFmts.Add(PixelFormats.Gray16);
            }

            // Read-only wrapper so the published list cannot be changed afterwards.
            capa.Pixelfmts = new ReadOnlyCollection<PixelFormat>(pixelFmts);

            capa.SuggestedFileExtension = GetFileExtension();

            Capabilities = capa;
        }

        //// ----------------------------------------------------------------------------------

        /// <summary>
        /// Get options for writing this writer's file format.
        /// </summary>
        /// <returns>Options of the type that is specific to this writer.</returns>
        protected override ExportImageWriterOptions GetOptionsCore()
        {
            // New default options ask for LZW compression, with the wide-format flag off.
            return new ExportImageWriterOptionsTiff(ExportImageWriterOptionsTiff.CompressionOption.Lzw);
        }

        /// <summary>
        /// Worker method to transfer infos from the 
        /// options to the encoder instance.
        /// </summary>
        /// <param name="enc">Encoder instance to configure.</param>
        protected override void ConfigEncoder(BitmapEncoder enc)
        {
            // Reads the same options object as InitializeCapabilities, so compression and pixel
            // formats come from one settings instance.
            ExportImageWriterOptionsTiff eo = InitOptions.Options as ExportImageWriterOptionsTiff;

            // Without TIFF options, the encoder keeps the compression it was created with.
            if (eo != null)
            {
                TiffBitmapEncoder tiffEnc = enc as TiffBitmapEncoder;
                
                // Each choice with a case maps onto the WIC TiffCompressOption of the same name; a
                // value without a case leaves the encoder's compression unchanged.
                switch (eo.TiffCompressionOption)
                {
                    case ExportImageWriterOptionsTiff.CompressionOption.Lzw:
                        {
                            tiffEnc.Compression = TiffCompressOption.Lzw;
                            break;
                        }

                    case ExportImageWriterOptionsTiff.CompressionOption.Zip:
                        {
                            tiffEnc.Compression = TiffCompressOption.Zip;
                            break;
                        }
                        
                    case ExportImageWriterOptionsTiff.CompressionOption.None:
                        {
                            tiffEnc.Compression = TiffCompressOption.None;
                            break;
                        }
                }
            }
        }
    }
}

/*
 * Configures the WMP writer on the shared WIC encoder base. The pixel formats come from the
 * wide-format flag of the WMP options. ConfigEncoder divides the option Quality by 100, clamps it,
 * and hands it to the encoder as its image quality level. Both methods need WMP options in
 * InitOptions for their settings to take effect.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>Writes images as WMP.</summary>
    /// <remarks>
    /// For WMP information see:
    /// see http://msdn2.microsoft.com/en-us/library/ff709718.aspx
    /// http://en.wikipedia.org/wiki/HD_Photo
    /// http://www.microsoft.com/whdc/xps/wmphotospec.mspx
    /// 
    /// Limitations:
    /// - CMYK is not supported
    /// - alpha is not supported
    /// </remarks>
    internal class ExportImageWriterWMP : WICExportImageWriterZip<WmpBitmapEncoder>
    {
        //// ----------------------------------------------------------------------------------

        /// <summary>Initialize the capabilities.</summary>
        protected override void InitializeCapabilities()
        {
            // Used without a null check, so InitOptions must carry WMP options when the
            // capabilities are initialized.
            ExportImageWriterOptionsWMP eo = InitOptions.Options as ExportImageWriterOptionsWMP;

            ImageWriterCapabilities capa = default(ImageWriterCapabilities);

            List<PixelFormat> pixelFmts = new List<PixelFormat>(4);

            pixelFmts.Add(PixelFormats.Bgr24);
            pixelFmts.Add(PixelFormats.Gray8);
            
            // The flag adds 48-bit colour and 16-bit grey to the two basic formats.
            if (eo.AllowFormatsOtherThanRGB24orGray8)
            {
                pixelFmts.Add(PixelFormats.Rgb48);
                pixelFmts.Add(PixelFormats.Gray16);
            }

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
            return new ExportImageWriterOptionsWMP();
        }

        /// <summary>
        /// Worker method to transfer infos from the 
        /// options to the encoder instance.
        /// </summary>
        /// <param name="enc">Encoder instance to configure.</param>
        protected override void ConfigEncoder(BitmapEncoder enc)
        {
            // Same options object as InitializeCapabilities; without it, the encoder is left as
            // created.
            ExportImageWriterOptionsWMP eo = InitOptions.Options as ExportImageWriterOptionsWMP;

            if (eo != null)
            {
                WmpBitmapEncoder wmpEnc = enc as WmpBitmapEncoder;

                // Turning codec options off makes the WPF encoder use the ImageQualityLevel set
                // below instead of its detailed codec settings.
                wmpEnc.UseCodecOptions = false;

                // Example: Quality 90 gives 0.9; a Quality of 150 would give 1.5 and be clamped to
                // 1.0, and -10 would be clamped to 0.0.
                float quality = eo.Quality / 100.0f;
                quality = Math.Max(Math.Min(quality, 1.0f), 0.0f);
                // WPF's ImageQualityLevel expects 0.0 to 1.0, which is why the value is clamped
                // first.
                wmpEnc.ImageQualityLevel = quality;
            }
        }
    }
}

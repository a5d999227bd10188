/*
 * Configures the PNG writer on the shared WIC encoder base. It decides which pixel formats PNG
 * export accepts, supplies default PNG options, and leaves the encoder without extra settings. The
 * pixel format list comes from the options held in InitOptions, so those options must be in place
 * before InitializeCapabilities runs.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro.Utilities;

    /// <summary>Writes images as PNG.</summary>
    /// <remarks>
    /// For PNG information see for example:
    /// http://www.libpng.org/pub/png/
    /// http://en.wikipedia.org/wiki/Portable_Network_Graphics
    /// </remarks>
    internal class ExportImageWriterPNG : WICExportImageWriterZip<PngBitmapEncoder>
    {
        /// <summary>
        /// Initialize the capabilities
        /// </summary>
        protected override void InitializeCapabilities()
        {
            // Requires PNG options in InitOptions: the result is used without a null check when
            // the flag is read below.
            ExportImageWriterOptionsPng pngOpt = InitOptions.Options as ExportImageWriterOptionsPng;

            // Starts from the default value; only the pixel formats and the suggested extension
            // are filled in before it is published.
            ImageWriterCapabilities capa = default(ImageWriterCapabilities);

            // Capacity 4 covers the two basic formats plus the two optional wide ones.
            List<PixelFormat> pixelFmts = new List<PixelFormat>(4);
            pixelFmts.Add(PixelFormats.Bgr24);
            pixelFmts.Add(PixelFormats.Gray8);

            // With the flag set, 48-bit colour and 16-bit grey are accepted as well, giving four
            // formats; otherwise only Bgr24 and Gray8.
            if (pngOpt.AllowFormatsOtherThanRGB24orGray8)
            {
                pixelFmts.Add(PixelFormats.Rgb48);
                pixelFmts.Add(PixelFormats.Gray16);
            }

            // Wrapped read-only so consumers cannot change the list after it is published.
            capa.Pixelfmts = new ReadOnlyCollection<PixelFormat>(pixelFmts);
            
            capa.SuggestedFileExtension = GetFileExtension();

            // Assigned last, so Capabilities never holds a half-filled value.
            Capabilities = capa;
        }

        //// ----------------------------------------------------------------------------------

        /// <summary>
        /// Get options for writing this writer's file format.
        /// </summary>
        /// <returns>Options of the type that is specific to this writer.</returns>
        protected override ExportImageWriterOptions GetOptionsCore()
        {
            // Returns fresh defaults with the wide-format flag off on every call; these are not
            // the options held in InitOptions.
            return new ExportImageWriterOptionsPng();
        }

        /// <summary>
        /// Worker method to transfer infos from the 
        /// options to the encoder instance.
        /// </summary>
        /// <param name="enc">Encoder instance to configure.</param>
        protected override void ConfigEncoder(BitmapEncoder enc)
        {
            // nothing to configure
        }
    }
}

/*
 * Computes a checksum over the lines of one input image and produces no output image.
 * PreExecuteOverride zeroes the accumulator, and each Execute2d call adds the value its CRC2d
 * primitive returns for that tile. Once Execute finishes, CRCValue exposes the total. GetCRCValue
 * wraps that sequence for one-off use with tiling switched off and turns a recorded error into an
 * exception through ProcessingExceptionHelper.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

using Microsoft.Scripting.Utils;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    ///     Class CRC.
    /// </summary>
    [Function("CRC", "Calculates the cyclic redundant checksum (CRC) of all lines of an image.")]
    public class CRC : ImageProcessingFunction
    {

        /// <summary>
        /// Accumulates per-tile checksums during a run; reset to 0 in PreExecuteOverride.
        /// </summary>
        private double crcValue;
        /// <summary>
        /// Initializes a new instance of the <see cref="CRC"/> class.
        /// </summary>
        public CRC()
        {
            TileMode = Image2dTileMode.Strip;
            // Ccitt is the mode used unless a caller changes CRCMode.
            CRCMode = CrcMode.Ccitt;
        }

        /// <summary>
        /// Gets or sets the input image.
        /// </summary>
        /// <value>The input.</value>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                // The image is kept in slot 0 of InputImages, the only input Execute2d reads.
                return InputImages.GetItemSafe(0);
            }
            set
            {
                InputImages.SetItemSafe(0, value);
            }

        }

        /// <summary>
        /// Gets or sets the crc value.
        /// </summary>
        /// <value>The crc value.</value>
        [FunctionProperty]
        public double CRCValue
        {
            get
            {
                // Holds a meaningful value only after Execute has completed; it is read-only.
                return crcValue;
            }
        }

        /// <summary>
        /// Gets the crc mode.
        /// </summary>
        /// <value>The crc mode.</value>
        [FunctionProperty]
        public CrcMode CRCMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the CRC value.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>System.Double.</returns>
        public static double GetCRCValue(IImage image)
        {
            // With tiling off, Execute2d runs over the image in one call, so the total is that
            // single primitive result.
            var function = new CRC();
            function.Input = image;
            function.UseTiling = false;
            function.Execute();

            // The helper is called only when LastError is set; otherwise the accumulated value is
            // returned.
            if (function.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted(typeof(CRC), function);
            }

            return function.crcValue;
        }

        /// <summary>
        /// Determines whether [is pixel type supported] [the specified pixel type].
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns><c>true</c> if [is pixel type supported] [the specified pixel type]; otherwise, <c>false</c>.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            var primitive = new CRC2d();

            return primitive.SupportsInputPixelType(pixelType);
        }

        protected override void PreExecuteOverride()
        {
            this.crcValue = 0;
            base.PreExecuteOverride();
        }
        protected override void Execute2d(Image2d[] inputs, Image2d[] outputs, TileContext tileContext)
        {
            var primitive = new CRC2d();
            primitive.CRCMode = this.CRCMode;
            // Tiled runs put the primitive in line-sum mode and add up each strip's value, so
            // strips returning 10 and 15 give 25; untiled runs use the primitive's normal mode.
            if (UseTiling)
            {
                primitive.UseCRCLineSum = true;
            }
            else
            {
                primitive.UseCRCLineSum = false;
            }
   
            primitive.ExecuteSite = this.ExecuteSite;
            // A null output is passed because the checksum produces only a number.
            primitive.Execute(inputs[0], null);
            primitive.ExecuteSite = null;
            this.crcValue += primitive.CRCValue;
        }
    }
}

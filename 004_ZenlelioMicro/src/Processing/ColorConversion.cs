/*
 * Converts true-colour images between RGB and HLS, in the direction set by Model, one strip tile
 * at a time through ColourConversion2d. PreExecuteOverride runs before any tile and derives vbpp
 * from the input's pixel type and metadata. Execute2d passes vbpp and Model to a fresh primitive
 * for each tile, so vbpp must be computed before tiles run.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

using Microsoft.Scripting.Utils;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    ///     Class ColorConversion.
    /// </summary>
    [Function("ColorConversion", " A true color image is transformed from the RGB into the HLS space or vice versa ")]
    public class ColorConversion : ImageProcessingFunction1In1Out
    {

        /// <summary>
        /// Bits per pixel over all components: component count times the metadata's component bit
        /// count, recomputed each run.
        /// </summary>
        private int vbpp;
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorConversion"/> class.
        /// </summary>
        public ColorConversion()
        {
            // The array alternates an enum value with its display label, giving two choices.
            var model = new MetadataListItemCollection(new object[]
            {
                ColorConversionModel.RgbToHls, @"Hue Luminance Saturation",
                ColorConversionModel.HlsToRgb, @"Red Green Blue"
            });

            // Add metadata
            this.Metadata.Add(new FunctionPropertyMetadata("Model", model));
            TileMode = Image2dTileMode.Strip;

        }

        /// <summary>
        /// Gets or sets the color convert model.
        /// </summary>
        /// <value>The model.</value>
        [FunctionProperty]
        public ColorConversionModel Model
        {
            get;
            set;

        }
        /// <summary>
        /// Determines whether [is pixel type supported] [the specified pixel type].
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns><c>true</c> if [is pixel type supported] [the specified pixel type]; otherwise, <c>false</c>.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            var primitive = new ColourConversion2d();
            return primitive.SupportsInputPixelType(pixelType);
        }

        protected override void PreExecuteOverride()
        {
             vbpp = 0;
             base.PreExecuteOverride();
             // Colour types count three components and others count one; with 8-bit components a
             // colour input gives 3 * 8 = 24, while a 16-bit gray input gives 1 * 16 = 16.
             var isColor = Input.PixelType.GetIsColor() ? 3: 1;
             this.vbpp = isColor * Input.GetMetadata().Information.Image.ComponentBitCount;
        }

        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // A new primitive per tile keeps parallel strips from sharing Model, Vbpp or
            // ExecuteSite.
            var colourConversion2d = new ColourConversion2d();
            colourConversion2d.Model = this.Model;
            colourConversion2d.Vbpp  = vbpp;
            colourConversion2d.ExecuteSite = this.ExecuteSite;
            colourConversion2d.Execute(input2d, output2d);
            colourConversion2d.ExecuteSite = null;
        }
    }
}

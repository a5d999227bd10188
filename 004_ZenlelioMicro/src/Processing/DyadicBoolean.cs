/*
 * Combines two images pixel by pixel with a bitwise And, Or or Xor, chosen by the Operation string
 * that the And, Or and Xor subclasses set in their constructors. Each 2D tile gets a new
 * DyadicBoolean2d primitive. The tile's second image is converted to the first image's pixel type
 * when the two differ, and the result goes into an output that starts as a copy of the first
 * input.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The DyadicBoolean function allows you to combine two images by combining bits. DyadicBoolean functions
    /// can be used to mask single channel images. The channels of the mask are designed as "bit channels",
    /// i.e. a corresponding mask pixel that is set to "1" will allow the input image pixels to pass.
    /// A "0"-Pixel value will suppress passage of input image pixels. In order to mask multichannel images, please
    /// first combine all channels into one master in order to perform a function.
    /// The functions Xor, Or, And are based on the dyadic boolean function.
    /// </summary>
    public class DyadicBoolean : ImageProcessingFunction2In1Out
    {
        #region construction

        /// <summary>
        /// Dyadic boolean constructor
        /// </summary>
        public DyadicBoolean()
        {
            //Set the base values
            TileMode = TileModeDefinitions.Dim2BoundTiling256;
        }

        #endregion construction

        #region properties

        #region protected normal

        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>The operation.</value>
        protected string Operation { get; set; }
        #endregion protected normal

        #endregion properties

        #region methods

        #region public methods

        /// <summary>
        /// Checks for a supported input pixel format. 
        /// </summary>
        /// <param name="pixelType">a pixel format</param>
        /// <returns>true, if supported</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Delegates to the primitive, so the supported types are Gray8, Gray16, Int32 and
            // Real64.
            return new DyadicBoolean2d().SupportsInputPixelType(pixelType);
        }

        #endregion public methods

        #region protected virtual

        /// <inheritdoc />
        protected override void Execute2d(Image2d imageIn, Image2d imageIn2, Image2d imageOut, TileContext tileContext)
        {
            // A new primitive per tile, so the Operation set below never carries over from one
            // tile to the next.
            DyadicBoolean2d primitive = new DyadicBoolean2d();

            imageOut.InitializeFrom(imageIn, Image2dInitializeModes.All);

            // Matches only the lower-case names; null or any other string falls back to And.
            switch (Operation)
            {
                case "and":
                    primitive.Operation = BooleanOperation.And;
                    break;

                case "or":
                    primitive.Operation = BooleanOperation.Or;
                    break;

                case "xor":
                    primitive.Operation = BooleanOperation.Xor;
                    break;

                default:
                    primitive.Operation = BooleanOperation.And;
                    break;
            }

            primitive.ExecuteSite = this.ExecuteSite;

            #region call primitive
            //call primitive
            Image2d[] images = new Image2d[1];
            try
            {
                // When the pixel types differ, the second input is converted to the first input's
                // type and the copy is kept in images for disposal; with equal types images[0]
                // stays null and no conversion happens.
                if (imageIn.PixelType != imageIn2.PixelType)
                {
                    images[0] = ChangePixelType2d.Execute(imageIn2, imageIn.PixelType);
                    imageIn2 = images[0];
                }
                primitive.Execute(imageIn, imageIn2, imageOut);
            }
            finally
            {
                // Runs even if the primitive throws, releasing the converted copy if one was made.
                images.DisposeAll();
            }
            #endregion

            primitive.ExecuteSite = null;
        }
        #endregion protected virtual

        #endregion methods
    }
}

/*
 * Wraps PolarToCartesian2d as an image function. InitializeOutputImageOverride sizes the output
 * document as a square from the input width, taken as the radius, and copies the X scaling to Y.
 * Execute2d runs a new primitive on each whole plane with the chosen interpolation. Unlike the
 * polar direction, no tables are shared, so the only state carried from configuration to execution
 * is Interpolation.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Cartesian", "Performs a polar to cartesian coordinate transform")]
    public class PolarToCartesian : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Linear is the default until the property is set.
        /// </summary>
        private Interpolation interpolation = Interpolation.Linear;

        public PolarToCartesian()
        {
            // Registers Interpolation as the one editable property.
            this.Metadata.Add(new FunctionPropertyMetadata(@"Interpolation"));
        }

        [FunctionProperty]
        public Interpolation Interpolation
        {
            get { return this.interpolation; }
            set { this.interpolation = value; }
        }

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            PolarToCartesian2d primitive = new PolarToCartesian2d();

            // initialize the output image
            if (outputImage is ImageDocument)
            {
                this.SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);

                ImageDocument outputDocument = outputImage as ImageDocument;
                SubsetBounds newBounds = primitive.GetBounds(referenceImage as ImageDocument);
                // The output keeps the input pixel type; GetBounds gives a square of side
                // round(sqrt(2) times the input width).
                outputDocument.Initialize((referenceImage as ImageDocument).PixelType, newBounds);

                // Scaling is read from the input document, and its X axis
                // is copied onto Y.
                outputDocument.Metadata.Scaling = primitive.GetScaling(referenceImage as ImageDocument);
                outputDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(referenceImage as ImageDocument);
            }
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // tiling does not make any sense for polar!
            this.UseTiling = false;
            
            // UseTiling is set before the base call, so each plane reaches Execute2d in one piece.
            base.ExecuteImageAccessor2d(inputImageAccessor, outputImageAccessor);
        }

        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // The output is sized to the tile's output rectangle, which here covers the whole
            // plane.
            output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input2d.PixelType);

            PolarToCartesian2d primitive = new PolarToCartesian2d();
            primitive.TileContext = tileContext;
            primitive.Interpolation = this.interpolation;

            // The execute site is lent only for this call and cleared afterwards.
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input2d, output2d);
            primitive.ExecuteSite = null;
        }

        protected override Image2dBorder GetBorder2d()
        {
            // these properties are read only and won't touch the border properties, so it is safe to use
            PolarToCartesian2d primitive = new PolarToCartesian2d();
            // Returns the primitive's fixed three-pixel border.
            return primitive.GetBorder2d();
        }

        public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
        {
            // we have to support what the primitive supports, too
            PolarToCartesian2d primitive = new PolarToCartesian2d();
            // Accepts only what the primitive accepts: Gray8 or Float32.
            return primitive.SupportsInputPixelType(pixelType);
        }
    }
}

/*
 * Wraps CartesianToPolar2d as an image function. InitializeOutputImageOverride builds the cos/sine
 * tables from AngularResolution and sizes the output document from them. Execute2d then hands
 * those same tables to a new primitive for each 2D plane, so initialization has to run before
 * execution. Tiling is turned off, so each plane is processed whole.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Polar", "Performs a cartesian to polar coordinate transform")]
    public class CartesianToPolar : ImageProcessingFunction1In1Out
    {
        private float[] cosTheta;
        private float[] sineTheta;
        
        public CartesianToPolar()
        {
            this.Interpolation = Interpolation.Linear;
            // Defaults to 360, which gives one output row per degree plus one closing row; the
            // metadata limits the property to 0 to 1024.
            this.AngularResolution = 360;

            this.Metadata.Add(new FunctionPropertyMetadata(@"AngularResolution", new RangeMetadata(0, 1024)));
            this.Metadata.Add(new FunctionPropertyMetadata(@"Interpolation"));
        }

        [FunctionProperty]
        public int AngularResolution { get; set; }

        [FunctionProperty]
        public Interpolation Interpolation { get; set; }

        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            // The tables hold AngularResolution+1 entries. They start at pi and step by -2pi/N, so
            // the last entry lands on -pi, the same direction as the first. Example: N=360 gives
            // 361 rows one degree apart, with cos=-1 at both ends.
            this.cosTheta = new float[this.AngularResolution + 1];
            this.sineTheta = new float[this.AngularResolution + 1];
            double theta = Math.PI;
            double dTheta = -2.0 * Math.PI /this.AngularResolution;
            for (int i = 0; i <= this.AngularResolution; i++)
            {
                this.cosTheta[i] = (float)Math.Cos(theta);
                this.sineTheta[i] = (float)Math.Sin(theta);
                theta += dTheta;
            }
            
            CartesianToPolar2d primitive = new CartesianToPolar2d();
            // Only CosTheta is given, because GetBounds and GetScaling read nothing but its
            // length.
            primitive.CosTheta = this.cosTheta;
            

            // initialize the output image
            if (outputImage is ImageDocument)
            {
                this.SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);

                ImageDocument outputDocument = outputImage as ImageDocument;
                SubsetBounds newBounds = primitive.GetBounds(referenceImage as ImageDocument);
                // The output keeps the input pixel type; its width is the half-diagonal and its
                // height is the table length.
                outputDocument.Initialize((referenceImage as ImageDocument).PixelType, newBounds);

                // Scaling is worked out from the input document.
                outputDocument.Metadata.Scaling = primitive.GetScaling(referenceImage as ImageDocument);
                outputDocument.Metadata.DisplaySetting = primitive.GetDisplaySetting(referenceImage as ImageDocument);
            }
        }

        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
            // tiling does not work!
            this.UseTiling = false;
            
            // UseTiling is set before the base call, so the base sees one whole plane and never
            // splits it into tiles.
            base.ExecuteImageAccessor2d(inputImageAccessor, outputImageAccessor);
        }

        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // The output is sized to the tile's output rectangle, which is the full plane because
            // tiling is off.
            output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input2d.PixelType);

            CartesianToPolar2d primitive = new CartesianToPolar2d();
            primitive.TileContext = tileContext;
            primitive.CosTheta = this.cosTheta;
            primitive.SineTheta = this.sineTheta;
            primitive.Interpolation = this.Interpolation;

            // The execute site is lent to the primitive for this one call and cleared afterwards,
            // so the primitive keeps no reference to it.
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input2d, output2d);
            primitive.ExecuteSite = null;
        }

        protected override Image2dBorder GetBorder2d()
        {
            // these properties are read only and won't touch the border properties, so it is safe to use
            Imaging.Primitives.ImageProcessingPrimitive pc = new PolarToCartesian2d();
            // The border comes from a PolarToCartesian2d instance, which returns a fixed
            // three-pixel border.
            return pc.GetBorder2d();
        }

        public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
        {
            // we have to support what the primitive supports
            Imaging.Primitives.ImageProcessingPrimitive pc = new CartesianToPolar2d();
            // Limits input to what CartesianToPolar2d accepts: Gray8 or Float32.
            return pc.SupportsInputPixelType(pixelType);
        }
    }
}

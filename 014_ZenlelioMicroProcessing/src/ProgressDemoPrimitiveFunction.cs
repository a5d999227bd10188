/*
 * Exposes ProgressDemoPrimitive as a framework function with a Speed parameter limited to 1..100
 * and a Tiling switch that also sets the tile mode. For each 2D call it builds a fresh primitive
 * that shares this function's execute site, so the primitive's per-line progress and cancellation
 * checks go straight through the function's own site.
 */
namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;

    [Zenlelio.Micro.Reflection.Function("Progress Demo (primitive function)", "Demonstrates progress management for a primitive-based function within the existing framework.")]
    [ImageProcessing(1, 1, AffectedImageParts.Pixels, CanProcessInPlace = true, CanProcessMultiBlockImages = false, CanProcessRois = true, IsPixelOperation = true, NativelySupportedPixelTypes = SupportedPixelTypes.All, SupportedImageTypes = SupportedImageTypes.All, SupportedPixelTypes = SupportedPixelTypes.All)]
    class ProgressDemoPrimitiveFunction : ImageProcessingFunction1In1Out
    {
        private int speed = 5;

        public ProgressDemoPrimitiveFunction()
        {
            // Assigned before the metadata entries are registered so that they read the initial
            // values. The setter changes TileMode only if UseTiling was not already false.
            this.Tiling = false;
            // The first two range values, 1 and 100, equal the bounds the Speed setter enforces.
            this.Metadata.Add(new FunctionPropertyMetadata("Speed", new RangeMetadata(1, 100, 1, 10), this.Speed));
            this.Metadata.Add(new FunctionPropertyMetadata("Tiling", this.Tiling));
            this.CanProcessInplace = true;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int Speed
        {
            get
            {
                return this.speed;
            }
            set
            {
                if (value < 1 || value > 100)
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }

                this.speed = value;
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public bool Tiling
        {
            get
            {
                return this.UseTiling;
            }
            set
            {
                // Acts only on a real change: true switches tiling on with overlapping tiles, and
                // false sets the tile mode to Off.
                if (value != this.UseTiling)
                {
                    this.UseTiling = value;
                    this.TileMode = value ? Image2dTileMode.Overlap : Image2dTileMode.Off;
                }
            }
        }

        /// <summary>
        /// A new primitive is built on every call, so no progress state from one call carries into
        /// the next.
        /// </summary>
        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            new ProgressDemoPrimitive
            {
                Speed = this.Speed,
                Input = input2d,
                Output = output2d,
                ExecuteSite = this.ExecuteSite,
            }.Execute();
        }
    }
}

/*
 * Resamples a cartesian image onto a polar grid: each output row is one angle from the shared
 * cos/sine tables, and each column is a radius out from the centre. The tables are set by the
 * caller, and their length sets the number of rows in GetBounds and the Y step in GetScaling.
 * Execute locks Input and Output before handing their data to ExecuteOnData.
 */
using System;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class CartesianToPolar2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// One entry per output row, and the same length as sineTheta.
        /// </summary>
        private Single[] cosTheta;
        private Single[] sineTheta;

        public TileContext TileContext { get; set; }

        public Interpolation Interpolation { get; set; }

        public Single[] CosTheta
        {
            get { return this.cosTheta; }
            set { this.cosTheta = value; }
        }

        public Single[] SineTheta
        {
            get { return this.sineTheta; }
            set { this.sineTheta = value; }
        }

        public override unsafe void Execute()
        {
            using (ImageDataLock locker = new ImageDataLock(this.Input, this.Output))
            {
                this.ExecuteOnData(this.Input.Data, this.Output.Data);
            }
        }

        public override Scaling GetScaling(ImageDocument referenceImage)
        {
            Scaling scaling = referenceImage.Metadata.Scaling.Clone();

            // Y becomes a percentage axis with one step per row. With 361 entries the step is
            // 1/360, the origin sits at row 180, and Direction -1 runs the axis downward.
            PercentageUnitItem yItem = new PercentageUnitItem(1.0 / (this.cosTheta.Length - 1));

            scaling["Y"] = yItem;

            scaling["Y"].Origin = (this.cosTheta.Length - 1) / 2.0;
            scaling["Y"].Direction = -1;

            return scaling;
        }

        public override SubsetBounds GetBounds(ImageDocument referenceImage)
        {
            int dx = referenceImage.Bounds.SizeX / 2;
            int dy = referenceImage.Bounds.SizeY / 2;

            // The radius is the half-diagonal, rounded. Example: 200x100 gives dx=100 and dy=50,
            // so sqrt(12500)=111.8, which rounds to 112 columns.
            int radius = (int)(Math.Sqrt(dx * dx + dy * dy) + 0.5);
            SubsetBounds outputBounds = referenceImage.Bounds.Clone();
            outputBounds.SizeY = this.cosTheta.Length;
            outputBounds.SizeX = radius;

            return outputBounds;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray8) || (pixelType == PixelType.Gray32Float);
        }

        public override Image2dBorder GetBorder2d()
        {
            // A three-pixel border on all sides leaves room for the interpolation to read
            // neighbours.
            return new Image2dBorder(3);
        }
    }
}

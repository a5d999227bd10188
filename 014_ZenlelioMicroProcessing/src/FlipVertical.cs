/*
 * Flips an image top to bottom with cropped tiles. Each output tile reads from the band mirrored
 * about the image's vertical centre, and FlipVertical2d then reverses the rows within that tile.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("FlipVertical")]
    internal class FlipVertical : ImageProcessingFunction1In1Out
    {
        public FlipVertical()
        {
            TileMode = Image2dTileMode.TiledCrop;
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);

            // Moves the read band to the mirrored position. With a bounding height of 1000, a tile
            // at Y 0 with height 200 reads from Y 800.
            tileContext.InputRect = new Int32Rect(tileContext.InputRect.X,
                tileContext.InputBoundingRect.Height - tileContext.InputRect.Y - tileContext.InputRect.Height,
                tileContext.InputRect.Width, tileContext.InputRect.Height);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            var func = new FlipVertical2d();
            // The output is prepared from the input before FlipVertical2d flips the pixels into
            // it.
            output.InitializeFrom(input);
            func.Execute(input, output);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new FlipVertical2d().SupportsInputPixelType(pixelType);
        }
    }
}

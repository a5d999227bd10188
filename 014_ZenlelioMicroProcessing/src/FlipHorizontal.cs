/*
 * Mirrors each tile left to right with FlipHorizontal2d, taking the tile mode from
 * FlipHorizontal2d at execution time.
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
    [Function("FlipHorizontal")]
    internal class FlipHorizontal : ImageProcessingFunction1In1Out
    {
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // The tile layout is left to the flip primitive.
            this.TileMode = FlipHorizontal2d.TileMode;
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            var func = new FlipHorizontal2d();
            // The output is prepared from the input before the primitive flips the pixels into it.
            output.InitializeFrom(input);
            func.Execute(input, output);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new FlipHorizontal2d().SupportsInputPixelType(pixelType);
        }
    }
}

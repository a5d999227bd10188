/*
 * Copies the input image into the output, then replaces the output's inner region, everything more
 * than 50 pixels from the edge, with the input's inner region inverted and flipped vertically. A
 * pixel type is accepted exactly when Invert2d accepts it.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("__SampleCombine")]
    public class __SampleCombine : ImageProcessingFunction1In1Out
    {
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            var copy = new Copy2d();
            var invert = new Invert2d();
            var vFlip = new FlipVertical2d();

            output.InitializeFrom(input, default(Image2dInitializeModes));
            copy.Execute(input, output);

            var halfBorder = new Image2dBorder(50);
            input.DeflateSize(halfBorder);

            var invertedInput = new Image2d();
            invertedInput.InitializeFrom(input, default(Image2dInitializeModes));
            invert.Execute(input, invertedInput);
            input.InflateSize(halfBorder);

            // The output is narrowed to the same inner region only for the flip and grown back
            // afterwards, so the copied 50-pixel frame keeps the original pixels.
            output.DeflateSize(halfBorder);
            vFlip.Execute(invertedInput, output);
            output.InflateSize(halfBorder);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new Invert2d().SupportsInputPixelType(pixelType);
        }
    }
}

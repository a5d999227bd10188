/*
 * Swaps the halves of an image horizontally, vertically or both, by copying bytes into the output
 * through per-row pointers, so any pixel type is handled by its byte size alone. Execute locks
 * both images before passing their data to ExecuteOnData. TilingDimension chooses the direction of
 * the swap.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using CyriTix;
using CyriTix.Primitives;
using System.ServiceModel;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Primitive that swaps the halves of an image (block shift) in x, in y or in both directions.
    /// </summary>
    public partial class BlockShift2d : ImageProcessingPrimitive2d1In1Out
    {
        public BlockShift2d() { }
        public BlockShift2d(Image2d input, Image2d output) : base(input, output) { }
        public ProcessingDimensions TilingDimension { get; set; }
        public ProcessingDimensions ProcessingDimension { get; set; }
        public bool IsInvers { get; set; }

        public override void Execute()
        {
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Only the region that fits in both images is processed, so a smaller output clips the
            // shift.
            int width = Math.Min(inputData.width, outputData.width);
            int height = Math.Min(inputData.height, outputData.height);

            // X swaps move whole pixels of this many bytes, while Y swaps move whole rows of width
            // times this size.
            var elementSize = inputData.PixelType.GetBytesPerPixel();
            // X swaps only along x and Y only along y (the passes of a tiled run); both together
            // swap both ways; any other value (Z, None) matches no branch and does no copying.
            if (TilingDimension == ProcessingDimensions.X)
                SwapX((byte**)(void*)inputData.dataLines, (byte**)(void*)outputData.dataLines, elementSize, width, height);
            else if (TilingDimension == ProcessingDimensions.Y)
                SwapY((byte**)(void*)inputData.dataLines, (byte**)(void*)outputData.dataLines, width * elementSize, height);
            else if ((TilingDimension & ProcessingDimensions.XY) == ProcessingDimensions.XY)
            {
                SwapX((byte**)(void*)inputData.dataLines, (byte**)(void*)outputData.dataLines, elementSize, width, height);
                // The combined case first writes the x swap into the output, then swaps rows of
                // the output in place, so both directions end up in the output and the input stays
                // unchanged.
                SwapY((byte**)(void*)outputData.dataLines, (byte**)(void*)outputData.dataLines, width * elementSize, height);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is accepted because the copying works only on byte counts from
            // GetBytesPerPixel.
            return true;
        }
    }
}

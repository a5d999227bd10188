/*
 * Shifts blocks in a 3D stack in two steps. If ProcessingDimension includes XY, every z-slice is
 * passed in turn to a BlockShift2d configured with the same three settings, with progress reported
 * and cancellation checked per slice. Then, depending on TilingDimension, SwapZ works on the raw
 * slice pointers. For Z it goes from input to output; for XYZ it works in place on the output that
 * the slice step wrote. Only the extent shared by input and output is handled.
 */
using System;
using System.Diagnostics.Contracts;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class BlockShift3d : ImageProcessingPrimitive3d1In1Out
    {
        public BlockShift3d()
        {
        }

        public BlockShift3d(Image3d input, Image3d output)
            : base(input, output)
        {
        }

        public ProcessingDimensions TilingDimension { get; set; }

        public ProcessingDimensions ProcessingDimension { get; set; }

        public bool IsInvers { get; set; }

        public override void Execute()
        {
            // Both images stay locked for as long as their raw data is accessed.
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }


        public unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            // Each extent is the smaller of input and output, so neither buffer is read or written
            // past its end.
            var width = Math.Min(inputData.width, outputData.width);
            var height = Math.Min(inputData.height, outputData.height);
            var depth = Math.Min(inputData.depth, outputData.depth);

            var bytesPerPixel = inputData.PixelType.GetBytesPerPixel();

            if ((ProcessingDimension & ProcessingDimensions.XY) != 0)
            {
                var blockShift = new BlockShift2d();
                blockShift.
                    TilingDimension = TilingDimension;
                blockShift.
                    ProcessingDimension = ProcessingDimension;
                blockShift.
                    IsInvers = IsInvers;

                // The progress helper counts one step per z-slice.
                var progress = new ExecutionSiteHelper(ExecuteSite, "Block shift xy...", depth);

                for (var i = 0; i < depth; i++)
                {
                    if (progress.SetProgress_CheckCancel())
                    {
                        // A cancel returns at once, skipping the z step and leaving the remaining
                        // slices of the output unwritten.
                        return;
                    }

                    var input = inputData.GetImage2dDataSlice(i);
                    var output = outputData.GetImage2dDataSlice(i);
                    blockShift.
                        ExecuteOnData(input, output);
                }
            }

            if (TilingDimension == ProcessingDimensions.Z)
            {
                // The row length is given in bytes; for example, width 100 at 2 bytes per pixel
                // gives 200.
                SwapZ((byte***)(void*)inputData.dataSlices, (byte***)(void*)outputData.dataSlices, width * bytesPerPixel, height, depth);
            }
            else if (TilingDimension == ProcessingDimensions.XYZ)
            {
                // Source and target are both the output here, so the z step acts on whatever the
                // slice step above left in it.
                SwapZ((byte***)(void*)outputData.dataSlices, (byte***)(void*)outputData.dataSlices, width * bytesPerPixel, height, depth);
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Any pixel type is accepted; the data is only moved as raw bytes, sized by
            // GetBytesPerPixel.
            return true;
        }
    }
}

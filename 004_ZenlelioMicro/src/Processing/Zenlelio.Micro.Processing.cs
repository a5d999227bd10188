/*
 * Segments a 2D image into watershed regions by handing the work to one LmWatersheds2d instance
 * that the function creates once and keeps. Each Execute2d call first shapes the output from the
 * input. It then copies the Basins flag into that instance and estimates the memory the run needs,
 * refusing to start if that exceeds half of what is available. The function's ExecuteSite is lent
 * to the instance only for the duration of the Execute call.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Watershed segmentation
    /// </summary>
    [Function("Watersheds")]
    public class Watersheds : ImageProcessingFunction1In1Out
    {
        [FunctionPropertyAttribute()]
        public bool Basins { get; set; }

        public Watersheds()
        {
            this.primitive = new LmWatersheds2d();
            base.TileMode = 0;
            this.Basins = false;
            // Registers Basins in the property metadata with a default of false, matching the
            // value set just above.
            base.Metadata.Add(new FunctionPropertyMetadata("Basins", "MorphologyProcessing_Basins", null, false, ShowAllMode.ShowAlways));
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return this.primitive.SupportsInputPixelType(pixelType);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input);
            this.primitive.Basins = this.Basins;
            // The check reads output.PixelType, so it must run after InitializeFrom has given the
            // output its pixel type.
            this.ThrowExceptionOnPossibleMemoryOverflow(input, output);
            this.primitive.ExecuteSite = base.ExecuteSite;
            this.primitive.Execute(input, output);
            this.primitive.ExecuteSite = null;
        }

        private void ThrowExceptionOnPossibleMemoryOverflow(Image2d input, Image2d output)
        {
            // Only Gray16 counts as two bytes per pixel; every other pixel type is counted as one.
            int inputBytesPerPixel = (input.PixelType == PixelType.Gray16) ? 2 : 1;
            int outputBytesPerPixel = (output.PixelType == PixelType.Gray16) ? 2 : 1;
            int additionalBytesPerPixel = this.primitive.AdditionalMemoryRequiredInBytesPerPixel();
            long bytesPerPixel = inputBytesPerPixel + outputBytesPerPixel + additionalBytesPerPixel;
            // For example, a 1000x1000 image with Gray16 input and output plus 4 additional bytes
            // gives 8 bytes per pixel, or 8,000,000 bytes; the run then needs at least 16,000,000
            // bytes available.
            long requiredMemory = (long)input.Width * (long)input.Height * bytesPerPixel;
            DefaultMemoryManager instance = DefaultMemoryManager.Instance;
            long availablePhysicalOrVirtualMemory = instance.GetAvailablePhysicalOrVirtualMemory();
            // Only half of the reported available memory is treated as usable by this function.
            long usableMemory = availablePhysicalOrVirtualMemory / 2L;
            if (usableMemory < requiredMemory)
            {
                throw ProcessingExceptionHelper.NotEnoughMemory(base.Name);
            }
        }

        private LmWatersheds2d primitive;
    }
}

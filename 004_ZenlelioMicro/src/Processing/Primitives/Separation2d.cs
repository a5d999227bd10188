/*
 * The separation primitive of the Separation function and the APL Separation call: separates
 * touching objects of an 8-bit mask by morphology or by watersheds, Count setting the strength. The
 * work is LmSeparation2d's (the same primitive under its other name), run with the mode mapped
 * by name.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Separation2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Gets or sets the separation method.
        /// </summary>
        public SeparationModes SeparationMode { get; set; }

        /// <summary>
        /// Gets or sets the strength of the separation.
        /// </summary>
        public int Count { get; set; } = 1;

        /// <summary>
        /// Gets or sets the tile context.
        /// </summary>
        public TileContext TileContext { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return new LmSeparation2d().SupportsInputPixelType(pixelType);
        }

        public override void Execute()
        {
            var primitive = new LmSeparation2d
            {
                SeparationMode = SeparationMode == SeparationModes.Watersheds
                    ? LmSeparation2d.LmSeparationMode.Watersheds
                    : LmSeparation2d.LmSeparationMode.Morphology,
                Count = Count,
                TileContext = TileContext,
                ExecuteSite = ExecuteSite
            };
            primitive.Execute(Input, Output);
        }

        /// <summary>
        /// Gets the additional memory (bytes a pixel) that the watershed stage needs.
        /// </summary>
        public int AdditionalMemoryRequiredInBytesPerPixel()
        {
            return new LmWatersheds2d().AdditionalMemoryRequiredInBytesPerPixel();
        }
    }
}

/*
 * Configures a one-input, one-output gradient primitive that asks for a one-pixel border in
 * default mode and accepts UInt16, Byte and Float input.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Gradient2dSpecialized : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Selects the axis for the next Execute; Canny2dFunction sets X, runs it, then sets Y and
        /// runs the same instance again.
        /// </summary>
        public ProcessingDimensions Dimension { get; set; }

        public override Image2dBorder GetBorder2d()
        {
            return new Image2dBorder(borderSize: 1, borderMode: BorderMode.Default);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.UInt16
                || pixelType == PixelType.Byte
                || pixelType == PixelType.Float;
        }

    }
}

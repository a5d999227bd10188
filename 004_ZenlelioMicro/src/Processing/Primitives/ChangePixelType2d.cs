/*
 * Converts a 2D image to another pixel type by allocating an output of the target type and copying
 * the pixels through PixelConverter.CopyPixels. Execute allocates Output from Input, locks both
 * images and passes their raw data to ExecuteOnData. The static Execute builds the primitive and a
 * fresh output image for one-off calls.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Convert the pixel type of an image
    /// </summary>
    public class ChangePixelType2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Target PixelType
        /// </summary>
        public PixelType PixelType { get; set; }

        /// <summary>
        /// Convenience wrapper that returns a new output image for a single conversion.
        /// </summary>
        public static Image2d Execute(Image2d input, PixelType pixelType)
        {
            ChangePixelType2d primitive = new ChangePixelType2d();

            primitive.PixelType = pixelType;

            Image2d output = new Image2d();

            primitive.Execute(input, output);

            return output;
        }

        /// <summary>
        /// Executes the calculation of the primitive on raw image data
        /// </summary>
        public static void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            Int32Rect fullScreen = Int32Rect.Empty;
            // The same full-image rectangle is used for source and destination, so the output must
            // be at least as wide and as tall as the input.
            Int32Rect sourceDimensions = new Int32Rect(0, 0, inputData.width, inputData.height);

            PixelConverter.CopyPixels(inputData.GetDataBuffer(), inputData.GetStride(), sourceDimensions, inputData.PixelType, fullScreen,
                                      outputData.GetDataBuffer(), outputData.GetStride(), sourceDimensions, outputData.PixelType, fullScreen, null);
        }

        /// <summary>
        /// Any input type is accepted here; the conversion itself is left to PixelConverter.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// Executes the calculation of the primitive
        /// </summary>
        public override void Execute()
        {
            // Allocates Output from Input with the target pixel type before the data of both
            // images is locked.
            Output.InitializeFrom(Input, Image2dInitializeModes.Extent, PixelType);

            // Both images stay locked until the copy ends, including when it throws.
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }
    }
}

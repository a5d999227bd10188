/*
 * Applies one scalar correction to every value of a 2d image and writes the result to a separate
 * output image. Execute locks both images, sizes the output from the input and passes both buffers
 * to ExecuteOnData, which walks them as flat arrays of the input's pixel type. If the mode has the
 * Background flag the value is subtracted from each pixel; otherwise each pixel is multiplied by
 * it. Results are clipped for 8 and 16 bit data and floored at zero for float data.
 */
using System;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// A 2d image processing primitive for which corrects an image suffering 
    /// from background noise, fluorescence decay and/or acquisition fluctuations.
    /// </summary>
    public class ImageCorrection2d : ImageProcessingPrimitive2d1In1Out
    {
        #region Properties

        public ImageCorrectionModes CorrectionMode
        { get; set; }

        /// <summary>
        /// Gets or sets the correction value.
        /// </summary>
        /// <remarks>
        /// The correction value has the following meaning:<br/>
        /// <list type="bullet">
        /// <item>When the <see cref="ImageCorrectionModes.Background"/> mode is selected, this value
        /// is subtracted from each pixel.</item>
        /// <item>Otherwise each pixel is multiplied with this value.</item>
        /// </list>
        /// </remarks>
        public double CorrectionValue
        { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Queries the primitive, if it supports processing an input image with the specified <see cref="PixelType"/>.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only these three types have a branch in ExecuteOnData; for any other type the switch
            // there would leave the output as InitializeFrom set it.
            return (pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16|| pixelType == PixelType.Gray32Float);
        }

        /// <summary>
        /// Executes the primitive.
        /// </summary>
        public override void Execute()
        {
            // Both images stay locked while raw pointers into their buffers are in use below.
            using (new ImageDataLock(new Image2d[] { Input, Output }))
            {
                // The output takes the input's pixel type and size, so the loops below can index
                // both buffers with one shared count.
                Output.InitializeFrom(Input, Image2dInitializeModes.CopyContent);

                // The correction value is narrowed to float here once, so every loop below
                // computes in float.
                ExecuteOnData(Input.Data, Output.Data, (float)CorrectionValue, CorrectionMode);
            }
        }

        private static unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData, float correctionValue, ImageCorrectionModes correctionMode)
        {
            // Counts scalar values rather than pixels: buffer bytes divided by bytes per pixel,
            // times components per pixel. For example, a 512 by 512 Gray16 buffer of 524288 bytes
            // at 2 bytes per pixel with one component gives 262144 iterations.
            int pixelCount = (inputData.BufferSize / inputData.GetBytesPerPixel()) * PixelHelper.GetComponentCount(inputData.PixelType);

            IntPtr inputBuffer = inputData.GetDataBuffer();
            IntPtr outputBuffer = outputData.GetDataBuffer();

            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    byte* inputPtr8 = (byte*)inputBuffer;
                    byte* outputPtr8 = (byte*)outputBuffer;

                    // Handle Background Correction
                    if ((correctionMode & ImageCorrectionModes.Background) != 0)
                    {
                        // Any mode containing the Background bit, alone or combined with Decay or
                        // Flicker, takes this subtraction branch. Decay, Flicker or both without
                        // Background take the multiplication branch.
                        for (int i = 0; i < pixelCount; i++)
                        {
                            // The subtraction is done in float, so its result goes through
                            // ClipByte to become a byte again.
                            outputPtr8[i] = IpMath.ClipByte(inputPtr8[i] - correctionValue);
                        }
                    }// Handle Flicker Correction
                    else
                    {
                        for (int i = 0; i < pixelCount; i++)
                        {
                            // A product can leave byte range, for example 200 times 1.5 gives 300,
                            // so it also goes through ClipByte.
                            outputPtr8[i] = IpMath.ClipByte(inputPtr8[i] * correctionValue);
                        }
                    }
                    break;
                case PixelType.Gray16:
                    ushort* inputPtr16 = (ushort*)inputBuffer;
                    ushort* outputPtr16 = (ushort*)outputBuffer;

                    if ((correctionMode & ImageCorrectionModes.Background) != 0)
                    {
                        for (int i = 0; i < pixelCount; i++)
                        {
                            // The same subtraction for 16 bit data, converted back through
                            // ClipWord.
                            outputPtr16[i] = IpMath.ClipWord(inputPtr16[i] - correctionValue);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < pixelCount; i++)
                        {
                            outputPtr16[i] = IpMath.ClipWord(inputPtr16[i] * correctionValue);
                        }
                    }
                    break;
                case PixelType.Gray32Float:
                    float* inputPtrf32 = (float*)inputBuffer;
                    float* outputPtrf32 = (float*)outputBuffer;

                    if ((correctionMode & ImageCorrectionModes.Background) != 0)
                    {
                        for (int i = 0; i < pixelCount; i++)
                        {
                            // Float pixels get no upper clip, but negatives are floored. For
                            // example, 3 minus 5 gives -2, which is stored as 0.
                            outputPtrf32[i] = Math.Max(0, inputPtrf32[i] - correctionValue);
                        }
                    }// Handle Flicker Correction
                    else
                    {
                        for (int i = 0; i < pixelCount; i++)
                        {
                            // Products are floored at 0 as well, so a negative result is stored as
                            // 0.
                            outputPtrf32[i] = Math.Max(0, inputPtrf32[i] * correctionValue);
                        }
                    }
                    break;
            }
        }
        #endregion Methods
    }
}

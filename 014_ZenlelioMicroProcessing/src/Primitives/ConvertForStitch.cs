/*
 * Converts a region of an 8- or 16-bit gray or BGR color image into a gray image of the output's
 * bit depth for stitching, optionally measuring its noise statistics first. Execute opens access
 * on both images, clears the stored characteristics and dispatches on the output pixel type. Each
 * path copies or averages the channels, then calls CalculateCharacteristics, SubtractPixelOffset
 * and Invert in that order, so the statistics describe the converted image before offset and
 * inversion. ConvertForStitchImageCharacteristics carries the four statistics from TestForNoise,
 * with NaN meaning not measured.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;


namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Immutable result record; all values are in the normalized units TestForNoise produces.
    /// </summary>
    public struct ConvertForStitchImageCharacteristics
    {
        private double originalStdDev, originalMean, meanOfMeanSubtracted, stdDevOfMeanSubtracted;

        public ConvertForStitchImageCharacteristics(double meanOfMeanSubtracted, double stdDevOfMeanSubtracted, double originalMean, double originalStandardDeviation)
        {
            this.meanOfMeanSubtracted = meanOfMeanSubtracted;
            this.stdDevOfMeanSubtracted = stdDevOfMeanSubtracted;
            this.originalMean = originalMean;
            this.originalStdDev = originalStandardDeviation;
        }

        public ConvertForStitchImageCharacteristics(TestForNoise testForNoise)
        {
            this.meanOfMeanSubtracted = testForNoise.MeanOfMeanSubtracted;
            this.stdDevOfMeanSubtracted = testForNoise.StandardDeviationOfMeanSubtracted;
            this.originalMean = testForNoise.MeanOriginal;
            this.originalStdDev = testForNoise.StandardDeviationOriginal;
        }

        /// <summary>
        /// All four values are NaN, which is how an unmeasured run is told apart from a measured
        /// one.
        /// </summary>
        public static ConvertForStitchImageCharacteristics Invalid
        {
            get
            {
                return new ConvertForStitchImageCharacteristics(double.NaN, double.NaN, double.NaN, double.NaN);
            }
        }

        /// <summary>
        /// True only when every one of the four values is a number; a single NaN makes the whole
        /// record invalid.
        /// </summary>
        public bool Valid
        {
            get
            {
                return !double.IsNaN(this.originalMean) && !double.IsNaN(this.originalStdDev) && !double.IsNaN(this.meanOfMeanSubtracted) && !double.IsNaN(this.stdDevOfMeanSubtracted);
            }
        }

        public double OriginalStandardDeviation
        {
            get
            {
                return this.originalStdDev;
            }
        }

        public double OriginalMean
        {
            get
            {
                return this.originalMean;
            }
        }

        public double MeanOfMeanSubtracted
        {
            get
            {
                return this.meanOfMeanSubtracted;
            }
        }

        public double StandardDeviationOfMeanSubtracted
        {
            get
            {
                return this.stdDevOfMeanSubtracted;
            }
        }
    }

    /// <summary>
    /// Copies a region of the input image to a grayscale (8-bit or 16-bit unsigned) image.
    /// </summary>
    public class ConvertForStitch : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Starts invalid and is reset to invalid on each Execute, so it holds numbers only after a
        /// run with CalculateImageCharacteristics set.
        /// </summary>
        private ConvertForStitchImageCharacteristics characteristics = ConvertForStitchImageCharacteristics.Invalid;

        /// <summary>
        /// Top-left pixel of the copied region in the input; the output's width and height set the
        /// region size.
        /// </summary>
        public int OffsetX {get;set;}
        public int OffsetY { get; set; }
        /// <summary>
        /// Fraction of the output type's full scale to subtract after conversion, e.g. 0.01.
        /// </summary>
        public double PixelOffset { get; set; }
        public bool CalculateImageCharacteristics { get; set; }
        public bool InvertResult { get; set; }

        public ConvertForStitchImageCharacteristics ImageCharacteristics
        {
            get
            {
                return this.characteristics;
            }
        }

        #region ImageProcessingPrimitive stuff

        public override void Execute()
        {
            Input.BeginAccess();
            Output.BeginAccess();

            // Cleared before running, so a failed or unmeasured run never exposes statistics from
            // an earlier call.
            this.characteristics = ConvertForStitchImageCharacteristics.Invalid;
            try
            {
                ExecuteOnData(this.Input, this.Output);
            }
            finally
            {
                // decrease usage count on input and output
                Input.EndAccess();
                Output.EndAccess();
            }
        }

        #endregion


        #region ImageProcessingFunction stuff

        /// <summary>
        /// Determines if the given pixel type is supported by the function as input.
        /// </summary>
        /// <param name="pixelType">Pixel type to check as input type.</param>
        /// <returns>True if the function can handle the given input pixel type.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Input must be 8- or 16-bit gray or 24/48-bit BGR; the output type is checked
            // separately in ExecuteOnData.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        /// <summary>
        /// executes the function on the specified image data using ipp
        /// </summary>
        /// <param name="input">image with input data</param>
        /// <param name="output">image with output data</param>
        private void ExecuteOnData(Image2d input, Image2d output)
        {
            // Check pixeltypes
            if (!SupportsInputPixelType(input.PixelType))
                throw new System.ArgumentException("Pixel type of input not supported");

            // The region must fit in the input: OffsetX plus the output width may not exceed the
            // input width, and likewise for Y.
            if ((OffsetX + output.Width > input.Width) ||
                (OffsetY + output.Height > input.Height))
                throw new System.ArgumentException("Invalid arguments");

            // An 8-bit output accepts only Gray8 or Bgr24 input, and a 16-bit output only Gray16
            // or Bgr48, so conversion never changes the bit depth.
            if (output.PixelType == PixelType.Gray8)
            {
                switch (input.PixelType)
                {
                    // Perform pixel type conversion
                    case PixelType.Gray8:
                        // The start address advances by OffsetX times the bytes per pixel plus
                        // OffsetY rows: 1 byte per pixel for Gray8 here, 3 for Bgr24, 2 for Gray16
                        // and 6 for Bgr48 below.
                        IppPrimitives.CopyConvert(input.PixelType, input.GetDataBufferAtOffset() +
                            OffsetX + OffsetY * input.Stride, input.Stride,
                            output.PixelType, output.GetDataBufferAtOffset(), output.Stride,
                            output.Width, output.Height);

                        CalculateCharacteristics(output);

                        this.SubtractPixelOffset(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        this.Invert(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        return;
                    case PixelType.Bgr24:
                        // Color is reduced to gray with an equal weight of 0.333 for each channel.
                        IppPrimitives.ColorToGray(input.PixelType, input.GetDataBufferAtOffset() +
                            OffsetX*3 + OffsetY * input.Stride, input.Stride,
                            output.PixelType, output.GetDataBufferAtOffset(), output.Stride,
                            output.Width, output.Height, 0.333f, 0.333f, 0.333f);

                        CalculateCharacteristics(output);

                        this.SubtractPixelOffset(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);

                        this.Invert(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        return;
                    default:
                        throw new System.ArgumentException("Pixel type of input not supported");
                }
            }
            if (output.PixelType == PixelType.Gray16)
            {            
                switch (input.PixelType)
                {
                    // Perform pixel type conversion
                    case PixelType.Gray16:
                        IppPrimitives.CopyConvert(input.PixelType, input.GetDataBufferAtOffset() +
                            OffsetX*2 + OffsetY * input.Stride, input.Stride,
                            output.PixelType, output.GetDataBufferAtOffset(), output.Stride,
                            output.Width, output.Height);

                        CalculateCharacteristics(output);

                        this.SubtractPixelOffset(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        this.Invert(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        return;
                    case PixelType.Bgr48:
                        IppPrimitives.ColorToGray(input.PixelType, input.GetDataBufferAtOffset() +
                            OffsetX*6 + OffsetY * input.Stride, input.Stride,
                            output.PixelType, output.GetDataBufferAtOffset(), output.Stride,
                            output.Width, output.Height, 0.333f, 0.333f, 0.333f);

                        CalculateCharacteristics(output);

                        this.SubtractPixelOffset(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        this.Invert(output.PixelType, output.GetDataBufferAtOffset(), output.Stride, output.Width, output.Height);
                        return;
                    default:
                        throw new System.ArgumentException("Pixel type of input not supported");
                }
            }

            // Any output type other than Gray8 or Gray16 is rejected after the input checks.
            throw new System.ArgumentException("Pixel type of output not supported");
        }

        private void CalculateCharacteristics(Image2d image)
        {
            // TestForNoise runs on the output, after conversion but before offset subtraction and
            // inversion.
            if (this.CalculateImageCharacteristics)
            {
                var tester = new Zenlelio.Micro.Processing.Primitives.TestForNoise() { Input = image };
                tester.Execute();
                this.characteristics = new ConvertForStitchImageCharacteristics(tester);
            }
        }

        private void Invert(PixelType pixelType, System.IntPtr ptrImage, int pitch, int width, int height)
        {
            if (this.InvertResult)
            {
                // XOR with all ones flips every bit, which for unsigned gray pixels maps v to max
                // - v; e.g. a Gray8 value of 10 becomes 245.
                IppPrimitives.XorConstantInplace(pixelType, ptrImage, pitch, 0xFFFFFFFF, width, height);
            }
        }

        private void SubtractPixelOffset(PixelType pixelType, System.IntPtr ptrImage, int pitch, int width, int height)
        {
            // Zero exits early; otherwise the offset is scaled to the pixel type and clamped into
            // its range.
            if (this.PixelOffset == 0)
                return;

            double offset;
            switch (pixelType)
            {
                case PixelType.Gray16:
                    // Example: PixelOffset 0.01 gives round(655.35) = 655 on Gray16 and
                    // round(2.55) = 3 on Gray8.
                    offset = Math.Round(this.PixelOffset * ushort.MaxValue);
                    if (offset < 0) offset = 0;
                    else if (offset > ushort.MaxValue) offset = ushort.MaxValue;
                    break;
                case PixelType.Gray8:
                    offset = Math.Round(this.PixelOffset * byte.MaxValue);
                    if (offset < 0) offset = 0;
                    else if (offset > byte.MaxValue) offset = byte.MaxValue;
                    break;
                default:
                    throw new System.ArgumentException("Unsupported pixeltype for subtract-operation.");
            }
            // Negative offsets clamp to 0 and tiny ones round to 0, e.g. 0.001 on Gray8 gives
            // round(0.255) = 0; both leave the image unchanged.
            if (offset < 1) // in case of no offset, assume rounded to zero
                return;

            IppPrimitives.SubConstantInplace(pixelType, ptrImage, pitch, offset, 0, width, height);
        }
    }
}

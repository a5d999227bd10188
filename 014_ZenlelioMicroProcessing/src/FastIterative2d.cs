/*
 * Pixel-wise step of an iterative deconvolution that works directly on the raw float buffers of
 * several input and output images. Operation selects one of three passes. The plain and
 * regularized Meinel updates compute a per-pixel ratio and write the scaled estimate to the first
 * output. They also record a merit value and the smallest and largest value written. Normalization
 * instead rescales pixels with Factor and Offset. Callers set Operation and its parameters, call
 * Execute (or ExecuteOnData on locked data), then read MeritValue, MinimumValue and MaximumValue,
 * which hold the results of the last update pass.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    public class FastIterative2d : ImageProcessingPrimitive2d
    {
        private FastIterativeOperation operation;

        #region Properties
        public FastIterativeOperation Operation
        {
            get { return operation; }
            set { operation = value; } 
        }
        
        /// <summary>
        /// Used only by RegularizedMeinelUpdate, as the weight of the regularization term, after
        /// conversion to float.
        /// </summary>
        public double Constant
        { get; set; }

        public double MeritValue
        {
            get { return meritValue; }
        }

        public float MinimumValue
        {
            get { return minimumValue; }
        }

        public float MaximumValue
        {
            get { return maximumValue; }
        }

        /// <summary>
        /// Factor and Offset are read only by the Normalization pass.
        /// </summary>
        public float Factor
        { get; set; }

        public float Offset
        { get; set; }
        #endregion Properties

        #region Method

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat);
        }

        /// <summary>
        /// Runs the selected pass on the input and output images, locked while their buffers are
        /// in use.
        /// </summary>
        public override void Execute()
        {
            var images = new Image2d[InputArray.Length + OutputArray.Length];
            InputArray.CopyTo(images, 0);
            OutputArray.CopyTo(images, InputArray.Length);
            using (new ImageDataLock(images))
            {
                ExecuteOnData(Array.ConvertAll(InputArray, image => image.Data), Array.ConvertAll(OutputArray, image => image.Data));
            }
        }

        public unsafe void ExecuteOnData(Image2dData[] inputs2d, Image2dData[] outputs2d)
        {
            // The element count comes from the first input. Every other buffer used by a pass must
            // hold at least that many floats.
            int count = (inputs2d[0].BufferSize / inputs2d[0].GetBytesPerPixel()) * PixelHelper.GetComponentCount(inputs2d[0].PixelType);
            float factor = (float)Constant;

            // The merit is summed in double to limit rounding over many pixels.
            double merit = 0.0;
            // Extreme start values let the first pixel set both bounds. With zero elements they
            // stay at float.MaxValue and float.MinValue.
            float minimum = float.MaxValue,
                maximum = float.MinValue;

            switch (operation)
            {
                case FastIterativeOperation.MeinelUpdate:
                        merit = 0.0;

                        // In this pass input 0 is the numerator, input 1 the multiplier and input
                        // 2 the divisor of the ratio.
                        float* imagePointer = (float*)inputs2d[0].GetDataBuffer();

                        

                        float* scalePointer = (float*)inputs2d[1].GetDataBuffer();
                        float* kkssPointer = (float*)inputs2d[2].GetDataBuffer();

                        float* updatePointer = (float*)outputs2d[0].GetDataBuffer();

                        for (int i = 0; i < count; ++i)
                        {
                            float g = scalePointer[i];
                            float value = imagePointer[i];
                            float divisor = kkssPointer[i];

                            //Apply Meinel scaling after checking division by zero
                            float quotient = 1.0f;
                            // If either value is zero the ratio stays 1. The output then equals
                            // the multiplier, and the pixel adds nothing to the merit.
                            if (value != 0 && divisor != 0)
                            {
                                quotient = value / divisor;
                            }
                            // For example, an image value of 6, a divisor of 3 and a scale of 2
                            // give a ratio of 2, an output of 4 and a merit contribution of 1.
                            float s = g * quotient;

                            quotient -= 1.0f;
                            // The merit is the sum of squared deviations of the ratio from 1, so
                            // it is 0 only when every ratio is 1.
                            merit += quotient * quotient;

                            if (s > maximum)
                            {
                                maximum = s;
                            }
                            if (s < minimum)
                            {
                                minimum = s;
                            }

                            updatePointer[i] = s;
                        }

                        // Results are stored only after the loop has finished.
                        this.meritValue = merit;
                        this.minimumValue = minimum;
                        this.maximumValue = maximum;
                    break;
                case FastIterativeOperation.RegularizedMeinelUpdate:
                    merit = 0.0;

                    imagePointer = (float*)inputs2d[0].GetDataBuffer();
                    scalePointer = (float*)inputs2d[1].GetDataBuffer();
                    kkssPointer = (float*)inputs2d[2].GetDataBuffer();

                    updatePointer = (float*)outputs2d[0].GetDataBuffer();

                    for (int i = 0; i < count; ++i)
                    {
                        // The roles differ from the plain update: input 0 is both the multiplier
                        // and the regularization term, and input 1 is the numerator.
                        float g = imagePointer[i];
                        float scale = scalePointer[i];
                        // For example, g = 2, a scale of 6, a divisor of 1 and Constant = 0.5 give
                        // a denominator of 2, a ratio of 3, an output of 6 and a merit
                        // contribution of 4.
                        float value = (kkssPointer[i] + factor * g);

                        float quotient = 1.0f;
                        // Guarding against a zero numerator or denominator leaves the ratio at 1,
                        // so the output equals g.
                        if (scale != 0 && value != 0)
                        {
                            quotient = scale / value;
                        }

                        float s = g * quotient;
                        quotient -= 1.0f;
                        merit += quotient * quotient;


                        if (s > maximum)
                        {
                            maximum = s;
                        }
                        if (s < minimum)
                        {
                            minimum = s;
                        }

                        updatePointer[i] = s;

                    }

                    this.meritValue = merit;
                    this.minimumValue = minimum;
                    this.maximumValue = maximum;
                    break;
                case FastIterativeOperation.Normalization:
                    // This length is a pixel count without the component factor used by the update
                    // passes. ScalePixels writes in the output's pixel type.
                    int length = inputs2d[0].BufferSize / inputs2d[0].GetBytesPerPixel();
                    PixelConverter.ScalePixels(inputs2d[0].GetDataBuffer(), outputs2d[0].GetDataBuffer(), length, outputs2d[0].PixelType, Factor, Offset);
                    break;
                // Normalization and any other operation leave the merit, minimum and maximum from
                // the previous update pass unchanged.
                default:
                    break;
            }
        }
        #endregion Method

        #region Variable
        private double meritValue;
        private float minimumValue;
        private float maximumValue;
        #endregion Variable
    }
}

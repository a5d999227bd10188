/*
 * Filters an image along one dimension with a sampled Gaussian or with its first derivative.
 * ExecuteOnData builds a kernel of radius round(4 * SigmaValue) and passes it to RunKernelX or
 * RunKernelY, with DoFiltering1d as the per-line routine. GetBorder2d asks for a zero-flux border
 * of that same radius on every side, so each line has the samples the kernel reaches past its
 * ends.
 */
using System;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
   public class GaussianDerivativePrimitive : FilterBase2d
   {
      private const float FilterWidthFactor = 4;

      public GaussianDerivativePrimitive()
      {
      }

      public GaussianDerivativePrimitive(Image2d input, Image2d output)
         : base(input, output)
      {
      }

      public bool UseDerivative { get; set; }

      public float SigmaValue { get; set; }

      public float Resolution { get; set; }

      public ProcessingDimensions Dimension { get; set; }

      public override void Execute()
      {
         using (new ImageDataLock(new Image2d[] { Input, Output }))
         {
            ExecuteOnData(Input.Data, Output.Data);
         }
      }

      public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
      {
         SiteHelper.Message = "Gaussian Derivative 2d ...";

         if (Dimension == ProcessingDimensions.X)
         {
            // Sample i sits at i / Resolution and the mean at m / Resolution, so the peak is the
            // center entry; with SigmaValue 1.5 and Resolution 1, m = 6, the kernel has 13 entries
            // and entry 6 is 1 / (sqrt(2 pi) * 1.5), about 0.266. The kernel is not rescaled to
            // sum to one.
            float[] kernel = new float[((int)Math.Round(FilterWidthFactor * SigmaValue)) * 2 + 1];
            int m = (int)(Math.Round(FilterWidthFactor * SigmaValue));
            if (!UseDerivative)
            {
               for (int i = 0; i < kernel.Length; i++)
                  kernel[i] = Gauss(SigmaValue, i / Resolution, (m) / Resolution);
            }
            else
            {
               for (int i = 0; i < kernel.Length; i++)
                  kernel[i] = GaussianDerivative(SigmaValue, i / Resolution, (m) / Resolution);
            }
            RunKernelX(inputData, outputData, new KernelFloatSeparable(DoFiltering1d), kernel);
         }

         // Independent of the X branch; when Dimension is neither value, nothing is written.
         if (Dimension == ProcessingDimensions.Y)
         {
            float[] kernel = new float[((int)Math.Round(FilterWidthFactor * SigmaValue)) * 2 + 1];
            int m = (int)(Math.Round(FilterWidthFactor * SigmaValue));
            if (!UseDerivative)
            {
               for (int i = 0; i < kernel.Length; i++)
                  kernel[i] = Gauss(SigmaValue, i / Resolution, (m) / Resolution);
            }
            else
            {
               for (int i = 0; i < kernel.Length; i++)
                  kernel[i] = GaussianDerivative(SigmaValue, i / Resolution, (m) / Resolution);
            }
            RunKernelY(inputData, outputData, new KernelFloatSeparable(DoFiltering1d), kernel);
         }

      }

      public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
      {
         return pixelType == Imaging.PixelType.Gray16;
      }

      public override Image2dBorder GetBorder2d()
      {
         int kernelWidth = (int)Math.Round(FilterWidthFactor * SigmaValue);
         return new Image2dBorder(kernelWidth, kernelWidth, kernelWidth, kernelWidth, BorderMode.Repeat);
      }


      private static float Gauss(float sigma, float x, float mu)
      {
         return (float)(1.0 / (Math.Sqrt(2 * Math.PI) * sigma) * Math.Exp(-0.5 * (x - mu) * (x - mu) / (sigma * sigma)));
      }

      /// <summary>
      /// Positive left of the mean and negative right of it.
      /// </summary>
      private static float GaussianDerivative(float sigma, float x, float mu)
      {
         return -(x - mu) / (sigma * sigma) * Gauss(sigma, x, mu);
      }

      /// <summary>
      /// This is a correlation, not a flipped convolution: output[x] sums kernel[px + m] times
      /// input[x + m + px], so input must start m samples before the first output sample. Because
      /// the derivative kernel is positive on the left, intensity that rises to the right gives a
      /// negative response.
      /// </summary>
      private static unsafe void DoFiltering1d(float* input, float* output, int imageWidth, int filterWidth, params object[] list)
      {
         float[] kernel = (float[])list[0];
         int m = (filterWidth - 1) / 2;
         for (int x = 0; x < imageWidth; x++)
         {
            output[x] = 0;
            for (int px = -m; px <= m; px++)
            {
               output[x] += kernel[px + m] * input[m + x + px];
            }
         }
      }
   }
}

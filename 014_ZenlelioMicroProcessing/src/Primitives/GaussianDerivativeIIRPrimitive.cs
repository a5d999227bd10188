/*
 * Holds the sigma and direction of a filter on 16-bit images; Execute locks input and output and
 * hands their data to ExecuteOnData.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
   public partial class GaussianDerivativeIIRPrimitive : ImageProcessingPrimitive2d1In1Out
   {
      public GaussianDerivativeIIRPrimitive()
      {
      }

      public GaussianDerivativeIIRPrimitive(Image2d input, Image2d output)
         : base(input, output)
      { }

      /// <summary>
      /// Both settings are stored as given, without range checks.
      /// </summary>
      private double sigma;

      public double SigmaValue
      {
         get { return sigma; }
         set { sigma = value; }
      }

      private ProcessingDimensions direction;

      public ProcessingDimensions Direction
      {
         get { return direction; }
         set { direction = value; }
      }

      /// <summary>
      /// Both images stay locked until ExecuteOnData returns or throws.
      /// </summary>
      public override void Execute()
      {
         using (new ImageDataLock(new Image2d[] { Input, Output }))
         {
            ExecuteOnData(Input.Data, Output.Data);
         }
      }

      /// <summary>
      /// The first derivative of the Gaussian of SigmaValue along Direction (X: along the rows,
      /// Y: along the columns), written as float: a ramp of slope s gives s. GaussianDerivativeIIR
      /// smooths across that direction in its first pass.
      /// </summary>
      public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
      {
         float[] values = ReadValues(inputData);
         float[] derivative = GaussianKernels.Convolve(values, inputData.Width, inputData.Height, direction != ProcessingDimensions.Y, GaussianKernels.Derivative(sigma));
         WriteValues(outputData, derivative, inputData.Width, inputData.Height);
      }

      /// <summary>Reads a Gray8, Gray16 or Gray32Float image into a row-major float array.</summary>
      internal static unsafe float[] ReadValues(Image2dData data)
      {
         int width = data.Width;
         var values = new float[width * data.Height];
         byte* buffer = (byte*)data.GetDataBuffer();
         for (int y = 0; y < data.Height; y++)
         {
            byte* row = buffer + (long)y * data.Stride;
            for (int x = 0; x < width; x++)
            {
               switch (data.PixelType)
               {
                  case Imaging.PixelType.Gray8: values[y * width + x] = row[x]; break;
                  case Imaging.PixelType.Gray16: values[y * width + x] = ((ushort*)row)[x]; break;
                  default: values[y * width + x] = ((float*)row)[x]; break;
               }
            }
         }

         return values;
      }

      /// <summary>Writes a row-major float array into a Gray32Float image of at least that size.</summary>
      internal static unsafe void WriteValues(Image2dData data, float[] values, int width, int height)
      {
         byte* buffer = (byte*)data.GetDataBuffer();
         for (int y = 0; y < height; y++)
         {
            float* row = (float*)(buffer + (long)y * data.Stride);
            for (int x = 0; x < width; x++)
            {
               row[x] = values[y * width + x];
            }
         }
      }

      public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
      {
         return pixelType == Imaging.PixelType.Gray16;
      }
   }
}

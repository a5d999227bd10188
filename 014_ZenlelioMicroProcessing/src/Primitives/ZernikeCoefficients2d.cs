/*
 * Runs a Zernike fit on the data of a 16-bit input image and exposes the fitted coefficients,
 * radius and center through read-only properties. Execute holds a data lock on the input while
 * ExecuteOnData works on it; the output image is not locked.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Diagnostics;
using System.Windows;
using Zenlelio.Micro.Processing;
using CyriTix;
using Zenlelio.Micro.Algorithm;

namespace Zenlelio.Micro.Processing.Primitives
{
   public partial class ZernikeCoefficients2d : ImageProcessingPrimitive2d1In1Out
   {
      private VectorND zernikeCoefficients;
      private double zernikeRadius = 0;
      private System.Windows.Media.Media3D.Point3D zernikeCenter;
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ZernikeCoefficients2d));

      /// <summary>
      /// Starts with expansion degree 0 and the Custom radius mode; the parameterless constructor
      /// leaves both at their type defaults.
      /// </summary>
      public ZernikeCoefficients2d(Image2d input, Image2d output)
      {
         Input = input;
         Output = output;
         ExpansionDegree = 0;
         AutomaticRadiusMode = ZernikeFit.AutomaticRadiusModes.Custom;
      }

      public ZernikeCoefficients2d()
      {
      }

      public int ExpansionDegree { get; set; }
      public ZernikeFit.AutomaticRadiusModes AutomaticRadiusMode { get; set; }

      public VectorND ZernikeCoefficients
      {
         get { return zernikeCoefficients; }
      }

      public double ZernikeRadius
      {
         get { return zernikeRadius; }
      }

      public System.Windows.Media.Media3D.Point3D ZernikeCenter
      {
         get { return zernikeCenter; }
      }

      public override void Execute()
      {
         // The lock is released when the using block ends, even if ExecuteOnData throws.
         using (new ImageDataLock(Input))
         {
            ExecuteOnData(Input.Data);
         }
      }

      /// <summary>
      /// Fits Zernike polynomials up to ExpansionDegree to the 16-bit heights of the input: each
      /// pixel is a data point (column, row, height). The fit (ZernikeFit, with
      /// AutomaticRadiusMode) gives the coefficients, the radius and the center.
      /// </summary>
      public unsafe void ExecuteOnData(Image2dData inputData)
      {
         int width = inputData.Width;
         int height = inputData.Height;
         var dataPoints = new System.Windows.Media.Media3D.Point3D[width * height];
         byte* buffer = (byte*)inputData.GetDataBuffer();
         for (int y = 0; y < height; y++)
         {
            ushort* row = (ushort*)(buffer + (long)y * inputData.Stride);
            for (int x = 0; x < width; x++)
            {
               dataPoints[y * width + x] = new System.Windows.Media.Media3D.Point3D(x, y, row[x]);
            }
         }

         var fit = new ZernikeFit { AutomaticRadiusMode = AutomaticRadiusMode };
         fit.CalculateZernikeFit(ExpansionDegree, dataPoints);
         zernikeCoefficients = fit.ZernikeCoefficients;
         zernikeRadius = fit.ZernikeRadius;
         zernikeCenter = fit.ZernikeCenter;
         log.DebugFormat("Zernike fit of degree {0}: radius {1}, center {2}", ExpansionDegree, zernikeRadius, zernikeCenter);
      }

      public override bool SupportsInputPixelType(PixelType pixelType)
      {
         return pixelType == PixelType.Gray16;
      }
   }
}

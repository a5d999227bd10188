/*
 * Removes a smooth background, described by given Zernike coefficients, from an image whose lines
 * are read and written as floats. Execute locks input and output. ExecuteOnData then sets up a
 * ZernikeFit from the radius mode, InputBoundingRect and a clone of ZernikeCoefficients, and
 * evaluates the fitted surface at every pixel, in parallel over rows. The surface is evaluated at
 * the pixel position shifted by the bounding rectangle's X and Y. OutputMode decides whether the
 * surface is subtracted, subtracted and then scaled, or divided out.
 */
using System;
using CyriTix.Primitives;
using Zenlelio.Micro.Diagnostics;
using System.Windows;
using Zenlelio.Micro.Processing;
using CyriTix;
using Zenlelio.Micro.Algorithm;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Processing.Primitives
{
   public class ZernikeCorrection2d : ImageProcessingPrimitive2d1In1Out
   {
      public enum ZernikeCorrectionOutputMode
      {
         BackgroundImage,
         Additive,
         Multiplicative
      }

      private VectorND zernikeCoefficients;
      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ZernikeCorrection2d));

      public ZernikeCorrection2d(Image2d input, Image2d output)
      {
         Input = input;
         Output = output;
      }

      public ZernikeCorrection2d()
      {
      }

      public Int32Rect InputBoundingRect { get; set; }

      public Int32Rect InputRect { get; set; }

      public VectorND ZernikeCoefficients
      {
         get
         {
            return zernikeCoefficients;
         }
         set
         {
            zernikeCoefficients = value;
         }
      }

      public ZernikeCorrectionOutputMode OutputMode { get; set; }

      public int ExpansionDegree { get; set; }

      public ZernikeFit.AutomaticRadiusModes AutomaticRadiusMode { get; set; }

      public double Offset { get; set; }

      public override void Execute()
      {
         using (new ImageDataLock(new Image2d[] { Input, Output }))
         {
            ExecuteOnData(Input.Data, Output.Data);
         }
      }

      public override bool SupportsInputPixelType(PixelType pixelType)
      {
         return pixelType == PixelType.Gray16;
      }

      /// <summary>
      /// ZernikeCoefficients must be set before this runs, since it is cloned here; the output must
      /// be at least as large as the input, because both are indexed with the input's width and
      /// height.
      /// </summary>
      public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
      {
         int width = inputData.width;
         int height = inputData.height;
         ExecutionSiteHelper h = new ExecutionSiteHelper(ExecuteSite, "ZernikeCorrection...", height);

         ZernikeFit zernikeFit = new ZernikeFit();

         #region Get the radius for the zernike calculation

         // For a 640 x 480 bounding rectangle, Custom gives half the diagonal, 800 / 2 = 400,
         // Minimum the larger half-side, 320, and Maximum the smaller one, 240.
         switch (AutomaticRadiusMode)
         {

            case ZernikeFit.AutomaticRadiusModes.Custom:

               zernikeFit.ZernikeRadius = Math.Sqrt(InputBoundingRect.Width * InputBoundingRect.Width + InputBoundingRect.Height * InputBoundingRect.Height) / 2;

               break;

            case ZernikeFit.AutomaticRadiusModes.Minimum:

               zernikeFit.ZernikeRadius = Math.Max(InputBoundingRect.Width / 2d, InputBoundingRect.Height / 2d);
               break;

            case ZernikeFit.AutomaticRadiusModes.Maximum:

               zernikeFit.ZernikeRadius = Math.Min(InputBoundingRect.Width / 2d, InputBoundingRect.Height / 2d);

               break;
         }
         #endregion

         zernikeFit.ZernikeCenter = new System.Windows.Media.Media3D.Point3D(InputBoundingRect.Width / 2d, InputBoundingRect.Height / 2d, 0);
         zernikeFit.ZernikeCoefficients = (VectorND)zernikeCoefficients.Clone();
         zernikeFit.ExpansionDegree = ExpansionDegree;

         unsafe
         {
            float** inpImage = (float**)inputData.dataLines;
            float** outImage = (float**)outputData.dataLines;

            if (OutputMode == ZernikeCorrectionOutputMode.BackgroundImage)
            {
               // BackgroundImage: input plus Offset minus the surface, floored at 0; pixel 1200,
               // Offset 100 and surface 1000 give 300.
               float offset = (float)Offset;

               Parallel.For(0, height, j =>
               {
                  for (int i = 0; i < width; i++)
                  {
                     double value = inpImage[j][i] + offset;
                     value -= zernikeFit.CalculateZernikeValue(new Point(InputBoundingRect.X + i, InputBoundingRect.Y + j));
                     value = Math.Max(value, 0);
                     outImage[j][i] = (float)value;
                  }
               });
            }
            else if (OutputMode == ZernikeCorrectionOutputMode.Additive)
            {
               // Additive: coefficient 0 of the cloned vector is zeroed first, and Offset is a
               // gain applied after the floor at 0; pixel 800, surface 300 and Offset 2 give 1000.
               float faktor = (float)Offset;
               zernikeFit.ZernikeCoefficients[0] = 0;


               Parallel.For(0, height, j =>
               {
                  for (int i = 0; i < width; i++)
                  {
                     double value = inpImage[j][i];
                     value -= zernikeFit.CalculateZernikeValue(new Point(InputBoundingRect.X + i, InputBoundingRect.Y + j));
                     value = Math.Max(value, 0);
                     outImage[j][i] = (float)(faktor * value);
                  }
               });
            }
            else if (OutputMode == ZernikeCorrectionOutputMode.Multiplicative)
            {
               // Multiplicative: the input is divided by the surface, which is floored at 1 so
               // there is no division by zero or by a negative value, and then scaled by Offset
               // plus coefficient 0; pixel 1500, surface 1200, Offset 0 and coefficient 1000 give
               // 1250.
               float faktor = (float)Offset + (float)zernikeFit.ZernikeCoefficients[0];
               float background = 0;  // shift for edge operations (e.g. Sobel)


               Parallel.For(0, height, j =>
               {
                  for (int i = 0; i < width; i++)
                  {
                     double value = inpImage[j][i] - background;
                     double x = zernikeFit.CalculateZernikeValue(new Point(InputBoundingRect.X + i, InputBoundingRect.Y + j));
                     x = Math.Max(x, 1);
                     value /= x;
                     value += background;
                     value *= faktor;
                     value = Math.Max(value, 0);
                     outImage[j][i] = (float)value;
                  }
               });
            }
         }

         // Progress and cancellation are checked only once, after all rows are written.
         h.SetProgress_CheckCancel();
      }
   }
}

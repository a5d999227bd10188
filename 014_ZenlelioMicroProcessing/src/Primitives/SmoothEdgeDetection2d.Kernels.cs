/*
 * The computing half of SmoothEdgeDetection2d (absent; written from the function's description:
 * "a simple gradient image by binning stepsize-number of pixels in a complete 2d neighborhood").
 * For kernel length L, the gradient along x is the mean of the L x L block right of the pixel less
 * the mean of the block left of it (rows centred on the pixel), along y the same with the blocks
 * below and above; the output is the magnitude of the two. The blocks reach L pixels out, the
 * border that GetBorder2d asks for. Lengths 3, 5 and 7 take the same rule as every other length.
 */
using System;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
  public partial class SmoothEdgeDetection2d
  {
    private void ExecuteKernel3(Image2dData imageIn, Image2dData imageOut)
    {
      ExecuteGeneral(imageIn, imageOut);
    }

    private void ExecuteKernel5(Image2dData imageIn, Image2dData imageOut)
    {
      ExecuteGeneral(imageIn, imageOut);
    }

    private void ExecuteKernel7(Image2dData imageIn, Image2dData imageOut)
    {
      ExecuteGeneral(imageIn, imageOut);
    }

    // Binned gradient magnitude (standard definition: difference of the block means on either side).
    private void ExecuteGeneral(Image2dData imageIn, Image2dData imageOut)
    {
      int length = Math.Max(1, KernelLength);
      CheckBorders(imageIn, new Image2dBorder(length, BorderMode.Reflect));
      int low = -(length / 2), high = low + length - 1;
      double count = (double)length * length;
      for (int y = 0; y < imageOut.height; y++)
      {
        for (int x = 0; x < imageOut.width; x++)
        {
          double left = 0, right = 0, top = 0, bottom = 0;
          for (int j = low; j <= high; j++)
          {
            for (int i = 1; i <= length; i++)
            {
              right += Image2dDataPixels.Get(imageIn, x + i, y + j, 0);
              left += Image2dDataPixels.Get(imageIn, x - i, y + j, 0);
              bottom += Image2dDataPixels.Get(imageIn, x + j, y + i, 0);
              top += Image2dDataPixels.Get(imageIn, x + j, y - i, 0);
            }
          }
          double gx = (right - left) / count, gy = (bottom - top) / count;
          Image2dDataPixels.Set(imageOut, x, y, 0, Math.Sqrt(gx * gx + gy * gy));
        }
      }
    }
  }
}

/*
 * The missing part of the region-growing value readers: ReadPixel loads the value (gray) or the
 * B, G and R values (colour) of the input pixel at the given point into readVal, which every
 * criterion test of ValuesGray and ValuesColor then compares. The input's dataLines hold one
 * pointer per image line.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives {

  public partial class RegionGrowing2d {

    partial class ValuesGray {

      public override unsafe void ReadPixel(Point point) {
        byte* line = ((byte**)imageData.inputImage.dataLines)[point.Y];
        switch (pixelType) {
          case PixelType.Gray8:
            readVal = line[point.X];
            break;
          case PixelType.Gray16:
            readVal = ((ushort*)line)[point.X];
            break;
          default:
            readVal = ((float*)line)[point.X];
            break;
        }
      }

    }

    sealed partial class ValuesColor {

      public override unsafe void ReadPixel(Point point) {
        byte* line = ((byte**)imageData.inputImage.dataLines)[point.Y];
        switch (pixelType) {
          case PixelType.Bgr48: {
              ushort* pixel = (ushort*)line + 3 * point.X;
              for (int k = 0; k < 3; k++) { readVal[k] = pixel[k]; }
              break;
            }
          case PixelType.Bgra32: {
              byte* pixel = line + 4 * point.X;
              for (int k = 0; k < 3; k++) { readVal[k] = pixel[k]; }
              break;
            }
          default: {
              byte* pixel = line + 3 * point.X;
              for (int k = 0; k < 3; k++) { readVal[k] = pixel[k]; }
              break;
            }
        }
      }

    }

  }

}

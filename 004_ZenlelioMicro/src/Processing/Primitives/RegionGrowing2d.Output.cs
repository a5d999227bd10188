/*
 * The output of region growing: Markers writes the accepted pixels of the grown region, as the
 * largest value of the output type (1 for float) when a binary output is asked for, else with
 * their input values (every channel); all other pixels become 0.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives {

  public partial class RegionGrowing2d {

    partial class Markers {

      public void MakeOutputImage(ImageData imageData, bool binaryOutput) {
        Image2dData input = imageData.inputImage;
        Image2dData output = imageData.outputImage;
        int channels = Image2dDataPixels.GetChannels(output.PixelType);
        double on = output.PixelType.GetIsInteger() ? PixelHelper.GetMaxValue(output.PixelType) : 1.0;
        for (int y = 0; y < ySize && y < output.Height; y++) {
          for (int x = 0; x < xSize && x < output.Width; x++) {
            bool accepted = markerArray[x, y] == 2;
            for (int c = 0; c < channels; c++) {
              double value = 0;
              if (accepted) {
                value = binaryOutput ? on : Image2dDataPixels.Get(input, x, y, c < Image2dDataPixels.GetChannels(input.PixelType) ? c : 0);
              }
              Image2dDataPixels.Set(output, x, y, c, value);
            }
          }
        }
      }

    }

  }

}

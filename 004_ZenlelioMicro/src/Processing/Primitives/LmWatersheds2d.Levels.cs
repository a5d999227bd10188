/*
 * The image halves of LmWatersheds2d. GetGreyValues*: one point list per grey level of the
 * inverted image (level max - v, so bright pixels flood first and become the basins' cores);
 * pixels of value 0 stay out (background, label 0). Points are in the padded coordinates of the
 * label array (x + 1, y + 1). WriteOutputImage*: a pixel is a shed where its label differs from the
 * label of its right or lower neighbour (both labelled), which gives one-pixel lines between
 * regions; Sheds writes the sheds as the largest value and everything else 0, Basins the labelled
 * pixels that are no shed as the largest value and sheds and background 0.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  using System.Collections.Generic;
  using CyriTix;
  using CyriTix.Primitives;

  public partial class LmWatersheds2d
  {
    private static List<uint>[] GetGreyValuesFromImageByte(Image2dData inputData)
    {
      return GetGreyValues(inputData, 255);
    }

    private static List<uint>[] GetGreyValuesFromImageWord(Image2dData inputData)
    {
      return GetGreyValues(inputData, 65535);
    }

    private static List<uint>[] GetGreyValues(Image2dData inputData, int max)
    {
      var levels = new List<uint>[max + 1];
      for (int i = 0; i <= max; i++)
      {
        levels[i] = new List<uint>();
      }

      for (int y = 0; y < inputData.Height; y++)
      {
        for (int x = 0; x < inputData.Width; x++)
        {
          int v = (int)Image2dDataPixels.Get(inputData, x, y, 0);
          if (v > 0)
          {
            levels[max - v].Add(EncodePoint(x + 1, y + 1));
          }
        }
      }

      return levels;
    }

    private static void WriteOutputImageBasinByte(int[][] labels, Image2dData outputData)
    {
      WriteOutput(labels, outputData, true, 255);
    }

    private static void WriteOutputImageShedsByte(int[][] labels, Image2dData outputData)
    {
      WriteOutput(labels, outputData, false, 255);
    }

    private static void WriteOutputImageBasinWord(int[][] labels, Image2dData outputData)
    {
      WriteOutput(labels, outputData, true, 65535);
    }

    private static void WriteOutputImageShedsWord(int[][] labels, Image2dData outputData)
    {
      WriteOutput(labels, outputData, false, 65535);
    }

    private static void WriteOutput(int[][] labels, Image2dData outputData, bool basins, int max)
    {
      for (int y = 0; y < outputData.Height; y++)
      {
        for (int x = 0; x < outputData.Width; x++)
        {
          int label = labels[y + 1][x + 1];
          int right = x + 1 < outputData.Width ? labels[y + 1][x + 2] : label;
          int below = y + 1 < outputData.Height ? labels[y + 2][x + 1] : label;
          bool shed = label > 1 && ((right > 1 && right != label) || (below > 1 && below != label));
          bool on = basins ? label > 1 && !shed : shed;
          Image2dDataPixels.Set(outputData, x, y, 0, on ? max : 0);
        }
      }
    }
  }
}

/*
 * Holds per-channel RGB white-balance factors, converts them to and from a comma-separated
 * invariant-culture string, and rescales them for a colour temperature. Parse falls back to
 * Default (1, 1, 1) unless the text splits into exactly three parts. AdjustForTemperature
 * interpolates between rows of a fixed table and returns a new value, leaving this one unchanged.
 */
using System;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM
{
  public struct CameraWhiteBalanceValues
  {
    static double minTemp = 2000;
    static double maxTemp = 8000;
    /// <summary>
    /// Twenty-five rows are spaced evenly across minTemp..maxTemp, so adjacent rows are 250 apart
    /// (6000 / 24); row 12 is 255 in every channel, so a temperature of 5000 leaves the factors
    /// unchanged.
    /// </summary>
    static readonly double[][] colorRgbValues =
    {
      new double[]{419.87, 202.46, 72.27},
      new double[]{396.73, 214.34, 100.46},
      new double[]{376.68, 223.14, 124.19},
      new double[]{359.03, 229.83, 144.99},
      new double[]{343.32, 235.03, 163.53},
      new double[]{329.21, 239.14, 180.19},
      new double[]{316.38, 242.44, 195.22},
      new double[]{304.68, 245.11, 208.91},
      new double[]{292.49, 248.87, 214.08},
      new double[]{282.10, 250.86, 225.48},
      new double[]{272.43, 252.50, 236.06},
      new double[]{263.45, 253.86, 245.87},
      new double[]{255.00, 255.00, 255.00},
      new double[]{247.06, 255.95, 263.52},
      new double[]{239.57, 256.76, 271.43},
      new double[]{232.51, 257.43, 278.77},
      new double[]{225.86, 258.01, 285.58},
      new double[]{219.56, 258.50, 291.91},
      new double[]{213.54, 258.92, 297.84},
      new double[]{207.84, 259.27, 303.35},
      new double[]{202.39, 259.59, 308.50},
      new double[]{197.15, 259.86, 313.35},
      new double[]{192.10, 260.09, 317.92},
      new double[]{187.36, 260.29, 322.14},
      new double[]{182.73, 260.47, 326.15}
    };

    public double Red;
    public double Green;
    public double Blue;

    public CameraWhiteBalanceValues(double red, double green, double blue)
    {
      Red = red;
      Green = green;
      Blue = blue;
    }

    public static CameraWhiteBalanceValues Default()
    {
      return new CameraWhiteBalanceValues(1, 1, 1);
    }

    public static CameraWhiteBalanceValues Parse(string rgbString)
    {
      string[] components = rgbString.Split(new[] { ',' });
      // Input such as "1,2" or "1,2,3,4" yields the default rather than a partial value.
      if (components.Length == 3)
      {
        double red = PropertyConverter.GetDoubleFromInvariantString(components[0], 1);
        double green = PropertyConverter.GetDoubleFromInvariantString(components[1], 1);
        double blue = PropertyConverter.GetDoubleFromInvariantString(components[2], 1);
        return new CameraWhiteBalanceValues(red, green, blue);
      }
      return Default();
    }

    public override string ToString()
    {
      var rgbString = PropertyConverter.GetInvariantStringFromDouble(Red) + "," + PropertyConverter.GetInvariantStringFromDouble(Green) + "," +
        PropertyConverter.GetInvariantStringFromDouble(Blue);
      return rgbString;
    }

    /// <summary>
    /// Adjusts these RGB values for the specified color temperature
    /// </summary>
    public CameraWhiteBalanceValues AdjustForTemperature(double temp)
    {
      // Clamped to 2000..8000, so temperatures outside that range reuse the table's end rows.
      temp = Math.Max(Math.Min(temp, maxTemp), minTemp);

      // Get from predefined lookup table....
      double index = (temp - minTemp) * (colorRgbValues.Length - 1) / (maxTemp - minTemp);
      int i0 = (int)(Math.Floor(index));
      index -= i0;
      // At 8000 the index is 24, the last row, so i1 stays 24 rather than reading past the table;
      // the fraction is then 0.
      int i1 = i0 < colorRgbValues.Length - 1 ? i0 + 1 : i0;

      // Interpolate lookup values for temperature
      var rgbScale = new double[] {
        colorRgbValues[i0][0] + index * (colorRgbValues[i1][0] - colorRgbValues[i0][0]),
        colorRgbValues[i0][1] + index * (colorRgbValues[i1][1] -colorRgbValues[i0][1]),
        colorRgbValues[i0][2] + index * (colorRgbValues[i1][2] - colorRgbValues[i0][2])      };

      // Make white balance values relative to 255 (max intensity)
      double maxIntensity = 255;
      // Each factor is multiplied by 255 over the interpolated table value; for example 2125 gives
      // index 0.5 and a red entry of 408.30, so a Red of 1 becomes about 0.625.
      return new CameraWhiteBalanceValues(maxIntensity * Red / rgbScale[0], maxIntensity * Green / rgbScale[1], maxIntensity * Blue / rgbScale[2]);
    }
  }
}

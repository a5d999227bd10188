/*
 * Computing halves of the intensity measurement (standard definitions): sums over the inner
 * pixels of a region (all four neighbours in the region) and over its outer pixels (the others),
 * a least-squares plane fitted to the values, profiles along sampled outline points, the value
 * at the region's pixel, the masked pixel count, the topographic volume between two heights, the
 * IsoData threshold, the colour histograms and the grey-level co-occurrence counts of the
 * texture features. Region positions are shifted by the chord offset into the image, as in
 * VisitRegion.
 */
namespace Zenlelio.Micro.Analyzing.Measurement;

using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Regions;

public partial class Measure2dIntensity
{
  /// <summary>
  /// The region's pixels as a set of packed (x, y) keys.
  /// </summary>
  static HashSet<long> RegionPixels(Region2d region)
  {
    var set = new HashSet<long>();
    Chord[] chords = region == null ? null : region.GetChords();
    if (chords == null)
      return set;
    foreach (Chord c in chords)
      for (int x = c.X; x < c.X + c.Length; x++)
        set.Add(Key(x, c.Y));
    return set;
  }

  static long Key(int x, int y) { return ((long)y << 32) | (uint)x; }

  /// <summary>
  /// Count and sum of the values of the inner (inner true) or outer region pixels.
  /// </summary>
  void IntensitySumPart(double[] sums, Image2d image, bool inner)
  {
    sums[0] = sums[1] = 0;
    HashSet<long> pixels = RegionPixels(Region);
    int ofsX = ChordOffsetX;
    int ofsY = ChordOffsetY;
    VisitRegion(image, Region, ofsX, ofsY, null, (px, py, v) =>
    {
      int x = px - ofsX;
      int y = py - ofsY;
      bool isInner = pixels.Contains(Key(x - 1, y)) && pixels.Contains(Key(x + 1, y))
        && pixels.Contains(Key(x, y - 1)) && pixels.Contains(Key(x, y + 1));
      if (isInner != inner)
        return;
      sums[0] += 1;
      sums[1] += v;
    });
  }

  void IntensitySumInner1Byte(double[] sums, Image2d image) { IntensitySumPart(sums, image, true); }
  void IntensitySumInner1Word(double[] sums, Image2d image) { IntensitySumPart(sums, image, true); }
  void IntensitySumInner1Float(double[] sums, Image2d image) { IntensitySumPart(sums, image, true); }
  void IntensitySumOuter1Byte(double[] sums, Image2d image) { IntensitySumPart(sums, image, false); }
  void IntensitySumOuter1Word(double[] sums, Image2d image) { IntensitySumPart(sums, image, false); }
  void IntensitySumOuter1Float(double[] sums, Image2d image) { IntensitySumPart(sums, image, false); }

  /// <summary>
  /// Least-squares plane value = a x + b y + c over the region pixels (region coordinates); all
  /// zero when the pixels do not determine a plane.
  /// </summary>
  void FitPlane(out double a, out double b, out double c)
  {
    double n = 0, sx = 0, sy = 0, sxx = 0, sxy = 0, syy = 0, sv = 0, sxv = 0, syv = 0;
    int ofsX = ChordOffsetX;
    int ofsY = ChordOffsetY;
    VisitRegion(Image, Region, ofsX, ofsY, null, (px, py, v) =>
    {
      double x = px - ofsX;
      double y = py - ofsY;
      n += 1; sx += x; sy += y; sxx += x * x; sxy += x * y; syy += y * y;
      sv += v; sxv += x * v; syv += y * v;
    });
    // Normal equations [sxx sxy sx; sxy syy sy; sx sy n] (a b c) = (sxv syv sv), by Cramer's rule.
    double det = sxx * (syy * n - sy * sy) - sxy * (sxy * n - sy * sx) + sx * (sxy * sy - syy * sx);
    if (Math.Abs(det) < 1e-12)
    {
      a = b = c = 0;
      return;
    }
    a = (sxv * (syy * n - sy * sy) - sxy * (syv * n - sy * sv) + sx * (syv * sy - syy * sv)) / det;
    b = (sxx * (syv * n - sy * sv) - sxv * (sxy * n - sy * sx) + sx * (sxy * sv - syv * sx)) / det;
    c = (sxx * (syy * sv - syv * sy) - sxy * (sxy * sv - syv * sx) + sxv * (sxy * sy - syy * sx)) / det;
  }

  void FitByte(out double a, out double b, out double c) { FitPlane(out a, out b, out c); }
  void FitWord(out double a, out double b, out double c) { FitPlane(out a, out b, out c); }
  void FitFloat(out double a, out double b, out double c) { FitPlane(out a, out b, out c); }

  /// <summary>
  /// Value of the pixel at image position (x, y) from the row pointers; NaN outside the image
  /// when the size is given.
  /// </summary>
  static unsafe double ReadValue(byte** lines, PixelType pixelType, int x, int y, int width, int height)
  {
    if (width >= 0 && (x < 0 || y < 0 || x >= width || y >= height))
      return double.NaN;
    switch (pixelType)
    {
      case PixelType.Gray8: return lines[y][x];
      case PixelType.Gray16: return ((ushort*)lines[y])[x];
      case PixelType.Gray32Float: return ((float*)lines[y])[x];
      default:
        throw new InvalidOperationException("Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
    }
  }

  /// <summary>
  /// One value per outline point (region coordinates, shifted by the chord offset): the pixel
  /// there, or with orientations the mean across the outline over the table's sample width;
  /// points outside the image give 0.
  /// </summary>
  unsafe void Profile(double[] profile, Point[] coords, int coordCount, byte** lines, int width, int height,
    byte[] orientations, Measure2dGeometric.OrientationLookupTable lut)
  {
    PixelType pixelType = Image.PixelType;
    int half = lut == null ? 0 : lut.SampleWidth / 2;
    for (int n = 0; n < coordCount; n++)
    {
      int x = Common.D2Ifloor(coords[n].X) + ChordOffsetX;
      int y = Common.D2Ifloor(coords[n].Y) + ChordOffsetY;
      double sum = 0;
      int count = 0;
      for (int j = -half; j <= half; j++)
      {
        int xi = x, yi = y;
        if (orientations != null && lut != null)
        {
          xi += Common.D2Ifloor(j * lut.GetSin(orientations[n]));
          yi += Common.D2Ifloor(j * lut.GetCos(orientations[n]));
        }
        double v = ReadValue(lines, pixelType, xi, yi, width, height);
        if (!double.IsNaN(v))
        {
          sum += v;
          count++;
        }
      }
      profile[n] = count == 0 ? 0 : sum / count;
    }
  }

  unsafe void ProfileByte(double[] profile, Point[] coords, int coordCount, byte** lines)
  { Profile(profile, coords, coordCount, lines, Image.Width, Image.Height, null, null); }
  unsafe void ProfileWord(double[] profile, Point[] coords, int coordCount, ushort** lines)
  { Profile(profile, coords, coordCount, (byte**)lines, Image.Width, Image.Height, null, null); }
  unsafe void ProfileFloat(double[] profile, Point[] coords, int coordCount, float** lines)
  { Profile(profile, coords, coordCount, (byte**)lines, Image.Width, Image.Height, null, null); }
  unsafe void ProfileByteClip(double[] profile, Point[] coords, int coordCount, byte** lines, int width, int height)
  { Profile(profile, coords, coordCount, lines, width, height, null, null); }
  unsafe void ProfileWordClip(double[] profile, Point[] coords, int coordCount, ushort** lines, int width, int height)
  { Profile(profile, coords, coordCount, (byte**)lines, width, height, null, null); }
  unsafe void ProfileFloatClip(double[] profile, Point[] coords, int coordCount, float** lines, int width, int height)
  { Profile(profile, coords, coordCount, (byte**)lines, width, height, null, null); }
  unsafe void ProfileByteOrient(double[] profile, Point[] coords, int coordCount, byte** lines, int width, int height,
    byte[] orientations, Measure2dGeometric.OrientationLookupTable lut)
  { Profile(profile, coords, coordCount, lines, width, height, orientations, lut); }
  unsafe void ProfileWordOrient(double[] profile, Point[] coords, int coordCount, ushort** lines, int width, int height,
    byte[] orientations, Measure2dGeometric.OrientationLookupTable lut)
  { Profile(profile, coords, coordCount, (byte**)lines, width, height, orientations, lut); }
  unsafe void ProfileFloatOrient(double[] profile, Point[] coords, int coordCount, float** lines, int width, int height,
    byte[] orientations, Measure2dGeometric.OrientationLookupTable lut)
  { Profile(profile, coords, coordCount, (byte**)lines, width, height, orientations, lut); }

  /// <summary>
  /// The value at the region's first pixel (a point measurement's region is that one pixel);
  /// 0 when the region has none inside the image.
  /// </summary>
  double GetPixelValue(Image2d image)
  {
    double value = 0;
    bool found = false;
    VisitRegion(image, Region, ChordOffsetX, ChordOffsetY, null, (x, y, v) =>
    {
      if (!found)
      {
        value = v;
        found = true;
      }
    });
    return value;
  }

  double GetPixelValueByte(Image2d image) { return GetPixelValue(image); }
  double GetPixelValueWord(Image2d image) { return GetPixelValue(image); }
  double GetPixelValueFloat(Image2d image) { return GetPixelValue(image); }

  /// <summary>
  /// Count of the region's pixels (shifted by ofsX, ofsY) inside the image where the mask is not
  /// zero.
  /// </summary>
  static long IntensitySum0Mask(Region2d region, int width, int height, int ofsX, int ofsY, Image2d maskImage)
  {
    long count = 0;
    VisitRegion(maskImage, region, ofsX, ofsY, maskImage, (x, y, v) =>
    {
      if (x < width && y < height)
        count++;
    });
    return count;
  }

  /// <summary>
  /// Volume of the values between the heights startZ and endZ: each pixel adds its value above
  /// startZ, capped at endZ - startZ.
  /// </summary>
  void IntensityVolume(out double volume, Image2d image, double startZ, double endZ)
  {
    double sum = 0;
    double range = endZ - startZ;
    VisitRegion(image, Region, ChordOffsetX, ChordOffsetY, null, (x, y, v) =>
    {
      double h = v - startZ;
      if (h > 0)
        sum += h < range ? h : range;
    });
    volume = sum;
  }

  void IntensityVolume1Byte(out double volume, Image2d image, double startZ, double endZ) { IntensityVolume(out volume, image, startZ, endZ); }
  void IntensityVolume1Word(out double volume, Image2d image, double startZ, double endZ) { IntensityVolume(out volume, image, startZ, endZ); }
  void IntensityVolume1Float(out double volume, Image2d image, double startZ, double endZ) { IntensityVolume(out volume, image, startZ, endZ); }

  /// <summary>
  /// IsoData threshold (Ridler-Calvard): starting from the mean, the threshold moves to the middle
  /// of the means of the bins below and above it until it stays. The upper threshold is the
  /// maximum; with invert the two change places.
  /// </summary>
  static void CalculateIsoData(UInt32[] histogram, int length, double mean, double minimum, double maximum, bool invert,
    out double thresholdLow, out double thresholdHigh)
  {
    double t = Math.Max(minimum, Math.Min(mean, length - 1));
    for (int iteration = 0; iteration < 256; iteration++)
    {
      double n1 = 0, s1 = 0, n2 = 0, s2 = 0;
      for (int i = 0; i < length; i++)
      {
        if (i <= t) { n1 += histogram[i]; s1 += histogram[i] * (double)i; }
        else { n2 += histogram[i]; s2 += histogram[i] * (double)i; }
      }
      double m1 = n1 == 0 ? t : s1 / n1;
      double m2 = n2 == 0 ? t : s2 / n2;
      double next = (m1 + m2) / 2;
      if (Math.Abs(next - t) < 0.5)
      {
        t = next;
        break;
      }
      t = next;
    }
    thresholdLow = Math.Floor(t);
    thresholdHigh = maximum;
    thresholdLow = Calc.Clip(thresholdLow, thresholdHigh);
    if (invert)
    {
      double low = thresholdLow;
      thresholdLow = minimum;
      thresholdHigh = low;
    }
  }

  /// <summary>
  /// Histograms of the blue, green and red components (index 0, 1, 2) of the region's pixels
  /// (shifted by ofsX, ofsY and clipped to the image).
  /// </summary>
  static unsafe void HistogramRGB(UInt32[][] histograms, Image2d image, Region2d region, int ofsX, int ofsY,
    int imageWidth, int imageHeight, bool word)
  {
    Chord[] chords = region == null ? null : region.GetChords();
    if (chords == null)
      return;
    image.BeginAccess();
    try
    {
      byte** lines = (byte**)image.Data.dataLines;
      foreach (Chord c in chords)
      {
        int y = c.Y + ofsY;
        if (y < 0 || y >= imageHeight)
          continue;
        int xs = Math.Max(0, c.X + ofsX);
        int xe = Math.Min(imageWidth, c.X + ofsX + c.Length);
        for (int x = xs; x < xe; x++)
        {
          for (int k = 0; k < 3; k++)
          {
            int v = word ? ((ushort*)lines[y])[3 * x + k] : lines[y][3 * x + k];
            UInt32[] h = histograms[k];
            h[v < h.Length ? v : h.Length - 1]++;
          }
        }
      }
    }
    finally
    {
      image.EndAccess();
    }
  }

  static void HistogramByteRGB(UInt32[][] histograms, Image2d image, Region2d region, int ofsX, int ofsY, int imageWidth, int imageHeight)
  { HistogramRGB(histograms, image, region, ofsX, ofsY, imageWidth, imageHeight, false); }
  static void HistogramWordRGB(UInt32[][] histograms, Image2d image, Region2d region, int ofsX, int ofsY, int imageWidth, int imageHeight)
  { HistogramRGB(histograms, image, region, ofsX, ofsY, imageWidth, imageHeight, true); }

  sealed partial class TextureCalculator
  {
    /// <summary>
    /// Counts, for each of the four directions (0, 45, 90 and 135 degrees), the pairs of grey
    /// levels of region pixels and the region pixel at the displacement in that direction, and
    /// turns the counts into the direction's normalised co-occurrence matrix. Grey values are
    /// reduced to the level count by dropping low bits (float values are clamped to the levels).
    /// </summary>
    internal void Coocurrence(Region2d region)
    {
      InitTexture();
      Image2d image = IntensityImage;
      if (ReferenceEquals(image, null))
        return;
      var levels = new Dictionary<long, int>();
      int shift = image.PixelType == PixelType.Gray16 ? 16 - textureBitCount
        : image.PixelType == PixelType.Gray8 ? 8 - textureBitCount : 0;
      int top = TextureLevelCount - 1;
      VisitRegion(image, region, chordOffsetX, chordOffsetY, null, (x, y, v) =>
      {
        int level = shift > 0 ? ((int)v) >> shift : (int)v;
        levels[Key(x, y)] = level < 0 ? 0 : level > top ? top : level;
      });
      int d = textureDisplacement;
      int d45 = textureDisplacement45;
      int[,] steps = { { d, 0 }, { d45, -d45 }, { 0, d }, { -d45, -d45 } };
      for (int dir = 0; dir < 4; dir++)
      {
        Array.Clear(coocCount, 0, coocCount.Length);
        foreach (KeyValuePair<long, int> p in levels)
        {
          int x = (int)(p.Key & 0xffffffff);
          int y = (int)(p.Key >> 32);
          if (levels.TryGetValue(Key(x + steps[dir, 0], y + steps[dir, 1]), out int other))
            coocCount[p.Value, other]++;
        }
        CalcDepMat(dir);
      }
    }
  }
}

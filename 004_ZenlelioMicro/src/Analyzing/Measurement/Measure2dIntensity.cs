/*
 * Computes and caches intensity features for one region of a scalar grey image. These cover power
 * sums and the statistics built from them, histograms, minimum and maximum with their positions,
 * raw, scaled, central and Hu moments, outline profiles, Haralick texture values, threshold levels
 * and areal material-ratio parameters. Each feature getter tests a flag in saveBits, computes
 * through a routine for the pixel type (Byte, Word or Float) when the flag is clear, stores the
 * result in a field and sets the flag. ResetFeatures, run on every Image assignment, clears the
 * whole mask. Many features are built on others (thresholds read Histogram and IntensityMaximum;
 * moments chain raw, scaled, central and Hu stages), so composite flag values mark lower stages
 * valid together. Texture data lives in the nested TextureCalculator with its own flag mask, and
 * the material-ratio curve lives in the nested ArealMaterialRatioFunction.
 */
namespace Zenlelio.Micro.Analyzing.Measurement;
 
 #region Using
 using System;
 using System.Windows;
 using Zenlelio.Micro.Graphics;
 using FeatureGroup = Zenlelio.Micro.Analyzing.FeatureGroup;
 using CyriTix;
 using CyriTix.Primitives;
 using Zenlelio.Micro.Analyzing.Regions;
 using Zenlelio.Micro.Analyzing.Mathematics;
 using Zenlelio.Micro.Reflection;
 using Zenlelio.Micro.Utilities;
 #endregion Using
 
 /// <summary>
 ///   Represents a measurement module for intensity features
 ///   in a <see cref="Region2d"/>.</summary>
 [MeasurementModule(true)]
 public partial class Measure2dIntensity : Measure2dBase
 {
   #region Constants
   /// <summary>
   /// Area limit used by IntensitySum0Byte: a region whose area is below 1023 has its pixel count
   /// taken by walking its chords, and a larger region has it taken by adding up the histogram
   /// bins.
   /// </summary>
   const int IntensitySumByteImplFast = 1023;
   const int IntensitySumWordImplFast = 65535;
   /// <summary>
   /// Largest histogram depth in bits. It caps HistogramUnifiedBitCount, and the Gray16 histogram
   /// shift is derived from it as 16 minus the histogram bit count minus the valid-bit shift.
   /// </summary>
   const int HistogramBitCountMax = 16;
   #endregion Constants
 
   #region Fields
   /// <summary>
   /// Cached histogram entropy in bits. It stays valid while the IntensityEntropy flag is set.
   /// </summary>
   double densEntropy;
   /// <summary>
   /// Cached histogram energy (sum of squared bin counts over the squared pixel count). It stays
   /// valid while the IntensityEnergy flag is set.
   /// </summary>
   double densEnergy;
   /// <summary>
   /// Created on first use through the Texturer property. It holds the co-occurrence data and the
   /// per-direction Haralick values that the HaralickNN getters average.
   /// </summary>
   TextureCalculator texturer;
   /// <summary>
   /// Validity mask for the fourteen Haralick results. ResetFeatures does not touch it; it is
   /// cleared only when UpdateCoocurrence rebuilds the co-occurrence data.
   /// </summary>
   TextureSaveBits textureSaveBits;
   /// <summary>
   /// Lower and upper threshold pairs, one pair per method. Each pair is written by a single
   /// Update… call and guarded by a single SaveBits flag, so both values of a pair always come from
   /// the same computation.
   /// </summary>
   double thresholdLowerMaximumPeak;
   double thresholdUpperMaximumPeak;
   double thresholdLowerOtsu;
   double thresholdUpperOtsu;
   double thresholdLowerIsoData;
   double thresholdUpperIsoData;
   double thresholdLowerThreeSigma;
   double thresholdUpperThreeSigma;
   double thresholdLowerTriangle;
   double thresholdUpperTriangle;
   /// <summary>
   /// Full-depth histogram with HistogramCount bins. The array is reallocated only when its length
   /// no longer matches; otherwise it is cleared and refilled in place.
   /// </summary>
   UInt32[] histogram;
   /// <summary>
   /// Histogram with HistogramUnifiedCount bins, that is 2 to the power HistogramUnifiedBitCount.
   /// It is filled by CalculateHistogram(true) with a smaller shift argument than the full
   /// histogram.
   /// </summary>
   UInt32[] histogramUnified;
   /// <summary>
   /// Histogram of the region limited by a mask image, filled by GetHistogramMask. Like the other
   /// mask results, it is cached under one flag whatever mask is passed.
   /// </summary>
   UInt32[] histogramMask;
   int histogramMaskValidBits;
   /// <summary>
   /// Mask of cached results. A result counts as valid only when every bit of its SaveBits value is
   /// set, which lets composite values cover lower stages.
   /// </summary>
   SaveBits saveBits;
   /// <summary>
   /// Shape measurement over the same region. It is created on first use of Geometric, kept in step
   /// by the Region setter, and supplies the outline samples for intensity profiles.
   /// </summary>
   Measure2dGeometric geometric;
   /// <summary>
   /// Offsets added to every chord of Region before pixels are read, so one region can be measured
   /// at a shifted place in the image.
   /// </summary>
   int chordOffsetX;
   int chordOffsetY;
   Image2d image;
   string name;
   /// <summary>
   /// Inner-part accumulators read by Calc.Mean. Index 0 and 1 are the entries zeroed on the error
   /// path, and densSumOuter uses the same layout for the outer part.
   /// </summary>
   double[] densSumInner = new double[3];
   double[] densSumOuter = new double[3];
   /// <summary>
   /// Index 0 holds the minimum and index 1 the maximum. One scan fills both, so IntensityMaximum,
   /// IntensityRange and the position searches reuse it.
   /// </summary>
   float[] minMax = new float[2];
   float[] minMaxMask = new float[2];
   /// <summary>
   /// Cached positions of the minimum and maximum. They are found by the position routines from the
   /// values held in minMax.
   /// </summary>
   Point minPos = default(Point);
   Point maxPos = default(Point);
   /// <summary>
   /// Ten moment slots: 0 to 2 for first order, 3 to 5 for second order, 6 to 9 for third order,
   /// matching the index ranges in IntensityMoment1 and the clear lengths 3, 6 and 10. moments1
   /// holds the sums as accumulated, and moments holds the ScaleMoments results.
   /// </summary>
   double[] moments1 = new double[10];
   double[] moments = new double[10];
   /// <summary>
   /// Central moments derived from moments1 and moments respectively. They feed the ellipse and Hu
   /// features.
   /// </summary>
   double[] momentsC1 = new double[10];
   double[] momentsC = new double[10];
   /// <summary>
   /// Seven Hu invariants each, computed by Measure2dGeometric.MomentsHu from momentsC1 and
   /// momentsC.
   /// </summary>
   double[] momentsHu1 = new double[7];
   double[] momentsHu = new double[7];
   /// <summary>
   /// Power sums of intensity: index k holds the sum of value to the power k over the region, so
   /// index 0 is the pixel count. Calc derives mean, standard deviation, skewness and kurtosis from
   /// this array, and a higher sum flag also covers every lower one.
   /// </summary>
   double[] densSum = new double[5];
   /// <summary>
   /// Same layout as densSum, filled on every IntensitySum1Abs call. No flag guards it.
   /// </summary>
   double[] densSumAbs = new double[5];
   /// <summary>
   /// Power sums limited to the mask image, with the same index meaning as densSum.
   /// </summary>
   double[] densSumMask = new double[5];
   /// <summary>
   /// Per Haralick feature, the mean over the four directions. haralickRange holds the standard
   /// deviation across those four values.
   /// </summary>
   double[] haralickMean = new double[14];
   double[] haralickRange = new double[14];
   /// <summary>
   /// Material-ratio curve and the parameters fitted to it. It is refreshed whenever the
   /// HistogramCumulative flag is clear.
   /// </summary>
   ArealMaterialRatioFunction arealMaterialRatioFunction = new ArealMaterialRatioFunction();
   /// <summary>
   /// Default depth of 8 bits, which agrees with the HistogramUnifiedCount of 256 set by both
   /// constructors.
   /// </summary>
   int histogramUnifiedBitCount = 8;
   #endregion Fields
 
   #region Construction
 
   /// <summary>
   /// Leaves Image and Region unset. Both must be assigned before any value that is not yet cached
   /// is requested, or IsValueUnvalid and the pixel-type dispatch will throw.
   /// </summary>
   public Measure2dIntensity()
   {
     // 256 equals 1 << 8, in line with the default unified bit count.
     HistogramUnifiedCount = 256;
   }
 
   /// <summary>
   /// Measures the whole image: the region becomes a rectangle from the origin with the image's
   /// width and height.
   /// </summary>
   public Measure2dIntensity(Image2d image)
   {
     // Assigned first so the pixel-type check runs and the caches are cleared before the region
     // exists.
     Image = image;
     if (!ReferenceEquals(image, null))
       Name = image.Name;
     HistogramUnifiedCount = 256;
     Region2d region = new Region2d();
     // Rectangle starting at 0,0 and spanning image.Width by image.Height, so every pixel of the
     // image belongs to the region.
     region.SetRectangle(0, 0, image.Width, image.Height);
     Region = region;
   }
 
   #endregion Construction
 
   #region Properties
 
   /// <summary>
   /// Passes a new region on to the geometric helper when one exists, so outline samples for
   /// profiles describe the same shape. A helper created later takes Region in the Geometric
   /// getter.
   /// </summary>
   public override Region2d Region
   {
     get { return base.Region; }
     set
     {
       base.Region = value;
       if (geometric != null)
         geometric.Region = value;
     }
   }
 
   public Image2d Image
   {
     get { return image; }
     set
     {
       // A null image is accepted. A non-scalar image is refused before any state changes, so the
       // old image and its cache survive the exception.
       if (!ReferenceEquals(value, null) && !PixelHelper.IsScalar(value.PixelType))
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       // Stores the new image; the name is then taken from it when it is not null.
       image = value;
       if (!ReferenceEquals(image, null))
         Name = image.Name;
       // Runs on every assignment, even of the same image. It drops all cached intensity results
       // and clears the Coocurrence flag, which makes the next Haralick call rebuild texture data
       // and clear the texture flags.
       ResetFeatures();
     }
   }
 
   public string Name
   {
     get { return name; }
     internal set { name = value; }
   }
 
   public Measure2dGeometric Geometric
   {
     get
     {
       // Built lazily with the current region, so code that never asks for profiles never creates
       // a geometric measurement.
       if (geometric == null)
       {
         geometric = new Measure2dGeometric();
         geometric.Region = Region;
       }
       return geometric;
     }
     internal set { geometric = value; }
   }
 
   /// <summary>
   /// The setter only stores the value and clears no cache. Results computed at the old offset keep
   /// being returned until ResetFeatures runs or Image is assigned.
   /// </summary>
   public int ChordOffsetX
   {
     get { return chordOffsetX; }
     set { chordOffsetX = value; }
   }
 
   /// <summary>
   /// Same as ChordOffsetX: changing it does not invalidate cached values.
   /// </summary>
   public int ChordOffsetY
   {
     get { return chordOffsetY; }
     set { chordOffsetY = value; }
   }
 
   /// <summary>
   /// Sets both offsets in one call. As with the setters, cached results are not cleared here.
   /// </summary>
   public void SetChordOffset(int offsetX, int offsetY)
   {
     ChordOffsetX = offsetX;
     ChordOffsetY = offsetY;
   }
 
   public void Copy(Measure2dIntensity src)
   {
     // Base state first, then texture settings and offsets. Image comes last because assigning it
     // runs ResetFeatures, so the target ends with an empty cache for the copied settings.
     base.Copy(src);
     TextureLevelCount = src.TextureLevelCount;
     TextureDisplacement = src.TextureDisplacement;
     chordOffsetX = src.ChordOffsetX;
     chordOffsetY = src.ChordOffsetY;
     Image = src.Image;
   }
 
   public override object Clone()
   {
     // A fresh instance plus Copy. Cached results are therefore never shared, and the clone
     // recomputes everything on demand.
     Measure2dIntensity clone = new Measure2dIntensity();
     clone.Copy(this);
     return clone;
   }
 
   internal override void ResetFeatures()
   {
     // Clears the base state and every intensity flag. The arrays themselves are kept and reused
     // by the next computation.
     base.ResetFeatures();
     saveBits = 0;
   }
 
   bool IsValueUnvalid(SaveBits bit)
   {
     // True when any bit of the requested value is missing. For example, IntensitySum2 is 7, so
     // the bits for sums 0, 1 and 2 must all be present.
     bool unvalid = ((saveBits & bit) != bit);
     // Checked only when a recomputation is due. A value already cached is still returned after
     // Region has become null.
     if (unvalid && Region == null)
       throw new MemberAccessException("The Region member has to be set previously.");
     return unvalid;
   }
 
   void SetValueValid(SaveBits bit)
   {
     // ORs in every bit of a composite value, so marking IntensitySum2 valid also marks
     // IntensitySum0 and IntensitySum1 valid.
     saveBits |= bit;
   }
 
   void SetValueUnvalid(SaveBits bit)
   {
     // Clears only the given bits. HistogramUnifiedBitCount uses this to force a rebuild of the
     // unified histogram alone.
     saveBits &= ~bit;
   }
 
   #endregion Properties
 
   #region Methods
 
   public double[] GetPixelValues()
   {
     // Dispatches on pixel type and reads the region's pixels at the current chord offsets. The
     // result is not cached.
     switch (Image.PixelType)
     {
       case PixelType.Gray8: return GetPixelValuesByte(ChordOffsetX, ChordOffsetY);
       case  PixelType.Gray16: return GetPixelValuesWord(ChordOffsetX, ChordOffsetY);
       case PixelType.Gray32Float: return GetPixelValuesFloat(ChordOffsetX, ChordOffsetY);
       default:
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
   }
 
   public int GetValues(ref double[] xcoord, ref double[] ycoord, ref double[] zcoord)
   {
     // Same dispatch as GetPixelValues, filling the three coordinate arrays by reference and
     // returning the count the type routine reports.
     switch (Image.PixelType)
     {
       case PixelType.Gray8: return GetValuesByte(ref xcoord, ref ycoord, ref zcoord, ChordOffsetX, ChordOffsetY);
       case  PixelType.Gray16: return GetValuesWord(ref xcoord, ref ycoord, ref zcoord, ChordOffsetX, ChordOffsetY);
       case PixelType.Gray32Float: return GetValuesFloat(ref xcoord, ref ycoord, ref zcoord, ChordOffsetX, ChordOffsetY);
       default:
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
   }
 
   internal int Values(int[] values)
   {
     // Passes straight through to Values1, which fills at most one entry.
     return Values1(values);
   }
 
   internal void GetMinMaxWrap(ref double min, ref double max, int vbpp)
   {
     // Number of bins examined: 2 to the power vbpp, but never more than the histogram holds.
     int count = (1 << vbpp);
     count = Math.Min(HistogramCount, count);
     // Makes sure the full histogram is current before it is scanned.
     UpdateHistogram();
     int len = 0, longest = 0;
     // A gap of empty bins must span at least seven eighths of the examined range to count as
     // wrap-around. For example, 256 bins give 224.
     int minWrap = count - count / 8;
     int minValue = 0, maxValue = 0;
     uint[] hist = Histogram;
     int i;
     // The first occupied bin becomes minValue. With an empty histogram both ends stay 0.
     for (i = 0; i < count; i++)
     {
       uint h = hist[i];
       if (h != 0)
       {
         minValue = i;
         break;
       }
     }
     // The last occupied bin becomes maxValue.
     for (i = count - 1; i >= 0; i--)
     {
       uint h = hist[i];
       if (h != 0)
       {
         maxValue = i;
         break;
       }
     }
 
     // After the first step this flag holds whether the previous bin was occupied, despite its
     // name. The starting value only decides whether the first bin can close a gap of length 0.
     bool isZero = (hist[0] == 0);
     int value = 0, maxStart = 0, maxLast = 0;
     // Measures runs of empty bins between minValue and maxValue. A run is recorded only when an
     // occupied bin below maxValue closes it, so an empty stretch ending at maxValue itself is not
     // measured.
     for (i = minValue; i < maxValue; i++)
     {
       bool isBitSet = (hist[i] != 0);
 
       // Previous bin empty and this one occupied: a gap has just ended, and the longest so far is
       // kept with its first empty bin (value) and this closing bin.
       if (!isZero && isBitSet)
       {
         if (longest < len)
         {
           longest = len;
           maxStart = value;
           maxLast = i;
         }
       }
       else if (isZero && isBitSet == false)
       {
         value = i;
         len = 0;
       }
       isZero = isBitSet;
       len++;
     }
 
     // No gap long enough: the plain occupied range is returned, with min not above max.
     if (longest < minWrap)
     {
       min = minValue;
       max = maxValue;
     }
     else
     {
       // The values lie on both sides of a long gap. Trace with 8 bits and values at 3, 249 and
       // 250: the gap runs from 4 and is closed at 249 with length 245, which is at least 224, so
       // after the swap min is 249 and max is 4. A min greater than max marks the wrapped range.
       min = maxStart;
       max = maxLast;
       Common.Swap(ref min, ref max);
     }
   }
 
   int Values1(int[] values)
   {
     // Counts the entries written into the caller's array.
     int count = 0;
     UpdateHistogram();
     uint[] hist = Histogram;
     // Stops at the lowest occupied bin. It writes that bin index into values[0] and returns 1, or
     // returns 0 when no bin is occupied, so values needs room for only one entry.
     for (int i = 0; i < HistogramCount; i++)
     {
       uint h = hist[i];
       if (h != 0)
       {
         values[count++] = i;
         break;
       }
     }
     return count;
   }
 
   #endregion Methods
 
   #region Calculating 1. Moments
 
   /// <summary>
   /// Intensity ENERGY of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityEnergy()
   {
     // The flag is set before computing, as in the other feature getters, so if the computation
     // throws the flag stays set and later calls return the old field value instead of retrying.
     if (IsValueUnvalid(SaveBits.IntensityEnergy))
     {
       SetValueValid(SaveBits.IntensityEnergy);
       // Refills densEnergy from the current histogram; the getter then returns the field.
       IntensityEnergy(out densEnergy);
     }
     return densEnergy;
   }
 
   /// <summary>
   /// Intensity ENTROPY of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Bit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityEntropy()
   {
     // Same pattern as IntensityEnergy: set the flag, refill densEntropy through the
     // histogram-based overload, then return the field.
     if (IsValueUnvalid(SaveBits.IntensityEntropy))
     {
       SetValueValid(SaveBits.IntensityEntropy);
       IntensityEntropy(out densEntropy);
     }
     return densEntropy;
   }
 
   /// <summary>
   /// Intensity MEAN of inner component of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMeanInner()
   {
     double inner;
 
     // SumInner1 is 96, which also contains the SumInner0 bit (32). Computing the first-order
     // inner sum therefore validates the inner count as well.
     if (IsValueUnvalid(SaveBits.SumInner1))
     {
       SetValueValid(SaveBits.SumInner1);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySumInner1Byte(densSumInner, Image);
           break;
         case PixelType.Gray16:
           IntensitySumInner1Word(densSumInner, Image);
           break;
         case PixelType.Gray32Float:
           IntensitySumInner1Float(densSumInner, Image);
           break;
         default:
           // Leaves zeros in the accumulators. Because the flag was already set, later calls
           // return a mean built from them.
           densSumInner[0] = densSumInner[1] = 0;
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     // The mean is derived on every call from the cached accumulators; only the sums are cached.
     Calc.Mean(out inner, densSumInner);
     return inner;
   }
 
   /// <summary>
   /// Intensity MEAN of outer component of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMeanOuter()
   {
     double outer;
 
     // Same as the inner mean, using the SumOuter1 value (384), which also carries the SumOuter0
     // bit.
     if (IsValueUnvalid(SaveBits.SumOuter1))
     {
       SetValueValid(SaveBits.SumOuter1);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySumOuter1Byte(densSumOuter, Image);
           break;
         case PixelType.Gray16:
           IntensitySumOuter1Word(densSumOuter, Image);
           break;
         case PixelType.Gray32Float:
           IntensitySumOuter1Float(densSumOuter, Image);
           break;
         default:
           densSumOuter[0] = densSumOuter[1] = 0;
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     // Like the inner mean, recomputed from the cached outer accumulators on each call.
     Calc.Mean(out outer, densSumOuter);
     return outer;
   }
 
   /// <summary>
   /// Intensity MEDIAN of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMedian()
   {
     // No cache flag of its own. It rescans the cached histogram on every call.
     return IntensityMedian1();
   }
 
   /// <summary>
   /// Intensity MEDIAN1 of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   double IntensityMedian1()
   {
     // The histogram gives per-value counts; IntensitySum1 is called only to make sure densSum[0],
     // the pixel count, is current.
     UpdateHistogram();
     uint[] hist = Histogram;
     int si_Count = this.HistogramCount;
     this.IntensitySum1();
     // Half the pixel count, rounded down. The first bin whose running count exceeds it is the
     // median, for example counts 3 at value 10 and 4 at value 20 give a half of 3, and the
     // running count first exceeds 3 at value 20.
     ulong median = (ulong)(densSum[0] / 2);
     ulong cumul = 0;
     for (int h = 0; h < si_Count; h++)
     {
       uint hist_h = hist[h];
       if (hist_h != 0)
       {
         cumul += hist_h;
         // A strict comparison: with an even count the lower middle value is not taken when the
         // running count only equals the half.
         if (cumul > median)
         {
           return h;
         }
       }
     }
     // Reached only when no bin exceeds the half, for instance with an empty histogram.
     return 0;
   }
 
   /// <summary>
   /// Calculates the energy.
   /// </summary>
   /// <param name="energy">The energy.</param>
   void IntensityEnergy(out double energy)
   {
     // Energy is the sum of squared bin counts divided by the squared pixel count. Two bins of 2
     // pixels each give 8 / 16 = 0.5, and a single occupied bin gives 1.
     UpdateHistogram();
     uint[] hist = Histogram;
     int si_Count = HistogramCount;
     ulong sumH2 = 0;
     ulong sumH = 0;
     for (int h = 0; h < si_Count; h++)
     {
       uint hist_h = hist[h];
       if (hist_h != 0)
       {
         sumH += hist_h;
         // Both factors are widened to 64 bits before multiplying, so large bin counts do not
         // overflow 32-bit arithmetic.
         sumH2 += (ulong)hist_h * (ulong)hist_h;
       }
     }
     // An empty histogram gives energy 0 instead of a division by zero.
     if (sumH == 0)
     {
       energy = 0;
       return;
     }
     // The division is done in double precision after converting the pixel count.
     energy = sumH2 / ((double)sumH * (double)sumH);
   }
 
   /// <summary>
   /// Calculates the entropy.
   /// </summary>
   /// <param name="entropy">The entropy.</param>
   void IntensityEntropy(out double entropy)
   {
     UpdateHistogram();
     uint[] hist = Histogram;
     int si_Count = HistogramCount;
     ulong va_Count = 0;
 
     int start = 0;
     int end = 0;
     int h;
     // Finds the first occupied bin and starts both the pixel count and the occupied span there.
     for (h = 0; h < si_Count; h++)
     {
       if (hist[h] != 0)
       {
         va_Count = hist[h];
         start = end = h;
         break;
       }
     }
     // Steps past the bin just found. When none was found, h already equals the count, so the next
     // loop does not run and the count stays 0.
     h++;
     // Extends the span to the last occupied bin while adding up every count.
     for (; h < si_Count; h++)
     {
       if (hist[h] != 0)
       {
         va_Count += hist[h];
         end = h;
       }
     }
     // No pixels: entropy is defined as 0 here.
     if (va_Count == 0)
     {
       entropy = 0;
       return;
     }
     double ent = 0;
     double recip = 1.0 / va_Count;
     // Only the occupied span is visited, and empty bins inside it are skipped because p log p is
     // taken as 0.
     for (h = start; h <= end; h++)
     {
       if (hist[h] != 0)
       {
         double p = recip * hist[h];
         ent += p * Math.Log(p);
       }
     }
     // Converts the natural-log sum to bits. Two equally filled bins give p = 0.5 each, so the
     // result is exactly 1 bit.
     entropy = -ent / Math.Log(2.0);
   }
 
   /// <summary>Intensity MINIMUM of region (image1, chordOffset)
   ///          where image1 = image2 + delta
   ///          and chordOffset= offset of the elements of CurrentRegion.
   ///          where delta = 0 (in Image1so far) / SpacialOffset (image2)</summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                     FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                     "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                     true)]
   public double IntensityMinimum()
   {
     // One scan fills both minMax slots. IntensityMaximum, IntensityRange and the position getters
     // call this method to reuse it.
     if (IsValueUnvalid(SaveBits.IntensityMinMax))
     {
       SetValueValid(SaveBits.IntensityMinMax);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           MinMaxByte(minMax, ChordOffsetX, ChordOffsetY);
           break;
         case PixelType.Gray16:
           MinMaxWord(minMax, ChordOffsetX, ChordOffsetY);
           break;
         case PixelType.Gray32Float:
           MinMaxFloat(minMax, ChordOffsetX, ChordOffsetY);
           break;
         default:
           // Zeros are left behind and the flag is already set, so later calls return 0 for
           // minimum and maximum.
           minMax[0] = minMax[1] = 0;
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return minMax[0];
   }
 
   /// <summary>
   /// Calculates the minimum and maximum intensity values of Region.
   /// </summary>
   void MinMaxWord(Single[] minMax, int ofsX, int ofsY)
   {
     // Passes the instance's Image and Region to the routine that takes them explicitly, with the
     // given offsets.
     MinMaxWord(Image, Region, minMax, ofsX, ofsY);
   }
 
   /// <summary>Intensity MAXIMUM of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                            FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                            true)]
   public double IntensityMaximum()
   {
     // Called for its side effect of making minMax current; index 1 then holds the maximum.
     IntensityMinimum();
     return minMax[1];
   }
   /// <summary>Intensity RANGE of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityRange()
   {
     IntensityMinimum();
     // Maximum minus minimum. A negative difference is clamped to 0, so the range is never
     // negative.
     double range = minMax[1] - minMax[0];
     if (range < 0)
       range = 0;
     return range;
   }
 
   /// <summary>Intensity minimum INSIDE MASK of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   public double IntensityMinimumMask(Image2d maskImage)
   {
     // The cache flag does not record which mask was used. A later call with a different maskImage
     // returns the first result until ResetFeatures runs.
     if (IsValueUnvalid(SaveBits.IntensityMinMaxMask))
     {
       SetValueValid(SaveBits.IntensityMinMaxMask);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           // The offsets and mask are forwarded; the result lands in minMaxMask, separate from the
           // unmasked minMax.
           MinMaxMaskByte(minMaxMask, ChordOffsetX, ChordOffsetY, maskImage);
           break;
         case PixelType.Gray16:
           MinMaxMaskWord(minMaxMask, ChordOffsetX, ChordOffsetY, maskImage);
           break;
         case PixelType.Gray32Float:
           MinMaxMaskFloat(minMaxMask, ChordOffsetX, ChordOffsetY, maskImage);
           break;
         default:
           minMaxMask[0] = minMaxMask[1] = 0;
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return minMaxMask[0];
   }
 
   /// <summary>Intensity maximum INSIDE MASK of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   public double IntensityMaximumMask(Image2d maskImage)
   {
     // Reuses the masked minimum and maximum scan and returns index 1, under the same one-mask
     // cache rule.
     IntensityMinimumMask(maskImage);
     return minMaxMask[1];
   }
   /// <summary>Intensity range INSIDE MASK of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   public double IntensityRangeMask(Image2d maskImage)
   {
     IntensityMinimumMask(maskImage);
     // Same clamping as IntensityRange, applied to the masked values.
     double range = minMaxMask[1] - minMaxMask[0];
     if (range < 0)
       range = 0;
     return range;
   }
 
   /// <summary>
   /// Calculates the minimum and maximum intensity values inside Mask of Region.
   /// </summary>
   void MinMaxMaskWord(Single[] minMax, int ofsX, int ofsY, Image2d maskImage)
   {
     // Supplies Image and Region to the routine that takes them explicitly.
     MinMaxMaskWord(Image, Region, minMax, ofsX, ofsY, maskImage);
   }
   /// <summary>Intensity minimum POSITION of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Position1, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public Point IntensityMinimumPos()
   {
     // Runs first because the position routines receive minMax and search for the values it holds;
     // without it the search could use stale or zero values.
     IntensityMinimum();
     if (IsValueUnvalid(SaveBits.MinPos))
     {
       SetValueValid(SaveBits.MinPos);
       switch (Image.PixelType)
       {
         case PixelType.Gray8:
           // Writes the found position into the minPos field by reference.
           MinPosByte(minMax, ref minPos);
           break;
         case PixelType.Gray16:
           MinPosWord(minMax, ref minPos);
           break;
         case PixelType.Gray32Float:
           MinPosFloat(minMax, ref minPos);
           break;
         default:
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return minPos;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Position1, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMinimumPosX()
   {
     // The full position is computed and cached; only its X part is returned.
     IntensityMinimumPos();
     return minPos.X;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Position1, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMinimumPosY()
   {
     // Shares the cached minimum position with IntensityMinimumPosX.
     IntensityMinimumPos();
     return minPos.Y;
   }
 
   /// <summary>Intensity maximum POSITION of region (image1, chordOffset)
   ///          where chordOffset= offset of the elements of CurrentRegion.</summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Position1, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public Point IntensityMaximumPos()
   {
     // As for the minimum position, minMax must be current before the maximum is searched for.
     IntensityMinimum();
     if (IsValueUnvalid(SaveBits.MaxPos))
     {
       SetValueValid(SaveBits.MaxPos);
       switch (Image.PixelType)
       {
         case PixelType.Gray8:
           // Writes the found position into the maxPos field by reference.
           MaxPosByte(minMax, ref maxPos);
           break;
         case PixelType.Gray16:
           MaxPosWord(minMax, ref maxPos);
           break;
         case PixelType.Gray32Float:
           MaxPosFloat(minMax, ref maxPos);
           break;
         default:
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return maxPos;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Position1, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMaximumPosX()
   {
     // Returns the X part of the cached maximum position.
     IntensityMaximumPos();
     return maxPos.X;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Position1, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMaximumPosY()
   {
     // Returns the Y part of the cached maximum position.
     IntensityMaximumPos();
     return maxPos.Y;
   }
 
   public void Fit(out double a, out double b, out double c)
   {
     // All three outputs start at 0 so they are defined even when the pixel type throws.
     a = b = c = 0;
     // The fit is recomputed on every call; no flag guards it.
     PixelType pixType = Image.PixelType;
     switch (pixType)
     {
       case PixelType.Gray8:
         FitByte(out a, out b, out c);
         break;
       case PixelType.Gray16:
         FitWord(out a, out b, out c);
         break;
       case PixelType.Gray32Float:
         FitFloat(out a, out b, out c);
         break;
       default:
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
   }
   /// <summary>
   /// Intensity MOMENT of CurrentRegion within Image. 10 * 3 features
   /// </summary>
   /// <param name="index">Predefined index value : 0, ..., 9</param>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Pixel,
                          true)]
   public double IntensityMoment1(int index)
   {
     // Valid indices are 0 to 9. Only the stage that contains the index is brought up to date, and
     // higher stages stay uncomputed until asked for. An index of 10 or more updates nothing and
     // fails on the array access.
     if (index < 3)
       UpdateMoments11();
     else if (index < 6)
       UpdateMoments21();
     else if (index < 10)
       UpdateMoments31();
 
     // Reads from moments1, the sums as accumulated, whose attribute unit is Pixel.
     return moments1[index];
   }
   /// <summary>
   /// Intensity MOMENT of CurrentRegion within Image. 10 * 3 features
   /// </summary>
   /// <param name="index">Predefined index value : 0, ..., 9</param>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Pixel,
                          true)]
   public double IntensityMoment(int index)
   {
     // Same ranges as IntensityMoment1, but the values come from the ScaleMoments results, and
     // each scaled stage first brings its raw stage up to date.
     if (index < 3)
       UpdateMoments1();
     else if (index < 6)
       UpdateMoments2();
     else if (index < 10)
       UpdateMoments3();
 
     // Reads from moments, the scaled values.
     return moments[index];
   }
 
   /// <summary>
   /// Intensity MOMENT of image1 in CurrentRegion.
   /// </summary>
   public System.Windows.Point IntensityCenter1()
   {
     // Needs first-order sums only. Center turns the count and first sums in moments1 into the
     // intensity-weighted centroid.
     UpdateMoments11();
     double x, y;
     Center(out x, out y, moments1);
     return new System.Windows.Point(x, y);
   }
 
   /// <summary>
   /// Intensity MOMENT X of image1 in CurrentRegion.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross",
                          true)]
   public double IntensityCenterX1()
   {
     // The centre is recomputed from the cached sums on each call; only the sums are cached.
     UpdateMoments11();
     double x, y;
     Center(out x, out y, moments1);
     return x;
   }
   /// <summary>
   /// Intensity MOMENT Y of image1 in CurrentRegion.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross",
                          true)]
   public double IntensityCenterY1()
   {
     UpdateMoments11();
     double x, y;
     Center(out x, out y, moments1);
     return y;
   }
 
   /// <summary>
   /// Intensity MOMENT of CurrentRegion.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.GeomUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross",
                          true)]
   public double IntensityCenterX()
   {
     // Same as IntensityCenterX1, but using the scaled first-order moments, which is why the
     // attribute unit is GeomUnit.
     UpdateMoments1();
     double x, y;
     Center(out x, out y, moments);
     return x;
   }
   /// <summary>
   /// Intensity MOMENT of CurrentRegion.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.GeomUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross",
                          true)]
   public double IntensityCenterY()
   {
     UpdateMoments1();
     double x, y;
     Center(out x, out y, moments);
     return y;
   }
 
   /// <summary>
   /// Intensity MOMENT ELLIPSE MAJOR of image1 in CurrentRegion. :
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
                          true)]
   public double IntensityEllipseMajor1()
   {
     // Needs second-order central moments of the raw sums. Ellipse derives axes and angle from
     // them on every call, and only the moments are cached.
     UpdateMoments2C1();
     double major, minor, angle;
     Ellipse(out major, out minor, out angle, momentsC1);
     return major;
   }
   /// <summary>
   /// Intensity MOMENT ELLIPSE MINOR of image1 in CurrentRegion. :
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          MeasureUnitType.Pixel,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
                          true)]
   public double IntensityEllipseMinor1()
   {
     UpdateMoments2C1();
     double major, minor, angle;
     Ellipse(out major, out minor, out angle, momentsC1);
     return minor;
   }
   /// <summary>
   /// Intensity MOMENT ELLIPSE ANGLE of image1 in CurrentRegion. :
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Angle,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
                          true)]
   public double IntensityEllipseAngle1()
   {
     UpdateMoments2C1();
     double major, minor, angle;
     Ellipse(out major, out minor, out angle, momentsC1);
     return angle;
   }
 
   /// <summary>
   /// Intensity MOMENT ELLIPSE MAJOR of CurrentRegion. :
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.GeomUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
                          true)]
   public double IntensityEllipseMajor()
   {
     // Scaled variant: central moments come from moments, so the axes use geometric units.
     UpdateMoments2C();
     double major, minor, angle;
     Ellipse(out major, out minor, out angle, momentsC);
     return major;
   }
   /// <summary>
   /// Intensity MOMENT ELLIPSE MINOR of CurrentRegion. :
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.GeomUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
                          true)]
   public double IntensityEllipseMinor()
   {
     UpdateMoments2C();
     double major, minor, angle;
     Ellipse(out major, out minor, out angle, momentsC);
     return minor;
   }
   /// <summary>
   /// Intensity MOMENT ELLIPSE ANGLE of CurrentRegion. :
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Angle,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEllipse",
                          true)]
   public double IntensityEllipseAngle()
   {
     UpdateMoments2C();
     double major, minor, angle;
     Ellipse(out major, out minor, out angle, momentsC);
     return angle;
   }
 
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu1()
   {
     // Index 0 of the seven invariants computed from the scaled third-order central moments. The
     // whole chain (sums, scaling, central moments, Hu) is brought up to date first.
     UpdateMomentsHu();
     return momentsHu[0];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu2()
   {
     UpdateMomentsHu();
     return momentsHu[1];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu3()
   {
     UpdateMomentsHu();
     return momentsHu[2];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu4()
   {
     UpdateMomentsHu();
     return momentsHu[3];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu5()
   {
     UpdateMomentsHu();
     return momentsHu[4];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu6()
   {
     UpdateMomentsHu();
     return momentsHu[5];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu7()
   {
     UpdateMomentsHu();
     return momentsHu[6];
   }
 
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu11()
   {
     // Raw-sum counterpart of IntensityMomentHu1, built from momentsC1 instead of momentsC.
     UpdateMomentsHu1();
     return momentsHu1[0];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu21()
   {
     UpdateMomentsHu1();
     return momentsHu1[1];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu31()
   {
     UpdateMomentsHu1();
     return momentsHu1[2];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu41()
   {
     UpdateMomentsHu1();
     return momentsHu1[3];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu51()
   {
     UpdateMomentsHu1();
     return momentsHu1[4];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu61()
   {
     UpdateMomentsHu1();
     return momentsHu1[5];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMomentHu71()
   {
     UpdateMomentsHu1();
     return momentsHu1[6];
   }
   #region Moment Calculation
 
   void UpdateMoments11()
   {
     // Unlike the feature getters, the flag is set only after IntensitySum1 succeeds, so a failed
     // computation is retried on the next call.
     if (IsValueUnvalid(SaveBits.Moments11))
     {
       IntensitySum1(moments1);
       SetValueValid(SaveBits.Moments11);
     }
   }
 
   void UpdateMoments21()
   {
     // Moments21 (98304) contains the Moments11 bit (32768), so once second-order sums are in
     // place the first-order stage also reads as valid.
     if (IsValueUnvalid(SaveBits.Moments21))
     {
       IntensitySum2(moments1);
       SetValueValid(SaveBits.Moments21);
     }
   }
 
   void UpdateMoments31()
   {
     // Moments31 contains both lower raw bits, so third-order sums validate the whole raw chain.
     if (IsValueUnvalid(SaveBits.Moments31))
     {
       IntensitySum3(moments1);
       SetValueValid(SaveBits.Moments31);
     }
   }
 
   void UpdateMoments1()
   {
     // The raw stage must be current first, because ScaleMoments1 reads moments1.
     UpdateMoments11();
     if (IsValueUnvalid(SaveBits.Moments1))
     {
       // Writes the scaled first-order values into moments from moments1.
       ScaleMoments1(moments, moments1);
       SetValueValid(SaveBits.Moments1);
     }
   }
 
   void UpdateMoments2()
   {
     // Raw second-order sums first; Moments2 also carries the Moments1 bit, so this scaling
     // validates the scaled first stage too.
     UpdateMoments21();
     if (IsValueUnvalid(SaveBits.Moments2))
     {
       ScaleMoments2(moments, moments1);
       SetValueValid(SaveBits.Moments2);
     }
   }
 
   void UpdateMoments3()
   {
     // Raw third-order sums first; Moments3 carries the lower scaled bits as well.
     UpdateMoments31();
     if (IsValueUnvalid(SaveBits.Moments3))
     {
       ScaleMoments3(moments, moments1);
       SetValueValid(SaveBits.Moments3);
     }
   }
 
   void UpdateMoments2C1()
   {
     UpdateMoments21();
     if (IsValueUnvalid(SaveBits.Moments2C1))
     {
       // Second-order central moments from the raw sums, stored in momentsC1.
       MomentsCentral2(momentsC1, moments1);
       SetValueValid(SaveBits.Moments2C1);
     }
   }
   void UpdateMoments2C()
   {
     UpdateMoments2();
     if (IsValueUnvalid(SaveBits.Moments2C))
     {
       // Same on the scaled values, stored in momentsC.
       MomentsCentral2(momentsC, moments);
       SetValueValid(SaveBits.Moments2C);
     }
   }
 
   void UpdateMoments3C1()
   {
     // Moments3C1 includes the Moments2C1 bit. After this stage the ellipse getters treat their
     // second-order central moments as current and skip MomentsCentral2.
     UpdateMoments31();
     if (IsValueUnvalid(SaveBits.Moments3C1))
     {
       MomentsCentral3(momentsC1, moments1);
       SetValueValid(SaveBits.Moments3C1);
     }
   }
   void UpdateMoments3C()
   {
     UpdateMoments3();
     if (IsValueUnvalid(SaveBits.Moments3C))
     {
       // Scaled counterpart: Moments3C includes the Moments2C bit.
       MomentsCentral3(momentsC, moments);
       SetValueValid(SaveBits.Moments3C);
     }
   }
 
   void UpdateMomentsHu1()
   {
     // Hu invariants need third-order central moments, so that stage is brought up to date first.
     UpdateMoments3C1();
     if (IsValueUnvalid(SaveBits.MomentsHu1))
     {
       Measure2dGeometric.MomentsHu(momentsHu1, momentsC1);
       SetValueValid(SaveBits.MomentsHu1);
     }
   }
   void UpdateMomentsHu()
   {
     // Scaled counterpart of UpdateMomentsHu1.
     UpdateMoments3C();
     if (IsValueUnvalid(SaveBits.MomentsHu))
     {
       Measure2dGeometric.MomentsHu(momentsHu, momentsC);
       SetValueValid(SaveBits.MomentsHu);
     }
   }
 
   void IntensitySum1(double[] moments)
   {
     // Fills slots 0 to 2 of the given array. On an unsupported type those slots are cleared
     // before the exception.
     PixelType pixType = Image.PixelType;
     switch (pixType)
     {
       case PixelType.Gray8:
         IntensityMoments1Byte(moments);
         break;
       case PixelType.Gray16:
         IntensityMoments1Word(moments);
         break;
       case PixelType.Gray32Float:
         IntensityMoments1Float(moments);
         break;
       default:
         Array.Clear(moments, 0, 3);
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
   }
 
   void IntensitySum2(double[] moments)
   {
     // Fills slots up to 5. The error path clears six slots, matching the second-order stage.
     PixelType pixType = Image.PixelType;
     switch (pixType)
     {
       case PixelType.Gray8:
         IntensityMoments2Byte(moments);
         break;
       case PixelType.Gray16:
         IntensityMoments2Word(moments);
         break;
       case PixelType.Gray32Float:
         IntensityMoments2Float(moments);
         break;
       default:
         Array.Clear(moments, 0, 6);
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
   }
   void IntensitySum3(double[] moments)
   {
 
     // Fills all ten slots, cleared in full on the error path.
     PixelType pixType = Image.PixelType;
     switch (pixType)
     {
       case PixelType.Gray8:
         IntensityMoments3Byte(moments);
         break;
       case PixelType.Gray16:
         IntensityMoments3Word(moments);
         break;
       case PixelType.Gray32Float:
         IntensityMoments3Float(moments);
         break;
       default:
         Array.Clear(moments, 0, 10);
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
   }
 
   #endregion Moment Calculation
 
   /// <summary>
   /// Intensity profile FUNCTION of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   public double[] IntensityProfile1()
   {
     // Unscaled profile along the outline sampled by GetPolygonSample1.
     return IntensityProfile(false);
   }
   /// <summary>
   /// Intensity profile FUNCTION of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   public double[] IntensityProfile()
   {
     // Scaled profile along the outline sampled by GetPolygonSample.
     return IntensityProfile(true);
   }
 
   /// <summary>
   /// Calculates the gray profile of Region
   /// </summary>
   /// <returns>
   /// double[]
   /// </returns>
   double[] IntensityProfile(bool scale)
   {
     Point[] sampledPixels;
     byte[] sampleOrientation;
     // Picks the scaled or unscaled outline sampling. Each sampling comes with its own orientation
     // array, which may be null.
     if (scale)
     {
       sampledPixels = Geometric.GetPolygonSample();
       sampleOrientation = Geometric.GetPolygonSampleOrientation();
     }
     else
     {
       sampledPixels = Geometric.GetPolygonSample1();
       sampleOrientation = Geometric.GetPolygonSampleOrientation1();
     }
     // One profile value per sampled outline point. An empty outline gives an empty array.
     int polyCount = sampledPixels.Length;
     double[] profile = new double[polyCount];
     if (profile == null)
       return null;
     // Fills the profile in place. Nothing is cached, so each call samples again.
     IntensityProfile(profile, sampledPixels, polyCount, sampleOrientation);
     return profile;
   }
 
   unsafe void IntensityProfile(double[] profile, Point[] coords, int coordCount, byte[] orientations)
   {
     // Pixel access is opened here and always closed in the finally block, even when the pixel
     // type throws.
     Image.BeginAccess();
     try
     {
       int imageWidth = Image.Width;
       int imageHeight = Image.Height;
       // A table of row pointers, cast below to the element type of each pixel format.
       byte** lines = (byte**)(void*)Image.GetDataLines();
       int left, top, right, bottom;
       Region.GetBoundingRectangle(out left, out top, out right, out bottom);
 
       bool boundRegionInImage = false;
 
       switch (Image.PixelType)
       {
         case PixelType.Gray8:
           if (boundRegionInImage)
           {
             ProfileByte(profile, coords, coordCount, lines);
           }
           else if (orientations != null)
           {
             ProfileByteOrient(profile, coords, coordCount, lines, imageWidth, imageHeight,
               orientations, Geometric.OrientationLut);
           }
           else
           {
             // Without orientations the clipping routine receives the image size, so sample points
             // outside the image can be handled against it.
             ProfileByteClip(profile, coords, coordCount, lines, imageWidth, imageHeight);
           }
           break;
         case PixelType.Gray16:
           if (boundRegionInImage)
           {
             ProfileWord(profile, coords, coordCount, (UInt16**)lines);
           }
           else if (orientations != null)
           {
             ProfileWordOrient(profile, coords, coordCount, (UInt16**)lines, imageWidth, imageHeight,
               orientations, Geometric.OrientationLut);
           }
           else
           {
             ProfileWordClip(profile, coords, coordCount, (UInt16**)lines, imageWidth, imageHeight);
           }
           break;
         case PixelType.Gray32Float:
           if (boundRegionInImage)
           {
             ProfileFloat(profile, coords, coordCount, (float**)lines);
           }
           else if (orientations != null)
           {
             ProfileFloatOrient(profile, coords, coordCount, (float**)lines, imageWidth, imageHeight,
               orientations, Geometric.OrientationLut);
           }
           else
           {
             ProfileFloatClip(profile, coords, coordCount, (float**)lines, imageWidth, imageHeight);
           }
           break;
         default:
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     finally
     {
       // Closes the pixel access opened by BeginAccess.
       Image.EndAccess();
     }
   }
   /// <summary>
   /// Intensity SUM0 of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.Pixel2,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySum0()
   {
     // Used for every pixel type, whatever the Byte suffix suggests. The pixel count comes from
     // chords or from the histogram depending on region area.
     if (IsValueUnvalid(SaveBits.IntensitySum0))
     {
       SetValueValid(SaveBits.IntensitySum0);
       IntensitySum0Byte(densSum, Image);
     }
     return densSum[0];
   }
   /// <summary>
   /// Intensity SUM1 of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySum1()
   {
     // IntensitySum1 is 3, so this also marks the pixel count valid. The type routines fill
     // densSum[0] and densSum[1] together.
     if (IsValueUnvalid(SaveBits.IntensitySum1))
     {
       SetValueValid(SaveBits.IntensitySum1);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum1Byte(densSum, Image);
           break;
         case PixelType.Gray16:
           IntensitySum1Word(densSum, Image);
           break;
         case PixelType.Gray32Float:
           IntensitySum1Float(densSum, Image);
           break;
         default:
           // Zeros remain behind the already-set flag, so mean and sum read as 0 afterwards.
           densSum[0] = densSum[1] = 0;
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSum[1];
   }
   /// <summary>
   /// Intensity SUM1ABS of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySum1Abs()
   {
     // Recomputed on every call into densSumAbs. GrayFloat uses the absolute-value routine, while
     // the integer types use the plain sum routines.
     PixelType pixType = Image.PixelType;
     switch (pixType)
     {
       case PixelType.Gray8:
         this.IntensitySum1Byte(densSumAbs, Image);
         break;
       case PixelType.Gray16:
         IntensitySum1Word(densSumAbs, Image);
         break;
       case PixelType.Gray32Float:
         IntensitySum1AbsFloat(densSumAbs, Image);
         break;
       default:
         densSumAbs[0] = densSumAbs[1] = 0;
         throw new InvalidOperationException(
                 "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
     return densSumAbs[1];
   }
 
   /// <summary>
   /// Intensity MEAN of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMean()
   {
     // Makes sure the count and sum are cached; Calc.Mean derives the mean from them on every
     // call.
     IntensitySum1();
     double mean;
     Calc.Mean(out mean, densSum);
     return mean;
   }
   /// <summary>
   /// Intensity MEANABS of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityMeanAbs()
   {
     // Fills densSumAbs again, since no flag guards it, before taking the mean.
     IntensitySum1Abs();
     double mean;
     Calc.Mean(out mean, densSumAbs);
     return mean;
   }
   /// <summary>
   /// Pixel VALUE of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Interactive,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker",
                          true)]
   public double PixelValue()
   {
     // Reads one pixel through the type routine; the result is not cached.
     double val = 0;
     switch (Image.PixelType)
     {
       case PixelType.Gray8:
         val = GetPixelValueByte(Image);
         break;
       case PixelType.Gray16:
         val = GetPixelValueWord(Image);
         break;
       case PixelType.Gray32Float:
         val = GetPixelValueFloat(Image);
         break;
       default:
         throw new InvalidOperationException(
           "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
     return val;
   }
   /// <summary>
   /// Intensity SUM2 of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit2,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySum2()
   {
     // IntensitySum2 is 7 and covers the three lowest sums, so the type routines fill indices 0 to
     // 2.
     if (IsValueUnvalid(SaveBits.IntensitySum2))
     {
       SetValueValid(SaveBits.IntensitySum2);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum2Byte(densSum, Image);
           break;
         case PixelType.Gray16:
           IntensitySum2Word(densSum, Image);
           break;
         case PixelType.Gray32Float:
           IntensitySum2Float(densSum, Image);
           break;
         default:
           // Clears indices 0 to 2, the ones this stage is responsible for.
           Array.Clear(densSum, 0, 3);
           throw new InvalidOperationException(
             "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSum[2];
   }
 
   /// <summary>
   /// Intensity STD of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityStd()
   {
     IntensitySum2();
     double std;
     double mean;
     // Mean and standard deviation come from the cached count, sum and sum of squares; only the
     // standard deviation is returned.
     Calc.MeanStd(out mean, out std, densSum);
     return std;
   }
   /// <summary>
   /// Intensity SUM3 of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit3,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySum3()
   {
     // IntensitySum3 is 15, so sums 0 to 3 become valid together.
     if (IsValueUnvalid(SaveBits.IntensitySum3))
     {
       SetValueValid(SaveBits.IntensitySum3);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum3Byte(densSum, Image);
           break;
         case PixelType.Gray16:
           IntensitySum3Word(densSum, Image);
           break;
         case PixelType.Gray32Float:
           IntensitySum3Float(densSum, Image);
           break;
         default:
           Array.Clear(densSum, 0, 4);
           throw new InvalidOperationException(
             "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSum[3];
   }
   /// <summary>
   /// Intensity SKEWNESS of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit3,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySkewness()
   {
     IntensitySum3();
     double skewness;
     double mean;
     double std;
     // Skewness needs sums 0 to 3, which the preceding call guarantees are cached.
     Calc.MeanStdSkew(out mean, out std, out skewness, densSum);
     return skewness;
   }
   /// <summary>
   /// Intensity SUM4 of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit4,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensitySum4()
   {
     // IntensitySum4 is 31 and covers all five power sums.
     if (IsValueUnvalid(SaveBits.IntensitySum4))
     {
       SetValueValid(SaveBits.IntensitySum4);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum4Byte(densSum, Image);
           break;
         case PixelType.Gray16:
           IntensitySum4Word(densSum, Image);
           break;
         case PixelType.Gray32Float:
           IntensitySum4Float(densSum, Image);
           break;
         default:
           Array.Clear(densSum, 0, 5);
           throw new InvalidOperationException(
             "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSum[4];
   }
   /// <summary>
   /// Intensity KURTOSIS of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit4,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double IntensityKurtosis()
   {
     IntensitySum4();
     double kurtosis;
     double mean;
     double std;
     double skewness;
     // Kurtosis needs all five sums, which IntensitySum4 has just made current.
     Calc.MeanStdSkewKurt(out mean, out std, out skewness, out kurtosis, densSum);
     return kurtosis;
   }
 
   /// <summary>
   /// Intensity MEAN of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   internal double MeanArg1(int val)
   {
     return this.IntensityMean();
   }
 
   /// <summary>
   /// Intensity MEAN of region (image1, chordOffset)
   ///   where image1 = image2 + delta
   ///   and chordOffset= offset of the elements of CurrentRegion.
   ///   where delta = 0 (in Image1so far) / SpacialOffset (image2)
   /// </summary>
   /// <returns></returns>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   internal double MeanReg(Region2d reg)
   {
     return this.IntensityMean();
   }
 
 
   #endregion
 
   #region Set of to tile image measurement accumulation functions
 
   internal void SetIntensitySum0(double value)
   {
     // Lets tiled measurement inject a pixel count accumulated elsewhere; it marks only the
     // IntensitySum0 bit valid.
     densSum[0] = value;
     SetValueValid(SaveBits.IntensitySum0);
   }
 
   internal void SetIntensitySum1(double value)
   {
     // The IntensitySum1 value also carries the IntensitySum0 bit, so densSum[0] must already hold
     // the matching count, as SetIntensitySum0 provides.
     densSum[1] = value;
     SetValueValid(SaveBits.IntensitySum1);
   }
 
   internal void SetIntensitySum2(double value)
   {
     // Marks sums 0 to 2 valid at once. Set the count and sum first, or IntensityStd will use
     // whatever those slots hold.
     densSum[2] = value;
     SetValueValid(SaveBits.IntensitySum2);
   }
 
   #endregion
 
   #region Calculating 0. Moments
 
   internal static Int64 IntensitySum0(Region2d region, int imageWidth, int imageHeight, int ofsX, int ofsY)
   {
     // No region, or a region without chords, counts as zero pixels.
     if (region == null)
       return 0;
     Chord[] chords = region.GetChords();
     if (chords == null)
       return 0;
     Int64 sum0 = 0;
     int chord_Count = chords.Length;
 
     // Test if region area is inside image.
     int left, top, width, height;
     // The test uses the region's bounds moved by the offsets, which also enter the per-chord
     // clipping in the else branch.
     region.GetBoundingRectangle(out left, out top, out width, out height);
     if (0 <= left + ofsX && left + ofsX + width <= imageWidth &&
         0 <= top + ofsY && top + ofsY + height <= imageHeight)
     {
       // The area is inside the image.
       for (int c = 0; c < chord_Count; c++)
       {
         // Inside case: each chord contributes its full length and the offsets cancel out of the
         // difference, so only lengths are summed.
         Chord ch = chords[c];
         int h = ch.X + ofsX;
         int he = h + ch.Length;
         int length = he - h;
         sum0 += (UInt32)length;
       }
     }
     else
     {
       // The area is partly outside the image.
       for (int c = 0; c < chord_Count; c++)
       {
         Chord ch = chords[c];
         // Chord rows that fall outside the image after the offset contribute nothing.
         int w = ch.Y + ofsY;
         if (w >= 0 && imageHeight > w)
         {
           int h = ch.X + ofsX;
           int he = h + ch.Length;
           // Keeps chords that overlap the image horizontally and trims them to it. A chord at X =
           // -3 of length 10 in an image 5 wide spans -3 to 7, is cut to 0 to 5, and adds 5.
           if (imageWidth > h && he > 0)
           {
             if (h < 0)
               h = 0;
             if (imageWidth < he)
               he = imageWidth;
             int length = he - h;
             sum0 += (uint)length;
           }
         }
       }
     }
     return sum0;
   }
 
   void IntensitySum0Byte(double[] sums, Image2d image)
   {
     int ofsX = ChordOffsetX;
     int ofsY = ChordOffsetY;
     Int64 sum0 = 0;
     // Small regions are cheaper to count from their chords. Larger ones reuse the histogram,
     // which later features also need.
     if (Region.Area < IntensitySumByteImplFast)
     {
       sum0 = IntensitySum0(Region, image.Width, image.Height, ofsX, ofsY);
     }
     else
     {
       UpdateHistogram();
       int count = HistogramCount;
       uint[] histogram = Histogram;
       // Adds up every bin, so the count is the number of region pixels that the histogram routine
       // saw.
       for (int val = 0; val < count; val++)
       {
         uint val_Count = histogram[val];
         if (val_Count != 0)
         {
           sum0 += val_Count;
         }
       }
     }
     // Only index 0 is written; the other sums are left as they were.
     sums[0] = sum0;
   }
 
   bool IsPointInImage(double x, double y)
   {
     // The upper edges are inclusive, so a point with x equal to Width or y equal to Height counts
     // as inside.
     if (x < 0 || y < 0 || x > Image.Width || y > Image.Height)
     {
       return false;
     }
     return true;
   }
 
   bool IsPointInImage(Point32 point)
   {
     // Same inclusive edge test for integer points.
     if (point.X < 0 || point.Y < 0 || point.X > Image.Width || point.Y > Image.Height)
     {
       return false;
     }
     return true;
   }
   #endregion Calculating 0. Moment
 
   #region Calculating 1. Moment
 
   internal double IntensitySum0Mask(Image2d maskImage)
   {
     // Masked pixel count, cached under one flag whatever mask is passed.
     if (IsValueUnvalid(SaveBits.IntensitySum0Mask))
     {
       SetValueValid(SaveBits.IntensitySum0Mask);
       IntensitySum0MaskByte(densSumMask, Image, maskImage);
     }
     return densSumMask[0];
   }
 
   internal double IntensitySum1Mask(Image2d maskImage)
   {
     // IntensitySum1Mask (412316860416) is three times the IntensitySum0Mask bit, that is both low
     // mask bits. Computing the masked sum also validates the masked count.
     if (IsValueUnvalid(SaveBits.IntensitySum1Mask))
     {
       SetValueValid(SaveBits.IntensitySum1Mask);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum1MaskByte(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray16:
           IntensitySum1MaskWord(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray32Float:
           IntensitySum1MaskFloat(densSumMask, Image, maskImage);
           break;
         default:
           // Zeros remain under the already-set flag, as with the unmasked sums.
           densSumMask[0] = densSumMask[1] = 0;
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSumMask[1];
   }
 
   internal double IntensityMeanMask(Image2d maskImage)
   {
     // Mean from the cached masked count and sum, recomputed on every call.
     IntensitySum1Mask(maskImage);
     double mean;
     Calc.Mean(out mean, densSumMask);
     return mean;
   }
 
   internal double IntensitySum2Mask(Image2d maskImage)
   {
     // The mask value 7 times the base bit covers the three lowest masked sums.
     if (IsValueUnvalid(SaveBits.IntensitySum2Mask))
     {
       SetValueValid(SaveBits.IntensitySum2Mask);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum2MaskByte(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray16:
           IntensitySum2MaskWord(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray32Float:
           IntensitySum2MaskFloat(densSumMask, Image, maskImage);
           break;
         default:
           // Clears masked sums 0 to 2.
           Array.Clear(densSumMask, 0, 3);
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSumMask[2];
   }
 
   internal double IntensityStdMask(Image2d maskImage)
   {
     IntensitySum2Mask(maskImage);
     double std;
     double mean;
     // Standard deviation from the cached masked count, sum and sum of squares.
     Calc.MeanStd(out mean, out std, densSumMask);
     return std;
   }
 
   internal double IntensitySum3Mask(Image2d maskImage)
   {
     // The base bit times 15 covers masked sums 0 to 3.
     if (IsValueUnvalid(SaveBits.IntensitySum3Mask))
     {
       SetValueValid(SaveBits.IntensitySum3Mask);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum3MaskByte(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray16:
           IntensitySum3MaskWord(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray32Float:
           IntensitySum3MaskFloat(densSumMask, Image, maskImage);
           break;
         default:
           Array.Clear(densSumMask, 0, 4);
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSumMask[3];
   }
 
   internal double IntensitySkewnessMask(Image2d maskImage)
   {
     IntensitySum3Mask(maskImage);
     double skewness;
     double mean;
     double std;
     // Skewness of the masked pixels from the four lowest masked sums.
     Calc.MeanStdSkew(out mean, out std, out skewness, densSumMask);
     return skewness;
   }
 
   internal double IntensitySum4Mask(Image2d maskImage)
   {
     // The base bit times 31 covers all five masked sums.
     if (IsValueUnvalid(SaveBits.IntensitySum4Mask))
     {
       SetValueValid(SaveBits.IntensitySum4Mask);
       PixelType pixType = Image.PixelType;
       switch (pixType)
       {
         case PixelType.Gray8:
           IntensitySum4MaskByte(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray16:
           IntensitySum4MaskWord(densSumMask, Image, maskImage);
           break;
         case PixelType.Gray32Float:
           IntensitySum4MaskFloat(densSumMask, Image, maskImage);
           break;
         default:
           Array.Clear(densSumMask, 0, 5);
           throw new InvalidOperationException(
                   "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
       }
     }
     return densSumMask[4];
   }
 
   internal double IntensityKurtosisMask(Image2d maskImage)
   {
     IntensitySum4Mask(maskImage);
     double kurtosis;
     double mean;
     double std;
     double skewness;
     // Kurtosis of the masked pixels from all five masked sums.
     Calc.MeanStdSkewKurt(out mean, out std, out skewness, out kurtosis, densSumMask);
     return kurtosis;
   }
 
   void IntensitySum0MaskByte(double[] sums, Image2d image, Image2d maskImage)
   {
     // The masked count comes from the region's chords and the mask, independent of pixel type.
     Int64 sum0 = IntensitySum0Mask(Region, image.Width, image.Height, ChordOffsetX, ChordOffsetY, maskImage);
     sums[0] = sum0;
   }
 
   #endregion Calculating 1. Moments
   #region Calculating Texture
 
   public int TextureLevelCount
   {
     // Forwards to the calculator, creating it on first access. The calculator rounds the count to
     // a power of two, so reading it back may give a different value.
     get { return Texturer.TextureLevelCount; }
     set { Texturer.TextureLevelCount = value; }
   }
   public int TextureDisplacement
   {
     // Forwards to the calculator, which clamps the value to the range 1 to 64.
     get { return Texturer.TextureDisplacement; }
     set { Texturer.TextureDisplacement = value; }
   }
 
   TextureCalculator Texturer
   {
     get
     {
       // Created on first use with the current chord offsets. UpdateCoocurrence copies them again
       // before every rebuild.
       if (texturer == null)
       {
         texturer = new TextureCalculator();
         texturer.ChordOffsetX = this.ChordOffsetX;
         texturer.ChordOffsetY = this.ChordOffsetY;
       }
       return texturer;
     }
   }
 
 
   #region Haralick Texture function
   [FeatureAttribute(FeatureGroup.Morphology,
                             FeatureHierarchy.Texture,
                             "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                             true)]
   public double Haralick01()
   {
     // Co-occurrence data must be current first. When it is rebuilt the texture flags are cleared,
     // so every Haralick value is then recomputed from the new data.
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick01))
     {
       SetTextureValueValid(TextureSaveBits.Haralick01);
       // Computes feature 0 in all four directions and stores their mean and standard deviation in
       // slot 0.
       this.Texturer.Haralick(0, out haralickMean[0], out haralickRange[0]);
     }
     return haralickMean[0];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick01Range()
   {
     // Ensures feature 0 is current, then returns the spread across the four directions instead of
     // the mean.
     Haralick01();
     return haralickRange[0];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick02()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick02))
     {
       SetTextureValueValid(TextureSaveBits.Haralick02);
       // Feature 1: contrast, built from the difference distribution in each direction.
       this.Texturer.Haralick(1, out haralickMean[1], out haralickRange[1]);
     }
     return haralickMean[1];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick02Range()
   {
     Haralick02();
     return haralickRange[1];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick03()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick03))
     {
       SetTextureValueValid(TextureSaveBits.Haralick03);
       // Feature 2 divides by the variance that feature 3 stored for the same direction. Call
       // Haralick04 first for a variance from the current data; with a stored zero the correlation
       // is set to 1.
       this.Texturer.Haralick(2, out haralickMean[2], out haralickRange[2]);
     }
     return haralickMean[2];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick03Range()
   {
     Haralick03();
     return haralickRange[2];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick04()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick04))
     {
       SetTextureValueValid(TextureSaveBits.Haralick04);
       // Feature 3 stores the marginal variance per direction, which feature 2 then reads.
       this.Texturer.Haralick(3, out haralickMean[3], out haralickRange[3]);
     }
     return haralickMean[3];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick04Range()
   {
     Haralick04();
     return haralickRange[3];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick05()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick05))
     {
       SetTextureValueValid(TextureSaveBits.Haralick05);
       this.Texturer.Haralick(4, out haralickMean[4], out haralickRange[4]);
     }
     return haralickMean[4];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                            FeatureHierarchy.Texture,
                            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                            true)]
   public double Haralick05Range()
   {
     Haralick05();
     return haralickRange[4];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick06()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick06))
     {
       SetTextureValueValid(TextureSaveBits.Haralick06);
       // Feature 5 stores the sum average per direction, which feature 6 then reads.
       this.Texturer.Haralick(5, out haralickMean[5], out haralickRange[5]);
     }
     return haralickMean[5];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick06Range()
   {
     Haralick06();
     return haralickRange[5];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick07()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick07))
     {
       SetTextureValueValid(TextureSaveBits.Haralick07);
       // Feature 6, the sum variance, is measured around the sum average stored by feature 5, so
       // Haralick06 should run before this for current data.
       this.Texturer.Haralick(6, out haralickMean[6], out haralickRange[6]);
     }
     return haralickMean[6];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick07Range()
   {
     Haralick07();
     return haralickRange[6];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick08()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick08))
     {
       SetTextureValueValid(TextureSaveBits.Haralick08);
       this.Texturer.Haralick(7, out haralickMean[7], out haralickRange[7]);
     }
     return haralickMean[7];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick08Range()
   {
     Haralick08();
     return haralickRange[7];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick09()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick09))
     {
       SetTextureValueValid(TextureSaveBits.Haralick09);
       // Feature 8: entropy of the normalised co-occurrence matrix in bits.
       this.Texturer.Haralick(8, out haralickMean[8], out haralickRange[8]);
     }
     return haralickMean[8];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick09Range()
   {
     Haralick09();
     return haralickRange[8];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick10()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick10))
     {
       SetTextureValueValid(TextureSaveBits.Haralick10);
       this.Texturer.Haralick(9, out haralickMean[9], out haralickRange[9]);
     }
     return haralickMean[9];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick10Range()
   {
     Haralick10();
     return haralickRange[9];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick11()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick11))
     {
       SetTextureValueValid(TextureSaveBits.Haralick11);
       // Feature 10: difference entropy in bits.
       this.Texturer.Haralick(10, out haralickMean[10], out haralickRange[10]);
     }
     return haralickMean[10];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick11Range()
   {
     Haralick11();
     return haralickRange[10];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick12()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick12))
     {
       SetTextureValueValid(TextureSaveBits.Haralick12);
       // Feature 11 computes its entropies through CalcHXY1 itself, so it has no ordering
       // requirement.
       this.Texturer.Haralick(11, out haralickMean[11], out haralickRange[11]);
     }
     return haralickMean[11];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick12Range()
   {
     Haralick12();
     return haralickRange[11];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick13()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick13))
     {
       SetTextureValueValid(TextureSaveBits.Haralick13);
       // Feature 12 computes its entropies through CalcHXY2 itself.
       this.Texturer.Haralick(12, out haralickMean[12], out haralickRange[12]);
     }
     return haralickMean[12];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick13Range()
   {
     Haralick13();
     return haralickRange[12];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick14()
   {
     UpdateCoocurrence();
     if (IsTextureValueUnvalid(TextureSaveBits.Haralick14))
     {
       SetTextureValueValid(TextureSaveBits.Haralick14);
       // Feature 13 runs an eigenvalue computation per direction, the costliest of the texture
       // features.
       this.Texturer.Haralick(13, out haralickMean[13], out haralickRange[13]);
     }
     return haralickMean[13];
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Texture,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double Haralick14Range()
   {
     Haralick14();
     return haralickRange[13];
   }
   #endregion //Haralick Texture function
 
   bool IsTextureValueUnvalid(TextureSaveBits bit)
   {
     // Same all-bits test as IsValueUnvalid, but with no Region check.
     return ((textureSaveBits & bit) != bit);
   }
 
   void SetTextureValueValid(TextureSaveBits bit)
   {
     textureSaveBits |= bit;
   }
 
   void ClearTextureValuesReady()
   {
     // Drops every texture result. It is called only when the co-occurrence data is rebuilt.
     textureSaveBits = 0;
   }
 
   void UpdateCoocurrence()
   {
     // Guarded by the main mask, so ResetFeatures and Image assignment force a rebuild on the next
     // texture request.
     if (IsValueUnvalid(SaveBits.Coocurrence))
     {
       SetValueValid(SaveBits.Coocurrence);
       // Texture results are cleared together with the rebuild, so none computed from the previous
       // data survives.
       ClearTextureValuesReady();
       // The calculator gets the current image on every rebuild, so it always reads the same image
       // as this instance.
       Texturer.IntensityImage = this.Image;
       Texturer.ChordOffsetX = this.ChordOffsetX;
       Texturer.ChordOffsetY = this.ChordOffsetY;
       Texturer.Coocurrence(Region);
     }
   }
   #endregion //Calculating Texture
 
   #region Calculating Threshold
 
   [FeatureAttribute(FeatureGroup.Morphology,
                     FeatureHierarchy.Intensity,
                     "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                     true)]
   public double ThresholdLowerMaximumPeak()
   {
     // The lower value is the histogram peak position and the upper is the region maximum; both
     // are filled together.
     UpdateThresholdMaximumPeak();
     return thresholdLowerMaximumPeak;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                     FeatureHierarchy.Intensity,
                     "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                     true)]
   public double ThresholdUpperMaximumPeak()
   {
     UpdateThresholdMaximumPeak();
     return thresholdUpperMaximumPeak;
   }
 
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdLowerOtsu()
   {
     // Both Otsu values come from one cached computation over the full histogram.
     UpdateThresholdOtsu();
     return thresholdLowerOtsu;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdUpperOtsu()
   {
     UpdateThresholdOtsu();
     return thresholdUpperOtsu;
   }
 
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdLowerIsoData()
   {
     // The lower and upper IsoData values come from one cached computation.
     UpdateThresholdIsoData();
     return thresholdLowerIsoData;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdUpperIsoData()
   {
     UpdateThresholdIsoData();
     return thresholdUpperIsoData;
   }
 
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdLowerThreeSigma()
   {
     // Mean plus three standard deviations, with the region maximum as the upper value.
     UpdateThresholdThreeSigma();
     return thresholdLowerThreeSigma;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdUpperThreeSigma()
   {
     UpdateThresholdThreeSigma();
     return thresholdUpperThreeSigma;
   }
 
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdLowerTriangle()
   {
     // The lower value comes from the triangle construction on the histogram, the upper from the
     // region maximum.
     UpdateThresholdTriangle();
     return thresholdLowerTriangle;
   }
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Intensity,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double ThresholdUpperTriangle()
   {
     UpdateThresholdTriangle();
     return thresholdUpperTriangle;
   }
 
   // This function sets its outputs their minimum and maximum at the peak of histogram.
   //
   //
   static void CalculateMaximumPeak(UInt32[] histogram, int length, double maximum, out double thresholdLow, out double thresholdHigh)
   {
     // Starts below any count so bin 0 wins when every bin is empty. Ties keep the first, lowest
     // bin because the comparison is strict.
     float maxCount = float.MinValue;
     thresholdLow = 0;
     for (int index = 0; index < length; index++)
     {
       UInt32 hCount = histogram[index];
       if (hCount > maxCount)
       {
         maxCount = hCount;
         thresholdLow = index;
       }
     }
     // The upper threshold is the region maximum, and the lower is passed through Calc.Clip
     // against it.
     thresholdHigh = maximum;
     thresholdLow = Calc.Clip(thresholdLow, thresholdHigh);
   }
 
   // This function calculates the best threshold for images with two domain maximum.
   //
   //
   static void CalculateOtsu(UInt32[] histogram, int length, double count, double maximum,
     out double thresholdLow, out double thresholdHigh)
   {
     // Per bin: running probability (omega), running first moment (mu) and between-class score
     // (sigma).
     double[] omega = new double[length];
     double[] mu = new double[length];
     double[] sigma = new double[length];
     {
       // This scope begin is for unsafe memory access.
       double pc = 0;
       double sum = 0;
       unsafe
       {
         fixed (UInt32* pHist = histogram)
         {
           for (int index = 0; index < length; ++index)
           {
             // Bin counts become probabilities by dividing by the pixel count. The first moment
             // weights bin i by i + 1, so bin 0 still contributes.
             double value = pHist[index] / count;
             pc += value;
             sum += value * (index + 1);
             omega[index] = pc;
             mu[index] = sum;
           }
         }
       }
       { // This scope begin is for calculating the values of bit (K) and sigma.
         //
         double fullMu = mu[length - 1];
         double maxSigma = double.MinValue;
         for (int index = 0; index < length; ++index)
         {
           double pcl = omega[index];
           // Score = (total mean × class probability − class moment)² / (p(1 − p)). Example: half
           // the pixels in bin 0 and half in bin 2 of three bins give scores 1, 1 and 0.
           double muDiff = fullMu * pcl - mu[index];
           double s = pcl * (1 - pcl);
           double sig = 0;
           // When the class probability is 0 or 1 the score is set to 0 instead of dividing by
           // zero.
           if (!DoubleUtility.IsZero(s))
             sig = muDiff * muDiff / s;
           else
             sig = 0;
           if (sig > maxSigma)
             maxSigma = sig;
           sigma[index] = sig;
         }
         { // This scope begin to calculate the final result.
           //
           int bitSum = 0;
           int bitK = 0;
           // Every bin that reaches the top score joins an average. In the example bins 0 and 1
           // tie, so the integer division 1 / 2 gives threshold 0.
           for (int index = 0; index < length; ++index)
           {
             double currSigma = sigma[index];
             if (currSigma == maxSigma)
             {
               bitSum += index;
               bitK++;
             }
           }
           // The guard against zero ties only protects the division; the result is an integer bin
           // index.
           thresholdLow = ((bitK == 0) ? bitSum : bitSum / bitK);
           thresholdHigh = maximum;
           thresholdLow = Calc.Clip(thresholdLow, thresholdHigh);
         }
       }
     }
   }
 
   // This function calculates the threshold value it the ThreeSigma method.
   //
   //
   static void CalculateThreeSigma(double mean, double std, double maximum,
     out double thresholdLow, out double thresholdHigh)
   {
     // Example: mean 100 and standard deviation 10 give a lower threshold of 130 before Calc.Clip
     // against the maximum.
     thresholdLow = mean + 3 * std;
     thresholdHigh = maximum;
     thresholdLow = Calc.Clip(thresholdLow, thresholdHigh);
   }
 
   // This function calculates the threshold in the triangle method.
   //
   //
   static void CalculateTriangle(UInt32[] histogram, int length, double maximum,
     out double thresholdLow, out double thresholdHigh)
   {
     float maxCount = float.MinValue;
     float minCount = float.MaxValue;
     int peakIndex = 0;
     int minIndex = 0;
     thresholdLow = 0;
     unsafe
     {
       fixed (UInt32* pHist = histogram)
       {
         // Finds the peak; ties keep the first bin.
         for (int index = 0; index < length; ++index)
         {
           UInt32 hCount = pHist[index];
           if (hCount > maxCount)
           {
             maxCount = hCount;
             peakIndex = index;
           }
         }
 
         // Searches from the peak to the end for the smallest count. The comparison allows ties,
         // so the last of several equal minima is taken.
         for (int index = peakIndex; index < length; ++index)
         {
           UInt32 hCount = pHist[index];
           if (hCount <= minCount)
           {
             minCount = hCount;
             minIndex = index;
           }
         }
 
         { // Start distance calculation.
           double maxLength = double.MinValue;
           // c is the length of the line from the peak point to the minimum point in (bin, count)
           // space.
           double c = Math.Sqrt(Math.Pow(maxCount - minCount, 2) + Math.Pow(minIndex - peakIndex, 2));
           for (int index = peakIndex + 1; index < length; ++index)
           {
             UInt64 pHistIndex = pHist[index];
             double a = Math.Sqrt(Math.Pow(maxCount - pHistIndex, 2) + Math.Pow(index - peakIndex, 2));
             double b = Math.Sqrt(Math.Pow(pHistIndex - minCount, 2) + Math.Pow(minIndex - index, 2));
             // The angle at the peak follows from the law of cosines, and a times its sine is the
             // perpendicular distance from the histogram point to that line. For a peak at (0,
             // 10), a minimum at (4, 0) and a point (1, 2), the distance is about 2.04.
             double beta = Math.Acos((a * a + c * c - b * b) / (2 * a * c));
             double dist = a * Math.Sin(beta);
             // The bin farthest from the line becomes the lower threshold; it starts at 0 when no
             // bin after the peak scores.
             if (dist > maxLength)
             {
               maxLength = dist;
               thresholdLow = index;
             }
           }
         } // End distance calculation.
       }
     }
     thresholdHigh = maximum;
     // Same upper value and clipping as the other methods.
     thresholdLow = Calc.Clip(thresholdLow, thresholdHigh);
   }
 
   void UpdateThresholdMaximumPeak()
   {
     if (IsValueUnvalid(SaveBits.ThresholdMaximumPeak))
     {
       // The flag is set before Histogram and IntensityMaximum are read; both of those update
       // their own caches as needed.
       SetValueValid(SaveBits.ThresholdMaximumPeak);
       UInt32[] histogram = Histogram;
       double maximum = IntensityMaximum();
       // The whole histogram length is used, so for Gray16 the search covers every 16-bit value.
       int length = histogram.Length;
 
       CalculateMaximumPeak(histogram, length, maximum, out thresholdLowerMaximumPeak, out thresholdUpperMaximumPeak);
     }
   }
 
   void UpdateThresholdOtsu()
   {
     if (IsValueUnvalid(SaveBits.ThresholdOtsu))
     {
       SetValueValid(SaveBits.ThresholdOtsu);
       UInt32[] histogram = Histogram;
       double maximum = IntensityMaximum();
       // The pixel count turns bin counts into probabilities inside CalculateOtsu.
       double count = this.IntensitySum0();
       int length = histogram.Length;
 
       CalculateOtsu(histogram, length, count, maximum, out thresholdLowerOtsu, out thresholdUpperOtsu);
     }
   }
 
   void UpdateThresholdIsoData()
   {
     if (IsValueUnvalid(SaveBits.ThresholdIsoData))
     {
       SetValueValid(SaveBits.ThresholdIsoData);
       UInt32[] histogram = Histogram;
       // Mean, minimum and maximum are gathered from their caches and passed to CalculateIsoData
       // with the flag argument false.
       double mean = IntensityMean();
       double minimum = IntensityMinimum();
       double maximum = IntensityMaximum();
       int length = histogram.Length;
 
       CalculateIsoData(histogram, length, mean, minimum, maximum, false, out thresholdLowerIsoData, out thresholdUpperIsoData);
     }
   }
 
   void UpdateThresholdThreeSigma()
   {
     if (IsValueUnvalid(SaveBits.ThresholdThreeSigma))
     {
       SetValueValid(SaveBits.ThresholdThreeSigma);
       // The mean and standard deviation share the densSum cache, so only one sum computation is
       // needed.
       double mean = IntensityMean();
       double std = IntensityStd();
       double maximum = IntensityMaximum();
 
       CalculateThreeSigma(mean, std, maximum, out thresholdLowerThreeSigma, out thresholdUpperThreeSigma);
     }
   }
 
   void UpdateThresholdTriangle()
   {
     if (IsValueUnvalid(SaveBits.ThresholdTriangle))
     {
       SetValueValid(SaveBits.ThresholdTriangle);
       // Works on the full histogram, like the peak and Otsu methods.
       UInt32[] histogram = Histogram;
       double maximum = IntensityMaximum();
       int length = histogram.Length;
 
       CalculateTriangle(histogram, length, maximum, out thresholdLowerTriangle, out thresholdUpperTriangle);
     }
   }
   #endregion Calculating Threshold
 
   #region Calculating TopographicVolume
 
   public double TopoVolume(double startZ, double endZ)
   {
     // Recomputed on every call between the given heights; no flag caches it.
     double volume = 0;
     PixelType pixType = Image.PixelType;
     switch (pixType)
     {
       case PixelType.Gray8:
         IntensityVolume1Byte(out volume, Image, startZ, endZ);
         break;
       case PixelType.Gray16:
         IntensityVolume1Word(out volume, Image, startZ, endZ);
         break;
       case PixelType.Gray32Float:
         IntensityVolume1Float(out volume, Image, startZ, endZ);
         break;
       default:
         throw new InvalidOperationException(
           "Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
     }
     return volume;
   }
 
   #region Parameters (SMeasurements block equivalent: 10 features) step 1
 
   /// <summary>
   /// Summit height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSq()
   {
     // Equals the intensity standard deviation, treating intensity as height.
     double sq = IntensityStd();
     return sq;
   }
   /// <summary>
   /// Summit skew.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSsk()
   {
     // Equals the intensity skewness.
     double ssk = IntensitySkewness();
     return ssk;
   }
   /// <summary>
   /// Summit kurtorsis.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSku()
   {
     // Equals the intensity kurtosis.
     double sku = IntensityKurtosis();
     return sku;
   }
   /// <summary>
   /// Maximum peak height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSp()
   {
     // Equals the intensity maximum.
     double sp = IntensityMaximum();
     return sp;
   }
   /// <summary>
   /// Maximum pit height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSv()
   {
     // The negated minimum, so Sp + Sv equals the height span.
     double sv = -this.IntensityMinimum();
     return sv;
   }
   /// <summary>
   /// Maximum height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSz()
   {
     // Example: maximum 200 and minimum 20 give Sp = 200, Sv = -20 and Sz = 180.
     double sz = TopoHeightSp() + TopoHeightSv();
     return sz;
   }
   /// <summary>
   /// Arithematical mean height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHeightSa()
   {
     // The mean of the absolute-value sums, which is recomputed on each call.
     double sa = IntensityMeanAbs();
     return sa;
   }
   #endregion Parameters (SMeasurements block equivalent: 10 features) step 1
 
   /// <summary>
   /// Auto correlation length.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSpatialSal()
   {
     return 20;
   }
   /// <summary>
   /// Texture aspect ratio.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSpatialStr()
   {
     return 21;
   }
   /// <summary>
   /// Dominated surface texture direction.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSpatialStd()
   {
     return 22;
   }
 
 
 
   #region Hybrid Parameters (SMeasurements block equivalent: 2 features )
   /// <summary>
   /// Root mean square gradient.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHybridSdq()
   {
     return 30;
   }
   /// <summary>
   /// Developed interfacial area ratio.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoHybridSdr()
   {
     return 31;
   }
   #endregion Hybrid Parameters (SMeasurements block equivalent: 2 features )
 
   #region Functions and Related Parameters (SMeasurements block equivalent: 10 features) step 3
 
   public Point[] HistogramCumulative
   {
     get
     {
       // The curve is brought up to date first; the points are (material ratio in percent, height
       // above the minimum).
       UpdateArealMaterialRatioFunction();
       return arealMaterialRatioFunction.HistogramCumulative;
     }
   }
 
   public ArealMaterialRatioFunction GetArealMaterialRatioFunction()
   {
     // Returns the shared instance, whose values change in place when the curve is recomputed
     // after a reset.
     UpdateArealMaterialRatioFunction();
     return arealMaterialRatioFunction;
   }
   void UpdateArealMaterialRatioFunction()
   {
     // Like the other getters, the flag is set before Update runs. Update reads Histogram and the
     // cached minimum, maximum and pixel count through this instance.
     if (IsValueUnvalid(SaveBits.HistogramCumulative))
     {
       SetValueValid(SaveBits.HistogramCumulative);
       arealMaterialRatioFunction.Update(this);
     }
   }
 
   /// <summary>
   /// Surface material in height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsSmr(double c)
   {
     UpdateArealMaterialRatioFunction();
     // Material ratio in percent at height c, read from the curve by inverse interpolation.
     double value = arealMaterialRatioFunction.GetSmr(c);
     return value;
   }
   /// <summary>
   /// Surface material in height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsSmc(double mr)
   {
     UpdateArealMaterialRatioFunction();
     // Height at material ratio mr, read from the curve by forward interpolation.
     double value = arealMaterialRatioFunction.GetSmc(mr);
     return value;
   }
   /// <summary>
   /// Core reduced height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                       FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                       "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                       true)]
   public double TopoFunctionsSk()
   {
     UpdateArealMaterialRatioFunction();
     // Core height: the fitted line's value at 0 % minus its value at 100 %.
     double value = arealMaterialRatioFunction.Sk;
     return value;
   }
   /// <summary>
   /// Reduced peak height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                       FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                       "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                       true)]
   public double TopoFunctionsSpk()
   {
     UpdateArealMaterialRatioFunction();
     // Region maximum minus the fitted line's value at 0 %.
     double value = arealMaterialRatioFunction.Spk;
     return value;
   }
   /// <summary>
   /// Reduced valley height.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                       FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                       "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                       true)]
   public double TopoFunctionsSvk()
   {
     UpdateArealMaterialRatioFunction();
     // Region minimum minus the fitted line's value at 100 %.
     double value = arealMaterialRatioFunction.Svk;
     return value;
   }
   /// <summary>
   /// Material ratio peak limit.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                       FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                       "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                       true)]
   public double TopoFunctionsSmr1()
   {
     UpdateArealMaterialRatioFunction();
     // Material ratio at which the curve reaches the fitted line's 0 % height.
     double value = arealMaterialRatioFunction.Smr1;
     return value;
   }
   /// <summary>
   /// Material ratio valley limit.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                       FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                       "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                       true)]
   public double TopoFunctionsSmr2()
   {
     UpdateArealMaterialRatioFunction();
     // Material ratio at which the curve reaches the fitted line's 100 % height.
     double value = arealMaterialRatioFunction.Smr2;
     return value;
   }
   /// <summary>
   /// Difference on slope curve core heights.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsSdc()
   {
     return 41;
   }
 
   /// <summary>
   /// Peak extremum count per sampling area.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsSxp()
   {
     return 42;
   }
   /// <summary>
   /// Valleyless unity.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsVm()
   {
     return 43;
   }
   /// <summary>
   /// Peakless Unit.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsVv()
   {
     return 44;
   }
   /// <summary>
   /// Valley dale void function.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsVmp()
   {
     return 45;
   }
   /// <summary>
   /// Valley core void function.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsVmc()
   {
     return 46;
   }
   /// <summary>
   /// Core void funciton.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsVvc()
   {
     return 47;
   }
   /// <summary>
   /// Pit void funciton.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoFunctionsVvv()
   {
     return 48;
   }
   #endregion Functions and Related Parameters (SMeasurements block equivalent: 10 features) step 3
 
   #region Segmentation Parameters (SMeasurements block equivalent: 9 features) step 4
   /// <summary>
   /// Hill density.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationSpd()
   {
     return 50;
   }
   /// <summary>
   /// Hill curvature.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationSpc()
   {
     return 51;
   }
   /// <summary>
   /// Ten point height.(average).
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationS10z()
   {
     return 52;
   }
   /// <summary>
   /// Five point peak height.(average).
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationS5p()
   {
     return 53;
   }
   /// <summary>
   /// Five point pit depth.(average).
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationS5v()
   {
     return 54;
   }
   /// <summary>
   /// Surface density of hills.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationSda()
   {
     return 55;
   }
   /// <summary>
   /// Average hill slope.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationSha()
   {
     return 56;
   }
   /// <summary>
   /// Curvature mean radius.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationSdv()
   {
     return 57;
   }
   /// <summary>
   /// Hill and valley maxima interdistance mean.
   /// </summary>
   [FeatureAttribute(FeatureGroup.Morphology,
                          FeatureHierarchy.Topo, MeasureUnitType.IntensityUnit,
                          "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette",
                          true)]
   public double TopoSegmentationShv()
   {
     return 58;
   }
   #endregion Segmentation Parameters (SMeasurements block equivalent: 9 features) step 4
 
   #endregion Calculating TopographicVolume
 
   #region Calculating Histogram
 
   /// <summary>
   /// Gets the histogram bit count.
   /// </summary>
   /// <value>
   /// Count of bits of the histogram.
   /// </value>
   public int HistogramBitCount
   {
     get
     {
       // Bit count of one pixel component for the current image type, read from PixelHelper on
       // every access.
       return PixelHelper.GetComponentBitCount(Image.PixelType);
     }
   }
   /// <summary>
   /// Gets number of values can be taken by the histogram.
   /// </summary>
   /// <value>
   /// Count of values of the histogram.
   /// </value>
   public int HistogramCount
   {
     get
     {
       // Number of bins in the full histogram for the current pixel type; it sets the size of
       // histogram.
       return PixelHelper.GetComponentValueCount(Image.PixelType);
     }
   }
 
   /// <summary>
   /// Gets count of bits of the HistogramUnified property.
   /// </summary>
   /// <value>
   /// Count of bits of the HistogramUnified property.
   /// </value>
   /// <remarks>
   /// The following are valid values: 2, 3, 4, 5, 6, 7, and 8.
   /// </remarks>
   public int HistogramUnifiedBitCount
   {
     get
     {
       return histogramUnifiedBitCount;
     }
     set
     {
       // Clamped to the range 2 to 16. Example: 20 becomes 16 and 1 becomes 2.
       value = Math.Min(value, HistogramBitCountMax);
       value = Math.Max(value, 2);
       // Only a real change invalidates anything, so setting the same depth again keeps the cached
       // unified histogram.
       if (histogramUnifiedBitCount != value)
       {
         // Only the unified histogram is invalidated. The count is updated next, so the array is
         // resized at the next rebuild.
         SetValueUnvalid(SaveBits.HistogramUnified);
         histogramUnifiedBitCount = value;
         // Example: 6 bits give 64 bins.
         this.HistogramUnifiedCount = 1 << histogramUnifiedBitCount;
       }
     }
   }
 
   /// <summary>
   /// Gets or sets the count of valid bits of the <see cref="Measure2dIntensity.Histogram"/> property.
   /// </summary>
   /// <value>
   /// Count of valid bits of the <see cref="Measure2dIntensity.Histogram"/> property.
   /// </value>
   /// <remarks>
   ///   <para>
   ///     Syntax: (int 2, 3, 4, or 5)</para>
   ///   <para>
   ///     2: 2 bits,</para>
   ///   <para>
   ///     3: 3 bits,</para>
   ///   <para>
   ///     4: 4 bits,</para>
   ///   <para>
   ///     5: 5 bits,...</para>
   ///   <para>
   ///     Automatically set invalid bits to 0.</para>
   ///   <para>
   ///     Default value: 0</para>
   ///   <para>
   ///     Notes: By a flatbed scanner some Gray8 images may have caused errors.
   ///     This error occurs usually only 4-5 histogram bits.
   ///     The reason of the error may be the low quality of images.
   ///     Setting this property to 8, the problem can be solved.
   ///     If you set the value of this property &gt; 1, then
   ///     the following functions use the property:
   ///     <see cref="Measure2dIntensity.IntensityMedian"/>,
   ///     <see cref="Measure2dIntensity.IntensityEnergy"/>,
   ///     Otsu functions,
   ///     <see cref="Measure2dIntensity.IntensityEntropy"/></para>
   /// </remarks>
   public int HistogramValidBits
   {
     // The default 0 means no extra shift. Changing it clears no cache, so it takes effect only
     // when a histogram is next rebuilt.
     get;
     set;
   }
 
   /// <summary>
   /// Gets histogram count after changing bit count.
   /// Number of values can be taken by the histogram after modification.
   /// </summary>
   /// <value>
   /// Count of values of the histogram after modification.
   /// </value>
   public int HistogramUnifiedCount
   {
     get;
     // Set only through HistogramUnifiedBitCount and the constructors, and always kept at 2 to the
     // power of the unified bit count.
     private set;
   }
 
   /// <summary>Gets the absolute histogram of Image in this region.
   /// The method GetHistogram() returns a UInt32 array that contains the histogram for the
   /// off screen bimap of the instance of Measure2dIntensity.</summary>
   public UInt32[] Histogram
   {
     get
     {
       // Reading the property brings the histogram up to date, so callers never see an unfilled
       // array once a region is set.
       this.UpdateHistogram();
       return histogram;
     }
   }
 
   /// <summary>Gets the unified absolute histogram of Image in this region.
   /// The method GetHistogram() returns a UInt32 array that contains the histogram for the
   /// off screen bimap of the instance of Measure2dIntensity.</summary>
   public UInt32[] HistogramUnified
   {
     get
     {
       // Same on-demand rebuild for the unified histogram.
       this.UpdateHistogramUnified();
       return histogramUnified;
     }
   }
 
   void UpdateHistogram()
   {
     // The flag is set only after a successful fill, so a failure leaves it clear and the next
     // request tries again.
     if (IsValueUnvalid(SaveBits.Histogram))
     {
       CalculateHistogram(false);
       SetValueValid(SaveBits.Histogram);
     }
   }
 
   void UpdateHistogramUnified()
   {
     // Same order for the unified histogram: compute first, then set the flag.
     if (IsValueUnvalid(SaveBits.HistogramUnified))
     {
       CalculateHistogram(true);
       SetValueValid(SaveBits.HistogramUnified);
     }
   }
 
   void CalculateHistogram(bool unified)
   {
     int histBit;
     UInt32[] histArray;
     PixelType pixelType = Image.PixelType;
 
     if (unified)
     {
       // The array is reused when its size still matches. The clear that follows zeroes old counts
       // so a rebuild starts from empty.
       if (histogramUnified == null || histogramUnified.Length != this.HistogramUnifiedCount)
         histogramUnified = new UInt32[this.HistogramUnifiedCount];
       if (histogramUnified != null)
         Array.Clear(histogramUnified, 0, this.HistogramUnifiedCount);
       histArray = histogramUnified;
 
       // The unified depth drives the shift, so the same routine fills fewer, wider bins.
       histBit = HistogramUnifiedBitCount;
     }
     else
     {
       if (histogram == null || histogram.Length != this.HistogramCount)
         histogram = new UInt32[this.HistogramCount];
       if (histogram != null)
         Array.Clear(histogram, 0, this.HistogramCount);
       histArray = histogram;
 
       histBit = HistogramBitCount;
     }
 
     int imageWidth = this.Image.Width;
     int imageHeight = this.Image.Height;
     // Region bounds moved by the chord offsets and compared with the image size to pick the fast
     // routine or the clipping one.
     int bound_Left = this.Region.BoundLeft + this.ChordOffsetX;
     int bound_Top = this.Region.BoundTop + this.ChordOffsetY;
     int bound_Right = this.Region.BoundRight + this.ChordOffsetX;
     int bound_Bottom = this.Region.BoundBottom + this.ChordOffsetY;
 
     int shift = 0;
     if (0 <= bound_Left && bound_Right <= imageWidth && 0 <= bound_Top && bound_Bottom <= imageHeight)
     {
       // Bounds of region are inside the image area.
       switch (pixelType)
       {
         case PixelType.Gray8:
           // The shift from HistogramValidBits is applied on top of the depth shift.
           shift = this.HistogramValidBits == 0 ? 0 : 8 - this.HistogramValidBits;
           // The final argument is 8 minus the histogram depth minus the valid-bit shift. Example:
           // 6 unified bits with no valid-bit setting give 2.
           HistogramByte(histArray, 8 - histBit - shift);
           break;
         case PixelType.Gray16:
           shift = this.HistogramValidBits == 0 ? 0 : HistogramBitCountMax - this.HistogramValidBits;
           // Same formula on a 16-bit base.
           this.HistogramWord(histArray, HistogramBitCountMax - histBit - shift);
           break;
       }
     }
     else
     {
       // Bounds of region are in the outside the image area.
       switch (pixelType)
       {
         case PixelType.Gray8:
           shift = this.HistogramValidBits == 0 ? 0 : 8 - this.HistogramValidBits;
           // Used when the shifted region bounds reach outside the image, so the routine gets the
           // image size to clip against.
           HistogramClipByte(histArray, imageWidth, imageHeight, 8 - histBit - shift);
           break;
         case PixelType.Gray16:
           shift = this.HistogramValidBits == 0 ? 0 : HistogramBitCountMax - this.HistogramValidBits;
           HistogramClipWord(histArray, imageWidth, imageHeight, HistogramBitCountMax - histBit - shift);
           break;
       }
     }
   }
 
   /// <summary>
   /// Gets the histogram bit count.
   /// </summary>
   /// <value>
   /// Count of bits of the histogram.
   /// </value>
   internal int HistogramMaskBitCount
   {
     get
     {
       // Same depth as the unmasked histogram. Only the valid-bit setting differs, through
       // HistogramValidBitsMask.
       return PixelHelper.GetComponentBitCount(Image.PixelType);
     }
   }
 
   /// <summary>
   /// Gets number of values can be taken by the histogram.
   /// </summary>
   /// <value>
   /// Count of values of the histogram.
   /// </value>
   internal int HistogramMaskCount
   {
     get
     {
       return PixelHelper.GetComponentValueCount(Image.PixelType);
     }
   }
 
   /// <summary>
   /// Gets or sets the count of valid bits of the mask histogram.
   /// </summary>
   /// <value>
   /// Count of valid bits of the mask histogram.
   /// </value>
   /// <remarks>
   /// Syntax: (int 2, 3, 4, or 5)
   /// 2: 2 bits,
   /// 3: 3 bits,
   /// 4: 4 bits,
   /// 5: 5 bits,...
   /// Automatically set invalid bits to 0.
   /// Default value: 0
   ///
   /// Notes: By a flatbed scanner some Gray8 images may have caused errors. This error occurs usually
   /// only 4-5 histogram bits. The reason of the error may be the low quality of images. Setting 
   /// this property to 8, the problem can be solved.
   /// </remarks>
   internal int HistogramValidBitsMask
   {
     get
     {
       return histogramMaskValidBits;
     }
     set
     {
       // Stored as given, without clamping, and no cached mask histogram is invalidated.
       histogramMaskValidBits = value;
     }
   }
 
   internal UInt32[] GetHistogramMask(Image2d maskImage)
   {
     // Cached under one flag without regard to which mask is passed, like the other mask results.
     if (IsValueUnvalid(SaveBits.HistogramMask))
     {
       CalculateHistogram(maskImage);
       SetValueValid(SaveBits.HistogramMask);
     }
     return histogramMask;
   }
 
   void CalculateHistogram(Image2d maskImage)
   {
     int histBit;
     UInt32[] histArray;
     PixelType pixelType = Image.PixelType;
 
     // Sized and cleared like the main histogram. Unlike it, this path always goes through the
     // mask routines, which receive region, image, mask and offsets.
     if (histogramMask == null || histogramMask.Length != this.HistogramMaskCount)
       histogramMask = new UInt32[this.HistogramMaskCount];
     if (histogramMask != null)
       Array.Clear(histogramMask, 0, this.HistogramMaskCount);
     histArray = histogramMask;
 
     histBit = HistogramMaskBitCount;
 
     int shift = 0;
     switch (pixelType)
     {
       case PixelType.Gray8:
         // The mask valid-bit setting supplies the shift, in the same way as HistogramValidBits
         // does for the main histogram.
         shift = HistogramValidBitsMask == 0 ? 0 : 8 - HistogramValidBitsMask;
         HistogramMaskByte(Region, Image, maskImage, histArray,
           8 - histBit - shift, ChordOffsetX, ChordOffsetY);
         break;
       case PixelType.Gray16:
         shift = HistogramValidBitsMask == 0 ? 0 : HistogramBitCountMax - HistogramValidBitsMask;
         HistogramMaskWord(Region, Image, maskImage, histArray,
           HistogramBitCountMax - histBit - shift, ChordOffsetX, ChordOffsetY);
         break;
     }
   }
 
   /// <summary>
   /// CalculateHistogramRGB 
   /// </summary>
   /// <param name="histograms">arrays[3] of UInt32 histogram outputs (down filled) for each color</param>
   public void CalculateHistogramRGB(UInt32[][] histograms)
   {
     // Uses the current image, region and chord offsets.
     CalculateHistogramRGB(histograms, Image, Region, ChordOffsetX, ChordOffsetY);
   }
 
   /// <summary>
   /// CalculateHistogramRGB 
   /// </summary>
   /// <param name="histograms">arrays[3] of UInt32 histogram outputs (down filled) for each color</param>
   static void CalculateHistogramRGB(UInt32[][] histograms, Image2d image, Region2d region,
     int ofsX, int ofsY)
   {
     PixelType pixelType = image.PixelType;
     // Returns without touching the arrays unless the pixel type is a colour type.
     if (PixelHelper.GetIsColor(pixelType) == false)
       return;
 
     int HistogramCount = PixelHelper.GetComponentValueCount(pixelType);
 
     // Allocates or clears the three channel arrays, which the caller passes as a jagged array
     // with three slots.
     for (int i = 0; i < 3; i++)
     {
       if (histograms[i] == null || histograms[i].Length != HistogramCount)
         histograms[i] = new UInt32[HistogramCount];
       if (histograms[i] != null)
         Array.Clear(histograms[i], 0, HistogramCount);
     }
 
     int imageWidth = image.Width;
     int imageHeight = image.Height;
     switch (pixelType)
     {
       case PixelType.Bgr24:
         HistogramByteRGB(histograms, image, region, ofsX, ofsY,
           imageWidth, imageHeight);
         break;
       case PixelType.Bgr48:
         HistogramWordRGB(histograms, image, region, ofsX, ofsY,
           imageWidth, imageHeight);
         break;
     }
   }
   #endregion Calculating Histogram
 
   #region Nested Types
 
   /// <summary>
   /// Areal material-ratio curve of the region and the core, peak and valley parameters fitted to
   /// it. Update must run before any getter, and HistogramCumulative stays null until then.
   /// </summary>
   public class ArealMaterialRatioFunction
   {
     Measure2dIntensity measure;
     Point[] histogramCumulative;
     /// <summary>
     /// Holds the curve points for the lookups and the sliding-window line fit.
     /// </summary>
     ContinousFunctionInterpolator interpolator = new ContinousFunctionInterpolator();
 
     public double Sk { get; private set; }
     public double Smr1 { get; private set; }
     public double Smr2 { get; private set; }
     public double Spk { get; private set; }
     public double Svk { get; private set; }
     /// <summary>
     /// The fitted line's heights at 0 % and 100 % material ratio, on the same relative height
     /// scale as the curve.
     /// </summary>
     public double YSmr1 { get; private set; }
     public double YSmr2 { get; private set; }
 
     public double GetSmr(double c)
     {
       // Inverse lookup from height to material ratio; it extrapolates along the end segments
       // outside the curve.
       double value = interpolator.GetX(c);
       return value;
     }
 
     public double GetSmc(double mr)
     {
       // Forward lookup from material ratio to height; it returns 0 outside the curve.
       double value = interpolator.GetY(mr);
       return value;
     }
 
     public Point[] HistogramCumulative
     {
       get { return histogramCumulative; }
     }
 
     public void Update(Measure2dIntensity measure)
     {
       // Keeps the measure so the feature step can read minimum and maximum again.
       this.measure = measure;
       CalculateHistogramCumulative();
       CalculateFeatures(histogramCumulative);
     }
 
     void CalculateHistogramCumulative()
     {
       // Uses the full histogram indexed by intensity value, so minimum and maximum are truncated
       // to integer bins.
       uint[] hist = measure.Histogram;
       int minimum = (int)measure.IntensityMinimum();
       int maximum = (int)measure.IntensityMaximum();
       long total = (long)measure.IntensitySum0();
       // One point per value from minimum to maximum. Example: values 10, 11 and 12 with counts 1,
       // 2 and 1 give the points (75, 0), (25, 1) and (0, 2).
       int count = maximum - minimum + 1;
       long cumul = 0;
       histogramCumulative = new Point[count];
       for (int i = 0; i < count; i++)
       {
         cumul += hist[minimum + i];
         double height = i;
         // Percentage of pixels above this level, so the ratio falls from near 100 towards 0 as
         // height rises.
         double ratio = 100.0 * (total - cumul) / total;
         histogramCumulative[i] = new Point(ratio, height);
       }
     }
 
     void CalculateFeatures(Point[] points)
     {
       // Material ratio falls along the points, so the fit and lookups handle descending X.
       interpolator.Points = points;
       double offset, slope;
       // Fits lines over windows 40 % of the ratio range wide. Offset is the line's height at 0 %,
       // and slope × 100 + offset its height at 100 %.
       interpolator.GetMinimalSlopeX(out offset, out slope, 40);
       YSmr1 = offset;
       YSmr2 = slope * 100 + offset;
       Sk = YSmr1 - YSmr2;
       // Ratios where the curve meets the two line heights, found by inverse interpolation.
       Smr1 = interpolator.GetX(YSmr1);
       Smr2 = interpolator.GetX(YSmr2);
       int minimum = (int)measure.IntensityMinimum();
       int maximum = (int)measure.IntensityMaximum();
       Spk = maximum - (minimum + YSmr1);
       Svk = minimum - (minimum + YSmr2);
     }
   }
 
   /// <summary>
   /// Piecewise-linear lookup and least-squares fitting over an ordered array of points; it starts
   /// with an empty array.
   /// </summary>
   class ContinousFunctionInterpolator
   {
     Point[] points = new Point[0];
 
     public Point[] Points
     {
       get { return points; }
       set { points = value; }
     }
 
     public double GetY(double x)
     {
       int count = points.Length;
       // Fewer than two points cannot form a segment, so 0 is returned.
       if (count < 2)
         return 0;
       double result = 0;
       double x0 = points[0].X;
       double y0 = points[0].Y;
       for (int i = 1; i < count; i++)
       {
         double x1 = points[i].X;
         double y1 = points[i].Y;
         // The first segment whose X interval, in either order, contains x according to
         // Common.IsInside is used. With the example curve, x = 50 lies between 75 and 25 and
         // gives height 0.5.
         bool inside = x1 < x0 ? Common.IsInside(x, x1, x0) : Common.IsInside(x, x0, x1);
         if (inside)
         {
           result = Interpolate(x, x0, y0, x1, y1);
           break;
         }
         x0 = x1;
         y0 = y1;
       }
       // Stays 0 when no segment contains x, since there is no extrapolation here.
       return result;
     }
 
     public double GetX(double y)
     {
       int count = points.Length;
       if (count < 2)
         return 0;
       double result = 0;
       double x0 = points[0].X;
       double y0 = points[0].Y;
       // Below the first height it extrapolates along the first segment.
       if (y < y0)
       {
         result = Interpolate(y, y0, x0, points[1].Y, points[1].X);
       }
       else
       {
         double xLast = points[count - 1].X;
         double yLast = points[count - 1].Y;
         // Above the last height it extrapolates along the last segment.
         if (yLast < y)
         {
           result = Interpolate(y, points[count - 2].Y, points[count - 2].X, yLast, xLast);
         }
         else
         {
           // Inside the range the first segment whose heights contain y is used. With the example
           // curve, y = 0.5 lies between 0 and 1 and gives 50 %.
           for (int i = 1; i < count; i++)
           {
             double x1 = points[i].X;
             double y1 = points[i].Y;
             bool inside = y1 < y0 ? Common.IsInside(y, y1, y0) : Common.IsInside(y, y0, y1);
             if (inside)
             {
               result = Interpolate(y, y0, x0, y1, x1);
               break;
             }
             x0 = x1;
             y0 = y1;
           }
         }
       }
       return result;
     }
 
     public void GetMinimalSlopeX(out double offset, out double slope, double percentage)
     {
       offset = slope = 0;
       // The percentage becomes a fraction of the X extent. Example: 40 % of an extent of 75 gives
       // a span of 30.
       percentage /= 100;
       int count = points.Length;
       if (count < 2)
         return;
       double width = Math.Abs(points[count - 1].X - points[0].X);
       double span = percentage * width;
       double xStart = points[0].X;
       int startIndex = 0;
       int endIndex = 0;
       double lastSlope = double.MinValue;
       // Moves the window start one point at a time while each fitted slope is at least the
       // previous one, and stops at the first smaller slope, whose fit is the output. On the
       // example curve the first fit has slope -0.02, the next -0.04, so it stops with offset 2
       // and slope -0.04.
       while (true)
       {
         double xEnd = points[endIndex].X;
         // Extends the window end to the first point more than span away from the start, or to the
         // last point.
         for (; endIndex < count; endIndex++)
         {
           xEnd = points[endIndex].X;
           if (Math.Abs(xEnd - xStart) > span)
             break;
         }
         Lsq(points, xStart, xEnd, out offset, out slope);
         if (!(lastSlope <= slope) || endIndex >= count)
           break;
         lastSlope = slope;
         startIndex++;
         xStart = points[startIndex].X;
       }
     }
 
     void Lsq(Point[] points1, double xstart, double xend, out double offset, out double slope)
     {
       offset = slope = 0;
       if (points1.Length == 0)
         return;
       // Selects the points from the start to the end in the order of the X values.
       Point[] range = GetValidRange(points1, xstart, xend);
       int count = range.Length;
       if (count == 0)
         return;
       double sumX = 0;
       double sumY = 0;
       for (int i = 0; i < count; i++)
       {
         sumX += range[i].X;
         sumY += range[i].Y;
       }
       // Plain least squares: slope is covariance over variance and the line passes through the
       // mean point. For (75, 0) and (25, 1) the slope is -0.02 and the offset 1.5.
       double meanX = sumX / count;
       double meanY = sumY / count;
       double sumXY = 0;
       double sumXX = 0;
       for (int i = 0; i < count; i++)
       {
         double dx = range[i].X - meanX;
         double dy = range[i].Y - meanY;
         sumXY += dx * dy;
         sumXX += dx * dx;
       }
       double covariance = sumXY / count;
       double variance = sumXX / count;
       slope = covariance / variance;
       offset = meanY - slope * meanX;
     }
 
     static Point[] GetValidRange(Point[] points, double xstart1, double xend1)
     {
       int count = points.Length;
       if (count == 0)
         return new Point[0];
       int start = 0;
       int end = 0;
       int i = 0;
       // Two branches handle ascending and descending X. The curve uses the descending one because
       // ratio falls with height.
       if (xstart1 < xend1)
       {
         for (; i < count; i++)
         {
           if (points[i].X >= xstart1)
           {
             start = i;
             break;
           }
         }
         // If no point reaches the end bound, end stays at start and the range holds one point.
         end = start;
         for (; i < count; i++)
         {
           if (points[i].X >= xend1)
           {
             end = i;
             break;
           }
         }
       }
       else
       {
         for (; i < count; i++)
         {
           if (points[i].X <= xstart1)
           {
             start = i;
             break;
           }
         }
         end = start;
         for (; i < count; i++)
         {
           if (points[i].X <= xend1)
           {
             end = i;
             break;
           }
         }
       }
       int length = end - start + 1;
       if (length == 0)
         return new Point[0];
       Point[] range = new Point[length];
       int k = 0;
       // Copies the selected points into a new array, so the caller cannot change the curve
       // through it.
       for (int j = start; j <= end; j++)
         range[k++] = new Point(points[j].X, points[j].Y);
       return range;
     }
 
     static double Interpolate(double x, double x1, double y1, double x2, double y2)
     {
       double result = 0;
       double dx = x2 - x1;
       double dy = y2 - y1;
       // Vertical segment: the mean of the two values is returned instead of dividing by a
       // near-zero width.
       if (Math.Abs(dx) < 1e-30)
       {
         result = (y2 + y1) / 2;
       }
       else
       {
         double slope = dy / dx;
         // Straight-line interpolation, for example x = 1.5 between (1, 10) and (2, 20) gives 15.
         result = slope * (x - x1) + y1;
       }
       return result;
     }
   }
 
   sealed partial class TextureCalculator
   {
     /// <summary>
     /// Fourteen Haralick features, each stored for four directions in haralick.
     /// </summary>
     const int HaralickCount = 14;
     const int TextureLevelMax = 256;
     const int TextureDisplacementMax = 64;
     /// <summary>
     /// Added inside every logarithm so zero probabilities give a finite value instead of negative
     /// infinity.
     /// </summary>
     const double Epsilon = 1e-19;
 
     Image2d densImage;
     Image2d maskImage;
     int textureLevelCount;
     /// <summary>
     /// Square of the level count, set in InitTexture.
     /// </summary>
     int textureLevelCount2;
     int textureDisplacement;
     /// <summary>
     /// Displacement used along diagonals, computed in InitTexture and the TextureDisplacement
     /// setter as the displacement divided by √2 and rounded. Example: 4 gives 3.
     /// </summary>
     int textureDisplacement45;
     /// <summary>
     /// Minus one over ln 2. Multiplying a natural-log sum by it turns it into base 2 and flips the
     /// sign.
     /// </summary>
     double reciLog2;
     int textureBitCount;
     /// <summary>
     /// Raw co-occurrence counts per pair of grey levels. CalcDepMat symmetrises them in place, so
     /// running it again on the same counts doubles them.
     /// </summary>
     int[,] coocCount;
     /// <summary>
     /// One normalised co-occurrence matrix per direction, summing to 1.
     /// </summary>
     double[][,] depMat;
     /// <summary>
     /// Marginal distribution per direction, the row sums of depMat.
     /// </summary>
     double[][] depMatP;
     /// <summary>
     /// Per direction, the distribution of the sum of the two grey levels, with 2 × levels slots.
     /// </summary>
     double[][] depMatXpY;
     /// <summary>
     /// Per direction, the distribution of the absolute difference of the two grey levels.
     /// </summary>
     double[][] depMatXmY;
     /// <summary>
     /// Squared marginal mean from the most recent CalcDepMatP call, whichever direction that was.
     /// It is shared by Haralick3 and Haralick4.
     /// </summary>
     double depmatmean2;
     /// <summary>
     /// Entropies filled by CalcHXY1 and CalcHXY2, each stored with a negated sign.
     /// </summary>
     double hxy1;
     double hxy2;
     double hxy;
     double hx;
     int chordOffsetX;
     int chordOffsetY;
     /// <summary>
     /// Feature index first, direction second, as used by SetHaralick and GetHaralick.
     /// </summary>
     double[,] haralick = new double[HaralickCount, 4];
 
     internal TextureCalculator()
     {
       // Starts at 32 levels and displacement 1 before the arrays are allocated, so their first
       // size follows these defaults.
       TextureLevelCount = 32;
       TextureDisplacement = 1;
       InitTexture();
     }
 
     internal Image2d IntensityImage
     {
       get { return densImage; }
       set { densImage = value; }
     }
 
     internal int TextureLevelCount
     {
       get { return textureLevelCount; }
       set
       {
         if (textureLevelCount != value)
         {
           // Clamped to the range 2 to 256, then rounded up to a power of two. Example: 20 becomes
           // 32 and 300 becomes 256.
           int levelCount = value;
           if (levelCount < 2)
             levelCount = 2;
           if (levelCount > TextureLevelMax)
             levelCount = TextureLevelMax;
           textureBitCount = 0;
           while (textureBitCount < 8)
           {
             if (1 << textureBitCount >= levelCount)
               break;
             textureBitCount++;
           }
           levelCount = 1 << textureBitCount;
           // Arrays are dropped only when the rounded count really changes. InitTexture allocates
           // only while coocCount is null, so dropping them lets a later InitTexture call size
           // them afresh.
           if (textureLevelCount != levelCount)
           {
             textureLevelCount = levelCount;
             ClearTexture();
           }
         }
       }
     }
 
     internal int TextureDisplacement
     {
       get { return textureDisplacement; }
       set
       {
         if (textureDisplacement != value)
         {
           // Clamped to the range 1 to 64. The diagonal displacement is recomputed here.
           textureDisplacement = value;
           if (textureDisplacement < 1)
             textureDisplacement = 1;
           if (textureDisplacement > TextureDisplacementMax)
             textureDisplacement = TextureDisplacementMax;
           textureDisplacement45 = (int)(textureDisplacement / Math.Sqrt(2) + 0.5);
         }
       }
     }
 
     internal int ChordOffsetX
     {
       get { return chordOffsetX; }
       set { chordOffsetX = value; }
     }
 
     internal int ChordOffsetY
     {
       get { return chordOffsetY; }
       set { chordOffsetY = value; }
     }
 
     Image2d MaskImage
     {
       get
       {
         if (!ReferenceEquals(IntensityImage, null))
         {
           // Built on first use and rebuilt when the image size changes. It has the intensity
           // image's size and type, a border made from the two displacements, and every pixel
           // cleared to 0.
           if (ReferenceEquals(maskImage, null) || IntensityImage.Width != maskImage.Width || IntensityImage.Height != maskImage.Height)
           {
             maskImage = new Image2d(IntensityImage.Width, IntensityImage.Height, IntensityImage.PixelType,
               new Image2dBorder(0, textureDisplacement45, textureDisplacement, textureDisplacement45));
             maskImage.Clear(0);
           }
         }
         return maskImage;
       }
     }
 
     internal void Haralick(int i, out double mean, out double range)
     {
       double sum = 0;
       double sum2 = 0;
       // Runs the chosen feature for each of the four directions and reads back the stored value.
       // An index outside 0 to 13 runs nothing and reads whatever the slot holds.
       for (int dir = 0; dir < 4; dir++)
       {
         switch (i)
         {
           case 0: Haralick1(dir); break;
           case 1: Haralick2(dir); break;
           case 2: Haralick3(dir); break;
           case 3: Haralick4(dir); break;
           case 4: Haralick5(dir); break;
           case 5: Haralick6(dir); break;
           case 6: Haralick7(dir); break;
           case 7: Haralick8(dir); break;
           case 8: Haralick9(dir); break;
           case 9: Haralick10(dir); break;
           case 10: Haralick11(dir); break;
           case 11: Haralick12(dir); break;
           case 12: Haralick13(dir); break;
           case 13: Haralick14(dir); break;
         }
         double value = GetHaralick(dir, i);
         sum += value;
         sum2 += value * value;
       }
       // The mean of the four values, and the population standard deviation as the range. Values
       // 1, 2, 3 and 4 give a mean of 2.5 and a range of about 1.118.
       mean = sum / 4;
       double variance = sum2 / 4 - mean * mean;
       // A tiny negative variance from rounding gives a range of 0 instead of the square root of a
       // negative number.
       if (variance < 0)
       {
         range = 0;
         return;
       }
       range = Math.Sqrt(variance);
     }
 
     void ClearTexture()
     {
       // Releases all per-level arrays. haralick is kept because its size does not depend on the
       // level count.
       coocCount = null;
       depMat = null;
       depMatP = null;
       depMatXpY = null;
       depMatXmY = null;
     }
 
     void InitTexture()
     {
       // Does nothing once the arrays exist, so the level count is frozen until ClearTexture runs.
       if (coocCount != null)
         return;
       textureLevelCount2 = TextureLevelCount * TextureLevelCount;
       textureDisplacement45 = (int)(textureDisplacement / Math.Sqrt(2) + 0.5);
       reciLog2 = -1 / Math.Log(2);
       coocCount = new int[TextureLevelCount, TextureLevelCount];
       depMat = new double[4][,];
       for (int dir = 0; dir < 4; dir++)
         depMat[dir] = new double[TextureLevelCount, TextureLevelCount];
       depMatP = new double[4][];
       for (int dir = 0; dir < 4; dir++)
         depMatP[dir] = new double[TextureLevelCount];
       depMatXpY = new double[4][];
       for (int dir = 0; dir < 4; dir++)
         depMatXpY[dir] = new double[2 * TextureLevelCount];
       depMatXmY = new double[4][];
       for (int dir = 0; dir < 4; dir++)
         depMatXmY[dir] = new double[TextureLevelCount];
     }
 
     void SetHaralick(int dir, int ihara, double value)
     {
       haralick[ihara, dir] = value;
     }
 
     double GetHaralick(int dir, int ihara)
     {
       return haralick[ihara, dir];
     }
 
     /// <summary>
     /// Makes the counts symmetric and normalises them. Example: counts [[1, 2], [0, 1]] have a
     /// total of 4 and become [[2, 2], [2, 2]], scaled by 0.125 to 0.25 each.
     /// </summary>
     void CalcDepMat(int dir)
     {
       int[,] cooc = coocCount;
       long total = 0;
       for (int i = 0; i < TextureLevelCount; i++)
       {
         int rowSum = 0;
         int diagonal = cooc[i, i];
         rowSum += diagonal;
         // The diagonal is doubled and each off-diagonal pair becomes the sum of both orders. The
         // symmetric matrix therefore sums to twice total.
         cooc[i, i] = 2 * diagonal;
         for (int j = i + 1; j < TextureLevelCount; j++)
         {
           int pair = cooc[i, j] + cooc[j, i];
           cooc[j, i] = pair;
           cooc[i, j] = pair;
           rowSum += pair;
         }
         total += rowSum;
       }
       double scale = 1;
       // 0.5 / total makes the matrix sum to 1. An empty count keeps a scale of 1, which leaves
       // the matrix all zeros.
       if (total != 0)
         scale = 0.5 / total;
       double[,] matrix = depMat[dir];
       for (int i = 0; i < TextureLevelCount; i++)
       {
         for (int j = 0; j < TextureLevelCount; j++)
         {
           int value = cooc[i, j];
           if (value != 0)
             matrix[i, j] = scale * value;
           else
             matrix[i, j] = 0;
         }
       }
     }
 
     void CalcDepMatP(int dir)
     {
       double mean = 0;
       double[,] matrix = depMat[dir];
       double[] p = depMatP[dir];
       for (int i = 0; i < TextureLevelCount; i++)
       {
         double sum = 0;
         for (int j = 0; j < TextureLevelCount; j++)
         {
           double value = matrix[i, j];
           if (value != 0)
             sum += value;
         }
         p[i] = sum;
         // Accumulates the level-weighted row sums, the marginal mean, which is squared and kept
         // for the correlation and variance features.
         mean += i * sum;
       }
       depmatmean2 = mean * mean;
     }
 
     void CalcDepMatXpY(int dir)
     {
       double[,] matrix = depMat[dir];
       double[] xpy = depMatXpY[dir];
       // Cleared first because the slots are accumulated.
       Array.Clear(xpy, 0, 2 * TextureLevelCount);
       for (int i = 0; i < TextureLevelCount; i++)
       {
         double value = matrix[i, i];
         if (value != 0)
           xpy[2 * i] += value;
       }
       for (int i = 0; i < TextureLevelCount; i++)
       {
         for (int j = i + 1; j < TextureLevelCount; j++)
         {
           double value = matrix[i, j];
           if (value != 0)
             xpy[j + i] += 2 * value;
         }
       }
     }
 
     void CalcDepMatXmY(int dir)
     {
       double[,] matrix = depMat[dir];
       double[] xmy = depMatXmY[dir];
       Array.Clear(xmy, 0, TextureLevelCount);
       double sum = 0;
       for (int i = 0; i < TextureLevelCount; i++)
       {
         double value = matrix[i, i];
         if (value != 0)
           sum += value;
       }
       // Difference 0 is the diagonal. For difference k, the lower band below the diagonal is
       // summed and doubled for the mirrored band.
       xmy[0] = sum;
       for (int k = 1; k < TextureLevelCount; k++)
       {
         sum = 0;
         for (int i = 0; i < TextureLevelCount - k; i++)
         {
           double value = matrix[i + k, i];
           if (value != 0)
             sum += value;
         }
         xmy[k] = 2 * sum;
       }
     }
 
     void CalcHXY1(int dir)
     {
       double[,] matrix = depMat[dir];
       double[] p = depMatP[dir];
       double sumHxy1 = 0;
       double sumHxy = 0;
       double sumHx = 0;
       for (int i = 0; i < TextureLevelCount; i++)
       {
         for (int j = 0; j < TextureLevelCount; j++)
         {
           // hxy1 uses the product of the marginals inside the log, hxy the matrix cell itself.
           double value = matrix[i, j] * Math.Log(p[j] * p[i] + Epsilon);
           if (value != 0)
             sumHxy1 += value;
           value = matrix[i, j] * Math.Log(matrix[i, j] + Epsilon);
           if (value != 0)
             sumHxy += value;
         }
       }
       for (int i = 0; i < TextureLevelCount; i++)
       {
         double value = p[i];
         if (value != 0)
           sumHx += value * Math.Log(value + Epsilon);
       }
       sumHxy1 *= reciLog2;
       sumHxy *= reciLog2;
       sumHx *= reciLog2;
       // All three end up as negated base-2 entropies. The shared sign cancels in the ratio
       // Haralick12 forms.
       hxy1 = -sumHxy1;
       hxy = -sumHxy;
       hx = -sumHx;
     }
 
     void CalcHXY2(int dir)
     {
       double[,] matrix = depMat[dir];
       double[] p = depMatP[dir];
       double sumHxy2 = 0;
       double sumHxy = 0;
       for (int i = 0; i < TextureLevelCount; i++)
       {
         for (int j = 0; j < TextureLevelCount; j++)
         {
           // hxy2 weights the log of the marginal product by that product itself, unlike hxy1.
           double pp = p[j] * p[i];
           double value = pp * Math.Log(pp + Epsilon);
           if (value != 0)
             sumHxy2 += value;
           value = matrix[i, j] * Math.Log(matrix[i, j] + Epsilon);
           if (value != 0)
             sumHxy += value;
         }
       }
       sumHxy2 *= reciLog2;
       sumHxy *= reciLog2;
       // hxy is recomputed here too, so Haralick13 does not depend on Haralick12 having run.
       hxy2 = -sumHxy2;
       hxy = -sumHxy;
     }
 
     void Haralick1(int dir)
     {
       double[,] matrix = depMat[dir];
       // Angular second moment: the sum of squared probabilities, which equals 1 for a single
       // occupied cell.
       double energy = 0;
       for (int i = 0; i < TextureLevelCount; i++)
       {
         for (int j = 0; j < TextureLevelCount; j++)
         {
           double value = matrix[i, j];
           if (value != 0)
             energy += value * value;
         }
       }
       SetHaralick(dir, 0, energy);
     }
 
     void Haralick2(int dir)
     {
       double[] xmy = depMatXmY[dir];
       double contrast = 0;
       // Contrast weights each difference probability by k², so difference 0 adds nothing.
       for (int k = 1; k < TextureLevelCount; k++)
         contrast += xmy[k] * k * k;
       SetHaralick(dir, 1, contrast);
     }
 
     void Haralick3(int dir)
     {
       // Reads the variance Haralick4 stored for this direction.
       double variance = GetHaralick(dir, 3);
       CalcDepMatP(dir);
       double correlation = 0;
       double[,] matrix = depMat[dir];
       // The sum of i × j × p(i, j); row and column 0 are skipped because they add nothing.
       for (int i = 1; i < TextureLevelCount; i++)
       {
         double rowSum = 0;
         for (int j = 1; j < TextureLevelCount; j++)
           rowSum += j * matrix[i, j];
         correlation += i * rowSum;
       }
       // A variance at or below Epsilon gives correlation 1 instead of a division by almost zero.
       if (variance > Epsilon)
         correlation = (correlation - depmatmean2) / variance;
       else
         correlation = 1;
       SetHaralick(dir, 2, correlation);
     }
 
     void Haralick4(int dir)
     {
       double variance = 0;
       CalcDepMatP(dir);
       double[] p = depMatP[dir];
       // The second marginal moment minus the squared mean, using the shared depmatmean2.
       for (int i = 1; i < TextureLevelCount; i++)
         variance += p[i] * i * i;
       variance -= depmatmean2;
       SetHaralick(dir, 3, variance);
     }
 
     void Haralick5(int dir)
     {
       double[] xmy = depMatXmY[dir];
       // Homogeneity: difference 0 counts in full and difference k is weighted by 1 / (1 + k²).
       double homogeneity = xmy[0];
       for (int k = 1; k < TextureLevelCount; k++)
         homogeneity += xmy[k] / (1 + k * k);
       SetHaralick(dir, 4, homogeneity);
     }
 
     void Haralick6(int dir)
     {
       double[] xpy = depMatXpY[dir];
       double sumAverage = 0;
       // Slots 0 to 2 × levels − 2 cover every possible level sum; the last slot stays 0.
       for (int k = 0; k <= 2 * TextureLevelCount - 2; k++)
       {
         double value = xpy[k];
         if (value != 0)
           sumAverage += k * value;
       }
       SetHaralick(dir, 5, sumAverage);
     }
 
     void Haralick7(int dir)
     {
       // Uses the sum average stored by Haralick6 for this direction.
       double sumAverage = GetHaralick(dir, 5);
       double sumVariance = 0;
       double[] xpy = depMatXpY[dir];
       for (int k = 0; k <= 2 * TextureLevelCount - 2; k++)
       {
         double value = xpy[k];
         if (value != 0)
         {
           double diff = k - sumAverage;
           sumVariance += diff * diff * value;
         }
       }
       SetHaralick(dir, 6, sumVariance);
     }
 
     void Haralick8(int dir)
     {
       // Entropy of the sum distribution in bits; reciLog2 makes the result non-negative.
       double sumEntropy = 0;
       double[] xpy = depMatXpY[dir];
       for (int k = 0; k <= 2 * TextureLevelCount - 2; k++)
       {
         double value = xpy[k];
         if (value != 0)
           sumEntropy += value * Math.Log(value + Epsilon);
       }
       sumEntropy *= reciLog2;
       SetHaralick(dir, 7, sumEntropy);
     }
 
     void Haralick9(int dir)
     {
       double entropy = 0;
       double[,] matrix = depMat[dir];
       for (int i = 0; i < TextureLevelCount; i++)
       {
         // The upper triangle is summed and doubled for the mirror half, then the diagonal is
         // added once.
         for (int j = i + 1; j < TextureLevelCount; j++)
         {
           double value = matrix[i, j];
           if (value != 0)
             entropy += value * Math.Log(value + Epsilon);
         }
       }
       entropy *= 2;
       for (int i = 0; i < TextureLevelCount; i++)
       {
         double value = matrix[i, i];
         if (value != 0)
           entropy += value * Math.Log(value + Epsilon);
       }
       entropy *= reciLog2;
       SetHaralick(dir, 8, entropy);
     }
 
     void Haralick10(int dir)
     {
       double sum = 0;
       double sum2 = 0;
       double[] xmy = depMatXmY[dir];
       for (int k = 1; k < TextureLevelCount; k++)
       {
         // Accumulates the first and second moments of the difference distribution; their
         // difference of second moment and squared first moment is the variance.
         double value = xmy[k] * k;
         sum += value;
         sum2 += value * k;
       }
       double differenceVariance = sum2 - sum * sum;
       SetHaralick(dir, 9, differenceVariance);
     }
 
     void Haralick11(int dir)
     {
       double differenceEntropy = 0;
       double[] xmy = depMatXmY[dir];
       // Entropy of the difference distribution in bits.
       for (int k = 0; k < TextureLevelCount; k++)
       {
         double value = xmy[k];
         if (value != 0)
           differenceEntropy += value * Math.Log(value + Epsilon);
       }
       differenceEntropy *= reciLog2;
       SetHaralick(dir, 10, differenceEntropy);
     }
 
     void Haralick12(int dir)
     {
       CalcHXY1(dir);
       double correlation;
       double diff = hxy - hxy1;
       // A zero hx gives 0 instead of a division by zero.
       if (hx != 0)
         correlation = diff / hx;
       else
         correlation = 0;
       SetHaralick(dir, 11, correlation);
     }
 
     void Haralick13(int dir)
     {
       CalcHXY2(dir);
       double correlation = 1 - Math.Exp(-2 * (hxy - hxy2));
       // The absolute value keeps the square root defined when the exponential term exceeds 1.
       correlation = Math.Sqrt(Math.Abs(correlation));
       SetHaralick(dir, 12, correlation);
     }
 
     void Haralick14(int dir)
     {
       // One extra row and column because the matrix is filled from index 1, the layout passed to
       // MatrixOperations. Entry (j, i) sums p(j, k) p(i, k) over k, divided by the marginal
       // product p(j) p(k).
       double[,] q = new double[TextureLevelCount + 1, TextureLevelCount + 1];
       double[,] matrix = depMat[dir];
       double[] p = depMatP[dir];
       for (int i = 0; i < TextureLevelCount; i++)
       {
         for (int j = 0; j < TextureLevelCount; j++)
         {
           q[j + 1, i + 1] = 0;
           for (int k = 0; k < TextureLevelCount; k++)
           {
             double pp = p[j] * p[k];
             // Terms with a zero marginal product are skipped to avoid dividing by zero.
             if (pp != 0)
               q[j + 1, i + 1] += matrix[j, k] * matrix[i, k] / pp;
           }
         }
       }
       double[] realParts = new double[TextureLevelCount + 1];
       double[] imaginaryParts = new double[TextureLevelCount + 1];
       double coefficient = 0;
       MatrixOperations.Balance(q, TextureLevelCount);
       MatrixOperations.Reduction(q, TextureLevelCount);
       // realParts[2] is taken only when Hessenberg reports success; otherwise the coefficient
       // stays 0.
       if (MatrixOperations.Hessenberg(q, TextureLevelCount, realParts, imaginaryParts))
         coefficient = realParts[2];
       SetHaralick(dir, 13, coefficient);
     }
   }
 
   /// <summary>
   /// Cache flags. Stages that build on lower ones include their bits, for example IntensitySum4 =
   /// 31 = 1 + 2 + 4 + 8 + 16, so one composite value both tests and marks the whole chain.
   /// </summary>
   [Flags]
   enum SaveBits : ulong
   {
     IntensitySum0 = 1ul,
     /// <summary>
     /// 3 is the IntensitySum0 bit plus its own bit 2.
     /// </summary>
     IntensitySum1 = 3ul,
     IntensitySum2 = 7ul,
     IntensitySum3 = 15ul,
     IntensitySum4 = 31ul,
     SumInner0 = 32ul,
     /// <summary>
     /// 96 is the SumInner0 bit 32 plus its own bit 64.
     /// </summary>
     SumInner1 = 96ul,
     SumOuter0 = 128ul,
     SumOuter1 = 384ul,
     IntensityMinMax = 512ul,
     IntensityEntropy = 1024ul,
     IntensityEnergy = 2048ul,
     Coocurrence = 4096ul,
     Histogram = 8192ul,
     HistogramMask = 16384ul,
     Moments11 = 32768ul,
     /// <summary>
     /// 98304 is the Moments11 bit 32768 plus its own bit 65536.
     /// </summary>
     Moments21 = 98304ul,
     Moments31 = 229376ul,
     Moments1 = 262144ul,
     /// <summary>
     /// 786432 is the Moments1 bit 262144 plus its own bit 524288.
     /// </summary>
     Moments2 = 786432ul,
     Moments3 = 1835008ul,
     Moments2C1 = 2097152ul,
     /// <summary>
     /// 6291456 is the Moments2C1 bit 2097152 plus its own bit 4194304.
     /// </summary>
     Moments3C1 = 6291456ul,
     Moments2C = 8388608ul,
     /// <summary>
     /// 25165824 is the Moments2C bit 8388608 plus its own bit 16777216.
     /// </summary>
     Moments3C = 25165824ul,
     Ellipse1 = 33554432ul,
     Ellipse = 67108864ul,
     MomentsHu1 = 134217728ul,
     MomentsHu = 268435456ul,
     HistogramUnified = 536870912ul,
     MinPos = 1073741824ul,
     MaxPos = 2147483648ul,
     ThresholdMaximumPeak = 4294967296ul,
     ThresholdOtsu = 8589934592ul,
     ThresholdIsoData = 17179869184ul,
     ThresholdThreeSigma = 34359738368ul,
     ThresholdTriangle = 68719476736ul,
     IntensitySum0Mask = 137438953472ul,
     /// <summary>
     /// The mask sums repeat the plain-sum pattern on a base bit of 2 to the power 37: this value
     /// is 3 times that base, and the next three are 7, 15 and 31 times it.
     /// </summary>
     IntensitySum1Mask = 412316860416ul,
     IntensitySum2Mask = 962072674304ul,
     IntensitySum3Mask = 2061584302080ul,
     IntensitySum4Mask = 4260607557632ul,
     /// <summary>
     /// Single bits 2 to the power 42 and 43, above every mask-sum bit.
     /// </summary>
     IntensityMinMaxMask = 4398046511104ul,
     HistogramCumulative = 8796093022208ul,
   }
 
   /// <summary>
   /// One bit per Haralick feature, tested and set only through the texture mask.
   /// </summary>
   [Flags]
   enum TextureSaveBits : int
   {
     Haralick01 = 1,
     Haralick02 = 2,
     Haralick03 = 4,
     Haralick04 = 8,
     Haralick05 = 16,
     Haralick06 = 32,
     Haralick07 = 64,
     Haralick08 = 128,
     Haralick09 = 256,
     Haralick10 = 512,
     Haralick11 = 1024,
     Haralick12 = 2048,
     Haralick13 = 4096,
     Haralick14 = 8192,
   }
 
   #endregion Nested Types
   #region Region pixel kernels

   /// <summary>
   /// Visits the pixels of the region's chords, shifted by (ofsX, ofsY) and clipped to the
   /// image, that lie where the mask (when given) is not zero; the mask is read at the same image
   /// coordinates.
   /// </summary>
   static unsafe void VisitRegion(Image2d image, Region2d region, int ofsX, int ofsY, Image2d maskImage, Action<int, int, double> visit)
   {
     Chord[] chords = region == null ? null : region.GetChords();
     if (chords == null || ReferenceEquals(image, null))
       return;
     image.BeginAccess();
     if (!ReferenceEquals(maskImage, null))
       maskImage.BeginAccess();
     try
     {
       Image2dData data = image.Data;
       byte** lines = (byte**)data.dataLines;
       byte** maskLines = ReferenceEquals(maskImage, null) ? null : (byte**)maskImage.Data.dataLines;
       PixelType pixelType = data.PixelType;
       for (int i = 0; i < chords.Length; i++)
       {
         int y = chords[i].Y + ofsY;
         if (y < 0 || y >= data.height)
           continue;
         int xStart = Math.Max(0, chords[i].X + ofsX);
         int xEnd = Math.Min(data.width, chords[i].X + ofsX + chords[i].Length);
         byte* line = lines[y];
         for (int x = xStart; x < xEnd; x++)
         {
           if (maskLines != null && maskLines[y][x] == 0)
             continue;
           double value;
           switch (pixelType)
           {
             case PixelType.Gray8: value = line[x]; break;
             case PixelType.Gray16: value = ((ushort*)line)[x]; break;
             case PixelType.Gray32Float: value = ((float*)line)[x]; break;
             default:
               throw new InvalidOperationException("Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
           }
           visit(x, y, value);
         }
       }
     }
     finally
     {
       if (!ReferenceEquals(maskImage, null))
         maskImage.EndAccess();
       image.EndAccess();
     }
   }

   /// <summary>
   /// Power sums of the region's intensities: sums[k] = sum of value^k for k = 0..order (sums[0]
   /// is the pixel count).
   /// </summary>
   void IntensitySums(double[] sums, Image2d image, int order, Image2d maskImage, bool absolute)
   {
     for (int k = 0; k <= order; k++)
       sums[k] = 0;
     VisitRegion(image, Region, ChordOffsetX, ChordOffsetY, maskImage, (x, y, value) =>
     {
       if (absolute)
         value = Math.Abs(value);
       double power = 1;
       for (int k = 0; k <= order; k++)
       {
         sums[k] += power;
         power *= value;
       }
     });
   }
   void IntensitySum1Byte(double[] sums, Image2d image) { IntensitySums(sums, image, 1, null, false); }
   void IntensitySum1MaskByte(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 1, maskImage, false); }
   void IntensitySum1Word(double[] sums, Image2d image) { IntensitySums(sums, image, 1, null, false); }
   void IntensitySum1MaskWord(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 1, maskImage, false); }
   void IntensitySum1Float(double[] sums, Image2d image) { IntensitySums(sums, image, 1, null, false); }
   void IntensitySum1MaskFloat(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 1, maskImage, false); }
   void IntensitySum2Byte(double[] sums, Image2d image) { IntensitySums(sums, image, 2, null, false); }
   void IntensitySum2MaskByte(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 2, maskImage, false); }
   void IntensitySum2Word(double[] sums, Image2d image) { IntensitySums(sums, image, 2, null, false); }
   void IntensitySum2MaskWord(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 2, maskImage, false); }
   void IntensitySum2Float(double[] sums, Image2d image) { IntensitySums(sums, image, 2, null, false); }
   void IntensitySum2MaskFloat(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 2, maskImage, false); }
   void IntensitySum3Byte(double[] sums, Image2d image) { IntensitySums(sums, image, 3, null, false); }
   void IntensitySum3MaskByte(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 3, maskImage, false); }
   void IntensitySum3Word(double[] sums, Image2d image) { IntensitySums(sums, image, 3, null, false); }
   void IntensitySum3MaskWord(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 3, maskImage, false); }
   void IntensitySum3Float(double[] sums, Image2d image) { IntensitySums(sums, image, 3, null, false); }
   void IntensitySum3MaskFloat(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 3, maskImage, false); }
   void IntensitySum4Byte(double[] sums, Image2d image) { IntensitySums(sums, image, 4, null, false); }
   void IntensitySum4MaskByte(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 4, maskImage, false); }
   void IntensitySum4Word(double[] sums, Image2d image) { IntensitySums(sums, image, 4, null, false); }
   void IntensitySum4MaskWord(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 4, maskImage, false); }
   void IntensitySum4Float(double[] sums, Image2d image) { IntensitySums(sums, image, 4, null, false); }
   void IntensitySum4MaskFloat(double[] sums, Image2d image, Image2d maskImage) { IntensitySums(sums, image, 4, maskImage, false); }
   void IntensitySum1AbsFloat(double[] sums, Image2d image) { IntensitySums(sums, image, 1, null, true); }

   /// <summary>
   /// Minimum (minMax[0]) and maximum (minMax[1]) of the image under the region shifted by
   /// (ofsX, ofsY); both stay 0 for an empty region.
   /// </summary>
   internal static void MinMaxWord(Image2d image, Region2d region, float[] minMax, int ofsX, int ofsY)
   {
     MinMax(image, region, minMax, ofsX, ofsY, null);
   }

   internal static void MinMaxMaskWord(Image2d image, Region2d region, float[] minMax, int ofsX, int ofsY, Image2d maskImage)
   {
     MinMax(image, region, minMax, ofsX, ofsY, maskImage);
   }

   static void MinMax(Image2d image, Region2d region, float[] minMax, int ofsX, int ofsY, Image2d maskImage)
   {
     float min = float.MaxValue;
     float max = float.MinValue;
     VisitRegion(image, region, ofsX, ofsY, maskImage, (x, y, value) =>
     {
       if (value < min)
         min = (float)value;
       if (value > max)
         max = (float)value;
     });
     if (min > max)
       min = max = 0;
     minMax[0] = min;
     minMax[1] = max;
   }

   void MinMaxByte(float[] minMax, int ofsX, int ofsY) { MinMax(Image, Region, minMax, ofsX, ofsY, null); }
   void MinMaxFloat(float[] minMax, int ofsX, int ofsY) { MinMax(Image, Region, minMax, ofsX, ofsY, null); }
   void MinMaxMaskByte(float[] minMax, int ofsX, int ofsY, Image2d maskImage) { MinMax(Image, Region, minMax, ofsX, ofsY, maskImage); }
   void MinMaxMaskFloat(float[] minMax, int ofsX, int ofsY, Image2d maskImage) { MinMax(Image, Region, minMax, ofsX, ofsY, maskImage); }

   /// <summary>
   /// The first pixel (in chord order) whose value equals the given extreme, in region
   /// coordinates (without the chord offset).
   /// </summary>
   void FindPosition(float value, ref Point position)
   {
     bool found = false;
     Point result = position;
     int ofsX = ChordOffsetX;
     int ofsY = ChordOffsetY;
     VisitRegion(Image, Region, ofsX, ofsY, null, (x, y, v) =>
     {
       if (!found && (float)v == value)
       {
         result = new Point(x - ofsX, y - ofsY);
         found = true;
       }
     });
     position = result;
   }

   void MinPosByte(float[] minMax, ref Point position) { FindPosition(minMax[0], ref position); }
   void MinPosWord(float[] minMax, ref Point position) { FindPosition(minMax[0], ref position); }
   void MinPosFloat(float[] minMax, ref Point position) { FindPosition(minMax[0], ref position); }
   void MaxPosByte(float[] minMax, ref Point position) { FindPosition(minMax[1], ref position); }
   void MaxPosWord(float[] minMax, ref Point position) { FindPosition(minMax[1], ref position); }
   void MaxPosFloat(float[] minMax, ref Point position) { FindPosition(minMax[1], ref position); }

   /// <summary>
   /// Intensity-weighted moments in region coordinates (the pixel's position without the chord
   /// offset), in the layout of MomentsCentral2/3: [0]=sum v, [1]=sum v x, [2]=sum v y, [3]=sum v x^2,
   /// [4]=sum v x y, [5]=sum v y^2, [6..9]=sum v x^3, v x^2 y, v x y^2, v y^3; order 1 fills 0..2,
   /// order 2 fills 0..5, order 3 all ten.
   /// </summary>
   void IntensityMoments(double[] moments, int order)
   {
     int count = order == 1 ? 3 : order == 2 ? 6 : 10;
     Array.Clear(moments, 0, count);
     int ofsX = ChordOffsetX;
     int ofsY = ChordOffsetY;
     VisitRegion(Image, Region, ofsX, ofsY, null, (px, py, v) =>
     {
       double x = px - ofsX;
       double y = py - ofsY;
       moments[0] += v;
       moments[1] += v * x;
       moments[2] += v * y;
       if (order < 2)
         return;
       moments[3] += v * x * x;
       moments[4] += v * x * y;
       moments[5] += v * y * y;
       if (order < 3)
         return;
       moments[6] += v * x * x * x;
       moments[7] += v * x * x * y;
       moments[8] += v * x * y * y;
       moments[9] += v * y * y * y;
     });
   }
   void IntensityMoments1Byte(double[] moments) { IntensityMoments(moments, 1); }
   void IntensityMoments1Word(double[] moments) { IntensityMoments(moments, 1); }
   void IntensityMoments1Float(double[] moments) { IntensityMoments(moments, 1); }
   void IntensityMoments2Byte(double[] moments) { IntensityMoments(moments, 2); }
   void IntensityMoments2Word(double[] moments) { IntensityMoments(moments, 2); }
   void IntensityMoments2Float(double[] moments) { IntensityMoments(moments, 2); }
   void IntensityMoments3Byte(double[] moments) { IntensityMoments(moments, 3); }
   void IntensityMoments3Word(double[] moments) { IntensityMoments(moments, 3); }
   void IntensityMoments3Float(double[] moments) { IntensityMoments(moments, 3); }

   /// <summary>
   /// Counts the region's pixels into histogram bins: bin = value >> shift, values beyond the
   /// last bin count in the last one. The region is clipped to the image, so the fast and the
   /// clipping forms are the same.
   /// </summary>
   void CountHistogram(UInt32[] histArray, int shift)
   {
     int last = histArray.Length - 1;
     VisitRegion(Image, Region, ChordOffsetX, ChordOffsetY, null, (x, y, value) =>
     {
       int bin = ((int)value) >> shift;
       histArray[bin < last ? bin : last]++;
     });
   }

   void HistogramByte(UInt32[] histArray, int shift) { CountHistogram(histArray, shift); }
   void HistogramWord(UInt32[] histArray, int shift) { CountHistogram(histArray, shift); }
   void HistogramClipByte(UInt32[] histArray, int imageWidth, int imageHeight, int shift) { CountHistogram(histArray, shift); }
   void HistogramClipWord(UInt32[] histArray, int imageWidth, int imageHeight, int shift) { CountHistogram(histArray, shift); }

   /// <summary>
   /// Histogram of the image values inside the region (shifted by ofsX, ofsY) where the mask is
   /// not zero.
   /// </summary>
   static void HistogramMask(Region2d region, Image2d image, Image2d maskImage, UInt32[] histArray, int shift, int ofsX, int ofsY)
   {
     int last = histArray.Length - 1;
     VisitRegion(image, region, ofsX, ofsY, maskImage, (x, y, value) =>
     {
       int bin = ((int)value) >> shift;
       histArray[bin < last ? bin : last]++;
     });
   }

   static void HistogramMaskByte(Region2d region, Image2d image, Image2d maskImage, UInt32[] histArray, int shift, int ofsX, int ofsY) { HistogramMask(region, image, maskImage, histArray, shift, ofsX, ofsY); }
   static void HistogramMaskWord(Region2d region, Image2d image, Image2d maskImage, UInt32[] histArray, int shift, int ofsX, int ofsY) { HistogramMask(region, image, maskImage, histArray, shift, ofsX, ofsY); }

   /// <summary>
   /// The values of the region's pixels in chord order.
   /// </summary>
   double[] GetPixelValues(int ofsX, int ofsY)
   {
     var values = new System.Collections.Generic.List<double>();
     VisitRegion(Image, Region, ofsX, ofsY, null, (x, y, value) => values.Add(value));
     return values.ToArray();
   }

   double[] GetPixelValuesByte(int ofsX, int ofsY) { return GetPixelValues(ofsX, ofsY); }
   double[] GetPixelValuesWord(int ofsX, int ofsY) { return GetPixelValues(ofsX, ofsY); }
   double[] GetPixelValuesFloat(int ofsX, int ofsY) { return GetPixelValues(ofsX, ofsY); }

   /// <summary>
   /// The image position (x, y) and value (z) of each pixel of the region, in chord order;
   /// returns the pixel count.
   /// </summary>
   int GetValues(ref double[] xcoord, ref double[] ycoord, ref double[] zcoord, int ofsX, int ofsY)
   {
     var xs = new System.Collections.Generic.List<double>();
     var ys = new System.Collections.Generic.List<double>();
     var zs = new System.Collections.Generic.List<double>();
     VisitRegion(Image, Region, ofsX, ofsY, null, (x, y, value) =>
     {
       xs.Add(x);
       ys.Add(y);
       zs.Add(value);
     });
     xcoord = xs.ToArray();
     ycoord = ys.ToArray();
     zcoord = zs.ToArray();
     return zs.Count;
   }

   int GetValuesByte(ref double[] xcoord, ref double[] ycoord, ref double[] zcoord, int ofsX, int ofsY) { return GetValues(ref xcoord, ref ycoord, ref zcoord, ofsX, ofsY); }
   int GetValuesWord(ref double[] xcoord, ref double[] ycoord, ref double[] zcoord, int ofsX, int ofsY) { return GetValues(ref xcoord, ref ycoord, ref zcoord, ofsX, ofsY); }
   int GetValuesFloat(ref double[] xcoord, ref double[] ycoord, ref double[] zcoord, int ofsX, int ofsY) { return GetValues(ref xcoord, ref ycoord, ref zcoord, ofsX, ofsY); }

   #endregion
}

/*
 * Supplies 2D features for a set of marked regions. Frame areas come straight from
 * ImageAnalysisSetting.MeasureFrame, either raw or multiplied by ScaleXY, while intensity-based
 * region features are read from measurement modules held in IntensityCollection. GetModule is the
 * shared path for those reads: it finds the mask module stored under RegionsMaskImage and, when a
 * name is given, a second module for a density image, and before returning it pushes the Region of
 * RegionInstanceParent into the collection. SetImageSize records the image size and makes a
 * rectangle over the whole image the measured Region. Each feature's Feature attribute names, by
 * enum value, the MeasureStatistic class that summarizes it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Regions - Features.
  /// </summary>
  [MeasurementModule(false)]
  public class Measure2dRegions:Measure2dBase
  {
    #region Fields
    /// <summary>
    /// Name of region image.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint")]
    public const string RegionsMaskImage = @"RegionsMaskImage";

    /// <summary>
    /// Name of region image.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint")]
    public const string RegionsFrameImage = @"RegionsFrameImage";

    /// <summary>
    /// IntensityCollection list of intensity measurement module.
    /// </summary>
    private Measure2dIntensityCollection intensityCollection;

    /// <summary>
    /// Reference to the parent region instance.
    /// </summary>
    private Region2dInstance regionInstanceParent;

    /// <summary>
    /// Image width.
    /// </summary>
    private int imageWidth;

    /// <summary>
    /// Image height.
    /// </summary>
    private int imageHeight;

    /// <summary>
    /// Region covering the whole image.
    /// </summary>
    private Region2d wholeImageRegion = new Region2d();
    #endregion

    #region Initialization
        #endregion
    #region Serialization
        #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the collection of intensity measurement modules.
    /// </summary>
    public Measure2dIntensityCollection IntensityCollection
    {
      get
      {
        // While this is null, GetModule returns null at once and no intensity module is consulted
        // by any feature.
        return this.intensityCollection;
      }
      set
      {
        // Only the reference is stored; the collection's Region is assigned again by GetModule on
        // each successful lookup when RegionInstanceParent is set.
        this.intensityCollection = value;
      }
    }

    /// <summary>
    /// Gets or sets the reference to parent region instance.
    /// </summary>
    public Region2dInstance RegionInstanceParent
    {
      get
      {
        // GetModule copies this instance's Region into IntensityCollection.Region on every
        // successful lookup; when the parent is null the collection keeps whichever Region it
        // already had.
        return this.regionInstanceParent;
      }
      set
      {
        this.regionInstanceParent = value;
      }
    }
#endregion

    #region Implementation
      /// <summary>
      /// Gets ImageWidth.
      /// </summary>
      internal int ImageWidth
      {
        get
        {
          // Zero until one of the SetImageSize overloads has run.
          return this.imageWidth;
        }
      }

      /// <summary>
      /// Gets ImageHeight.
      /// </summary>
      internal int ImageHeight
      {
        get
        {
          // Written only together with ImageWidth in SetImageSize, so the two always describe the
          // same image.
          return this.imageHeight;
        }
      }

      /// <summary>
      /// Set Whole image sise.
      /// </summary>
      /// <param name="imageAccessor">Image to measure.</param>
      internal void SetImageSize(ImageAccessor imageAccessor)
      {
        // Only SizeX and SizeY of Bounds are read; the rectangle below always starts at 0, 0.
        this.imageWidth = imageAccessor.Bounds.SizeX;
        this.imageHeight = imageAccessor.Bounds.SizeY;

        // The same wholeImageRegion instance is reset on every call instead of a new Region being
        // created; a 1024 x 768 image gives SetRectangle(0, 0, 1024, 768).
        this.wholeImageRegion.SetRectangle(0, 0, this.imageWidth, this.imageHeight);
        // From here on measurement covers the whole image: whatever Region was set before this
        // call is replaced by the whole-image rectangle.
        this.Region = this.wholeImageRegion;
      }

      /// <summary>
      /// Set Whole image sise.
      /// </summary>
      /// <param name="width">Width.</param>
      /// <param name="height">Height.</param>
      internal void SetImageSize(int width, int height)
      {
        // Behaves like the ImageAccessor overload for callers that know the size without an image;
        // width and height are taken as given, with no range check.
        this.imageWidth = width;
        this.imageHeight = height;

        this.wholeImageRegion.SetRectangle(0, 0, this.imageWidth, this.imageHeight);
        this.Region = this.wholeImageRegion;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(Measure2dRegions src)
      {
        // Only the state handled by Measure2dBase.Copy is transferred; IntensityCollection,
        // RegionInstanceParent and the stored image size of this instance are not touched.
        base.Copy(src);
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        // The clone is filled through Copy, so it shares only what the base Copy transfers and
        // starts without an intensity collection or parent region.
        Measure2dRegions measureRegions = new Measure2dRegions();
        measureRegions.Copy(this);
        return measureRegions;
      }

      /// <summary>
      /// Gets area of image(s).
      /// </summary>
      /// <returns>Area of image + scale in pixels.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.Pixel2, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
      public double FrameArea1()
      {
        // Raw frame area in pixels squared, matching MeasureUnitType.Pixel2; unlike FrameArea no
        // scaling is applied.
        return this.ImageAnalysisSetting.MeasureFrame.AreaOfAllFrames;
      }

      /// <summary>
      /// Gets area of image(s).
      /// </summary>
      /// <returns>Area of image.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit2, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
      public double FrameArea()
      {
        // Converts the pixel area with ScaleXY: AreaOfAllFrames = 10000 and ScaleXY = 0.25 give
        // 2500 in GeomUnit2. Both values are read on every call, so later changes to the frame or
        // scale show up at once.
        return this.ImageAnalysisSetting.MeasureFrame.AreaOfAllFrames * this.ScaleXY;
      }

      /// <summary>
      /// Gets number of Regions.
      /// </summary>
      /// <returns>Returns number of Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.Count, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", MeasureStatisticType.Sum0, "1", false, true)]
      public int RegionsCount()
      {
        // Sum0 in the attribute maps to MeasureStatisticSum0, whose single-value Accumulate
        // ignores the value and adds one, so three accumulated regions give a total of 3.
        return 0;
      }

      /// <summary>
      /// Gets Bound Left of Regions.
      /// </summary>
      /// <returns>Returns Bound Left of Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Min, "Feature.BoundLeft()", false, true)]
      public double RegionsBoundLeft()
      {
        // MeasureStatisticType.Min maps to MeasureStatisticMin, which keeps the smallest
        // accumulated value; left and top bounds are summarized this way, right and bottom with
        // Max.
        return 0;
      }

      /// <summary>
      /// Gets Bound Top of Regions.
      /// </summary>
      /// <returns>Returns Bound Top of Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Min, "Feature.BoundTop()", false, true)]
      public double RegionsBoundTop()
      {
        return 0;
      }

      /// <summary>
      /// Gets Bound Right of Regions.
      /// </summary>
      /// <returns>Returns Bound Right of Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Max, "Feature.BoundRight()", false, true)]
      public double RegionsBoundRight()
      {
        // MeasureStatisticType.Max maps to MeasureStatisticMax, so accumulating 12, 40 and 25
        // leaves 40 as the summary value.
        return 0;
      }

      /// <summary>
      /// Gets Bound Bottom of Regions.
      /// </summary>
      /// <returns>Returns Bound Bottom of Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Max, "Feature.BoundBottom()", false, true)]
      public double RegionsBoundBottom()
      {
        return 0;
      }

      /// <summary>
      /// Gets area in pixels of all Regions.
      /// </summary>
      /// <returns>Returns area in pixels of all Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.Pixel2, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Sum1, "Feature.Area1()", false, true)]
      public int RegionsArea1()
      {
        // Sum1 maps to MeasureStatisticSum1, which adds every accumulated value: region areas of
        // 120 and 80 pixels summarize to 200.
        return 0;
      }

      /// <summary>
      /// Gets area of all Regions.
      /// </summary>
      /// <returns>Returns area of all Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit2, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Sum1, "Feature.Area()", true, true)]
      public double RegionsArea()
      {
        // The result stays 0 when GetModule finds no intensity collection or no module stored
        // under RegionsMaskImage.
        double result = 0;
        Image2d maskImage;
        // An empty name makes GetModule return the mask module itself and set
        // IntensityCollection.Region from RegionInstanceParent when one is present; maskImage is
        // filled but not used here.
        Measure2dIntensity measureModule = this.GetModule(string.Empty, out maskImage);
        if (measureModule != null)
        {
          // IntensitySum0Mask is applied to the mask module's own image.
          result = measureModule.IntensitySum0Mask(measureModule.Image);
        }

        return result;
      }

      /// <summary>
      /// Gets mean area of all Regions.
      /// </summary>
      /// <returns>Returns mean area of all Regions.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit2, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.Mean, "Feature.Area()", false, true)]
      public double RegionsMeanArea()
      {
        // Mean maps to MeasureStatisticMean: each accumulated value adds 1 to sum0 and the value
        // to sum1, so areas 10 and 30 give sum0 = 2 and sum1 = 40 for Calc.Mean.
        return 0;
      }

      /// <summary>
      /// Gets area of all Regions in percent of image area.
      /// </summary>
      /// <returns>Returns area of all Regions in percent of image area.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Geometric, MeasureUnitType.Percentage, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", MeasureStatisticType.MeanPercentage, "Feature.Area1()", "Measure.MeasureFrame.AreaOfAllFrames", false, true)]
      public double RegionsAreaPercentage()
      {
        // MeanPercentage maps to MeasureStatisticMeanPercentage, which sums the accumulated values
        // and reports 100 times Calc.Mean of a normalization value and that sum; the attribute
        // lists Measure.MeasureFrame.AreaOfAllFrames as an extra argument next to the feature.
        return 0;
      }

      /// <summary>
      /// Gets X coordinate of mean center of all Regions.
      /// </summary>
      /// <returns>Returns X coordinate of mean center of all Regions.</returns>
      public double RegionsMeanCenterX()
      {
        // Unlike the neighbouring features, this method carries no Feature attribute.
        return 0;
      }

      /// <summary>
      /// Gets Y coordinate of mean center of all Regions.
      /// </summary>
      /// <returns>Returns Y coordinate of mean center of all Regions.</returns>
      public double RegionsMeanCenterY()
      {
        return 0;
      }

      /// <summary>
      /// Gets sum of intensity. Intensity are not scaled before calculated sum.
      /// </summary>
      /// <returns>Returns sum of intensity.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.None, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Sum1, "Feature.IntensitySum0(ReplaceChannelNameReplace)", false, true)]
      public double RegionsIntensitySum0()
      {
        // Sum1 maps to MeasureStatisticSum1, so the per-region values named in the attribute are
        // simply added across regions and frames; the same holds for IntensitySum1 and
        // IntensitySum2 below.
        return 0;
      }

      /// <summary>
      /// Gets area of all Regions weighted by intensity.
      /// </summary>
      /// <returns>Returns area of all Regions weighted by intensity.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Sum1, "Feature.IntensitySum1(ReplaceChannelNameReplace)", false, true)]
      public double RegionsIntensitySum1()
      {
        return 0;
      }

      /// <summary>
      /// Gets sum of squared intensity. Intensity are not scaled before calculated sum.
      /// </summary>
      /// <returns>Returns sum of squared intensity.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit2, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Sum1, "Feature.IntensitySum2(ReplaceChannelNameReplace)", false, true)]
      public double RegionsIntensitySum2()
      {
        return 0;
      }

      /// <summary>
      /// Gets mean intensity of Regions weighted by area.
      /// </summary>
      /// <param name="densImageName">Name of density image. If empty the main image is used.</param>
      /// <returns>Returns mean intensity of Regions weighted by area.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Mean2, "Feature.IntensitySum0(ReplaceChannelNameReplace), Feature.IntensitySum1(ReplaceChannelNameReplace)", true, true)]
      public double RegionsIntensityMean(string densImageName)
      {
        double result = 0;
        Image2d maskImage;
        // With a non-empty name, GetModule returns the module registered under that density image,
        // and maskImage receives the image of the module stored under RegionsMaskImage. Mean2 in
        // the attribute maps to MeasureStatisticMean2, which adds each region's IntensitySum0 and
        // IntensitySum1 into two totals for Calc.Mean.
        Measure2dIntensity measureModule = this.GetModule(densImageName, out maskImage);
        if (measureModule != null)
        {
          // The density module's IntensityMeanMask receives the mask module's image, so the result
          // draws on both modules.
          result = measureModule.IntensityMeanMask(maskImage);
        }
        else
        {
          Image2d originalDensImage;
          Measure2dIntensity measureModule2 = this.GetModule(densImageName, out originalDensImage);
          if (measureModule2 != null)
          {
            result = measureModule2.IntensityMeanMask(originalDensImage);
          }
        }

        return result;
      }

      /// <summary>
      /// Gets intensity standard deviation of Regions weighted by area.
      /// </summary>
      /// <param name="densImageName">Name of density image. If empty the main image is used.</param>
      /// <returns>Returns intensity standard deviation of Regions weighted by area.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Std3, "Feature.IntensitySum0(ReplaceChannelNameReplace), Feature.IntensitySum1(ReplaceChannelNameReplace), Feature.IntensitySum2(ReplaceChannelNameReplace)", true, true)]
      public double RegionsIntensityStd(string densImageName)
      {
        // Std3 maps to MeasureStatisticStd3, which adds each region's IntensitySum0, IntensitySum1
        // and IntensitySum2 into three totals and passes them to Calc.Std.
        double result = 0;
        Image2d maskImage;
        Measure2dIntensity measureModule = this.GetModule(densImageName, out maskImage);
        if (measureModule != null)
        {
          result = measureModule.IntensityMeanMask(maskImage);
        }

        return result;
      }

      /// <summary>
      /// Gets minumum intensity of Regions weighted by area.
      /// </summary>
      /// <param name="densImageName">Name of density image. If empty the main image is used.</param>
      /// <returns>Returns minumum intensity of Regions weighted by area.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Min, "Feature.IntensityMinimum(ReplaceChannelNameReplace)", true, true)]
      public double RegionsIntensityMinimum(string densImageName)
      {
        // Min maps to MeasureStatisticMin, so the summary is the smallest per-region
        // IntensityMinimum; an empty summary reports 0.
        double result = 0;
        Image2d maskImage;
        Measure2dIntensity measureModule = this.GetModule(densImageName, out maskImage);

        return result;
      }

      /// <summary>
      /// Gets maximum intensity of Regions weighted by area.
      /// </summary>
      /// <param name="densImageName">Name of density image. If empty the main image is used.</param>
      /// <returns>Returns maximum intensity of Regions weighted by area.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Max, "Feature.IntensityMaximum(ReplaceChannelNameReplace)", true, true)]
      public double RegionsIntensityMaximum(string densImageName)
      {
        // Max maps to MeasureStatisticMax, so the summary is the largest per-region
        // IntensityMaximum; an empty summary reports 0.
        double result = 0;
        Image2d maskImage;
        Measure2dIntensity measureModule = this.GetModule(densImageName, out maskImage);

        return result;
      }

      /// <summary>
      /// Gets intensity range of Regions weighted by area.
      /// </summary>
      /// <param name="densImageName">Name of density image. If empty the main image is used.</param>
      /// <returns>Returns intensity range of Regions weighted by area.</returns>
      [Feature(FeatureGroup.Features2d, FeatureHierarchy.Intensity, MeasureUnitType.IntensityUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayPalette", MeasureStatisticType.Range2, "Feature.IntensityMinimum(ReplaceChannelNameReplace), Feature.IntensityMaximum(ReplaceChannelNameReplace)", true, true)]
      public double RegionsIntensityRange(string densImageName)
      {
        // Range2 maps to MeasureStatisticRange2, which takes each region's IntensityMinimum and
        // IntensityMaximum as a pair: the pairs (3, 7) and (1, 5) give 7 - 1 = 6.
        double result = 0;
        Image2d maskImage;
        Measure2dIntensity measureModule = this.GetModule(densImageName, out maskImage);

        return result;
      }

      /// <summary>
      /// Get the intensity analyzer. Set all Region properties.
      /// </summary>
      /// <param name="densImageName">Name of the image. If empty the current image is measured.</param>
      /// <param name="maskImage">Mask image.</param>
      /// <returns>Typed measure module.</returns>
      private Measure2dIntensity GetModule(string densImageName, out Image2d maskImage)
      {
        // maskImage is cleared first so that every early return leaves the out parameter null.
        maskImage = null;
        if (this.IntensityCollection == null)
        {
          return null;
        }

        // The mask module must be registered under RegionsMaskImage; without it no module is
        // returned, even when a density image name is given.
        Measure2dIntensity regionsMaskIntensityModule = this.IntensityCollection[RegionsMaskImage];
        if (regionsMaskIntensityModule == null)
        {
          return null;
        }

        // maskImage is set before the density lookup, so if that lookup fails the caller gets a
        // null module but still receives the mask image.
        maskImage = regionsMaskIntensityModule.Image;

        // A null or empty name means the mask module also serves as the density module.
        if (string.IsNullOrEmpty(densImageName))
        {
          if (this.RegionInstanceParent != null)
          {
            // The parent's Region is copied into the collection before the module is handed out,
            // so every measurement runs on the parent's current region; failed lookups leave the
            // collection's Region unchanged.
            this.IntensityCollection.Region = this.RegionInstanceParent.Region;
          }

          return regionsMaskIntensityModule;
        }

        // Named lookup; a missing entry returns null here, after maskImage has already been
        // assigned.
        Measure2dIntensity regionsIntensityModule = this.IntensityCollection[densImageName];
        if (regionsIntensityModule == null)
        {
          return null;
        }

        if (this.RegionInstanceParent != null)
        {
          // The same Region refresh as in the unnamed branch, done only once the density module
          // has been found.
          this.IntensityCollection.Region = this.RegionInstanceParent.Region;
        }

        return regionsIntensityModule;
      }
      #endregion
  }
}

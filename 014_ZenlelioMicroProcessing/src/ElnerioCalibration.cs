/*
 * Builds the calibration result from a pattern image and a fluorescence chart image. Setting the
 * pattern image or the horizontal center rebuilds the ElnerioCalibrationInfo from the center and
 * the pattern's width, and its MidWidth sets the width of both outputs. ExecuteCore wraps the base
 * run in a FunctionComposer, which is used for progress and for nested delegate runs. Execute2d
 * hands each 2D plane to ElnerioCalibration2d with that info. PostExecuteOverride then appends
 * the second output's sub-blocks and missing metadata to the first output, one step further along
 * the light channel, and stores the center value in its processing metadata.
 */
using System;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
  [FunctionAttribute("VivaTomeCalibration", "Generates the disparity and shading images for VivaTome calibration.")]
  public partial class ElnerioCalibration : ImageProcessingFunction, Components.IDynamicMetadata
  {
    /// <summary>
    /// InitializeOutputImageOverride and SplitAndMirror both reset ProcessingDimension to this
    /// value after any change.
    /// </summary>
    private static readonly ImageDimension registerDimenion = ImageDimension.LightChannel;
    public static ImageDimension RegisterDimension { get { return registerDimenion; } }

    /// <summary>
    /// Rebuilt whenever the pattern image or the center changes; its MidWidth sizes the outputs,
    /// and its CenterX is written into the result metadata.
    /// </summary>
    private ElnerioCalibrationInfo elnerioInfo;

    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public IImage PatternImage { get { return InputImages.GetItemSafe(0); } set { if (InputImages.SetItemSafe(0, value)) { if (value != null) { elnerioInfo = new ElnerioCalibrationInfo(center, ((ImageDocument)value).Bounds.SizeX); } } } }
    [FunctionProperty(FunctionPropertyCategories.Parameter)]
    public IImage FLChartImage { get { return InputImages.GetItemSafe(1); } set { InputImages.SetItemSafe(1, value); } }
    [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
    public IImage CalibrationImage { get { return OutputImages.GetItemSafe(0); } set { OutputImages.SetItemSafe(0, value); } }

    [FunctionProperty()]
    public RegistrationMethod RegistrationMethod { get; set; }
    [FunctionProperty()]
    public RegistrationQuality Quality { get; set; }
    [FunctionProperty()]
    public double RegionOverlapPercentage { get; set; }

    private int center;

    [FunctionProperty()]
    public int HorizontalCenter
    {
      get { return center; }
      // The info is rebuilt here only if a pattern image is already present; otherwise the stored
      // center is used later, when the pattern image is set.
      set
      {
        if (center != value)
        {
          center = value;
          if (InputImages[0] != null)//set it only at the loading time.
          {
            elnerioInfo = new ElnerioCalibrationInfo(center, ((ImageDocument)InputImages[0]).Bounds.SizeX);
          }
        }
      }
    }
    [FunctionProperty()]
    public int HorizontalRegions { get; set; }
    [FunctionProperty()]
    public int VericalRegions { get; set; }

    /// <summary>
    /// Two input slots and two output slots are reserved: output 0 becomes the float calibration
    /// image, and output 1 becomes the 8-bit, two-channel image that PostExecuteOverride merges
    /// into it.
    /// </summary>
    public ElnerioCalibration()
    {
      InputImages.Add(null); InputImages.Add(null);
      OutputImages.Add(null); OutputImages.Add(null);
      Metadata.Add(new FunctionPropertyMetadata("RegistrationMethod", null, RegistrationMethod.Affine));
      Metadata.Add(new FunctionPropertyMetadata("Quality", null, RegistrationQuality.Medium));
      Metadata.Add(new FunctionPropertyMetadata("RegionOverlapPercentage", new RangeMetadata(1, 50, 1), 10.0));
      Metadata.Add(new FunctionPropertyMetadata("HorizontalRegions", new RangeMetadata(1, 20, 1), 3));
      Metadata.Add(new FunctionPropertyMetadata("VericalRegions", new RangeMetadata(1, 20, 1), 3));
      Metadata.Add(new FunctionPropertyMetadata("HorizontalCenter", new RangeMetadata(-10, 1000, 1), -1));
      
      // The field is set directly, so the constructor bypasses the rebuild logic in
      // HorizontalCenter.
      center = Metadata["HorizontalCenter"].GetDefaultValue<Int32>();
      VericalRegions = Metadata["VericalRegions"].GetDefaultValue<Int32>();
      HorizontalRegions = Metadata["HorizontalRegions"].GetDefaultValue<Int32>();
      RegionOverlapPercentage = Metadata["RegionOverlapPercentage"].GetDefaultValue<Double>();
      RegistrationMethod = Metadata["RegistrationMethod"].GetDefaultValue<RegistrationMethod>();
      Quality = Metadata["Quality"].GetDefaultValue<Zenlelio.Micro.Processing.Primitives.RegistrationQuality>();
    }

    #region Dynamic Metadata Interface Members

    public void UpdateMetadata()
    {
        // A single region (1 by 1) has nothing to overlap, so the overlap percentage is hidden;
        // with 3 by 3 regions it is shown.
        Metadata["RegionOverlapPercentage"].Visibility = (VericalRegions * HorizontalRegions == 1 ? Visibility.Hidden : Visibility.Visible);
    }

    #endregion
    private FunctionComposer composer;
    public override ProgressInfo GetProgressInfo()
    {
      // Reading the field once means the null check and the call use the same instance, even if
      // ExecuteCore clears the field in between.
      FunctionComposer c = composer;
      var pi = base.GetProgressInfo();
      return c == null ? pi : c.GetProgressInfo(pi);
    }
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Defers to a fresh primitive, so the accepted pixel types are always those of
      // ElnerioCalibration2d.
      return new ElnerioCalibration2d().SupportsInputPixelType(pixelType);
    }

    protected override void ExecuteCore()
    {
      // The composer exists only while the base run is going, and SplitAndMirror depends on it;
      // the finally block clears it even when the run throws.
      this.composer = new FunctionComposer(this);
      try
      {
        base.ExecuteCore();
      }
      finally
      {
        this.composer = null;
      }
    }

    protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
    {
      // Each loop gives half of its progress share to registration and half to shading: with 4
      // loops, each call is weighted 0.5 / 4 = 0.125.
      var weight = 0.5 / this.TotalLoopCount;
      // Registration writes output 0 first, and shading is then given that same output along with
      // the chart image, so these two calls must stay in this order.
      InternalRegister(inputImageAccessorArray[0], outputImageAccessorArray[0], registerDimenion, weight);
      InternalShading(inputImageAccessorArray[1], outputImageAccessorArray[0], outputImageAccessorArray[1], registerDimenion, weight);
    }

    protected override void PostExecuteOverride()
    {
        // A cancelled run skips the merge and leaves both outputs as they were produced.
        if (ExecuteSite.CancellationPending)
        {
            base.PostExecuteOverride();
            return;
        }
        var resultDocument = (ImageDocument)OutputImages[0];
        foreach (ImageSubBlock subBlock in resultDocument.SubBlocks)
        {
            // Output 0 is collapsed to light channel 0 with size 1, so the planes from output 1
            // can follow it at the next indices.
            subBlock.Bounds.SetSize(ImageDimension.LightChannel, 1);
            subBlock.Bounds.SetStart(ImageDimension.LightChannel, 0);
        }
        var statisticsDocument = (ImageDocument)OutputImages[1];
        {
            ImageSubBlockCollection sourceSubBlocks = statisticsDocument.SubBlocks;
            foreach (var sourceSubBlock in sourceSubBlocks)
            {
                var subBlock = sourceSubBlock.ShallowClone();
                // Each plane from output 1 moves up by one along the light channel, so its
                // channels 0 and 1 land at 1 and 2, after the calibration plane.
                subBlock.Bounds.SetStart(ImageDimension.LightChannel, sourceSubBlock.Bounds.GetStart(ImageDimension.LightChannel) + 1);
                resultDocument.SubBlocks.Add(subBlock);
            }
            foreach (var sourceNode in statisticsDocument.Metadata.MetadataNodes)
            {
                // Only nodes whose bounds the result lacks are copied, so nodes already present in
                // output 0 are kept.
                if (!resultDocument.Metadata.MetadataNodes.Contains(sourceNode.Bounds))
                {
                    resultDocument.Metadata.MetadataNodes.Add(sourceNode.Clone());
                }
            }
            resultDocument.Metadata.Information.Processing.SIM.ElnerioCenterValue = elnerioInfo.CenterX;
            base.PostExecuteOverride();
        }
    }

    protected override void InitializeOutputImageOverride(Object referenceImage, Object outputImage)
    {
      if (referenceImage is ImageDocument)
      {
        var reference = referenceImage as ImageDocument;
        var output = (ImageDocument)outputImage;
        // Both outputs are MidWidth wide, as tall as the reference and keep its channel count; the
        // second output then gets two light channels of 8-bit data.
        var bounds = new SubsetBounds(elnerioInfo.MidWidth, reference.Bounds.SizeY);
        bounds.SizeC = reference.Bounds.SizeC;
        if (outputImage == OutputImages[0])
        {
          output.Initialize(PixelType.Gray32Float, bounds);
        }
        else
        {
          bounds.SetSize(ImageDimension.LightChannel, 2);
          output.Initialize(PixelType.Gray8, bounds);
        }
        output.SetMetadata(reference.Metadata.Clone());
      }
      else
      {
        throw new NotImplementedException();
      }
      // Every initialization restores the processing dimension to the light channel, since
      // SplitAndMirror sets it to 0 for its nested run.
      this.ProcessingDimension = registerDimenion;
    }
    protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
    {
      // A new primitive is created on every call, given the current calibration info and tile
      // context, and detached from the execute site afterwards.
      ElnerioCalibration2d primitive = new ElnerioCalibration2d();
      #region Set up the parameters
      primitive.ElnerioInfo = elnerioInfo;
      primitive.TileContext = tileContext;
      #endregion Set up the parameters
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(inputs2d, outputs2d);
      primitive.ExecuteSite = null;
      // Only a call with no outputs records the coverage region, and the lock keeps concurrent
      // calls from writing it at the same time.
      lock (this.lockObj)
      {
        if (outputs2d == null)
        {
          coverageRegion = primitive.CoverageRegion;
        }
      }
    }
    private object lockObj = new Object();
    private Int32Rect coverageRegion;
    /// <summary>
    /// Allocates a standalone image MidWidth wide with two entries along the given dimension, then
    /// fills it through the overload below.
    /// </summary>
    private ImageAccessor[] SplitAndMirror(ImageAccessor image, ImageDimension dimension, double progWeight)
    {
      var bounds = image.Bounds.Clone();
      bounds.SizeX = this.elnerioInfo.MidWidth; bounds.SetSize(dimension, 2);
      var imageLeftRight = ImageAccessor.CreateStandaloneInstance(bounds, image.PixelType);
      return SplitAndMirror(image, imageLeftRight, dimension, progWeight);
    }
    private ImageAccessor[] SplitAndMirror(ImageAccessor image, ImageAccessor imageLeftRight, ImageDimension dimension, double progWeight)
    {
      var bounds = imageLeftRight.Bounds.Clone();
      bounds.SetSize(dimension, 1); bounds.SetStart(dimension, 0);
      ImageAccessor leftImage, rightImage;
      // With a container, the halves are accessors at indices 0 and 1 of that container; otherwise
      // they are built from the standalone image's sub-blocks and pointed at output 0's document.
      if (imageLeftRight.Container != null)
      {
        leftImage = imageLeftRight.Container.CreateAccessor(bounds);//split by dimension and index
        bounds.SetStart(dimension, 1);
        rightImage = imageLeftRight.Container.CreateAccessor(bounds);
      }
      else
      {
        var container = this.OutputImages[0] as ImageDocument;//It should be the container of the destination.
        leftImage = new ImageAccessor(imageLeftRight.GetSubBlocks(bounds), bounds);//in place of split by dimension.
        leftImage.SetContainerImageReference(container);
        bounds.SetStart(dimension, 1);
        rightImage = new ImageAccessor(imageLeftRight.GetSubBlocks(bounds), bounds);//in place of split by dimension.
        rightImage.SetContainerImageReference(container);
      }
      // Tiling is turned off and the processing dimension set to 0 for the nested run, and both
      // settings are put back afterwards.
      var useTiling = this.UseTiling;
      this.UseTiling = false;
      this.ProcessingDimension = 0;
      // The composer runs ExecuteImageAccessor2dArray with this image as input and the two halves
      // as outputs, weighting progress by progWeight.
      composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, new[] { image }, new[] { leftImage, rightImage }, progWeight);
      this.ProcessingDimension = registerDimenion;
      this.UseTiling = useTiling;
      // Returns the combined image first, followed by its halves at index 0 and 1.
      return new[] { imageLeftRight, leftImage, rightImage };
    }
  }//class
}//ns

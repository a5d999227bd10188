/*
 * Applies hue, saturation and lightness shifts to colour images by handing each tile to the
 * HueSaturationLightness2d primitive. The three parameters live in the per-channel parameter
 * store, so each channel can carry its own values. Execute2d passes the values of the current
 * channel to the primitive, and the primitive alone decides which pixel types are supported.
 */
using System;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
  [ImageProcessing(CanExecuteAsync = true, CanProcessOxyz = true, CanProcessRois = true, CanUseDirtyHandling = false, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false)]
  [Function("HueSaturationLightness", "Adjusts and burns in a Hue Lightness Saturation change to the RGB image.")]
  [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
  public class HueSaturationLightness : ImageProcessingFunction1In1Out
  {
    #region Constructor

    /// <summary>
    /// Default constructor installs meta data for defaults ranges of the parameters
    /// </summary>
    public HueSaturationLightness()
      : base()
    {
      // Add properties to metadata
      Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Hue", new RangeMetadata(-180, 180, 1), 0, ShowAllMode.ShowNever));
      Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Saturation", new RangeMetadata(0, 200, 1), 100, ShowAllMode.ShowNever));
      Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Lightness", new RangeMetadata(-100, 100, 1), 0, ShowAllMode.ShowNever));

      TileMode = Image2dTileMode.Tiles;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Values go through the per-channel parameter store rather than a field, so the getter returns
    /// the value of whichever channel is current. The cast expects the stored object to be an
    /// Int32.
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.AffectChannel)]
    public Int32 Hue
    {
      get { return (Int32)GetCurrentChannelParameterValue("Hue"); }
      set { SetCurrentChannelParameterValue("Hue", value); }
    }

    [FunctionProperty(FunctionPropertyCategories.AffectChannel)]
    public Int32 Saturation
    {
      get { return (Int32)GetCurrentChannelParameterValue("Saturation"); }
      set { SetCurrentChannelParameterValue("Saturation", value); }
    }

    [FunctionProperty(FunctionPropertyCategories.AffectChannel)]
    public Int32 Lightness
    {
      get { return (Int32)GetCurrentChannelParameterValue("Lightness"); }
      set { SetCurrentChannelParameterValue("Lightness", value); }
    }

    #endregion

    #region Methods

    public override Boolean SupportsInputPixelType(PixelType pixelType)
    {
      return new HueSaturationLightness2d().SupportsInputPixelType(pixelType);
    }

    /// <summary>
    /// Returning true marks the AffectChannel properties as holding separate values per channel.
    /// </summary>
    public override Boolean HasMultiChannelPropertiesOverride()
    {
      return true;
    }

    #endregion

    #region Execute

    protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
    {
      // Unlike ImageLeveling, no CopyData mode is passed, so the output's content comes from the
      // primitive.
      output.InitializeFrom(input);

      HueSaturationLightness2d primitive = new HueSaturationLightness2d();
      primitive.Input = input;
      primitive.Output = output;
      primitive.Hue = Hue;
      primitive.Saturation = Saturation;
      primitive.Lightness = Lightness;
      primitive.ExecuteSite = ExecuteSite;
      
      primitive.Execute();
    }

    #endregion
  }
}

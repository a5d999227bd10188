/*
 * Runs a pixel-wise operation on two images by setting up a DyadicArithmetic2d primitive for each
 * tile. Derived classes choose the operation, factors and offset, and the normalization mode is
 * stored per channel. PreExecuteOverride may fuse the second input's extra dimensions into a third
 * input image. ExecuteCore then runs the base loop once, or twice when a channel uses Auto on an
 * integer pixel type. Each tile passes through ExecuteImageAccessorArray, Executer and the
 * FunctionComposer to Execute2d, which merges the tile's NormMin and NormMax into per-channel
 * arrays that the second pass feeds back in.
 */
using System;
using System.Windows;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Classes implementing arithmetic operations such as add, subtract, multiple, divide are derived from <se>DyadicArithmeticBase</se>.
  /// The base class provides properties to control the normalization (scaling operation), etc.,
  /// while derived class use the <see cref="Operation"/> property to implement the desired operation.
  /// </summary>
  public abstract class DyadicArithmeticBase : ImageProcessingFunction2In1Out, Components.IDynamicMetadata {
    /// <summary>
    /// Key for both the metadata entry and the per-channel parameter value, so the two stay in
    /// step.
    /// </summary>
    private const string NormalizationLiteral = "Normalization";
    /// <summary>
    /// Modes offered for subtraction on integer pixel types; this is the only list that includes
    /// Divide.
    /// </summary>
    private static readonly NormalizeMode[] normalizeModesSubtraction = new NormalizeMode[] { NormalizeMode.Auto, NormalizeMode.Clip, NormalizeMode.ToBitDepth, NormalizeMode.KeepBitDepth, NormalizeMode.Divide };
    private static readonly NormalizeMode[] normalizeModesAddition = new NormalizeMode[] { NormalizeMode.Auto, NormalizeMode.Clip, NormalizeMode.ToBitDepth, NormalizeMode.KeepBitDepth };

    /// <summary>
    /// Per-channel extremes reported by the primitive, indexed by MultiChannelParameterIndex and
    /// reallocated by every ExecuteCore.
    /// </summary>
    private float[] normMin;
    private float[] normMax;
    /// <summary>
    /// Progress share of one accessor collection, set in ExecuteImageAccessorArray and read in
    /// Executer.
    /// </summary>
    private double globalWeights;
    /// <summary>
    /// Non-null only while ExecuteCore runs.
    /// </summary>
    private FunctionComposer composer;

    /// <summary>
    /// 0 for the first run over the image; 1 for the second run, which happens only when a channel
    /// uses Auto on integer input.
    /// </summary>
    private int pass;

    /// <summary>
    /// Valid bits per pixel of the two inputs of the current accessor array, handed to the
    /// primitive in Execute2d.
    /// </summary>
    private int vbpp1;
    private int vbpp2;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="DyadicArithmeticBase"/> class.
    /// </summary>
    protected DyadicArithmeticBase() {
      TileMode = Image2dTileMode.Tiled;
      // Every channel starts with Clip; UpdateDyadicArithmeticUI later narrows or empties the
      // list.
      Metadata.Add(new ImageProcessingFunctionPropertyMetadata(NormalizationLiteral, MetadataListItemCollection.ForEnum(typeof(NormalizeMode), NormalizationLiteral), NormalizeMode.Clip, ShowAllMode.HideAll));
      ImageAccessorSplitMode = ImageSubsetSplitMode.Line;
      Operation = DyadicArithmeticMode.None;
      ArithFactor = 1;
      ArithFactor2 = 1;
      ArithOffset = 0;
      // Does nothing while Input is null; derived constructors set Operation only after this, so
      // the list matches their operation only after a later UpdateMetadata call with an input
      // present.
      UpdateDyadicArithmeticUI();
    }

    #region Metadata
    #region Properties
    /// <summary>
    /// Gets or sets the normalization mode.
    /// </summary>
    /// <value>The normalization mode.</value>
    protected NormalizeMode Normalization {
      get {
        // Reads the value for the channel currently selected by the base class, not one global
        // setting.
        return (NormalizeMode)GetCurrentChannelParameterValue(NormalizationLiteral);
      }
      set {
        SetCurrentChannelParameterValue(NormalizationLiteral, value);
      }
    }

    /// <summary>
    /// Gets or sets the mode of the dyadic arithmetic operation.
    /// </summary>
    /// <value>The mode of the channel arithmetic operation.</value>
    protected DyadicArithmeticMode Operation { get; set; }

    /// <summary>
    /// Gets or sets an arithmetic factor.
    /// </summary>
    /// <value>The arithmetic factor.</value>
    protected double ArithFactor { get; set; }

    /// <summary>
    /// Gets or sets an arithmetic factor.
    /// </summary>
    /// <value>The arithmetic factor.</value>
    protected double ArithFactor2 { get; set; }

    /// <summary>
    /// Gets or sets an arithmetic offset.
    /// </summary>
    /// <value>The arithmetic offset.</value>
    protected double ArithOffset { get; set; }

    private bool IsAnyChannelNormAuto {
      get {
        // True as soon as one channel is Auto; ExecuteCore uses this to decide on the extra pass.
        for (int i = 0; i < MultiChannelCount; ++i) {
          NormalizeMode normalize = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, i);
          if (normalize == NormalizeMode.Auto) {
            return true;
          }
        }
        return false;
      }
    }
    #endregion
    #region Methods
    /// <summary>
    /// Updates the metadata.
    /// </summary>
    public virtual void UpdateMetadata() {
      UpdateDyadicArithmeticUI();
    }
    #endregion
    #endregion
    #region Function override
    /// <inheritdoc />
    public override bool HasMultiChannelPropertiesOverride() {
      return true;
    }

    /// <inheritdoc />
    public override bool SupportsInputPixelType(PixelType pixelType) {
      // A throwaway primitive decides, so the supported types are exactly those of
      // DyadicArithmetic2d.
      ImageProcessingPrimitive component = new DyadicArithmetic2d();
      return component.SupportsInputPixelType(pixelType);
    }

    /// <inheritdoc />
    public override ProgressInfo GetProgressInfo() {
      // Read once into a local because ExecuteCore clears the field in its finally block; the
      // check and the call then use the same reference.
      FunctionComposer composer = this.composer;
      ProgressInfo info = base.GetProgressInfo();
      if (composer != null) {
        return composer.GetProgressInfo(info);
      }
      return info;
    }

    /// <inheritdoc />
    protected override void PreExecuteOverride() {
      pass = 0;
      var image2 = Input2 as ImageDocument;
      if (image2 != null) {
        var subset = Input == null ? null : Input.Bounds.Clone();
        // Averages the second input's extra dimensions over the first input's bounds; when nothing
        // needs fusing, the result equals image2.
        var image = image2.FuseDimensions(subset, ProjectionMethod.Average);
        if (!image.Equals(image2)) {
          // The fused image becomes the third input, replacing one left from an earlier run, and
          // the core loop is limited to the intersected bounds.
          RunCoreLoopOnIntersectedBounds = true;
          if (InputImages.Count < 3) {
            InputImages.Add(image);
          }
          else {
            InputImages[2] = image;
          }
        }
        else {
          // Nothing to fuse, so any stale third input is dropped and the loop sees only the two
          // originals.
          if (InputImages.Count == 3) {
            InputImages.Remove(InputImages[2]);
          }
          RunCoreLoopOnIntersectedBounds = false;
        }
      }
      base.PreExecuteOverride();
    }

    /// <inheritdoc />
    protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument) {
      base.InitializeOutputImageDocumentOverride(referenceImageDocument, outputImageDocument);
      MonadicArithmetic.ResetComponentBitCountAndHistogram(outputImageDocument);
    }

    /// <inheritdoc />
    protected override void ChangeDisplaySetting(DisplaySetting displaySetting) {
      base.ChangeDisplaySetting(displaySetting);
      for (int i = 0; i < displaySetting.Channels.Count; ++i) {
        // Display channels beyond the parameter sets reuse the last set; with 3 display channels
        // and 1 set, all read index 0.
        int ichannel = Math.Min(i, MultiChannelCount - 1);
        NormalizeMode normalize = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, ichannel);
        ChannelProcessingMode process = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", ichannel);
        if (normalize == NormalizeMode.Auto && process == ChannelProcessingMode.UseMetadata) {
          displaySetting.Channels[i].Reset(0, 1);
        }
      }
    }
    protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode) {
      // The requested mode is ignored; ExecuteImageAccessorArray picks its own mode per call.
      return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.Split);
    }
    protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode) {
      return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.Split);
    }
    /// <inheritdoc />
    protected override void ExecuteCore() {
      composer = new FunctionComposer(this);
      try {
        pass = 0;
        normMin = new float[MultiChannelCount];
        normMax = new float[MultiChannelCount];
        // Auto is measured only for integer pixel types, so float input takes a single pass.
        // Starting at float.MaxValue and float.MinValue lets the first Math.Min and Math.Max in
        // Execute2d take the measured values.
        if (IsAnyChannelNormAuto && PixelHelper.GetIsInteger(Input.PixelType)) {
          for (int i = 0; i < normMin.Length; ++i) {
            normMin[i] = float.MaxValue;
            normMax[i] = float.MinValue;
          }
          // First pass: each channel runs with its own mode, and its extremes collect in normMin
          // and normMax.
          base.ExecuteCore();
          pass = 1;
        }
        // The only pass, or the second one, where Execute2d hands the collected extremes back with
        // the mode value -1.
        base.ExecuteCore();
      }
      finally {
        // Cleared even on failure so GetProgressInfo stops forwarding to a finished composer.
        composer = null;
      }
    }
    protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray) {
      // On the second pass, channels not set to Auto are skipped because the first pass already
      // wrote their output.
      if (Normalization != NormalizeMode.Auto && pass == 1) {
        return;
      }
      // For the W dimension only the first and last accessors are kept, so indices 0 and 1 below
      // are the two operands.
      if (ProcessingDimension == ImageDimension.W){
        inputImageAccessorArray = new[]{inputImageAccessorArray[0],inputImageAccessorArray[inputImageAccessorArray.Length -1]};
      }
      vbpp1 = GetValidBitsPerPixel(inputImageAccessorArray[0]);
      vbpp2 = GetValidBitsPerPixel(inputImageAccessorArray[1]);
      // Line-wise splitting only without an ROI and when both inputs have the same M size.
      var mode = RoiBounds != null ? ImageSubsetSplitMode.Split : ImageSubsetSplitMode.Line;
      if (inputImageAccessorArray[0].Bounds.SizeM != inputImageAccessorArray[1].Bounds.SizeM) {
        mode = ImageSubsetSplitMode.Split;
      }
      
      // With TotalLoopCount 4 and Line mode over SizeM 10 this is 1 / (4 * 10) = 0.025; in Split
      // mode it is 1 / 4 = 0.25.
      globalWeights = 1.0 / (TotalLoopCount * (mode == ImageSubsetSplitMode.Line ? inputImageAccessorArray[0].Bounds.SizeM : 1));
      
      var collection0 = inputImageAccessorArray.GetImageAccessorCollection(mode, ProcessingDimension);
      var collection1 = outputImageAccessorArray.GetImageAccessorCollection(mode, ProcessingDimension);
      ImageExtensions.ExecuteImageAccessorCollections(collection0, collection1, Executer);
    }

    /// <summary>
    /// Uses the metadata bit count of the accessor's first channel, times 3 for color, so 8 bits
    /// per component gives 24. Without that channel entry it falls back to the whole pixel size, 16
    /// for a 2-byte type.
    /// </summary>
    private static int GetValidBitsPerPixel(ImageAccessor input0) {
      int vbpp;
      var idx = input0.Bounds.StartC;
      var ncomp = PixelHelper.GetIsColor(input0.PixelType) ? 3 : 1;
      if (idx < input0.Metadata.Information.Image.Dimensions.Channels.Count) {
        vbpp = ncomp * input0.Metadata.Information.Image.Dimensions.Channels[idx].ComponentBitCount;
      }
      else {
        vbpp = PixelHelper.GetBytesPerPixel(input0.PixelType) * 8;
      }
      return vbpp;
    }

    /// <inheritdoc />
    protected override void Execute2d(Image2d input1, Image2d input2, Image2d output, TileContext tileContext) {
      output.InitializeFrom(input1, Image2dInitializeModes.ReferenceOnly);

      DyadicArithmetic2d fx = new DyadicArithmetic2d();
      fx.Operation = Operation;
      fx.Normalization = (pass == 1) ? (NormalizeMode)(-1) : Normalization;
      fx.ArithFactor = (float)ArithFactor;
      fx.ArithFactor2 = (float)ArithFactor2;
      fx.ArithOffset = (float)ArithOffset;
      // The primitive starts from this channel's stored extremes.
      var c = MultiChannelParameterIndex;
      fx.NormMin = normMin[c];
      fx.NormMax = normMax[c];
      fx.ValidBitsInput1 = vbpp1;
      fx.ValidBitsInput2 = vbpp2;
      fx.ExecuteSite = ExecuteSite;
      fx.Execute(input1, input2, output); 
      fx.ExecuteSite = null;
      // Merges this tile's extremes into the channel totals, so every tile adds to one range.
      normMax[c] = Math.Max(normMax[c], fx.NormMax);
      normMin[c] = Math.Min(normMin[c], fx.NormMin);
    }

    private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray) {
      ProgressPercentage = 0;
      // Auto on integer input runs the image twice, so each pass gets half the share: 0.025
      // becomes 0.0125.
      double weight = Normalization == NormalizeMode.Auto && PixelHelper.GetIsInteger(Input.PixelType) ? globalWeights / 2.0 : globalWeights;
      // Calls the base implementation rather than the override, so this does not re-enter
      // ExecuteImageAccessorArray.
      composer.ExecuteDelegateFunction(new FunctionComposer.DelegateExecuteImageAccessorArray(base.ExecuteImageAccessorArray), inputImageAccessorArray, outputImageAccessorArray, weight);
    }
    #endregion

    private void UpdateDyadicArithmeticUI() {
      if (Input == null) {
        return;
      }
      var pixelType = Input.PixelType;
      // Offset bound capped at 65535: 255 for an 8-bit type.
      var max = Math.Min(UInt16.MaxValue, PixelHelper.GetMaxValue(pixelType));
      var normalizationMetadata = Metadata.GetValueMetadata<MetadataListItemCollection>(NormalizationLiteral);
      var isInteger = PixelHelper.GetIsInteger(pixelType);
      var normalizationVisibility = isInteger ? Visibility.Visible : Visibility.Collapsed;
      switch (Operation) {
        case DyadicArithmeticMode.Addition:
          if (isInteger) {
            // Divide is left out here; only the subtraction list offers it.
            normalizationMetadata.EnsureContent(normalizeModesAddition, n => MetadataListItem.ForEnum(n, NormalizationLiteral));
          }
          Metadata[NormalizationLiteral].Visibility = normalizationVisibility;
          return;
        case DyadicArithmeticMode.Subtraction:
          if (isInteger) {
            normalizationMetadata.EnsureContent(normalizeModesSubtraction, n => MetadataListItem.ForEnum(n, NormalizationLiteral));
          }
          Metadata[NormalizationLiteral].Visibility = normalizationVisibility;
          return;
        case DyadicArithmeticMode.Combine:
          // Combine offers no normalization. The Offset range becomes plus or minus max, -255 to
          // 255 for 8-bit input; the key check matters because the base constructor runs before
          // Combine adds Offset.
          normalizationMetadata.Clear();
          Metadata[NormalizationLiteral].Visibility = Visibility.Collapsed;
          if (Metadata.ContainsKey("Offset")) {
            var rangeData = Metadata.GetValueMetadata<RangeMetadata>("Offset");
            rangeData.Maximum = max;
            rangeData.Minimum = -max;
          }
          break;
        default:
          // Multiplication, division, average, minimum, maximum and None have no list, and the
          // entry is hidden.
          normalizationMetadata.Clear();
          Metadata[NormalizationLiteral].Visibility = Visibility.Collapsed;
          break;
      }
    }
  }
}

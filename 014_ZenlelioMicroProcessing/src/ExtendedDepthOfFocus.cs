/*
 * Fuses a Z stack into one image with a single Z plane, using properties that can only change
 * while no run is in progress. PreExecuteOverride checks the input, shapes the output as the input
 * with Z size 1 and no Z metadata, and builds a progress composer and per-sub-function progress
 * weights. ExecuteCore then calls ExecuteEDFCore, whose sub-functions run through
 * ExecuteSubroutine. PostExecuteOverride drops the composer and weights, so GetProgressInfo falls
 * back to the base report between runs, and Dispose releases the sub-function instances this
 * object owns.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  [ImageProcessing(1, 1, AffectedImageParts.Pixels | AffectedImageParts.All | AffectedImageParts.ImageMetadata, RequiredImageDimensions = Dimensions.X | Dimensions.Y | Dimensions.Z, SupportedImageTypes = SupportedImageTypes.ImageDocument, CanProcessMultiBlockImages = false)]
  [Function("ExtendedDepthOfFocus", "Runs the extended depth of focus algorithm.")]
  public partial class ExtendedDepthOfFocus : FunctionBase {

    [LocalizedEnum(GroupKey = "Zenlelio.Micro.Processing.Primitives.TopoMapAlgorithm")]
    public enum MeritMethod {
      Variance,
      Contrast
    }
      
    /// <summary>
    /// Each sub-function is created once with this instance, reused by every run and disposed only
    /// in Dispose.
    /// </summary>
    private readonly ZStackAlignment alignment = new ZStackAlignment();
    private readonly Division divide = new Division();
    private readonly Lowpass filter = new Lowpass();
    private readonly HeightContrastMerging heightContrastMerging = new HeightContrastMerging();
    private readonly HeightTextureMapping heightTextureMapping = new HeightTextureMapping();
    private readonly HeightmapInterpolation heightmapInterpolation = new HeightmapInterpolation();
    private readonly HeightmapReconstruction heightmapReconstruction = new HeightmapReconstruction();
    private readonly ImageCorrection imageCorrection = new ImageCorrection();
    private readonly LocalMaxOrMin localMinOrMax = new LocalMaxOrMin();
    /// <summary>
    /// The field has the base type but holds a MyLocalVariance, so this sub-function's output
    /// copies the reference bitmaps and gets its own metadata clone.
    /// </summary>
    private readonly LocalVariance localVariance = new MyLocalVariance();
    private readonly MaxContrastHeightmap maxContrastHeightmap = new MaxContrastHeightmap();
    private readonly Multiplication multiply = new Multiplication();
    private readonly PeakToValleyContrast peakToValleyContrast = new PeakToValleyContrast();

    /// <summary>
    /// Set only between PreExecuteOverride and PostExecuteOverride; ExecuteSubroutine dereferences
    /// it, so it must run inside that window.
    /// </summary>
    private Components.ProgressHelper composer;
    private MeritMethod fusionMethod;
    private int edfLengthScale = 7;
    private bool edfDecayFlickerCorrection;
    private AlignmentQuality edfzStackAlignment;
    private double edfReconstructionFactor = 0.15;
    private int edfSmoothing = 11;
    private ImageDocument input;
    private ImageDocument output;
    /// <summary>
    /// Built from the property values at PreExecuteOverride time and cleared afterwards, like
    /// composer.
    /// </summary>
    private Dictionary<FunctionBase, int> progressWeights;

    [FunctionProperty(FunctionPropertyCategories.Parameter, 0)]
    public MeritMethod FusionMethod {
      get { return fusionMethod; }
      set {
        // Every setter calls VerifyAccess first, so changing a parameter while IsRunning is true
        // throws instead of altering a run in progress.
        VerifyAccess();
        fusionMethod = value;
      }
    }

    /// <summary>
    /// The setter accepts any int; the range 1 to 31 with step 2 is only declared through the
    /// attribute, and the default of 7 lies inside it.
    /// </summary>
    [ValueRange(true, MaxInclusive = 31, MinInclusive = 1, SmallStep = 2, LargeStep = 4)]
    [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
    public int EDFLengthScale {
      get { return edfLengthScale; }
      set {
        VerifyAccess();
        edfLengthScale = value;
      }
    }
    [ValueRange(true, MaxInclusive = 51, MinInclusive = 0, SmallStep = 1, LargeStep = 3)]
    [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
    public int EDFSmoothing {
      get { return edfSmoothing; }
      set {
        VerifyAccess();
        edfSmoothing = value;
      }
    }

    [ValueRange(false, MaxInclusive = 0.8, MinInclusive = 0.0, SmallStep = 0.05, LargeStep = 0.05)]
    [FunctionProperty(FunctionPropertyCategories.Parameter, 3)]
    public double EDFReconstructionFactor {
      get { return edfReconstructionFactor; }
      set {
        VerifyAccess();
        edfReconstructionFactor = value;
      }
    }

    [FunctionProperty(FunctionPropertyCategories.Parameter, 4, ShowAll = ShowAllMode.ShowAlways)]
    public bool EDFDecayFlickerCorrection {
      get { return edfDecayFlickerCorrection; }
      set {
        VerifyAccess();
        edfDecayFlickerCorrection = value;
      }
    }

    [FunctionProperty]
    public AlignmentQuality EDFZStackAlignment {
      get { return edfzStackAlignment; }
      set {
        VerifyAccess();
        edfzStackAlignment = value;
      }
    }

    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public ImageDocument Input {
      get { return input; }
      set {
        VerifyAccess();
        input = value;
      }
    }

    [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
    public ImageDocument Output {
      get { return output; }
      set {
        VerifyAccess();
        output = value;
      }
    }

    protected internal ImageDocument Output2 { get; set; }

    public override ProgressInfo GetProgressInfo() {
      var progress = base.GetProgressInfo();
      // Reading the field once into a local means the null check and the call use the same
      // reference, even if PostExecuteOverride clears the field in between.
      var progressHelper = composer;
      if (progressHelper != null)
        progress = progressHelper.GetProgressInfo(progress);
      return progress;
    }

    /// <summary>
    /// Clears the Z dimension entry only when every nested level (information, image, dimensions,
    /// Z) is present; at any missing level the store is left unchanged.
    /// </summary>
    internal static void RemoveZ([NotNull] CommonMetadataStore imageMetadataStore) {
      if (imageMetadataStore.HasInformation) {
        var information = imageMetadataStore.Information;
        if (information.HasImage) {
          var informationImage = information.Image;
          if (informationImage.HasDimensions) {
            var dimensions = informationImage.Dimensions;
            if (dimensions.HasZ)
              dimensions.Z.Clear();
          }
        }
      }
    }

    protected override void Dispose(bool disposing) {
      // With disposing false only the base runs, so the sub-functions are released only on an
      // explicit Dispose.
      base.Dispose(disposing);
      if (disposing) {
        imageCorrection.Dispose();
        alignment.Dispose();
        peakToValleyContrast.Dispose();
        localVariance.Dispose();
        maxContrastHeightmap.Dispose();
        localMinOrMax.Dispose();
        multiply.Dispose();
        filter.Dispose();
        divide.Dispose();
        heightmapInterpolation.Dispose();
        heightmapReconstruction.Dispose();
        heightContrastMerging.Dispose();
        heightTextureMapping.Dispose();
      }
    }

    protected override void ExecuteCore() {
      ExecuteEDFCore();
    }

    protected void InitializeOutputImage(ImageDocument referenceImage, ImageDocument outputImage) {
      var referenceBounds = referenceImage.Bounds;
      // The bounds are cloned before Z is set to 1, so the input's own bounds keep their full Z
      // size.
      var bounds = referenceBounds.Clone();
      bounds.SetSize(ImageDimension.Z, 1);
      // The metadata is cloned before RemoveZ so the input keeps its Z information.
      var metadataStore = referenceImage.Metadata.Clone();
      RemoveZ(metadataStore);
      outputImage.Initialize(referenceImage.PixelType, bounds);
      outputImage.SetMetadata(metadataStore);
    }

    protected override void PostExecuteOverride() {
      progressWeights = null;
      composer = null;
      ProgressMessage = string.Empty;
    }

    protected override void PreExecuteOverride() {
      // CheckData must come first, because InitializeOutputImage dereferences Input and Output and
      // would otherwise fail with a NullReferenceException instead of a processing error.
      CheckData();
      InitializeOutputImage(Input, Output);
      // Any exception from a sub-function is rethrown as a SubroutineError that names both this
      // function and the failing sub-function.
      composer = new Components.ProgressHelper(
        f => RunSubFunction(f, ex => { throw ProcessingExceptionHelper.SubroutineError(Name, f.Name, ex); }));
      // The weights depend on EDFDecayFlickerCorrection and EDFZStackAlignment, so they must be
      // built after those properties are final.
      progressWeights = CalculateProgressWeights();
      ProgressMessage = Localizer.Instance.GetString("ImageProcessing_ExtendedDepthOfFocus_ProgressMessage", "Projecting...");
    }

    private Dictionary<FunctionBase, int> CalculateProgressWeights() {
      // Example: with flicker correction and alignment both on, remaining is 80 - 15 - 15 = 50;
      // the two merit functions then get 2 * 50 / 3 = 33 each, maxContrastHeightmap gets 50 / 3 =
      // 16, and the fixed weights are added on top.
      const int total = 80;
      var remaining = total;
      var weights = new Dictionary<FunctionBase, int>();
      if (EDFDecayFlickerCorrection) {
        weights.Add(imageCorrection, 15);
        remaining -= 15;
      }
      if (EDFZStackAlignment != AlignmentQuality.None) {
        weights.Add(alignment, 15);
        remaining -= 15;
      }
      // Integer division rounds down, so with neither option on remaining is 80 and the weights
      // are 53 and 26.
      var majorWeight = 2 * remaining / 3;
      weights.Add(peakToValleyContrast, majorWeight);
      weights.Add(localVariance, majorWeight);
      weights.Add(maxContrastHeightmap, remaining / 3);
      weights.Add(localMinOrMax, 5);
      weights.Add(multiply, 3);
      weights.Add(filter, 3);
      weights.Add(divide, 3);
      return weights;
    }

    private void CheckData() {
      if (Input == null)
        throw ProcessingExceptionHelper.MissingInput(Name);
      var bounds = Input.Bounds;
      // The input must be a Z stack with valid Z; the "> 1" passed to the error describes the
      // expected Z size.
      if (!bounds.IsZStack || !bounds.ValidZ)
        throw ProcessingExceptionHelper.WrongInputSize(
          Name, ImageDimension.Z, 1, "> 1",
          0, null
        );
      if (Output == null)
        throw ProcessingExceptionHelper.MissingOutput(Name);
    }

    private void ExecuteSubroutine(FunctionBase function) {
      int progressWeight;
      // Sub-functions without an entry, such as heightmapInterpolation, run with weight 0.
      if (!progressWeights.TryGetValue(function, out progressWeight))
        progressWeight = 0;
      // The weight is scaled by 0.01, so a weight of 33 is passed as 0.33.
      composer.ExecuteSubFunction(function, 0.01 * progressWeight);
    }

    private void VerifyAccess() {
      if (IsRunning)
        throw new InvalidOperationException("You may not modify the function's properties while it is running.");
    }

    /// <summary>
    /// Gives the variance step a localized name and overrides how its output document is
    /// initialized.
    /// </summary>
    private sealed class MyLocalVariance : LocalVariance {
      public MyLocalVariance() {
        Name = "LocalVariance".LocalizeFunctionName();
      }

      protected override void InitializeOutputImageDocumentOverride(
        ImageDocument referenceImageDocument,
        ImageDocument outputImageDocument
      ) {
        SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);
        // Bitmaps are copied but metadata is not; the next line sets a separate clone, so metadata
        // changes on the output do not reach the reference.
        outputImageDocument.InitializeFrom(referenceImageDocument, ImageInitializeModes.CopyBitmaps | ImageInitializeModes.DoNotCopyMetadata);
        outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
      }
    }
  }
}

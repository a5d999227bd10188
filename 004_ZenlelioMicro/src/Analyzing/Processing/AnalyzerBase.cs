/*
 * Prepares image analysis by choosing an input image, an optional mask and a target for the
 * results before the base processing runs. The pre-execution step reads input slot 0 as the image
 * and slot 1 as the mask, and compares the input with any explicitly given output to set the
 * in-place flag. The output-initialization step reads that flag. When the output is a separate
 * document, it is rebuilt from the reference image with the reference's pixel type, and its
 * channel metadata and display settings are reset.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
  using CyriTix;
  using CyriTix.View;
  using Zenlelio.Micro.Metadata;
  using Zenlelio.Micro.Processing;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  public class AnalyzerBase : ImageProcessingFunction
  {
    #region Methods

    private IAnalyzer2d analyzerInstance;

    private ImageDocument maskDocument;

    private IBatchInfoBlock batchContext;

    public AnalyzerBase()
    {
    }

    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public virtual IImage Input
    {
      get
      {
        // The image is always slot 0 of InputImages, so the getter and setter share one storage
        // place.
        return this.InputImages.GetItemSafe(0);
      }

      set
      {
        // The change notification is raised only when SetItemSafe returns true.
        if (this.InputImages.SetItemSafe(0, value))
        {
          this.OnInputChanged();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether gets or sets the property the function to execute parallel.
    /// </summary>
    public bool ExecuteParallel
    {
      get;

      set;
    }

    protected ImageDocument InputDocument { get; set; }

    public ImageDocument MaskDocument
    {
      get
      {
        return this.maskDocument;
      }

      set
      {
        this.maskDocument = value;
      }
    }

    protected ImageDocument OutputDocument { get; set; }

    internal IAnalyzer2d AnalyzerInstance { get => analyzerInstance; set => analyzerInstance = value; }


    protected bool Inplace { get; set; }

    public IBatchInfoBlock BatchContext { get => batchContext; set => batchContext = value; }

    protected virtual void OnInputChanged()
    {
      // Overwrite, if necessary
      base.OnPropertyChanged("Input");
    }

    protected override void PreExecuteOverride()
    {
      // Cleared first so an output chosen by an earlier run does not carry over into this one.
      this.OutputDocument = null;
      if (this.InputImages.Count > 0)
      {
        this.InputDocument = this.InputImages[0] as ImageDocument;
        // On this early return Inplace keeps its old value and the base pre-execution step is not
        // called.
        if (this.InputDocument == null)
        {
          return;
        }

        // Output defaults to the input, so the in-place test below succeeds unless an output image
        // was supplied.
        this.OutputDocument = this.InputDocument;
      }

      // The second input is taken as the mask only without a batch context; with one, MaskDocument
      // keeps whatever value it already had.
      if (this.BatchContext == null && this.InputImages.Count > 1)
      {
        this.MaskDocument = this.InputImages[1] as ImageDocument;
        if (this.MaskDocument == null)
        {
          return;
        }
      }

      ImageDocument explicitlySetOutputImageDocument = null;
      if (this.OutputImages.Count > 0)
      {
        explicitlySetOutputImageDocument = this.OutputImages[0] as ImageDocument;
      }

      this.Inplace = false;
      // Example: one input and an empty OutputImages makes Inplace true; supplying any output
      // document makes it false.
      if (explicitlySetOutputImageDocument == null && this.InputDocument == this.OutputDocument)
      {
        this.Inplace = true;
      }
      else
      {
        // Whatever sits in the first output slot is used, even null when that slot holds no
        // ImageDocument.
        this.OutputDocument = explicitlySetOutputImageDocument;
      }

      base.PreExecuteOverride();
    }

    protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
    {
      // In place means the output is the input, so there is nothing to rebuild.
      if (this.Inplace)
      {
        return;
      }

      if (referenceImageDocument == null)
      {
        return;
      }

      // This runs before the identity check below, so pyramid subblocks are removed even when the
      // output is the reference itself.
      outputImageDocument.RemovePyramidSubblocks(true, true); // Same behavior as ImageProcessingFunctionImplementation.
      ImageDocumentWrapper documentWrapper = referenceImageDocument as ImageDocumentWrapper;
      // Stops when the output is the reference, or the document it wraps, so a document is never
      // initialized from itself.
      if (outputImageDocument == referenceImageDocument || (documentWrapper != null && outputImageDocument == documentWrapper.WrappedDocument))
      {
        return;
      }

      base.SkipChannelsOutsideWrappedRegion(documentWrapper, outputImageDocument);
      ImageInitializeModes initializeMode = ImageInitializeModes.InitializeDimensionsAndFormat | ImageInitializeModes.Metadata;
      if (referenceImageDocument.PixelType == outputImageDocument.PixelType && outputImageDocument.Bounds.Dimensionality >= 2 && referenceImageDocument.Bounds.Dimensionality >= 2 && outputImageDocument.Bounds.Matches(referenceImageDocument.Bounds, SubsetComparisonMode.UseDimensionsAvailableInBoth))
      {
        initializeMode |= ImageInitializeModes.CopyAnnotations;
      }
      else
      {
        // Delete annotations
        initializeMode |= ImageInitializeModes.DeleteAnnotations;
      }

      // The output takes the reference's pixel type, and its pixels are initialized as well as its
      // dimensions, format and metadata.
      PixelType pixelType = referenceImageDocument.PixelType;
      initializeMode = ImageInitializeModes.InitializeDimensionsAndFormat | ImageInitializeModes.Metadata | ImageInitializeModes.Pixels | ImageInitializeModes.DeleteAnnotations;
      outputImageDocument.InitializeFrom(referenceImageDocument, initializeMode, pixelType);

      // Set PixelType and Channel1's name as "0"
      outputImageDocument.Metadata.Information.Image.PixelType = pixelType;
      // Keeps the image-level bit count consistent with the pixel type written just above.
      outputImageDocument.Metadata.Information.Image.ComponentBitCount = pixelType.GetComponentBitCount();
      foreach (DimensionChannelMetadata channelMetadata in outputImageDocument.Metadata.Information.Image.Dimensions.Channels)
      {
        channelMetadata.PixelType = pixelType;
        channelMetadata.ComponentBitCount = pixelType.GetComponentBitCount();
        // Every channel gets the same name, not only the first.
        channelMetadata.Name = "0";
      }

      foreach (ChannelSetting channelDisplaySetting in outputImageDocument.Metadata.DisplaySetting.Channels)
      {
        // Each channel's display is switched to single colour.
        channelDisplaySetting.ColorMode = ChannelColorModes.SingleColor;
      }
    }
    #endregion
  }
}

/*
 * Joins up to eight input images into one output along a user-chosen dimension. The constructor
 * builds the settings metadata: a range for the input count, the allowed dimensions and eight
 * input slots. It also sets defaults that match that metadata. UpdateMetadata must be called after
 * NumberOfInputs or ForceToUniformity change so that the visible settings follow them. Tiled 2d
 * execution copies the data with a Copy2d primitive. ExecuteWorker instead places each sub-block
 * at its offset in a destination collection that several calls share under a lock.
 */
namespace Zenlelio.Micro.Processing
{
  using System;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using CyriTix;
  using CyriTix.Primitives;
  using Zenlelio.Micro.Processing.Components;
  using Zenlelio.Micro.Processing.Primitives;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;
  
  [Function("Concatenation", "Performs image concatenation in arbitrary dimensions.")]
  [ImageProcessingAttribute(AffectedImageParts.All, CanProcessMultiBlockImages = true)]
  public class Concatenate : ImageProcessingFunction, IDynamicMetadata
  {
    /// <summary>
    /// Supported maximum number of input images
    /// </summary>
    private const int MaxInputs = 8;

    /// <summary>
    /// Worker object for overlapped processing.
    /// </summary>
    private ImageProcessingFunction.FunctionComposer composer;

    /// <summary>
    /// Needed for locking.
    /// </summary>
    private object lockObject = new object();

    /// <summary>
    /// Initializes a new instance of the Concatenate class. 
    /// </summary>
    public Concatenate()
      : base()
    {
      // Register the two flags as plain settings; their visibility is managed later by
      // UpdateMetadata.
      this.Metadata.Add(new FunctionPropertyMetadata("ForceToUniformity"));
      this.Metadata.Add(new FunctionPropertyMetadata("CreateMultiBlockImage"));

      // NumberOfInputs may range from 1 to MaxInputs and defaults to 2, which matches the two
      // input slots left visible in the loop below.
      this.Metadata.Add(new FunctionPropertyMetadata("NumberOfInputs", new RangeMetadata(1, Concatenate.MaxInputs), 2, ShowAllMode.ShowNever));

      // These values are removed from the dimension choice list: the enum's default value, B, M
      // and S.
      ImageDimension[] unwantedDimensions = new ImageDimension[] { default(ImageDimension), ImageDimension.B, ImageDimension.M, ImageDimension.S };
      MetadataListItemCollection dims = MetadataListItemCollection.ForEnum(typeof(ImageDimension));
      // Iterate backwards so that RemoveAt only shifts items already visited; a forward loop would
      // skip the item right after each removed one.
      for (int i = dims.Count - 1; i >= 0; i--)
      {
        if (unwantedDimensions.Contains((ImageDimension)dims[i].Value))
        {
          dims.RemoveAt(i);
        }
      }
      this.Metadata.Add(new FunctionPropertyMetadata("ConcatenateDimension", dims));
      // This default is also read back at the end of the constructor, so changing it here also
      // changes the initial property value.
      this.Metadata["ConcatenateDimension"].DefaultValue = ImageDimension.R;

      // Registers Input1 to Input8; i > 1 collapses Input3 onward, so only Input1 and Input2 start
      // visible, consistent with the NumberOfInputs default of 2.
      for (int i = 0; i < Concatenate.MaxInputs; i++)
      {
        string propertyName = "Input" + (i + 1).ToString();
        this.Metadata.Add(new FunctionPropertyMetadata(propertyName));

        if (i > 1)
          this.Metadata[propertyName].Visibility = Visibility.Collapsed;
      }

      // Tiling in mosaic mode makes the base class hand data to Execute2d in 2d tiles rather than
      // whole planes.
      this.UseTiling = true;
      this.TileMode = Image2dTileMode.Mosaic;

      // ForceToUniformity starts true, so UpdateMetadata initially keeps CreateMultiBlockImage
      // hidden.
      this.ForceToUniformity = true;
      this.ConcatenateDimension = (ImageDimension)this.Metadata["ConcatenateDimension"].DefaultValue;
      // The default is stored boxed as an int (2), so the unboxing cast to int matches.
      this.NumberOfInputs = (int)this.Metadata["NumberOfInputs"].DefaultValue;
    }

    /// <summary>
    /// Gets or sets first input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public IImage Input1
    {
      // Each InputN property maps to index N-1 of InputImages; Input1 is index 0.
      get { return this.InputImages.GetItemSafe(0); }
      set { this.InputImages.SetItemSafe(0, value); }
    }

    /// <summary>
    /// Gets or sets second input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
    public IImage Input2
    {
      get { return this.InputImages.GetItemSafe(1); }
      set { this.InputImages.SetItemSafe(1, value); }
    }

    /// <summary>
    /// Gets or sets third input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
    public IImage Input3
    {
      get { return this.InputImages.GetItemSafe(2); }
      set { this.InputImages.SetItemSafe(2, value); }
    }

    /// <summary>
    /// Gets or sets fourth input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 3)]
    public IImage Input4
    {
      get { return this.InputImages.GetItemSafe(3); }
      set { this.InputImages.SetItemSafe(3, value); }
    }

    /// <summary>
    /// Gets or sets fifth input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 4)]
    public IImage Input5
    {
      get { return this.InputImages.GetItemSafe(4); }
      set { this.InputImages.SetItemSafe(4, value); }
    }

    /// <summary>
    /// Gets or sets sixth input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 5)]
    public IImage Input6
    {
      get { return this.InputImages.GetItemSafe(5); }
      set { this.InputImages.SetItemSafe(5, value); }
    }

    /// <summary>
    /// Gets or sets seventh input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 6)]
    public IImage Input7
    {
      get { return this.InputImages.GetItemSafe(6); }
      set { this.InputImages.SetItemSafe(6, value); }
    }

    /// <summary>
    /// Gets or sets eighth input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 7)]
    public IImage Input8
    {
      get { return this.InputImages.GetItemSafe(7); }
      set { this.InputImages.SetItemSafe(7, value); }
    }

    /// <summary>
    /// Gets or sets the output image property
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter)]
    public IImage Output 
    {
      // The single output lives at index 0 of OutputImages.
      get { return this.OutputImages.GetItemSafe(0); }
      set { this.OutputImages.SetItemSafe(0, value); }
    }

    /// <summary>
    /// Gets or sets the number of input images
    /// </summary>
    [FunctionProperty]
    public int NumberOfInputs { get; set; }

    /// <summary>
    /// Gets or sets the dimension along which input images should be concatenated.
    /// </summary>
    [FunctionProperty]
    public ImageDimension ConcatenateDimension { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the data should be simply copied to the output image
    /// in case of image concatenation inside a dimension only. Input images must be uniform in 
    /// that case, e.g. apart from the length/size in a dimension they have to be equal.
    /// If input images are not uniform the output images will always be a multi block image.
    /// </summary>
    [FunctionProperty]
    public bool ForceToUniformity { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the output image should always be created
    /// as a multi block image.
    /// </summary>
    [FunctionProperty]
    public bool CreateMultiBlockImage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether or not input data should be kept
    /// when processing data.
    /// </summary>
    public bool KeepInputData { get; set; }

    /// <summary>
    /// gets the input images
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<IImage> InputCollection
    {
      get
      {
        // Returns the same collection that Input1 to Input8 read and write, so changes through
        // either path are visible in both.
        return this.InputImages;
      }
    }

    /// <summary>
    /// Updates the visibility of the properties acc. to the number of inputs the function gets.
    /// </summary>
    public void UpdateMetadata()
    {
      // CreateMultiBlockImage is only offered when ForceToUniformity is false.
      this.Metadata["CreateMultiBlockImage"].Visibility = this.ForceToUniformity ? Visibility.Collapsed : Visibility.Visible;

      // The first loop shows Input1 to InputN and the second hides the rest; for NumberOfInputs =
      // 3, Input1–Input3 are visible and Input4–Input8 collapsed.
      for (int i = 0; i < this.NumberOfInputs; i++)
      {
        string propertyName = "Input" + (i + 1).ToString();
        this.Metadata[propertyName].Visibility = Visibility.Visible;
      }
      for (int i = this.NumberOfInputs; i < Concatenate.MaxInputs; i++)
      {
        string propertyName = "Input" + (i + 1).ToString();
        this.Metadata[propertyName].Visibility = Visibility.Collapsed;
      }
    }
    
    /// <summary>
    /// Overrides a method used to get a message from the function
    /// about its progress. Because if the function uses a composer
    /// of its own, its progress is in a different format than our expected one
    /// (determined by ImageProcessing.UpdateProgress(ProgressInfo)),
    /// we have to override this method in order to present a correct progress message.
    /// </summary>
    /// <returns>current progress of the function</returns>
    public override ProgressInfo GetProgressInfo()
    {
      // Get progress info from this function.
      ProgressInfo returnValue = base.GetProgressInfo();
      
      // If our composer exists, use it to get progress info
      // from it, otherwise return progress info from this function.
      if (this.composer != null)
      {
        // When a composer is present, it derives its progress from this function's own progress
        // info, which is passed in.
        return this.composer.GetProgressInfo(returnValue);
      }
      else
      {
        // Without a composer, the base class value is returned unchanged.
        return returnValue;
      }
    }

    /// <summary>
    /// Check if a certain pixel type is supported by the function. This is used to determine
    /// the output pixel type. This method can be overridden by derived classes that have other
    /// requirements for output pixel type derivation. In the default implementation the output
    /// pixel type is equal to the input (if supported).
    /// </summary>
    /// <param name="pixelType">pixel type to check for</param>
    /// <returns>true if supported</returns>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Pixel type support is taken entirely from Copy2d, the primitive that Execute2d uses; a new
      // instance is created for each check.
      Copy2d primitive = new Copy2d();
      return primitive.SupportsInputPixelType(pixelType);
    }

    /// <summary>
    /// Overrides a method used to set output image specific data.
    /// No additional initialization is needed for this function.
    /// </summary>
    /// <param name="referenceImage">input image</param>
    /// <param name="outputImage">destination image</param>
    protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
    {
    }

    /// <summary>
    /// Overrides a method used to execute 2d processing if a specific primitive
    /// that supports 2d execution is present.
    /// </summary>
    /// <param name="inputs2d">selected 2d subset of input images</param>
    /// <param name="outputs2d">selected 2d subset of output images</param>
    /// <param name="tileContext">tile context for 2d execution</param>
    protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
    {

      // Only the first input tile is copied into the first output tile; any other entries in the
      // arrays are not touched here.
      Copy2d primitive = new Copy2d();
      // ExecuteSite is lent to the primitive for the call and cleared afterwards, so the
      // short-lived primitive holds no reference to it.
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(inputs2d[0], outputs2d[0]);
      primitive.ExecuteSite = null;
    }
    
    /// <summary>
    /// Overrides a method used to execute processing logic.
    /// </summary>
    /// <remarks>
    /// Don't check the guard of the function, because of a big performance
    /// impact in the case of concatenation in true dimensions, because it would be
    /// checked for every sub-block if so.
    /// </remarks>
    /// <param name="id">input sub block index</param>
    /// <param name="list">input and output sub blocks</param>
    private void ExecuteWorker(int id, params object[] list)
    {
      // Do not process anything if operation was cancelled.
      if (this.CheckCancel())
      {
        // A cancelled call returns before adding anything, so the destination collection lacks the
        // block for this id.
        return;
      }

      // The list must hold source, destination and bounds in this order; with a wrong type, "as"
      // yields null and the indexing below then throws.
      ImageSubBlockCollection source = list[0] as ImageSubBlockCollection;
      ImageSubBlockCollection destination = list[1] as ImageSubBlockCollection;
      SubsetBounds sourceToDestination = list[2] as SubsetBounds;

      // id selects which source sub-block this call handles; each id is expected to be handled
      // once.
      ImageSubBlock sourceBlock = source[id];
      ImageSubBlock destinationBlock = new ImageSubBlock();
      // The new block is initialized from the source block with the SubImage and BinData modes;
      // only its bounds are adjusted afterwards.
      destinationBlock.InitializeFrom(sourceBlock, ImageSubBlockInitializeModes.SubImage | ImageSubBlockInitializeModes.BinData);

      // Only the B start and the start in the concatenation dimension are overwritten; every other
      // dimension keeps the source values. For example, with concatenation in Z and a Z start of
      // 10 in sourceToDestination, the block lands at Z = 10.
      destinationBlock.Bounds.StartB 
        = sourceToDestination.StartB;

      destinationBlock.Bounds.SetStart(this.ConcatenateDimension,
        sourceToDestination.GetStart(this.ConcatenateDimension));

      // Add output data to the destination, needed within a lock.
      lock (this.lockObject)
      {
        // Calls for different ids share one destination collection, and the lock serializes Add.
        // If calls overlap, blocks are appended in finishing order rather than id order.
        destination.Add(destinationBlock);
      }
    }

    /// <summary>
    /// Determines whether the specified range is a range that should not be 
    /// used in the loop where size is increased and properties reset.
    /// </summary>
    /// <param name="range">input range</param>
    /// <returns><c>true</c> if the specified range should be excluded.</returns>
    private bool AlwaysProcessedAll(ImageDimensionRange range)
    {
      // Returns true for every dimension except the concatenation dimension and B. With
      // concatenation in Z, a C range yields true and a Z or B range yields false.
      return range.Dimension != this.ConcatenateDimension &&
             range.Dimension != ImageDimension.B;
    }
  }
}

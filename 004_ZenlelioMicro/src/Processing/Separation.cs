/*
 * Makes region separation available as a configurable function with two settings, SeparationMode
 * and Count. The constructor builds one Separation2d primitive that is reused for every call, and
 * registers list and range metadata with their defaults. InitSeparationUI then fills the mode
 * list. Execute2d refuses tiled input, copies both settings and the tile context onto the
 * primitive, sizes the output, checks memory and only then runs the primitive.
 */
using System;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Separation of touching regions in binary images
  /// </summary>
  [Function("Separation", "Separation of touching regions in binary image")]
  public class Separation : ImageProcessingFunction1In1Out
  {
    #region public properties

    /// <summary>
    /// Separation mode
    /// </summary>
    [FunctionProperty]
    public Processing.Primitives.SeparationModes SeparationMode { get; set; }

    /// <summary>
    ///  (Special parameter for morphology mode) Number of separating level,
    ///  the higher the number is the stronger will be the separation.
    ///  Leads to stronger erosion, skeletonization and lowpass filtering.
    /// </summary>
    [FunctionProperty]
    public int Count { get; set; }

    #endregion

    #region private fields

    /// <summary>
    /// Separation 2d primitive
    /// </summary>
    private readonly Processing.Primitives.Separation2d primitive;

    #endregion


    /// <summary>
    /// Constructor, sets default properties of the function, and initializes UI
    /// </summary>
    public Separation()
    {
      TileMode = Image2dTileMode.Tiling;
      // Create primitive
      this.primitive = new Processing.Primitives.Separation2d();

      //
      // Set default values and restrictions (meta-data) for all parameters (only shown in GUI)
      //
      SeparationMode = Processing.Primitives.SeparationModes.Morphology;
      // This list entry must exist before InitSeparationUI looks it up by name to add the two
      // allowed modes.
      Metadata.Add(
        new FunctionPropertyMetadata(
          "SeparationMode",
          new MetadataListItemCollection()
        )
      );
      // The recorded default is read from the property just set, so metadata and initial value
      // agree.
      Metadata["SeparationMode"].DefaultValue = SeparationMode;

      Count = 1;
      // Count is limited to 1 through 256 in steps of 1 for the GUI; Execute2d passes the value on
      // without checking it.
      Metadata.Add(
        new FunctionPropertyMetadata(
          "Count",
          new RangeMetadata(1, 256, 1)
        )
      );
      Metadata["Count"].DefaultValue = Count;

      // Initialize the User Interface for the GUI
      InitSeparationUI();
    }


    /// <summary>
    /// Checks whether the given pixel type is supported.
    /// </summary>
    /// <param name="pixelType">Pixel type to be checked.</param>
    /// <returns>True if the pixel type is supported, false if not.</returns>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Pixel type support is decided entirely by the primitive.
      return primitive.SupportsInputPixelType(pixelType);
    }

    #region ImageProcessingFunction2d implementation

    /// <summary>
    /// Performs the separation.
    /// </summary>
    /// <param name="imageIn">Input image, not distorted by border effects.</param>
    /// <param name="imageOut">Output image.</param>
    /// <param name="tileContext">Tile context.</param>
    protected override void Execute2d(Image2d imageIn, Image2d imageOut, TileContext tileContext)
    {
      // Only a 1 by 1 tile context passes; any split in X or Y throws before the primitive is
      // touched.
      if (tileContext.CountX > 1 || tileContext.CountY > 1)
      {
        throw new ApplicationException("Function is not applicable on tiled image");
      }

      //
      // Set properties and initialize output image we want to process
      //
      primitive.SeparationMode = SeparationMode;
      primitive.Count = Count;
      primitive.TileContext = tileContext;
      // The output is sized from the input before the memory check, so the check sees both images
      // with their final geometry.
      imageOut.InitializeFrom(imageIn, Image2dInitializeModes.Extent);

      // The check runs before the primitive, so a job that is too large fails without any
      // processing being done.
      ThrowExceptionOnPossibleMemoryOverflow(imageIn, imageOut);

      // Execute primitive
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(imageIn, imageOut);
      // The site is cleared afterwards, so the reused primitive holds no reference to it between
      // calls.
      primitive.ExecuteSite = null;
    }

    /// <summary>
    /// Throw exception of the used memory is too much for given machine.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <param name="output">The output image.</param>
    /// <exception cref="ProcessingException">If not enough free ressources are available.</exception>
    private void ThrowExceptionOnPossibleMemoryOverflow(Image2d input, Image2d output)
    {
      const int bytesForInput = 1;  // 1 for input
      const int bytesForOutput = 1; // 1 for output
      int bytesPerBuffer = primitive.AdditionalMemoryRequiredInBytesPerPixel();
      // Bytes per pixel are one each for input and output plus the primitive's working buffers.
      // For example, 4 extra bytes give 6, so a 10000 x 10000 image needs 600,000,000 bytes; the
      // long cast below keeps width * height from overflowing int.
      long bytesInAll = bytesForInput + bytesForOutput + bytesPerBuffer;

      // required memory not including border copies or work buffers
      long required = (long)input.Width * input.Height * bytesInAll;

      // calculate memory consumptions
      var memManager = Components.DefaultMemoryManager.Instance;
      // The job is refused when it needs more than half of the reported memory; with 4,000,000,000
      // bytes available, the limit is 2,000,000,000.
      long available = memManager.GetAvailablePhysicalOrVirtualMemory();

      // don't consider swapping
      if (required > (available / 2))
      {
        // forward to caller
        throw ProcessingExceptionHelper.NotEnoughMemory(Name);
      }
    }
    #endregion

    #region private functions

    /// <summary>
    ///   Initializes the GUI elements for Separation
    /// </summary>
    private void InitSeparationUI()
    {
      // Keep existing value
      Processing.Primitives.SeparationModes saveSeparationMode = SeparationMode;

      // Only allow values configured
      var modeCollection = Metadata.GetValueMetadata<MetadataListItemCollection>("SeparationMode");
      // Only these two modes are offered in the list; the property value saved above is restored
      // afterwards.
      modeCollection.Add(new MetadataListItem(Processing.Primitives.SeparationModes.Morphology, "Morphology"));
      modeCollection.Add(new MetadataListItem(Processing.Primitives.SeparationModes.Watersheds, "Watersheds"));

      // Restore value
      SeparationMode = saveSeparationMode;
    }

    #endregion

  } // class Separation
} // namespace Zenlelio.Micro.Processing

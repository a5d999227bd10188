/*
 * Finds a regularization parameter for each channel by minimizing a generalized cross-validation
 * functional. ExecuteCore first runs a PSFAdaptation sub-function, which fills input slot 2 with
 * the transfer function and sizes the margin. The base loop then calls ExecuteImageAccessor2dArray
 * or 3dArray for each channel. These run transform passes into a complex standalone image and then
 * call FindGcvMinimum. Each optimizer evaluation reruns the summing pass over all tiles, and the
 * tiles add their sums into shared fields under a lock. Every tile gets a new primitive that
 * copies the current* fields and abscissa, so these fields must be set before each pass.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Implement the GCV function class
  /// </summary>
  [FunctionAttribute( "GeneralizedCrossValidation" )]
  public class GCV : ImageProcessingFunction, IDynamicMetadata, ITileMemoryOptimizer
  {
    #region Constants

    /// <summary>
    /// Default of the RegularizationParameter metadata and initial value of the result before the
    /// search.
    /// </summary>
    const double DefaultBeta = 0.00178;
    /// <summary>
    /// FindGcvMinimum uses this twice. 10^-5 is the lower end of every search and of the result,
    /// and 5 is the number of starting levels tried.
    /// </summary>
    const double BetaMinExp = 5.0;

    #endregion

    #region Fields

    /// <summary>
    /// Non-null only while ExecuteCore runs. It schedules the sub-function and the delegate passes
    /// and adds up their progress weights.
    /// </summary>
    ImageProcessingFunction.FunctionComposer composer = null;
    /// <summary>
    /// RunPSFAdaptation keeps reusing it as long as its split mode matches. The JobManager
    /// constructor supplies it at the start.
    /// </summary>
    PSFAdaptation psfAdapter = null;
    /// <summary>
    /// Border in Replicate mode whose sizes RunPSFAdaptation sets from the adapted PSF. The
    /// primitives get it as their border, and the 2D primitive gets its BorderSlice.
    /// </summary>
    Image3dBorder margin = new Image3dBorder();

    /// <summary>
    /// Settings for each pass that Get2dPrimitive and Get3dPrimitive copy. They must be updated
    /// before a pass starts.
    /// </summary>
    ProcessingDimensions currentTilingDimension;
    FourierTransformMode currentProcessingKind;
    PixelType currentPixelType;
    /// <summary>
    /// When Normalize is true, DftScale is 1 divided by this value. It is set from the first pixel
    /// of the transfer function before the search.
    /// </summary>
    Gray64ComplexFloatPixel currentZeroFrequency;  // center of dft image

    /// <summary>
    /// Set only while a polar 2D transfer function is searched. Execute2d takes non-null as
    /// TFIsPolar and uses this image as the transfer function.
    /// </summary>
    Image2d polarSliceTfImage = null;

    /// <summary>
    /// Set only during a polar 3D search. Execute3d uses it the same way.
    /// </summary>
    Image3d polarTfImage = null;

    /// <summary>
    /// Runs 1 to 3 in 2D and 1 to 4 in 3D. Execute2d and Execute3d add sums only for the last
    /// number.
    /// </summary>
    int currentPass;

    /// <summary>
    /// Guards sumA, sumB and sumC, which tiles on several threads add into.
    /// </summary>
    object thisLock = new object();
    /// <summary>
    /// Regularization value of the current functional evaluation, narrowed to float. Each new
    /// primitive copies it into RegValue.
    /// </summary>
    float abscissa = 0;

    /// <summary>
    /// Sum of residual and norm weighted residual
    /// </summary>
    double sumA = 0;
    /// <summary>
    /// Reset to zero by OptimizerFunctional before each evaluation.
    /// </summary>
    double sumB = 0;
    double sumC = 0;

    #endregion

    #region Constructors and destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="GCV"/> class.
    /// </summary>
    public GCV()
    {
      // see InputCount parameter below!
      InputImages.Add( new ImageDocument() );
      // The three slots are Input (0), PSF (1), and the adapted transfer function (2), which
      // RunPSFAdaptation fills.
      InputImages.Add( new ImageDocument() );
      InputImages.Add( new ImageDocument() );

      RunCoreLoopOnIntersectedBounds = false;

      // Because the mode is not Zero, RunPSFAdaptation asks the adapter for a circularization
      // margin.
      margin.Mode = BorderMode.Repeat;

      // Offers the 3D choice and three 2D choices. PreExecuteOverride maps only ThreeDimensional
      // to 3D processing.
      MetadataListItemCollection dimensionModes = new MetadataListItemCollection(
      PsfDimension.ThreeDimensional, "@PSFDimension_ThreeDimensional|3D",
      PsfDimension.Transverse, "@PSFDimension_Transverse|Transverse",
      PsfDimension.AxialXZSection, "@PSFDimension_AxialXZSection|Axial X-Z section",
      PsfDimension.AxialZYSection, "@PSFDimension_AxialZYSection|Axial Z-Y section" );

      Metadata.Add( new FunctionPropertyMetadata( "Dimension",
                                                  dimensionModes,
                                                  PsfDimension.ThreeDimensional,
                                                  ShowAllMode.ShowAlways ) );

      // Dimension is a plain auto-property, so its default is copied from the metadata here.
      Dimension = Metadata["Dimension"].GetDefaultValue<PsfDimension>();

      MetadataListItemCollection regularizationModes = new MetadataListItemCollection(
      Regularization.ZeroOrder, "@Regularization_ZeroOrder|G-difference",
      Regularization.FirstOrder, "@Regularization_FirstOrder|Goods roughness" );

      Metadata.Add( new ImageProcessingFunctionPropertyMetadata( "Regularization",
                                                          regularizationModes,
                                                          Regularization.ZeroOrder,
                                                          ShowAllMode.ShowAlways ) );

      // Written through the parameter store that keeps a value per channel.
      Regularization = Metadata["Regularization"].GetDefaultValue<Zenlelio.Micro.Processing.Primitives.Regularization>();

      // Has no list of choices. The search writes the value for each channel.
      Metadata.Add( new ImageProcessingFunctionPropertyMetadata( "RegularizationParameter",
                                                                 null,
                                                                 DefaultBeta,
                                                                 ShowAllMode.ShowAlways ) );

      // Hides the Dimension choice, because the default is ThreeDimensional.
      UpdateGCVUI();
      // Only this constructor sets Normalize. With the other constructor it stays false, so
      // DftScale is 1.
      Normalize = true;

      // BEGIN EXPERIMENTAL
      MaxThreadCount = System.Environment.ProcessorCount;
      // END   EXPERIMENTAL
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GCV" /> class. This constructor is used for
    /// the JobManager
    /// </summary>
    /// <param name="psfAdapter">The <see cref="PSFAdaptation"/> predecessor</param>
    public GCV( PSFAdaptation psfAdapter )
    {
      // RunPSFAdaptation keeps this adapter unless its split mode differs.
      this.psfAdapter = psfAdapter;

      // see InputCount parameter below!
      InputImages.Add( new ImageDocument() );
      InputImages.Add( new ImageDocument() );
      InputImages.Add( new ImageDocument() );

      RunCoreLoopOnIntersectedBounds = false;

      margin.Mode = BorderMode.Repeat;
      // No choices and no default here, so Dimension keeps the default value of its enum type.
      Metadata.Add( new FunctionPropertyMetadata( "Dimension" ) );

      Metadata.Add(
      new ImageProcessingFunctionPropertyMetadata(
      "Regularization", null, Regularization.ZeroOrder, ShowAllMode.ShowAlways ) );
      Metadata.Add(
      new ImageProcessingFunctionPropertyMetadata(
      "RegularizationParameter", null, DefaultBeta, ShowAllMode.ShowAlways ) );

      UpdateGCVUI();

      // BEGIN EXPERIMENTAL
      MaxThreadCount = System.Environment.ProcessorCount;
      // END   EXPERIMENTAL
    }

    #endregion // Constructors and destructor

    #region ImageProcessingFunction overrides

    #region FunctionPropertyAttributes

    /// <summary>
    /// Returns the input image (get/set)
    /// </summary>
    [FunctionProperty( FunctionPropertyCategories.PrimaryInputImage )]
    public IImage Input
    {
      // When the setter reports that the slot changed, OnInputChanged detects Dimension again.
      get { return this.InputImages.GetItemSafe( 0 ); }
      set { if ( this.InputImages.SetItemSafe( 0, value ) ) { OnInputChanged(); } }
    }

    /// <summary>
    /// Get/Set the point spread function (PSF)
    /// </summary>
    [FunctionProperty( FunctionPropertyCategories.Parameter )]
    public IImage PSF
    {
      get { return this.InputImages.GetItemSafe( 1 ); }
      // Unlike Input, a new PSF triggers no update.
      set { this.InputImages.SetItemSafe( 1, value ); }
    }

    /// <summary>
    /// Gets or sets the regularization mode
    /// </summary>
    [FunctionProperty( FunctionPropertyCategories.Parameter )]
    public Zenlelio.Micro.Processing.Primitives.Regularization Regularization
    {
      // Read and written for the channel that MultiChannelParameterIndex selects.
      get { return (Zenlelio.Micro.Processing.Primitives.Regularization)GetCurrentChannelParameterValue( "Regularization" ); }
      set { SetCurrentChannelParameterValue( "Regularization", value ); }
    }

    /// <summary>
    /// Gets the regularization parameter (which is not directly controlled by caller)
    /// </summary>
    [FunctionProperty( FunctionPropertyCategories.Parameter )]
    public double RegularizationParameter
    {
      // Has no setter. ExecuteImageAccessor2dArray and 3dArray write it for the current channel.
      get { return (double)GetCurrentChannelParameterValue( "RegularizationParameter" ); }
    }

    /// <summary>
    /// Get/Set the dimension (is dependend on the input dimension)
    /// </summary>
    [FunctionProperty()]
    public PsfDimension Dimension { get; set; }

    /// <summary>
    /// Gets information about the current function status
    /// </summary>
    [FunctionProperty]
    public string Info
    {
      // One regularization parameter per channel, as built by ToString.
      get { return ToString(); }
    }

    #endregion // FunctionPropertyAttributes

    #region Properties

    /// <summary>
    /// Gets the <see cref="PSFAdaptation"/> predecessor
    /// </summary>
    public PSFAdaptation PsfAdapter
    {
      get
      {
        return this.psfAdapter;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether normalization is used or not
    /// </summary>
    public bool Normalize { get; set; }

    /// <summary>
    /// Gets a value indicating whether the input images have complex pixel type
    /// </summary>
    private bool HasComplexOperands
    {
      get
      {
        // Decides both the DFT kind and how the zero-frequency pixel is converted.
        return Convolution.HasComplexOperand( this.Input, this.PSF );
      }
    }

    #endregion // Properties

    #region IDynamicMetadata implementation

    /// <summary>
    /// Update function's metadata to adapt current processing conditions.
    /// </summary>
    public void UpdateMetadata()
    {
      UpdateGCVUI();
    }

    #endregion // IDynamicMetadata implementation

    #region ITileOptimizer

    /// <summary>
    /// Modifies block mode and tile size of passed block share aka block context
    /// </summary>
    /// <param name="blockContext">The block context to modify</param>
    public void ModifyBlockContext( BlockContext blockContext )
    {
      // Applies the same block-context transform that regular 3D execution uses.
      PreExecute3d( blockContext );
    }

    /// <summary>
    /// Calculates a tile collection for a 3d function 
    /// </summary>
    /// <param name="inpBox">Input box</param>
    /// <param name="outBox">Output box</param>
    /// <param name="voxelSize">Size of a voxel in bytes</param>
    /// <returns>Collection of calculated 3d blocks</returns>
    public Image3dTileCollection Get3dTileCollection(
    Int32Box inpBox, Int32Box outBox, int voxelSize )
    {
      // GetTilingReference3d returns the input box, so the tiles cover the input size, starting at
      // the origin.
      Int32Box tilingRef = GetTilingReference3d( inpBox, outBox );

      // get fourier optimum from anchor box
      return new Image3dTileCollection( this.BlockMode,
      0, 0, 0, tilingRef.Width, tilingRef.Height, tilingRef.Depth, voxelSize );
    }

    /// <summary>
    /// Sets the memory load for the function
    /// </summary>
    /// <param name="memoryLoad">The memory load to set</param>
    public void SetMemoryLoad( double memoryLoad )
    {
      this.memoryLoad = memoryLoad;
    }

    /// <summary>Memory load represents number of images occupating main memory concurrently</summary>
    private double memoryLoad = 1.0;

    #endregion // ITileOptimizer

    #region ImageProcessingFunction overrides

    /// <summary>
    /// Determines if a pixel type is supported
    /// </summary>
    /// <param name="pixelType">The pixel type to check</param>
    /// <returns>Value indicating whether pixel type is supported</returns>
    public override bool SupportsInputPixelType( PixelType pixelType )
    {
      // Asks a newly built 2D primitive, even for 3D inputs.
      return Get2dPrimitive().SupportsInputPixelType( pixelType );
    }

    /// <summary>
    /// The method returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString()
    {
      // Builds one line per channel, for example 0.02 and 0.005 on two lines, with no newline
      // after the last one.
      string s = string.Empty;
      // The selected channel is saved and restored, because RegularizationParameter reads the
      // channel at MultiChannelParameterIndex.
      int idx = this.MultiChannelParameterIndex;
      for ( int i = 0; i < this.MultiChannelCount; i++ )
      {
        this.MultiChannelParameterIndex = i;
        s += this.RegularizationParameter.ToString() + ( ( i < this.MultiChannelCount - 1 ) ? "\n" : string.Empty );
      }
      this.MultiChannelParameterIndex = idx;
      return s;
    }

    #region virtual IMultiChannelParameters methods

    /// <summary>
    /// Determines whether the multi channel parameters have overrides 
    /// for each channel or not (default is false)
    /// </summary>
    /// <returns>true if there are channel dependend overrides</returns>
    public override bool HasMultiChannelPropertiesOverride()
    {
      // Always true, so Regularization and RegularizationParameter are kept per channel.
      return true;
    }

    #endregion // virtual IMultiChannelParameters methods

    /// <summary>
    /// Returns the progress info.
    /// </summary>
    /// <returns>Progress info instance.</returns>
    public override ProgressInfo GetProgressInfo()
    {
      // The field is read once, so a reset to null in ExecuteCore's finally block cannot come
      // between the check and the call.
      ImageProcessingFunction.FunctionComposer c = this.composer;
      ProgressInfo result = base.GetProgressInfo();
      if ( c != null )
      {
        return c.GetProgressInfo( result );
      }
      else
      {
        return result;
      }
    }

    protected override void PreExecuteOverride()
    {
      // Transverse and axial-section PSFs are processed as 2D.
      this.ProcessingDimension = ( this.Dimension == PsfDimension.ThreeDimensional ) ? ImageDimension.Z : ImageDimension.None;
    }

    protected override void ExecuteCore()
    {
      // Saved here because the 3D passes and OptimizerFunctional overwrite TileSize.
      int requestedTileSize = this.TileSize;

      // The composer must exist before RunPSFAdaptation and the passes, because both schedule
      // their work through it.
      this.composer = new ImageProcessingFunction.FunctionComposer( this );

      try
      {
        // do the PSF adaptation with 30% load: this reflects memory requirements which reach peek later
        RunPSFAdaptation( 0.3 );
        // Runs the loop over channels. By this point slot 2 and the margin must already be
        // prepared.
        base.ExecuteCore();
      }
      finally
      {
        // Cleared so that GetProgressInfo falls back to the base progress after the run.
        this.composer = null;
        this.TileSize = requestedTileSize;
      }
    }

    /// <summary>
    /// Calculates the input subimages for this function
    /// </summary>
    /// <param name="splitMode">Defines how to split</param>
    /// <returns>Array of subimages</returns>
    protected override ImageAccessorCollection[] GetInputSubsetImageAccessors( ImageSubsetSplitMode splitMode )
    {
      // Always requests whole images, whatever split mode is passed in.
      return base.GetInputSubsetImageAccessors( ImageSubsetSplitMode.WholeImage ); ;
    }

    /// <summary>
    /// Calculates the output subimages for this function
    /// </summary>
    /// <param name="splitMode">Defines how to split</param>
    /// <returns>Array of subimages</returns>
    protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors( ImageSubsetSplitMode splitMode )
    {
      // Outputs are also always whole images.
      return base.GetOutputSubsetImageAccessors( ImageSubsetSplitMode.WholeImage ); ;
    }

    /// <summary>
    /// This method is called from ExecuteImageAccessor
    /// </summary>
    /// <param name="inputImageAccessorArray">Input image accessors</param>
    /// <param name="outputImageAccessorArray">Output image accessors</param>
    protected override void ExecuteImageAccessor2dArray(
    ImageAccessor[] inputImageAccessorArray,
    ImageAccessor[] outputImageAccessorArray )
    {
      // Each channel gets three shares of the 0.7 left after PSF adaptation. For example, 2 loops
      // give 0.7 / 2 / 3 ≈ 0.117 per share, used by passes 1 and 2 and by the final increment.
      double weight = 0.7 / this.TotalLoopCount / 3.0;

      // pass 1
      ImageAccessor acc1 = inputImageAccessorArray[ 0 ];
      currentPass = 1;
      currentTilingDimension = ProcessingDimensions.OneDimensional;
      // The forward kind is used. No inverse kind is requested in either pass.
      currentProcessingKind = this.GetProcessingKind( false );
      SubsetBounds absSubsetBounds = Get2dPrimitive().GetBounds( acc1.Container as ImageDocument );
      // Rebuilds the bounds from the sizes only, so the standalone image starts at the origin.
      absSubsetBounds = new SubsetBounds( absSubsetBounds.SizeX, absSubsetBounds.SizeY );
      // Color input gets a Gray64cplx intermediate and other input gets Gray32cplx. Execute2d
      // initializes output tiles with this type.
      currentPixelType = acc1.PixelType.GetIsColor() ? PixelType.Bgr192ComplexFloat : PixelType.Gray64ComplexFloat;

      // acc2 holds the transformed image for all later passes and is disposed once the channel is
      // done.
      using ( ImageAccessor acc2 = ImageAccessor.CreateStandaloneInstance( absSubsetBounds, currentPixelType ) )
      {
        // Pass 1 reads the input and writes the complex image.
        this.TileMode = Image2dTileMode.Fourier1d;
        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor2dArray,
        new ImageAccessor[] { acc1 },
        new ImageAccessor[] { acc2 }, weight );

        currentPass = 2;
        // Pass 2 reads and writes acc2 in place.
        this.TileMode = Image2dTileMode.Fourier1dInv;
        currentTilingDimension = ProcessingDimensions.OneDimensionalInverse;

        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor2dArray,
        new ImageAccessor[] { acc2 },
        new ImageAccessor[] { acc2 }, weight );

        // Pass 3 does not run here. It runs inside every functional evaluation of FindGcvMinimum.
        currentPass = 3;

        this.TileMode = Image2dTileMode.Fourier1d;

        // evaluate GCV at specified regularization function
        ImageAccessor accPsf = inputImageAccessorArray[ 2 ];
        // The first pixel of the transfer function becomes currentZeroFrequency. Primitives
        // created during the search then scale by its reciprocal when Normalize is true.
        SetZeroFrequency( accPsf.ReadPixel( new SubsetBounds( 1, 1 ) ) );
        // The PSF type decides both the bounds check and whether the polar path is taken.
        PsfTypes psfType = PSFAdaptationHelper.CheckPSF( accPsf );

        // If the transfer function's bounds do not match the rebuilt input bounds for its PSF
        // type, the run stops with an exception.
        if ( !( absSubsetBounds.Matches( psfType, accPsf.Bounds, false ) ) )
        {
          throw ProcessingExceptionHelper.AlgorithmicProblem( this.Name, "Bounds of transfer function do not match with re-bounded input." );
        }

        // use constant starting value
        double regularizationParameter = DefaultBeta;

        if ( PSFTypeHelper.IsPolar( psfType ) )
        {
          // A polar transfer function is searched with acc2 alone, using only its first row, which
          // is copied into polarSliceTfImage.
          System.Windows.Int32Rect slice = new System.Windows.Int32Rect( 0, 0, accPsf.Bounds.SizeX, 1 );
          using ( this.polarSliceTfImage = new Image2d( "PolarOTF_GCV" ) )
          {
            this.polarSliceTfImage.InitializeFrom( accPsf, slice, Image2dBorder.Empty, Image2dInitializeModes.CopyContent, accPsf.PixelType );

            // Execute2d sees a single input and falls back to polarSliceTfImage.
            regularizationParameter = FindGcvMinimum( new ImageAccessor[] { acc2 } );
          }
          this.polarSliceTfImage = null;
        }
        else
        {
          // In the Cartesian case the transfer function is the second input, so Execute2d finds
          // inputs2d.Length > 1.
          regularizationParameter = FindGcvMinimum( new ImageAccessor[] { acc2, accPsf } );
        }

        // store this as a current channel parameter value: the channel number directly after input loop
        if ( this.SetCurrentChannelParameterValue( "RegularizationParameter", regularizationParameter ) )
        {
          // Notifications are raised only when SetCurrentChannelParameterValue reports a change.
          OnPropertyChanged( "RegularizationParameter" );
          OnPropertyChanged( "Info" );
        }
      }

      // Third share of this channel's weight.
      this.composer.IncrementProgress( weight );

      if ( this.polarSliceTfImage != null )
      {
        this.polarSliceTfImage.Dispose();
        this.polarSliceTfImage = null;
      }
    }

    /// <summary>
    /// This method is called from ExecuteImageAccessor
    /// </summary>
    /// <param name="inputImageAccessorArray">Input image accessors</param>
    /// <param name="outputImageAccessorArray">Output image accessors</param>
    protected override void ExecuteImageAccessor3dArray(
    ImageAccessor[] inputImageAccessorArray,
    ImageAccessor[] outputImageAccessorArray )
    {
      // 3D uses four shares per channel: three transform passes and the final increment.
      double weight = 0.7 / this.TotalLoopCount / 4.0;

      // pass 1
      currentPass = 1;
      ImageAccessor acc1 = inputImageAccessorArray[ 0 ];
      currentTilingDimension = ProcessingDimensions.OneDimensional;
      currentProcessingKind = this.GetProcessingKind( false );
      SubsetBounds absSubsetBounds = Get3dPrimitive().GetBounds( acc1.Container as ImageDocument );
      // Uses the sizes only, including depth, so the origin is zero.
      absSubsetBounds = new SubsetBounds( absSubsetBounds.SizeX, absSubsetBounds.SizeY ) { SizeZ = absSubsetBounds.SizeZ };
      currentPixelType = acc1.PixelType.GetIsColor() ? PixelType.Bgr192ComplexFloat : PixelType.Gray64ComplexFloat;

      using ( ImageAccessor acc2 = ImageAccessor.CreateStandaloneInstance( absSubsetBounds, currentPixelType ) )
      {
        this.BlockMode = Image3dTileMode.Fourier1d;
        // The block size is recomputed for the input and output of each pass.
        this.TileSize = GetOptimalBlockSize( acc1, acc2 );
        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor3dArray,
        new ImageAccessor[] { acc1 },
        new ImageAccessor[] { acc2 }, weight );

        currentPass = 2;
        this.BlockMode = Image3dTileMode.Fourier1dInv;
        currentTilingDimension = ProcessingDimensions.OneDimensionalInverse;
        // Pass 2 runs in place on acc2 with the inverse block mode.
        this.TileSize = GetOptimalBlockSize( acc2, acc2 );
        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor3dArray,
        new ImageAccessor[] { acc2 },
        new ImageAccessor[] { acc2 }, weight );

        currentPass = 3;
        // Pass 3 runs in Reorder block mode with OneDimensionalInverse2d tiling, again in place on
        // acc2.
        this.BlockMode = Image3dTileMode.Reorder;
        currentTilingDimension = ProcessingDimensions.OneDimensionalInverse2d;
        this.TileSize = GetOptimalBlockSize( acc2, acc2 );
        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor3dArray,
        new ImageAccessor[] { acc2 },
        new ImageAccessor[] { acc2 }, weight );

        // Pass 4 is the summing pass, and every functional evaluation runs it.
        currentPass = 4;
        this.BlockMode = Image3dTileMode.Fourier1d;

        // evaluate GCV at specified regularization function
        ImageAccessor accPsf = inputImageAccessorArray[ 2 ];
        // A 1x1x1 range at the origin of the bounds selects the first voxel of the transfer
        // function.
        var psfRange = accPsf.Bounds.Clone();
        psfRange.SizeX = 1;
        psfRange.SizeY = 1;
        psfRange.SizeZ = 1;
        accPsf.ReadPixel( psfRange );
        SetZeroFrequency( accPsf.ReadPixel( psfRange ) );

        PsfTypes psfType = PSFAdaptationHelper.CheckPSF( accPsf );

        if ( !( absSubsetBounds.Matches( psfType, accPsf.Bounds, false ) ) )
        {
          throw ProcessingExceptionHelper.AlgorithmicProblem( this.Name, "Bounds of transfer function do not match with re-bounded input." );
        }

        // use constant starting value
        double regularizationParameter = DefaultBeta;

        // In the polar case, each row of the transfer function is copied into a volume of SizeX x
        // 1 x SizeY, and row i becomes plane i. For example, 64 rows give 64 single-row planes.
        if ( PSFTypeHelper.IsPolar( psfType ) )
        {
          unsafe
          {
            // copy the slice into memory
            using ( this.polarTfImage = new Image3d( "PolarOTF_GCV" ) )
            {
              this.polarTfImage.Initialize( accPsf.Bounds.SizeX, 1, accPsf.Bounds.SizeY, accPsf.PixelType, Image3dBorder.Empty );
              // The lock is held while the raw plane buffers are written.
              using ( ImageDataLock l = new ImageDataLock( this.polarTfImage ) )
              {
                for ( int i = 0; i < accPsf.Bounds.SizeY; i++ )
                {
                  SubsetBounds sb = new SubsetBounds( 0, i, accPsf.Bounds.SizeX, 1 );
                  Image2dData data = this.polarTfImage[ i ].Data;
                  System.IntPtr ptr = data.GetDataBuffer();
                  int size = this.polarTfImage[ i ].Data.BufferSize;
                  // Copies row i into plane i and passes the plane's buffer size for both size
                  // arguments.
                  accPsf.CopyPixelsToBuffer( sb, Int32Rect.Empty, ptr, size, size, accPsf.PixelType, new Int32Rect( 0, 0, accPsf.Bounds.SizeX, 1 ), Int32Rect.Empty, null, BoundsOrigin.Bounds );
                }
              }

              // first run with constant starting value
              regularizationParameter = FindGcvMinimum( new ImageAccessor[] { acc2 } );
            }
          }
          this.polarTfImage = null;
        }
        else
        {
          // Cartesian case: the transfer function is the second input.
          regularizationParameter = FindGcvMinimum( new ImageAccessor[] { acc2, accPsf } );
        }

        // store this as a current channel parameter value: the channel number directly after input loop
        if ( this.SetCurrentChannelParameterValue( "RegularizationParameter", regularizationParameter ) )
        {
          // Notifications are raised only when the stored value changed.
          OnPropertyChanged( "RegularizationParameter" );
          OnPropertyChanged( "Info" );
        }
      }

      // Fourth share of this channel's weight.
      this.composer.IncrementProgress( weight );

      if ( this.polarTfImage != null )
      {
        this.polarTfImage.Dispose();
        this.polarTfImage = null;
      }
    }

    protected override void Execute2d(
    Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext )
    {
      // A new primitive for each tile, carrying the current pass, abscissa and scale.
      GCV2d gcv2d = Get2dPrimitive();

      if ( inputs2d.Length > 1 )
      {
        // Two inputs mean a Cartesian transfer function taken from the second accessor. One input
        // means the polar slice prepared for the search.
        gcv2d.TransferFunction = inputs2d[ 1 ];
      }
      else
      {
        gcv2d.TransferFunction = this.polarSliceTfImage;
      }

      // if polar tf image is != null then it is a polar transfer function
      gcv2d.TFIsPolar = this.polarSliceTfImage != null;

      // The tile context gives pass 1 and pass 2 their rectangle origins.
      gcv2d.TileContext = tileContext;

      gcv2d.ExecuteSite = this.ExecuteSite;

      // Outputs are null during functional evaluations, which only sum.
      if ( outputs2d != null )
      {
        // The output tile is sized to the tile's output rectangle and uses the intermediate
        // complex type.
        outputs2d[ 0 ].Initialize( tileContext.OutputRect.Width, tileContext.OutputRect.Height, this.currentPixelType, gcv2d.OutputMargin );
        gcv2d.Execute( inputs2d[ 0 ], outputs2d[ 0 ] );
      }
      else
      {
        gcv2d.Execute( inputs2d[ 0 ], null );
      }

      gcv2d.ExecuteSite = null;

      // Only the summing pass contributes. Tiles may run in parallel up to MaxThreadCount, which
      // is why the lock is used.
      if ( currentPass == 3 )
      {
        lock ( thisLock )
        {
          sumA += gcv2d.SumA;
          sumB += gcv2d.SumB;
          sumC += gcv2d.SumC;
        }
      }
    }

    protected override void Execute3d( Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext )
    {
      GCV3d gcv3d = Get3dPrimitive();

      if ( inputs3d.Length > 1 )
      {
        // Two inputs mean a Cartesian transfer function. Otherwise the polar volume is used.
        gcv3d.TransferFunction = inputs3d[ 1 ];
      }
      else
      {
        gcv3d.TransferFunction = this.polarTfImage;
      }

      // if polar tf image is != null then it is a polar transfer function
      gcv3d.TFIsPolar = this.polarTfImage != null;

      gcv3d.BlockContext = blockContext;

      gcv3d.ExecuteSite = this.ExecuteSite;

      if ( outputs3d != null )
      {
        // The output block is sized to the block's output box and uses the intermediate complex
        // type.
        outputs3d[ 0 ].Initialize( blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, this.currentPixelType, gcv3d.OutputMargin );
        gcv3d.Execute( inputs3d[ 0 ], outputs3d[ 0 ] );
      }
      else
      {
        gcv3d.Execute( inputs3d[ 0 ], null );
      }

      gcv3d.ExecuteSite = null;

      // Only pass 4 adds to the shared sums, under the lock.
      if ( currentPass == 4 )
      {
        lock ( thisLock )
        {
          sumA += gcv3d.SumA;
          sumB += gcv3d.SumB;
          sumC += gcv3d.SumC;
        }
      }
    }

    protected override void PreExecute2d( TileContext tileContext )
    {
      // The primitive adjusts the tile context before the base class uses it.
      Get2dPrimitive().TransformTileContext( tileContext );
      base.PreExecute2d( tileContext );
    }

    protected override void PreExecute3d( BlockContext blockContext )
    {
      // ModifyBlockContext also goes through here.
      Get3dPrimitive().TransformBlockContext( blockContext );
      base.PreExecute3d( blockContext );
    }

    protected override System.Windows.Int32Rect GetTilingReference2d(
    System.Windows.Int32Rect inputBoundingRectangle,
    System.Windows.Int32Rect outputBoundingRectangle )
    {
      // Tiling is based on the input rectangle. The output is ignored.
      return inputBoundingRectangle;
    }

    protected override Int32Box GetTilingReference3d( Int32Box inputBoundingBox, Int32Box outputBoundingBox )
    {
      return inputBoundingBox;
    }

    protected override Image2dBorder GetBorder2d()
    {
      // The border comes from a new primitive built with margin.BorderSlice.
      return Get2dPrimitive().GetBorder2d();
    }

    protected override Image3dBorder GetBorder3d()
    {
      return Get3dPrimitive().GetBorder3d();
    }

    #endregion // ImageProcessingFunction overrides

    #endregion // Overrides

    #region Private methods

    /// <summary>
    /// Gcv functional
    /// </summary>
    /// <param name="x">Regularization parameter will be changed to x</param>
    /// <param name="list">Parameter list</param>
    /// <returns>Functional value</returns>
    private double OptimizerFunctional( double x, params object[] list )
    {
      // fill parameter list with given arguments
      int n = list.Length;
      // The optimizer hands the accessors over as objects: one for a polar search, two for a
      // Cartesian search.
      ImageAccessor[] inp = new ImageAccessor[ n ];
      for ( int i = 0; i < n; i++ )
      {
        inp[ i ] = (ImageAccessor)list[ i ];
      }

      // set a value of abscissa (for used for transfer <i>Execute2d</i> method 
      this.abscissa = (float)x;
      // reset sums (they are determined for each processed slice)
      this.sumA = this.sumB = this.sumC = 0;

      // run the analyze
      if ( this.ProcessingDimension == ImageDimension.None )
      {
        // Null outputs make Execute2d run only the summing pass. Each evaluation adds just 1e-6 to
        // the progress.
        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor2dArray, inp, null, 1.0e-6 );
      }
      else
      {
        // The block size for the search inputs stays in TileSize. ExecuteCore restores it at the
        // end.
        this.TileSize = base.GetOptimalBlockSize( inp, null );
        this.composer.ExecuteDelegateFunction(
        base.ExecuteImageAccessor3dArray, inp, null, 1.0e-6 );
      }

      // analyze sums to extract central evaluation of functional
      double residuum = this.sumB * this.sumB + this.sumC * this.sumC;

      // check residuum (can be zero)
      if ( residuum == 0.0 )
      {
        // A zero denominator returns the largest double, which rates this abscissa as worst.
        return double.MaxValue;
      }

      // For example, sumA 8, sumB 1 and sumC 1 give 8 / 2 = 4.
      return this.sumA / residuum;
    }

    /// <summary>
    /// Searches for the minimum of the GCV functional
    /// </summary>
    /// <param name="gcvInputs">GCV input images</param>
    /// <returns>Regularization parameter</returns>
    private double FindGcvMinimum( params ImageAccessor[] gcvInputs )
    {
      // it uses optimizer to make sequential analyzes on normalized intervals
      // respecting linear math error:
      // half_machine_eps = 1./2.^23; machine_eps = 2*half_machine_eps; linear_eps = 3*machine_eps
      double[] abscissas = new double[] { GCV.DefaultBeta };

      // Each FindLocalMinimum call evaluates OptimizerFunctional with gcvInputs as its parameter
      // list.
      Optimizer o = new Optimizer()
      {
        Function = this.OptimizerFunctional,
        Tolerance = 0.05
      };

      // detect starting level
      double beta = System.Math.Pow( 10.0, -GCV.BetaMinExp );

      // Tries starts of 1, 0.1, 0.01, 0.001 and 0.0001, each with lower end 1e-5. The loop always
      // runs, so the initial abscissas value is always replaced.
      for ( double i = 0.0; i < GCV.BetaMinExp; i++ )
      {
        double start = System.Math.Pow( 10.0, -i );
        abscissas = o.FindLocalMinimum( beta, start, gcvInputs );

        // Stops at the first level whose minimum lies more than 10% below its start. For example,
        // start 0.1 with result 0.02 stops, while 0.095 goes on to 0.01. If no level stops, the
        // result for 0.0001 is used.
        if ( abscissas[ 0 ] < start - 0.1 * start )
        {
          // take the first level where one would find some minimal abscissa
          // ignore first double evaluation at same location
          break;
        }
      }

      // Keeps the result at or above 1e-5.
      abscissas[ 0 ] = System.Math.Max( abscissas[ 0 ], beta );

      return abscissas[ 0 ];
    }

    private GCV2d Get2dPrimitive()
    {
      // Built anew on every call, so it reflects the fields at that moment. With Normalize, a zero
      // frequency of 4 gives a DftScale of 0.25.
      GCV2d gcvPrim = new GCV2d( this.margin.BorderSlice )
      {
        ProcessingDimension = ProcessingDimensions.XY,
        TilingDimension = this.currentTilingDimension,
        ProcessingKind = this.currentProcessingKind,
        Regularization = this.Regularization,
        Pass = this.currentPass,
        RegValue = this.abscissa,
        DftScale = ( Normalize ) ? ( new Gray64ComplexFloatPixel( 1f ) / this.currentZeroFrequency ) : ( new Gray64ComplexFloatPixel( 1f ) ),
      };
      return gcvPrim;
    }

    private GCV3d Get3dPrimitive()
    {
      // The same snapshot for 3D, with the full margin.
      GCV3d gcvPrim = new GCV3d( this.margin )
      {
        ProcessingDimension = ProcessingDimensions.XYZ,
        TilingDimension = this.currentTilingDimension,
        ProcessingKind = this.currentProcessingKind,
        Regularization = this.Regularization,
        Pass = this.currentPass,
        RegValue = this.abscissa,
        DftScale = ( Normalize ) ? ( new Gray64ComplexFloatPixel( 1f ) / this.currentZeroFrequency ) : ( new Gray64ComplexFloatPixel( 1f ) ),
      };
      return gcvPrim;
    }

    private void RunPSFAdaptation( double weight )
    {
      // Input may be a document or an accessor. For an accessor, its container document is used.
      ImageDocument doc = this.Input as ImageDocument;

      if ( doc == null )
      {
        ImageAccessor acc = this.Input as ImageAccessor;
        if ( acc != null )
        {
          doc = acc.Container as ImageDocument;
        }
      }

      if ( doc == null )
      {
        throw ProcessingExceptionHelper.MissingInput( this.Name );
      }

      // A mosaic run sizes the margin from the first tile. Other runs use the whole document.
      SubsetBounds boundsOfFirstTile = ( this.ImageAccessorSplitMode == ImageSubsetSplitMode.BySubBlocks ) ?
      PSFAdaptationHelper.GetBoundsOfFirstMosaicTile( doc ) : doc.Bounds;

      // A new adapter is created only when none exists or its split mode differs.
      if ( this.psfAdapter == null ||
      this.psfAdapter.ImageAccessorSplitMode != this.ImageAccessorSplitMode )
      {
        this.psfAdapter = new PSFAdaptation();
        this.psfAdapter.IsJobmanagerVisible = this.IsJobmanagerVisible;
      }

      // If the adapter already has an output, that output replaces slot 2. Otherwise slot 2
      // becomes the adapter's output.
      this.psfAdapter.Input = PSFAdaptationHelper.GetForcedPSFImage( this.PSF );
      this.psfAdapter.ReferenceImage = this.Input;
      if ( this.psfAdapter.Output != null )
      {
        this.InputImages[ 2 ] = this.psfAdapter.Output;
      }
      else
      {
        this.psfAdapter.Output = this.InputImages[ 2 ];
      }
      this.psfAdapter.Dimension = this.Dimension;

      // if there is no circularization margin then zero padding taper is used in order to obtain a good dft performance
      this.psfAdapter.AddCircularizationMargin = ( this.margin.Mode != BorderMode.Zero ) ? true : false;

      this.psfAdapter.ImageAccessorSplitMode = this.ImageAccessorSplitMode;
      this.psfAdapter.SetDftSuggestedDestinationPsfType();

      // The adapter runs with the weight passed in, which is 0.3 from ExecuteCore.
      this.composer.ExecuteSubFunction( this.psfAdapter, weight );

      // terminate, if psf adapter is paused
      if ( this.psfAdapter.CompletionStatus == CompletionStatus.Skipped )
      {
        // A paused adapter ends this method before the margin and base preparation are updated.
        return;
      }

      // check for completion
      if ( this.psfAdapter.CompletionStatus != Zenlelio.Micro.CompletionStatus.Normal )
      {
        throw new Exception( "PSF adapter did not finish" );
      }

      // determine the size of the border and store it into the margin image
      SubsetBounds destinationBox = this.psfAdapter.CartesianDestinationBounds;

      // The margin splits the size difference with the smaller half on the left. For example,
      // destination 513 and tile 500 give Left 6 and Right 7. A smaller destination gives 0 on
      // both sides.
      this.margin.Left = System.Math.Max( 0, ( destinationBox.SizeX - boundsOfFirstTile.SizeX ) / 2 );
      this.margin.Right = System.Math.Max( 0, destinationBox.SizeX - boundsOfFirstTile.SizeX - this.margin.Left );

      this.margin.Top = System.Math.Max( 0, ( destinationBox.SizeY - boundsOfFirstTile.SizeY ) / 2 );
      this.margin.Bottom = System.Math.Max( 0, destinationBox.SizeY - boundsOfFirstTile.SizeY - this.margin.Top );

      this.margin.Front = System.Math.Max( 0, ( destinationBox.SizeZ - boundsOfFirstTile.SizeZ ) / 2 );
      this.margin.Back = System.Math.Max( 0, destinationBox.SizeZ - boundsOfFirstTile.SizeZ - this.margin.Front );

      // Calls the base implementation directly, not this class's PreExecuteOverride.
      base.PreExecuteOverride();
    }

    /// <summary>
    /// Sets the zero frequency yield as the first entry of the transfer function
    /// </summary>
    /// <param name="pixel">The zero frequency pixel</param>
    private void SetZeroFrequency( object pixel )
    {
      // Converted by Convolution.GetPixelValue according to HasComplexOperands.
      this.currentZeroFrequency = Convolution.GetPixelValue( pixel, this.HasComplexOperands, this.Name );
    }

    /// <summary>
    /// Gets the processing kind
    /// </summary>
    /// <param name="isInverse">Indicates whether it is an inverse fourier transform or not</param>
    /// <returns>The processing kind</returns>
    private FourierTransformMode GetProcessingKind( bool isInverse )
    {
      return Convolution.GetDFTProcessingKind( isInverse, this.HasComplexOperands );
    }

    /// <summary>
    /// Updates the UI 
    /// </summary>
    private void OnInputChanged()
    {
      // Dimension and ProcessingDimension follow the new input, and only ThreeDimensional maps to
      // D3D.
      this.Dimension = PSFAdaptationHelper.DetectDimension( this.Input );
      if ( this.Dimension == PsfDimension.ThreeDimensional )
      {
        this.ProcessingDimension = ImageDimension.Z;
      }
      else
      {
        this.ProcessingDimension = ImageDimension.None;
      }

      UpdateGCVUI();
    }

    /// <summary>
    /// Determines the optimal block size for a 3d function
    /// </summary>
    /// <param name="input">Input image accessor</param>
    /// <param name="output">Output image accessor</param>
    /// <returns>Optimal block size</returns>
    private int GetOptimalBlockSize( ImageAccessor input, ImageAccessor output )
    {
      ImageAccessor[] inputArray = new ImageAccessor[] { input };
      ImageAccessor[] outputArray = new ImageAccessor[] { output };
      // Wraps the single accessors into the arrays the base method expects.
      return base.GetOptimalBlockSize( inputArray, outputArray );
    }

    /// <summary>
    /// Updates the UI
    /// </summary>
    private void UpdateGCVUI()
    {
      // The Dimension choice is hidden for 3D input and shown for 2D input.
      if ( this.Dimension == PsfDimension.ThreeDimensional )
      {
        Metadata[ "Dimension" ].Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        Metadata[ "Dimension" ].Visibility = System.Windows.Visibility.Visible;
      }
    }

    #endregion // Private methods

  }
}

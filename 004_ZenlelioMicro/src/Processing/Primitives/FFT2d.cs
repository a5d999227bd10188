/*
 * Runs a forward or inverse 2D Fourier transform on image tiles and derives the result's bounds,
 * scaling, display mapping and DFT metadata from a reference image. Execute inflates the input and
 * output by their borders, then takes one of two paths: it normalizes the data, or it calls
 * ExecuteOnData. ExecuteOnData hands the transform to a freshly configured FFT2d instance from
 * InvokeAssembly and applies an in-place block shift before a forward transform or after an
 * inverse one. The constructor's margin pads the input of forward transforms and is trimmed from
 * the output of inverse ones, but only when TilingDimension includes X. GetMetadata and GetScaling
 * narrow ProcessingDimension to the dimension recorded in the reference metadata, so calling them
 * changes how later runs behave.
 */
using System;
using System.Linq;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing.Primitives {
  /// <summary>
  /// 2D FFT in several directions depending on the settings.
  /// </summary>
  public partial class FFT2d : FilterBase2d {
    /// <summary>
    /// Set only by the margin constructor; the other constructors leave it at its default.
    /// InputMargin and OutputMargin expose it only under their conditions, but GetBounds subtracts
    /// it directly for the inverse modes.
    /// </summary>
    private Image2dBorder margin;

    /// <summary>
    /// Initializes a new instance of the <see cref="FFT2d"/> class.
    /// </summary>
    public FFT2d() {
      // Every constructor makes Exact the default; none sets ProcessingKind, so it starts at the
      // enum's default value.
      Normalization = FTNormalization.Exact;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FFT2d"/> class.
    /// </summary>
    /// <param name="margin">The margin.</param>
    public FFT2d( Image2dBorder margin ) {
      Normalization = FTNormalization.Exact;
      this.margin = margin;
      this.margin.UseAsMargin = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FFT2d"/> class.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="output">The output.</param>
    public FFT2d( Image2d input, Image2d output )
      : base( input, output ) {
      Normalization = FTNormalization.Exact;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [block shift].
    /// </summary>
    /// <value><c>true</c> if [block shift]; otherwise, <c>false</c>.</value>
    public bool BlockShift {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the processing kind.
    /// </summary>
    /// <value>The processing kind.</value>
    public FourierTransformMode ProcessingKind {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the tilingdimension.
    /// </summary>
    /// <value>The tilingdimension.</value>
    public ProcessingDimensions TilingDimension {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the xy-image processing dimension.
    /// </summary>
    /// <value>The XY-image processing dimension.</value>
    public ProcessingDimensions ProcessingDimension {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the DFTWindow mode.
    /// </summary>
    /// <value>The window.</value>
    public DftWindowMode Window {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the tile context.
    /// This is used to correctly process overscan, margins, subsets...
    /// If null, each execute could start at the top left corner with the input and output.
    /// </summary>
    /// <value>The tile context.</value>
    public TileContext TileContext {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the normalization.
    /// </summary>
    /// <value>The normalization.</value>
    public FTNormalization Normalization {
      get;
      set;
    }

    /// <summary>
    /// Gets margin of input image.
    /// </summary>
    /// <value>The input margin.</value>
    public Image2dBorder InputMargin {
      get {
        // Forward transforms tiled in X get the stored margin as input padding; inverse transforms
        // and non-X tiling get Empty.
        if (((TilingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) && !IsInverseTransform) {
          return margin;
        } else {
          return Image2dBorder.Empty;
        }
      }
    }

    /// <summary>
    /// Gets the output margin.
    /// </summary>
    /// <value>The output margin.</value>
    public Image2dBorder OutputMargin {
      get {
        // Mirror of InputMargin: inverse transforms tiled in X with normalization at or above None
        // trim the same margin from their output, so a forward/inverse pair adds and then removes
        // identical rows and columns.
        if (((TilingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) && (Normalization >= FTNormalization.None) && IsInverseTransform) {
          return margin;
        } else {
          return Image2dBorder.Empty;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is inverse transform.
    /// </summary>
    /// <value><c>true</c> if this instance is inverse transform; otherwise, <c>false</c>.</value>
    public bool IsInverseTransform {
      get {
        // Only these two modes count as inverse; everything else, including unknown values, is
        // treated as forward by the margin and block-shift logic.
        return ProcessingKind == FourierTransformMode.ComplexToReal || ProcessingKind == FourierTransformMode.ComplexToComplexInverse;
      }
    }

    /// <summary>
    /// Gets or sets the window data.
    /// </summary>
    /// <value>The window data.</value>
    protected float[][] WindowData { get; set; }

    /// <summary>
    /// Executes this instance.
    /// </summary>
    public override void Execute() {
      // The size is inflated by the image's own border before locking. At the end only
      // OutputMargin is deflated, not Output.Border.
      if (Input.Border != Image2dBorder.Empty) {
        Input.InflateSize( Input.Border ); // for algorithm
      }

      if (Output.Border != Image2dBorder.Empty) {
        Output.InflateSize( Output.Border ); // for algorithm
      }

      using (new ImageDataLock( Input, Output )) {
        // Normalization maps the range last recorded in NormMin..NormMax onto the output pixel
        // type's full range. For example, with an absolute range of 255, NormMin -3 and NormMax 5,
        // the offset is 3 and the factor 255/8 = 31.875.
        if (this.Normalization < FTNormalization.None) {
          float absrange = (float)(PixelHelper.GetMaxValue( Output.PixelTypeOrg ) - PixelHelper.GetMinValue( Output.PixelTypeOrg ));
          float tilerange = NormMax - NormMin;

          NormOffset = -NormMin;

          // Equal min and max would give a zero tile range and an infinite factor, so a range of 2
          // centred on NormMin is used instead.
          if (tilerange == 0) {
            tilerange = 2f;
            NormOffset = 1f - NormMin;
          }

          NormFactor = absrange / tilerange;

          Normalize( Input.Data, Output.Data, NormFactor, NormOffset );
        } else if (!OutputMargin.IsEmpty) {
          // With an output margin, only the input rows covered by TileContext.InputRect are
          // passed, as a line stratum starting at its Y.
          Image2dData inputData = Input.Data.GetLineStratumData( TileContext.InputRect.Y, TileContext.InputRect.Height );
          ExecuteOnData( inputData, Output.Data );
        } else {
          ExecuteOnData( Input.Data, Output.Data );
        }
      }

      // Removes the inverse output margin after the lock is released, so the output ends at its
      // unpadded size.
      if (OutputMargin != Image2dBorder.Empty) {
        Output.DeflateSize( OutputMargin );
      }
    }

    /// <summary>
    /// Executes the on data.
    /// </summary>
    /// <param name="inputData">The input data.</param>
    /// <param name="outputData">The output data.</param>
    public virtual void ExecuteOnData( Image2dData inputData, Image2dData outputData ) {
      // The forward shift runs in place on inputData, so the caller's input buffer is left shifted
      // after the call.
      if (BlockShift && !IsInverseTransform) {
        BlockShift2d blockshift = new BlockShift2d();
        blockshift.IsInvers = true;
        blockshift.TilingDimension = TilingDimension;
        blockshift.ProcessingDimension = ProcessingDimension;
        blockshift.ExecuteSite = ExecuteSite;
        blockshift.ExecuteOnData( inputData, inputData );
        blockshift.ExecuteSite = null;
      }

      // A new delegate is configured on every call, so settings changed between calls always take
      // effect.
      FFT2d cppFFT2d = GetCPPPrimitive();
      cppFFT2d.ExecuteOnData( inputData, outputData );
      cppFFT2d.ExecuteSite = null;

      // Copies the value range found by the transform back to this object; a later normalizing
      // Execute reads these fields.
      this.NormMin = cppFFT2d.NormMin;
      this.NormMax = cppFFT2d.NormMax;

      // For inverse transforms the shift is undone on the output after the transform, using
      // IsInvers false in contrast to the forward case.
      if (BlockShift && IsInverseTransform) {
        BlockShift2d blockshift = new BlockShift2d();
        blockshift.IsInvers = false;
        blockshift.TilingDimension = TilingDimension;
        blockshift.ProcessingDimension = ProcessingDimension;
        blockshift.ExecuteSite = ExecuteSite;
        blockshift.ExecuteOnData( outputData, outputData );
        blockshift.ExecuteSite = null;
      }
    }

    /// <summary>
    /// Transforms the tile context if necessary.
    /// </summary>
    /// <param name="tileContext">The input tile context.</param>
    public virtual void TransformTileContext( TileContext tileContext ) {
      // Without X tiling the context is left untouched. Otherwise tiles always span the full
      // bounding width, and only their vertical extent is adjusted here.
      if ((TilingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) {
        Int32Rect outputRect = tileContext.OutputRect;
        Int32Rect inputRect = tileContext.InputRect;

        inputRect.Width = tileContext.InputBoundingRect.Width;
        outputRect.Width = tileContext.OutputBoundingRect.Width;

        if (ProcessingKind == FourierTransformMode.RealToComplex || ProcessingKind == FourierTransformMode.ComplexToComplex) {
          // A forward tile that covers the whole input maps to the whole output bounding
          // rectangle.
          if (inputRect == tileContext.InputBoundingRect) {
            tileContext.OutputRect = tileContext.OutputBoundingRect;
            return;
          }

          // first slice
          if (inputRect.Y == 0) {
            // The first slice keeps output Y at 0 and grows by the top margin. For example, input
            // Y 0 and height 100 with a top margin of 8 gives output height 108. Later slices keep
            // their output height and move down by the top margin.
            outputRect.Height = inputRect.Height + InputMargin.Top;
          } else {
            outputRect.Y = inputRect.Y + InputMargin.Top;
          }

          // last slice
          if (inputRect.Height == tileContext.InputBoundingRect.Height - inputRect.Y) {
            if (inputRect.Y == 0) {
              outputRect.Height = outputRect.Height + InputMargin.Bottom;
            } else {
              outputRect.Height = inputRect.Height + InputMargin.Bottom;
            }
          }

          tileContext.OutputRect = outputRect;
        } else if (ProcessingKind == FourierTransformMode.ComplexToReal || ProcessingKind == FourierTransformMode.ComplexToComplexInverse) {
          // An inverse tile that covers the whole output needs the whole input.
          if (outputRect == tileContext.OutputBoundingRect) {
            tileContext.InputRect = tileContext.InputBoundingRect;
            return;
          }

          // The input tile starts at the output tile's row and adds both margins to its own
          // height. For example, height 60 with margins 8 and 8 becomes 76.
          inputRect.Y = tileContext.OutputRect.Y;
          inputRect.Height = inputRect.Height + OutputMargin.TotalHeight;

          tileContext.InputRect = inputRect;
        }
      }
    }

    /// <summary>
    /// Gets the metadata.
    /// </summary>
    /// <param name="referenceImage">The reference image.</param>
    /// <returns>ContentMetadata.</returns>
    public override ImageMetadataStore GetMetadata( Object referenceImage ) {
      // Returns null when the reference has no metadata store. Otherwise the clone keeps the
      // reference's metadata unchanged.
      ImageMetadataStore imageMetadataStore = FFTHelpers.GetMetaData( referenceImage );
      if (imageMetadataStore != null) {
        imageMetadataStore = imageMetadataStore.Clone();

        // Bounds exist only for ImageDocument or ImageAccessor references; the forward branches
        // below read SizeX from them.
        SubsetBounds referenceBounds = referenceImage is ImageDocument ? ((ImageDocument)(referenceImage)).Bounds : referenceImage is ImageAccessor ? ((ImageAccessor)(referenceImage)).Bounds : null;

        ProcessingDFTMetadata dftParams = imageMetadataStore.Information.Processing.DFT;
        if (dftParams.HasProcessingDimension) {
          ProcessingDimension = ProcessingDimension & dftParams.ProcessingDimension.Value;
        }

        switch (ProcessingKind) {
          case FourierTransformMode.RealToComplex:
            dftParams.ProcessingDimension = ProcessingDimension;
            dftParams.WindowMode = this.Window;
            dftParams.BlockShift = this.BlockShift;
            // RefWidth records the padded spatial width, which the half-width complex image cannot
            // reproduce. For example, 101 becomes 51 columns, and (51-1)*2 would give 100, so
            // GetBounds and GetScaling prefer RefWidth.
            dftParams.RefWidth = referenceBounds.SizeX + InputMargin.TotalWidth;
            dftParams.RefImageType = "Basic";
            break;
          case FourierTransformMode.ComplexToReal:
          case FourierTransformMode.ComplexToComplexInverse:
            // The DFT entries are cleared only when the inverse undoes exactly the recorded
            // dimension; a partial inverse keeps them.
            if (dftParams.HasProcessingDimension && dftParams.ProcessingDimension.Value == this.ProcessingDimension) {
              dftParams.ThirdDimension = null;
              dftParams.ProcessingDimension = null;
              dftParams.WindowMode = null;
              dftParams.BlockShift = null;
              dftParams.RefPixelType = null;
              dftParams.RefWidth = null;
              dftParams.RefImageType = null;
            }
            break;
          case FourierTransformMode.ComplexToComplex:
            dftParams.ProcessingDimension = ProcessingDimension;
            dftParams.WindowMode = this.Window;
            dftParams.BlockShift = this.BlockShift;
            dftParams.RefWidth = referenceBounds.SizeX + InputMargin.TotalWidth;
            dftParams.RefImageType = "DFT";
            break;
        }
      }

      return imageMetadataStore;
    }

    /// <summary>
    /// Gets the border2d.
    /// </summary>
    /// <returns>The bounding rectangle of the source image that includes potentially needed boundary lines.</returns>
    public override Image2dBorder GetBorder2d() {
      // Forward transforms return the input margin. An undefined mode becomes Mirrored so the
      // padding is filled by mirroring. Empty margins pass through unchanged.
      Image2dBorder result = InputMargin;
      if (!result.IsEmpty && result.Mode == BorderMode.Undefined) {
        result.Mode = BorderMode.Reflect;
      }

      return result;
    }

    /// <summary>
    /// Determines whether [supports input pixel type] [the specified pixel type].
    /// </summary>
    /// <param name="pixelType">Type of the pixel.</param>
    /// <returns><c>true</c> if [supports input pixel type] [the specified pixel type]; otherwise, <c>false</c>.</returns>
    public override bool SupportsInputPixelType( PixelType pixelType ) {
      // Support is decided by the same kind of instance that performs the transform, created fresh
      // for each query.
      FFT2d cppFFT2d = (FFT2d)new InvokeAssembly( "CppFFT2d", false ).GetInstance();

      return cppFFT2d.SupportsInputPixelType( pixelType );
    }

    /// <summary>
    /// Gets the bounds.
    /// </summary>
    /// <param name="referenceImage">The reference image.</param>
    /// <returns>SubsetBounds.</returns>
    public override SubsetBounds GetBounds( ImageDocument referenceImage ) {
      // Cloned so the reference image's bounds are not changed.
      SubsetBounds referenceBounds = referenceImage.Bounds.Clone();

      int sizeX = referenceBounds.SizeX;
      int sizeY = referenceBounds.SizeY;

      switch (ProcessingKind) {
        case FourierTransformMode.RealToComplex:
          sizeY = sizeY + InputMargin.TotalHeight;
          if ((ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) {
            // Real-to-complex keeps only width/2+1 columns of the padded width. For example, 512
            // plus margins 16 and 16 gives 544 and then 273 columns.
            sizeX = (sizeX + InputMargin.TotalWidth) / 2 + 1;
          }

          break;
        case FourierTransformMode.ComplexToReal:
          if ((ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) {
            // The stored margin is subtracted here whatever the tiling or normalization, unlike
            // OutputMargin.
            sizeY -= margin.TotalHeight;

            ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter( referenceImage );
            if (dftParameter.HasRefWidth) {
              // A recorded RefWidth restores odd widths exactly. Without it, 273 columns give
              // (272)*2 - 32 = 512.
              sizeX = dftParameter.RefWidth.Value - margin.TotalWidth;
            } else {
              sizeX = ((sizeX - 1) * 2) - margin.TotalWidth;
            }
          }

          break;
        case FourierTransformMode.ComplexToComplex:
          // Complex-to-complex keeps the full width, so both axes grow by the padding.
          sizeX += InputMargin.TotalWidth;
          sizeY += InputMargin.TotalHeight;
          break;
        case FourierTransformMode.ComplexToComplexInverse:
          sizeX -= margin.TotalWidth;
          sizeY -= margin.TotalHeight;
          break;
        default:
          throw new ArgumentException( "unknown processing kind" );
      }

      referenceBounds.SizeX = sizeX;
      referenceBounds.SizeY = sizeY;

      return referenceBounds;
    }

    /// <summary>
    /// Gets the scaling.
    /// </summary>
    /// <param name="referenceImage">The reference image.</param>
    /// <returns>Scaling.</returns>
    public override Scaling GetScaling( ImageDocument referenceImage ) {
      // An "as" cast yields null when the axis is not a distance unit; that axis then becomes a
      // pixel unit.
      DistanceUnitItem referenceScalingX = referenceImage.Metadata.Scaling["X"] as DistanceUnitItem;
      DistanceUnitItem referenceScalingY = referenceImage.Metadata.Scaling["Y"] as DistanceUnitItem;

      // The reference extents include the input margin, which is empty for inverse transforms.
      double refWidth = referenceImage.Bounds.SizeX + InputMargin.TotalWidth;
      double refHeight = referenceImage.Bounds.SizeY + InputMargin.TotalHeight;

      ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter( referenceImage );
      // This narrows the shared ProcessingDimension, affecting later Execute and GetBounds calls.
      if (dftParameter.HasProcessingDimension) {
        ProcessingDimension = ProcessingDimension & dftParameter.ProcessingDimension.Value;
      }

      Scaling newScaling = referenceImage.Metadata.Scaling.Clone();
      switch (ProcessingKind) {
        case FourierTransformMode.RealToComplex:
        case FourierTransformMode.ComplexToComplex:
          if ((ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) {
            if (referenceScalingX == null) {
              newScaling["X"] = new PixelUnitItem();
            } else {
              // The frequency step is 1/(N·pixel size). For example, 544 pixels at 1e-6 m give
              // 1/(5.44e-4), about 1838 per meter.
              newScaling["X"] = new DistanceUnitItem( 1d / (refWidth * referenceScalingX.TotalMeters), true );
            }
          }

          if ((ProcessingDimension & ProcessingDimensions.Y) == ProcessingDimensions.Y) {
            if (referenceScalingY == null) {
              newScaling["Y"] = new PixelUnitItem();
            } else {
              newScaling["Y"] = new DistanceUnitItem( 1d / (refHeight * referenceScalingY.TotalMeters), true );
            }
          }
          break;
        case FourierTransformMode.ComplexToReal:
        case FourierTransformMode.ComplexToComplexInverse:
          if ((ProcessingDimension & ProcessingDimensions.X) == ProcessingDimensions.X) {
            // Inverse scaling requires the RefWidth written by a forward GetMetadata and throws
            // without it.
            if (!dftParameter.HasRefWidth) {
              throw new ArgumentException( "Invalid FFT image!" );
            }

            refWidth = dftParameter.RefWidth.Value;

            if (referenceScalingX == null) {
              newScaling["X"] = new PixelUnitItem();
            } else {
              // Reapplies 1/(N·step) to go from frequency back to distance, with N the recorded
              // padded width.
              newScaling["X"] = new DistanceUnitItem( 1d / (refWidth * referenceScalingX.TotalMeters), false );
            }
          }

          if ((ProcessingDimension & ProcessingDimensions.Y) == ProcessingDimensions.Y) {
            if (referenceScalingY == null) {
              newScaling["Y"] = new PixelUnitItem();
            } else {
              // For Y, the inverse uses the reference height, since no reference height is
              // recorded.
              newScaling["Y"] = new DistanceUnitItem( 1d / (refHeight * referenceScalingY.TotalMeters), false );
            }
          }

          // The origins are taken from the reference bounds' start, and the Y axis direction is
          // set explicitly.
          newScaling["X"].Origin = referenceImage.Bounds.StartX;
          newScaling["Y"].Origin = referenceImage.Bounds.StartY;

          // the Axes needs to get flipped in Y
          newScaling["Y"].Direction = 1;

          break;
        default:
          throw new ArgumentException( "unknown processing kind" );
      }

      return newScaling;
    }

    /// <summary>
    /// Gets the display setting.
    /// </summary>
    /// <param name="referenceImage">The reference image.</param>
    /// <returns>DisplaySetting.</returns>
    public override DisplaySetting GetDisplaySetting( ImageDocument referenceImage ) {
      // The reference display setting is cloned. Only ComplexToReal with Auto normalization remaps
      // the data to 0..1; every other mode keeps the reference mapping.
      DisplaySetting ds = referenceImage.Metadata.DisplaySetting.Clone();
      switch (ProcessingKind) {
        case FourierTransformMode.ComplexToReal:
          if (Normalization == FTNormalization.Auto) {
            ds.ResetDataMapping( 0, 1 );
          }

          break;
        case FourierTransformMode.RealToComplex:
          break;
      }
      return ds;
    }

    /// <summary>
    /// Gets the CPP FFT2d.
    /// </summary>
    /// <returns>FFT2d.</returns>
    private FFT2d GetCPPPrimitive() {
      // Copies every transform setting, including the current NormMin and NormMax, onto a fresh
      // instance.
      FFT2d fft2d = (FFT2d)new InvokeAssembly( "CppFFT2d", false ).GetInstance();
      fft2d.ProcessingKind = ProcessingKind;
      fft2d.TilingDimension = TilingDimension;
      fft2d.ProcessingDimension = ProcessingDimension;
      fft2d.Window = Window;
      fft2d.BlockShift = BlockShift;
      fft2d.NormMin = NormMin;
      fft2d.NormMax = NormMax;
      fft2d.Normalization = Normalization;

      // Without a tile context there are no bounding rectangles to size the window or to inflate.
      if (TileContext == null) {
        fft2d.ExecuteSite = ExecuteSite;
        return fft2d;
      }

      // The window is sized to the larger padded extent of input and output. For example, an input
      // of 512+32 and an output of 273 gives 544.
      int maxWidth = Math.Max( TileContext.InputBoundingRect.Width + InputMargin.TotalWidth, TileContext.OutputBoundingRect.Width + OutputMargin.TotalWidth );
      int maxHeight = Math.Max( TileContext.InputBoundingRect.Height + InputMargin.TotalHeight, TileContext.OutputBoundingRect.Height + OutputMargin.TotalHeight );
      fft2d.WindowData = this.CreateWindow( maxWidth, maxHeight, IsInverseTransform );

      // Cloned so that enlarging the rectangles below leaves this object's TileContext unchanged.
      fft2d.TileContext = TileContext.Clone();

      // Inflate the TileContext-rectangles to take care of the InputMargins and OutputMargins
      Int32Rect rect = fft2d.TileContext.InputBoundingRect;
      // The delegate sees bounding rectangles that include both margins, matching the inflated
      // image data.
      rect.Width = rect.Width + InputMargin.TotalWidth;
      rect.Height = rect.Height + InputMargin.TotalHeight;
      fft2d.TileContext.InputBoundingRect = rect;

      rect = fft2d.TileContext.OutputBoundingRect;
      rect.Width = rect.Width + OutputMargin.TotalWidth;
      rect.Height = rect.Height + OutputMargin.TotalHeight;
      fft2d.TileContext.OutputBoundingRect = rect;

      fft2d.ExecuteSite = ExecuteSite;

      return fft2d;
    }

    /// <summary>
    /// Nice window. Cave: it has to be the first slice for the given size.
    /// </summary>
    /// <param name="xSize">Size of the x.</param>
    /// <param name="ySize">Size of the y.</param>
    /// <param name="isInverse">The is inverse.</param>
    /// <returns>System.Single[][].</returns>
    private float[][] CreateWindow( int xSize, int ySize, bool isInverse ) {
      // Unknown yields no window data at all, rather than an empty array.
      if (Window == DftWindowMode.Unknown) {
        return null;
      }

      var windows = new float[2][];

      bool blockShiftCreateWindow = false;
      // windows[0] covers rows (ySize) and uses the block shift only for XY tiling; windows[1]
      // covers columns (xSize) and always follows BlockShift.
      if (TilingDimension == ProcessingDimensions.XY) {
        blockShiftCreateWindow = BlockShift;
      }

      windows[0] = FFTHelpers.CreateWindow( ySize, isInverse, blockShiftCreateWindow, this.Window );
      windows[1] = FFTHelpers.CreateWindow( xSize, isInverse, BlockShift, this.Window );

      return windows;
    }
  }
}

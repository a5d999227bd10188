/*
 * Runs a three-dimensional Fourier transform over blocks of image volume data. The numeric work is
 * delegated to an instance loaded from the CppFFT3d assembly, and this class wraps it with
 * optional block shifting, windowing and margin handling. Execute inflates the images by their
 * borders and takes a data lock. It then either rescales the input with a stored value range or
 * passes the data to ExecuteOnData, which shifts, transforms and copies the value range back. The
 * shared margin field takes effect through InputMargin on forward transforms and OutputMargin on
 * inverse ones, and TransformBlockContext, GetBounds and GetCPPPrimitive size blocks and images
 * with it. GetMetadata, GetScaling and GetDisplaySetting describe the result image, storing a
 * reference width on the forward pass that the inverse pass reads back.
 */
using System;

using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
  #region FFT3d

  /// <summary>
  /// direct Fourier transformation of 3d volume data
  /// </summary>
  public partial class FFT3d : FilterBase3d
  {

    #region Constructors

    public FFT3d()
      : base()
    { }

    /// <summary>
    /// Only this constructor sets a margin; it also switches normalization to Exact and flags the
    /// border as a margin. The other constructors leave margin at its default.
    /// </summary>
    public FFT3d(Image3dBorder margin)
    {
      Normalization = FTNormalization.Exact;
      this.margin = margin;
      this.margin.UseAsMargin = true;
    }

    public FFT3d(Image3d input, Image3d output)
      : base(input, output)
    { }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Gets or sets the block shift.
    /// </summary>
    public bool BlockShift { get; set; }


    /// <summary>
    /// Gets or sets the processing kind.
    /// </summary>
    public FourierTransformMode ProcessingKind { get; set; }

    /// <summary>
    /// Gets or sets the tiling dimension.
    /// </summary>
    public ProcessingDimensions TilingDimension { get; set; }

    /// <summary>
    /// Gets or sets the processing dimension.
    /// </summary>
    public ProcessingDimensions ProcessingDimension { get; set; }

    /// <summary>
    /// Gets or sets the window.
    /// </summary>
    public DftWindowMode Window { get; set; }

    /// <summary>
    /// Gets or sets the block context.
    /// </summary>
    public BlockContext BlockContext { get; set; }

    public FTNormalization Normalization { get; set; }

    /// <summary>
    /// Border added around the volume for a forward transform and taken off after an inverse one.
    /// It is exposed through InputMargin and OutputMargin, while GetBounds subtracts it directly
    /// for the inverse kinds.
    /// </summary>
    private Image3dBorder margin;

    public Image3dBorder InputMargin
    {
      get
      {
        // The margin applies to the input only for forward kinds and only when X is among the
        // tiling dimensions; otherwise no padding is requested.
        if (((TilingDimension & ProcessingDimensions.X) != 0) && !this.IsInverseTransform)
        {
          return margin;
        }
        else
        {
          return Image3dBorder.Empty;
        }
      }
    }

    public Image3dBorder OutputMargin
    {
      get
      {
        // Counterpart of InputMargin for inverse kinds that also requires Normalization at or
        // above Auto, so only then is the padded border stripped from the output.
        if (((TilingDimension & ProcessingDimensions.X) != 0) && (Normalization >= FTNormalization.Auto) && this.IsInverseTransform)
        {
          return margin;
        }
        else
        {
          return Image3dBorder.Empty;
        }
      }
    }

    #endregion Public Properties

    #region Protected Properties

    /// <summary>
    /// Per-axis window weights built by CreateWindow and handed to the loaded instance; null when
    /// Window is None.
    /// </summary>
    protected float[][] WindowData { get; set; }

    #endregion Protected Properties

    #region Public Methods

    public bool IsInverseTransform
    {
      get
      {
        // RealToComplex and ComplexToComplex count as forward. This choice decides which margin
        // property is active and whether block shifting runs before or after the transform.
        return (ProcessingKind == FourierTransformMode.ComplexToReal) || (ProcessingKind == FourierTransformMode.ComplexToComplexInverse);
      }
    }
    /// <summary>
    /// Execute the FFT3d
    /// </summary>
    public override void Execute()
    {
      // margin
      if (base.Input.Border != CyriTix.Primitives.Image3dBorder.Empty)
      {
        // Images are enlarged by their own borders before locking so the data buffers include the
        // padding; at the end only the output is shrunk again, using OutputMargin.
        base.Input.InflateSize(base.Input.Border);
      }
      if (base.Output.Border != CyriTix.Primitives.Image3dBorder.Empty)
      {
        base.Output.InflateSize(base.Output.Border);
      }
      using (ImageDataLock imgLock = new ImageDataLock(base.Input, base.Output))
      {
        // normalization only applicable for inverse transform
        if (Normalization < FTNormalization.Auto)
        {
          // When Normalization is below Auto no transform runs here: the input is mapped linearly
          // from the stored NormMin..NormMax range onto the full range of the output pixel type.
          // Example with outputDepth 255, NormMin -1 and NormMax 1: offset 1, factor 255 / 2 =
          // 127.5.
          float outputDepth = (float)(PixelHelper.GetMaxValue(base.Output.PixelTypeOrg) - PixelHelper.GetMinValue(base.Output.PixelTypeOrg));
          float sourceDepth = NormMax - NormMin;
          NormOffset = -NormMin;
          // A flat range, with NormMin equal to NormMax, would divide by zero, so a span of 2
          // centred on NormMin is used instead.
          if (sourceDepth == 0)
          {
            sourceDepth = 2;
            NormOffset = 1 - NormMin;
          }
          NormFactor = outputDepth / sourceDepth;
          Normalize(base.Input.Data, base.Output.Data, NormFactor, NormOffset);
        }
        else if (!this.OutputMargin.IsEmpty)
        {
          // With an output margin active, the input is clipped to the block's InputBox before
          // transforming, so only the current block's region is passed on.
          base.Input.Data.Clip(this.BlockContext.InputBox, new Action<Image3dData>((clippedInpData) =>
          {
            this.ExecuteOnData(clippedInpData, base.Output.Data);
          }));
        }
        else
        {
          ExecuteOnData(base.Input.Data, base.Output.Data);
        }
      }

      // margin
      if (this.OutputMargin != Image3dBorder.Empty)
      {
        // Removes the margin that the inverse transform carried through, so the output loses the
        // padding that the input had.
        base.Output.DeflateSize(this.OutputMargin);
      }

    }

    public virtual void ExecuteOnData(Image3dData inputData, Image3dData outputData)
    {
       // block shift
      bool bBlockShift = BlockShift && !this.IsInverseTransform;
      if (bBlockShift)
      {
        BlockShift3d blockShift = new BlockShift3d();
        blockShift.IsInvers = true;
        blockShift.TilingDimension = TilingDimension;
        blockShift.ProcessingDimension = this.ProcessingDimension;
        blockShift.ExecuteSite = base.ExecuteSite;
        // Source and target are the same buffer, so the caller's input data is changed in place.
        blockShift.ExecuteOnData(inputData, inputData);
        blockShift.ExecuteSite = null;
      }



      // A configured instance from the native assembly does the numeric transform, and its
      // ExecuteSite is cleared once it has run.
      FFT3d fft3d = this.GetCPPPrimitive();
      fft3d.ExecuteOnData(inputData, outputData);
      fft3d.ExecuteSite = null;

     
      // The value range found by the transform is kept on this instance, so a later Execute with
      // Normalization below Auto can rescale with it.
      NormMin = fft3d.NormMin;
      NormMax = fft3d.NormMax;

      // block shift
      if (this.BlockShift && this.IsInverseTransform)
      {
        BlockShift3d blockShift = new BlockShift3d();
        blockShift.IsInvers = false;
        blockShift.TilingDimension = TilingDimension;
        blockShift.ProcessingDimension = this.ProcessingDimension;
        blockShift.ExecuteSite = base.ExecuteSite;
        blockShift.ExecuteOnData(outputData, outputData);
        blockShift.ExecuteSite = null;
      }



    }

    ///<sumary>
    ///Methode for changes of the block context which is need because the border of the input data must be use
    ///and the position in image (z,t,c) must be corrected
    ///<summary>
    public virtual void TransformBlockContext(BlockContext blockContext)
    {
      // we change the output boundary to enlarge it by the margin, that the upper stream primitiv will be bigger and takes 
      // over our margin
      if ((this.TilingDimension & ProcessingDimensions.X) != 0)
      {
        // Both boxes are first widened to their full bounding width, so with X tiling every block
        // spans the whole X extent and only Y and Z positions are adjusted below.
        Int32Box outBox = blockContext.OutputBox;
        Int32Box inBox = blockContext.InputBox;
        Int32Box inBoundBox = blockContext.InputBoundingBox;
        inBox.Width = inBoundBox.Width;
        Int32Box outBoundBox = blockContext.OutputBoundingBox;
        outBox.Width = outBoundBox.Width;

        if (this.ProcessingKind == FourierTransformMode.RealToComplex || this.ProcessingKind == FourierTransformMode.ComplexToComplex)
        {
          // A block covering the whole input maps to the whole output, with no margin arithmetic.
          if (inBox == blockContext.InputBoundingBox)
          {
            blockContext.OutputBox = blockContext.OutputBoundingBox;
            return;
          }

          // The first block in Z grows by the front margin, and later blocks keep their depth but
          // move down by it. Example with bounding depth 20, margins 2 and 2, and blocks of 10:
          // the block at Z 0 becomes 0..12 and the block at Z 10 becomes 12..24.
          if (inBox.Z == 0)
          {
            outBox.Depth = inBox.Depth + InputMargin.Front;

          }
          else
          {
            outBox.Z = inBox.Z + InputMargin.Front;
          }


          // The block that reaches the end of the bounding box in Z also takes the back margin,
          // which gives the total output depth of 24 in the example above.
          if (inBox.Depth == blockContext.InputBoundingBox.Depth - inBox.Z)
          {
            if (inBox.Z == 0)
            {
              outBox.Depth = outBox.Depth + InputMargin.Back;

            }
            else
            {
              outBox.Depth = inBox.Depth + InputMargin.Back;

            }

          }


          // Y is handled the same way as Z, using the top and bottom margins.
          if (inBox.Y == 0)
          {

            outBox.Height = inBox.Height + InputMargin.Top;
          }
          else
          {
            outBox.Y = inBox.Y + InputMargin.Top;
          }

          if (inBox.Height == blockContext.InputBoundingBox.Height - inBox.Y)
          {
            if (inBox.Y == 0)
            {

              outBox.Height = outBox.Height + InputMargin.Bottom;


            }
            else
            {
              outBox.Height = inBox.Height + InputMargin.Bottom;
            }
          }

          blockContext.OutputBox = outBox;
        }
        else if (this.ProcessingKind == FourierTransformMode.ComplexToReal || this.ProcessingKind == FourierTransformMode.ComplexToComplexInverse)
        {         
          // For inverse kinds the mapping runs the other way: the input box is derived from the
          // requested output box.
          if (outBox == blockContext.OutputBoundingBox)
          {
            blockContext.InputBox = blockContext.InputBoundingBox;
            return;
          }

          Int32Box newOutBox = blockContext.OutputBox;    
          // The input block starts at the output block's Z and Y, and its depth and height grow by
          // the total output margin. For example, depth 10 with margins 2 and 2 becomes 14.
          inBox.Z = newOutBox.Z;
          inBox.Y = blockContext.OutputBox.Y;
          inBox.Depth += OutputMargin.TotalDepth;
          inBox.Height += OutputMargin.TotalHeight;
          blockContext.InputBox = inBox;
        }
      }
    }

    public override Zenlelio.Micro.Metadata.ImageMetadataStore GetMetadata(object referenceImage)
    {
      // Edits are made on a clone of the metadata returned for the reference image; null metadata
      // is returned unchanged.
      Zenlelio.Micro.Metadata.ImageMetadataStore metadata = FFTHelpers.GetMetaData(referenceImage);
      if (metadata != null)
      {
        metadata = metadata.Clone();

        // Bounds come from either an ImageDocument or an ImageAccessor; the forward cases read
        // SizeX from them.
        SubsetBounds bounds = referenceImage is ImageDocument ? (referenceImage as ImageDocument).Bounds : referenceImage is ImageAccessor ? (referenceImage as ImageAccessor).Bounds : null;
        Zenlelio.Micro.Metadata.ProcessingDFTMetadata dftParameter = metadata.Information.Processing.DFT;
        if (dftParameter.HasProcessingDimension)
        {
          // A stored DFT dimension set narrows the requested dimensions to their bitwise
          // intersection, so XYZ requested on data transformed over XY gives XY.
          this.ProcessingDimension = this.ProcessingDimension & dftParameter.ProcessingDimension.Value;
        }
        switch (this.ProcessingKind)
        {
          case FourierTransformMode.RealToComplex:
            dftParameter.ProcessingDimension = this.ProcessingDimension;
            dftParameter.WindowMode = this.Window;
            dftParameter.BlockShift = this.BlockShift;
            // RefWidth records the padded real width because the complex width cannot tell an even
            // width from the odd one just below it: 112 and 113 both give 113 / 2 + 1 = 57.
            // GetBounds and GetScaling read it back on the inverse pass.
            dftParameter.RefWidth = bounds.SizeX + InputMargin.TotalWidth;
            dftParameter.RefImageType = "Basic";
            break;
          case FourierTransformMode.ComplexToReal:
          case FourierTransformMode.ComplexToComplexInverse:
            // DFT entries are cleared only when the inverse covers exactly the dimensions the
            // forward pass used, so a partial inverse keeps the record.
            if (dftParameter.HasProcessingDimension && dftParameter.ProcessingDimension.Value == ProcessingDimension)
            {
              dftParameter.ThirdDimension = null;
              dftParameter.ProcessingDimension = null;
              dftParameter.WindowMode = null;
              dftParameter.BlockShift = null;
              dftParameter.RefPixelType = null;
              dftParameter.RefWidth = null;
              dftParameter.RefImageType = null;
            }
            break;
          case FourierTransformMode.ComplexToComplex:
            dftParameter.ProcessingDimension = this.ProcessingDimension;
            dftParameter.WindowMode = this.Window;
            dftParameter.BlockShift = this.BlockShift;
            dftParameter.RefWidth = bounds.SizeX + InputMargin.TotalWidth;
            dftParameter.RefImageType = "DFT";
            break;
          default:
            break;
        }
      }
      return metadata;
    }

    /// <summary>
    /// Gets the border needed around the input data.
    /// </summary>
    public override Image3dBorder GetBorder3d()
    {
      Image3dBorder border = InputMargin;
      // A margin that has no fill mode is given Mirror mode before it is reported as the required
      // border.
      if (!border.IsEmpty && border.Mode == BorderMode.None)
      {
        border.Mode = BorderMode.Reflect;
      }
      return border;
    }


    /// <summary>
    /// calculates the resulting image geometry for the given
    /// source image and the defined Fourier parameters.
    /// </summary>
    /// <param name="referenceImage">document of the source image.</param>
    /// <returns>geometry of Fourier transformed image.</returns>
    public override SubsetBounds GetBounds(ImageDocument referenceImage)
    {
      SubsetBounds imageBounds = referenceImage.Bounds.Clone();
      int xSizeNew = imageBounds.SizeX;
      int ySizeNew = imageBounds.SizeY;
      int zSizeNew = imageBounds.SizeZ;
      switch (ProcessingKind)
      {
        case FourierTransformMode.RealToComplex:
          ySizeNew += InputMargin.TotalHeight;
          zSizeNew += InputMargin.TotalDepth;
          if ((ProcessingDimension & ProcessingDimensions.X) != 0)
          {
            // Real-to-complex keeps only half the spectrum plus one along X: width 100 with a
            // total margin of 12 gives 112 / 2 + 1 = 57. Y and Z grow by the margin whatever the
            // processing dimensions.
            xSizeNew = (imageBounds.SizeX + InputMargin.TotalWidth) / 2 + 1;
          }
          break;
        case FourierTransformMode.ComplexToReal:
          if ((ProcessingDimension & ProcessingDimensions.X) != 0)
          {
            // Y and Z lose the full margin only when X is among the processed dimensions.
            ySizeNew -= margin.TotalHeight;
            zSizeNew -= margin.TotalDepth;
            // for that is the metadata in the inverse transformation
            Zenlelio.Micro.Metadata.ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(referenceImage);
            if (dftParameter.HasRefWidth)
            {
              // With a stored RefWidth of 112 and a total margin width of 12 the result is 100,
              // undoing the forward example.
              xSizeNew = dftParameter.RefWidth.Value - margin.TotalWidth;
            }
            else
            {
              // the width is taken from the image plus the margin
              xSizeNew = (imageBounds.SizeX - 1) * 2 - margin.TotalWidth;
            }
          }
          break;
        case FourierTransformMode.ComplexToComplex:
          // Complex-to-complex keeps the full width, so every axis grows or shrinks by exactly the
          // margin.
          xSizeNew += InputMargin.TotalWidth;
          ySizeNew += InputMargin.TotalHeight;
          zSizeNew += InputMargin.TotalDepth;
          break;
        case FourierTransformMode.ComplexToComplexInverse:
          xSizeNew -= margin.TotalWidth;
          ySizeNew -= margin.TotalHeight;
          zSizeNew -= margin.TotalDepth;
          break;
        default:
          throw new ArgumentException("unknown processing kind");
      }
      imageBounds.SizeX = xSizeNew;
      imageBounds.SizeY = ySizeNew;
      imageBounds.SizeZ = zSizeNew;
      return imageBounds;
    }


    /// <summary>
    /// Calculate the physical dimension for the document of the result image.
    /// </summary>
    /// <param name="referenceImage">Physical dimension of reference image.</param>
    /// <returns>Scaling for image documnet of the processing result</returns>
    public override Scaling GetScaling(ImageDocument referenceImage)
    {

      DistanceUnitItem unitItemX = referenceImage.Metadata.Scaling["X"] as DistanceUnitItem;
      DistanceUnitItem unitItemY = referenceImage.Metadata.Scaling["Y"] as DistanceUnitItem;
      DistanceUnitItem unitItemZ = referenceImage.Metadata.Scaling["Z"] as DistanceUnitItem;

      double sizeX = referenceImage.Bounds.SizeX;
      double sizeY = referenceImage.Bounds.SizeY;
      double sizeZ = referenceImage.Bounds.SizeZ;

      // Processing dimensions are narrowed by the same intersection as in GetMetadata, so both
      // agree on which axes are transformed.
      Zenlelio.Micro.Metadata.ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(referenceImage);
      if (dftParameter.HasProcessingDimension)
      {
        this.ProcessingDimension = this.ProcessingDimension & dftParameter.ProcessingDimension.Value;
      }
      Scaling scaling = referenceImage.Metadata.Scaling.Clone();
      switch (ProcessingKind)
      {

        case FourierTransformMode.RealToComplex:
        case FourierTransformMode.ComplexToComplex:
          if ((ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
          {
            if (unitItemX == null)
            {
              scaling["X"] = new PixelUnitItem();
            }
            else
            {
              // Frequency spacing is the reciprocal of the physical extent: 512 pixels of 0.2
              // micrometres pass 1 / (512 * 2e-7), about 9766. Axes without a distance unit fall
              // back to pixel units.
              scaling["X"] = new DistanceUnitItem(1.0 / (sizeX * unitItemX.TotalMeters), true);
            }
          }
          if ((ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
          {
            if (unitItemY == null)
            {
              scaling["Y"] = new PixelUnitItem();
            }
            else
            {
              scaling["Y"] = new DistanceUnitItem(1.0 / (sizeY * unitItemY.TotalMeters), true);
            }
          }
          if ((ProcessingDimension & ProcessingDimensions.Z) != ProcessingDimensions.None)
          {
            if (unitItemZ == null)
            {
              scaling["Z"] = new PixelUnitItem();
            }
            else
            {
              scaling["Z"] = new DistanceUnitItem(1.0 / (sizeZ * unitItemZ.TotalMeters), true);
            }
          }
          break;
        case FourierTransformMode.ComplexToReal:
        case FourierTransformMode.ComplexToComplexInverse:
          if ((ProcessingDimension & ProcessingDimensions.X) != ProcessingDimensions.None)
          {
            // X is rebuilt from the stored real width because the complex width alone is
            // ambiguous, and images without RefWidth are rejected.
            if (!dftParameter.HasRefWidth)
            {
              throw new ArgumentException("Invalid FFT image!");
            }
            sizeX = dftParameter.RefWidth.Value;
            if (unitItemX == null)
            {
              scaling["X"] = new PixelUnitItem();
            }
            else
            {
              scaling["X"] = new DistanceUnitItem(1.0 / (sizeX * unitItemX.TotalMeters), false);
            }
          }
          if ((ProcessingDimension & ProcessingDimensions.Y) != ProcessingDimensions.None)
          {
            if (unitItemY == null)
            {
              scaling["Y"] = new PixelUnitItem();
            }
            else
            {
              scaling["Y"] = new DistanceUnitItem(1.0 / (sizeY * unitItemY.TotalMeters), false);
            }
          }
          if ((ProcessingDimension & ProcessingDimensions.Z) != ProcessingDimensions.None)
          {
            if (unitItemZ == null)
            {
              scaling["Z"] = new PixelUnitItem();
            }
            else
            {
              scaling["Z"] = new DistanceUnitItem(1.0 / (sizeZ * unitItemZ.TotalMeters), false);
            }
          }
          // Inverse results take their origins from the start positions of the reference bounds,
          // and Y gets a direction of 1.
          scaling["X"].Origin = referenceImage.Bounds.StartX;
          scaling["Y"].Origin = referenceImage.Bounds.StartY;
          scaling["Z"].Origin = referenceImage.Bounds.StartZ;
          scaling["Y"].Direction = 1;
          break;
        default:
          throw new ArgumentException("unknown processing kind");
      }
      return scaling;
    }

    /// <summary>
    /// Calculate the display dimension for the document of the result image.
    /// </summary>
    /// <param name="ReferenceImage">Display dimension of reference image.</param>
    /// <returns>DisplaySetting for image document of the processing result</returns>
    public override Imaging.View.DisplaySetting GetDisplaySetting(ImageDocument referenceImage)
    {
      Imaging.View.DisplaySetting displaySetting = referenceImage.Metadata.DisplaySetting.Clone();
      switch (ProcessingKind)
      {
        case FourierTransformMode.ComplexToReal:
          // Only an inverse real transform with Auto normalization changes the display, resetting
          // the data mapping to 0..1; every other kind keeps the reference image's settings.
          if (Normalization == FTNormalization.Auto)
          {
            displaySetting.ResetDataMapping(0, 1);
          }
          break;
        case FourierTransformMode.RealToComplex:
          break;
      }
      return displaySetting;
    }

    /// <summary>
    /// Check whether the specified input pixel type is supported.
    /// </summary>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // A fresh instance from the CppFFT3d assembly answers this, so the result is whatever the
      // loaded transform accepts.
      FFT3d fft3d = (FFT3d)((new InvokeAssembly("CppFFT3d", false)).GetInstance());
      return fft3d.SupportsInputPixelType(pixelType);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Gets the CPP primitve.
    /// </summary>
    /// <returns>FFT3d instance using C++.</returns>
    private FFT3d GetCPPPrimitive()
    {
      // The loaded instance is cast to FFT3d and receives every setting plus the current value
      // range.
      FFT3d fft3d = (FFT3d)((new InvokeAssembly("CppFFT3d", false)).GetInstance());

      fft3d.ProcessingKind = ProcessingKind;
      fft3d.TilingDimension = TilingDimension;
      fft3d.ProcessingDimension = ProcessingDimension;
      fft3d.Window = Window;
      fft3d.BlockShift = BlockShift;
      fft3d.NormMin = NormMin;
      fft3d.NormMax = NormMax;
      fft3d.Normalization = Normalization;
      int xsize, ysize, zsize;
      // Each window length is the larger of the padded input and padded output bounding sizes.
      // Only one margin is ever non-empty at a time, so a forward block 100 wide with a margin of
      // 12 gets a window of 112.
      xsize = Math.Max(this.BlockContext.InputBoundingBox.Width + InputMargin.TotalWidth, 
                                                                           this.BlockContext.OutputBoundingBox.Width + OutputMargin.TotalWidth);
      ysize = Math.Max(this.BlockContext.InputBoundingBox.Height + InputMargin.TotalHeight, 
                                                                         this.BlockContext.OutputBoundingBox.Height + OutputMargin.TotalHeight);
      zsize = Math.Max(this.BlockContext.InputBoundingBox.Depth + InputMargin.TotalDepth,
                                                                           this.BlockContext.OutputBoundingBox.Depth + OutputMargin.TotalDepth);
      fft3d.WindowData = CreateWindow(xsize, ysize, zsize, IsInverseTransform);
      // The enlarged bounding boxes are written to a clone of the block context, and this filter's
      // own context is left as it was set.
      fft3d.BlockContext = this.BlockContext.Clone();
      //Adjust
      Int32Box inputBox = fft3d.BlockContext.InputBoundingBox;
      inputBox.Width = inputBox.Width + InputMargin.TotalWidth;
      inputBox.Height = inputBox.Height + InputMargin.TotalHeight;
      inputBox.Depth = inputBox.Depth + InputMargin.TotalDepth;
      fft3d.BlockContext.InputBoundingBox = inputBox;
      Int32Box outputBox = fft3d.BlockContext.OutputBoundingBox;
      outputBox.Width = outputBox.Width + OutputMargin.TotalWidth;
      outputBox.Height = outputBox.Height + OutputMargin.TotalHeight;
      outputBox.Depth = outputBox.Depth + OutputMargin.TotalDepth;
      fft3d.BlockContext.OutputBoundingBox = outputBox;

      fft3d.ExecuteSite = this.ExecuteSite;

      return fft3d;
    }

    private float[][] CreateWindow(int xSize, int ySize, int zSize, bool isInverse)
    {
      if (Window == DftWindowMode.Rectangular)
      {
        return null;
      }
      else
      {
        float[][] window = new float[3][];
        // Block shift is used for the first and last windows only when tiling covers XYZ, while
        // the middle window always follows BlockShift. By the sizes they take, the arrays are
        // ordered Y, X, Z.
        bool z_blockShift = this.TilingDimension == ProcessingDimensions.XYZ ? BlockShift : false;
        window[0] = FFTHelpers.CreateWindow(ySize, isInverse, z_blockShift, Window);
        window[1] = FFTHelpers.CreateWindow(xSize, isInverse, BlockShift, Window);
        window[2] = FFTHelpers.CreateWindow(zSize, isInverse, z_blockShift, Window);
        return window; 
      }
      
    }
    #endregion Private Methods 

  }
  #endregion FFT3d
}

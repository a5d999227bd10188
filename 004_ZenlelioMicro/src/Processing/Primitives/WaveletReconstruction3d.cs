/*
 * Rebuilds 3D image data from wavelet coefficients by running separable reconstruction kernels
 * along z, then y, then x. The planning calls GetTilingReference, GetPaddingBorder and GetFilter
 * set the coordinate lookups, the padding border and the filter. Execute then pads the input,
 * locks both images and hands the raw data to ExecuteOnData. Each pass feeds its result to the
 * next pass and the last one writes the output. Stationary transforms with tiling over more than
 * one axis go through a temporary image. Otherwise intermediate passes write back into the input
 * buffer or straight into the output.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// This class is a collection of various reconstruction operators.
  /// All kinds of fast wavelet transforms (FWT) are supported.
  /// </summary>
  public partial class WaveletReconstruction3d : FilterBase3d
  {
    #region properties

    /// <summary>
    /// Gets or sets the current processing dimension of the reconstruction.
    /// </summary>
    /// <value>The processing dimensions.</value>
    public ProcessingDimensions ProcessingDimension { get; set; }

    /// <summary>
    /// Gets or sets the current tiling dimension of the reconstruction.
    /// </summary>
    /// <value>The tiling dimensions.</value>
    public ProcessingDimensions TilingDimension { get; set; }

    /// <summary>
    /// Gets or sets the coordinate lookup for the x dimension.
    /// </summary>
    /// <value>The coordinate lookup for the x dimension.</value>
    public CoordinateLookup CoordLookupX { get; set; }

    /// <summary>
    /// Gets or sets the coordinate lookup for the y dimension.
    /// </summary>
    /// <value>The coordinate lookup for the y dimension.</value>
    public CoordinateLookup CoordLookupY { get; set; }

    /// <summary>
    /// Gets or sets the coordinate lookup for the z dimension.
    /// </summary>
    /// <value>The coordinate lookup for the z dimension.</value>
    public CoordinateLookup CoordLookupZ { get; set; }

    /// <summary>
    /// Gets or sets the padding border used internally to guarantee for proper reconstruction.
    /// </summary>
    /// <value>The padding border.</value>
    public Image3dBorder PaddingBorder { get; set; }

    /// <summary>
    /// Gets or sets the neighborhood context.
    /// </summary>
    /// <value>The neighboorhood context.</value>
    public BlockContext BlockContext { get; set; }

    /// <summary>
    /// Gets or sets the wavelet to be used.
    /// </summary>
    /// <value>The wavelet to use.</value>
    public Wavelet Wavelet { get; set; }

    /// <summary>
    /// Gets or sets the filter to use.
    /// </summary>
    /// <value>
    /// The filter to use can be a mallat filter or a dual tree q-shift wavelet filter.
    /// </value>
    public object Filter { get; set; }

    /// <summary>
    /// Gets or sets the all decomposition level.
    /// </summary>
    /// <value>The all decomposition level.</value>
    public int AllLevels { get; set; }

    /// <summary>
    /// Gets or sets the decomposition level.
    /// </summary>
    /// <value>The decomposition level.</value>
    public int Level { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether stationary wavelets are used.
    /// </summary>
    /// <value>
    /// <c>true</c> if stationary wavelets are used otherwise, <c>false</c>.
    /// </value>
    public bool Stationary { get; set; }

    /// <summary>
    /// Gets or sets the third dimension of the input/output image.
    /// </summary>
    /// <value>The third dimension.</value>
    public ImageDimension ThirdDimension { get; set; }

    /// <summary>
    /// Gets a value based on the setting of the processing dimension which works as the last processed dimension.
    /// </summary>
    /// <value>The last dimension.</value>
    public ProcessingDimensions LastDimension
    {
      get
      {
        // Dimensions are tested in the order z, y, x and each match overwrites dim, so x wins over
        // y and y over z, matching the last pass ExecuteOnData runs. For example,
        // ProcessingDimension xz gives x, and no processed axis gives 0.
        ProcessingDimensions dim = 0;
        if ((ProcessingDimension & ProcessingDimensions.Z) > 0) dim = ProcessingDimensions.Z;
        if ((ProcessingDimension & ProcessingDimensions.Y) > 0) dim = ProcessingDimensions.Y;
        if ((ProcessingDimension & ProcessingDimensions.X) > 0) dim = ProcessingDimensions.X;
        return dim;
      }
    }

    /// <summary>
    /// Gets a value indicating whether more then two dimensions are tiled at the same time.
    /// </summary>
    /// <value>
    /// <c>true</c> if more then two dimensions are tiled at the same time otherwise, <c>false</c>.
    /// </value>
    public bool UsesCombinedDimensions
    {
      // Compares for exact equality, so only the named two- and three-axis tiling values count as
      // combined; single axes and outOfFrame give false.
      get { return TilingDimension == ProcessingDimensions.XY || TilingDimension == ProcessingDimensions.XZ || TilingDimension == ProcessingDimensions.YZ || TilingDimension == ProcessingDimensions.XYZ; }
    }

    #endregion properties

    #region methods

    /// <summary>
    /// Executes the reconstruction using the filter.
    /// </summary>
    public override void Execute()
    {
      // The padding is applied once to the input, then cleared so that GetBorder3d reports an
      // empty border afterwards and a second Execute does not pad again.
      Input.InflateSize(PaddingBorder);
      PaddingBorder = Image3dBorder.Empty;
      // Both images stay locked for the whole reconstruction and are released when the using block
      // ends, even if a kernel throws.
      using (var dataLock = new ImageDataLock(Input, Output))
      {
        ExecuteOnData(Input.Data, Output.Data);
      }
    }

    /// <summary>
    /// Executes the 3d reconstruction based on the input and output data.
    /// </summary>
    /// <param name="inputData">The input data.</param>
    /// <param name="outputData">The output data.</param>
    public virtual void ExecuteOnData(Image3dData inputData, Image3dData outputData)
    {
      // The kernel is chosen once from Wavelet, Stationary, Filter and Level, and the same kernel
      // serves every axis.
      KernelFloatSeparable kernel = GetKernelFunction();

      if (Stationary && UsesCombinedDimensions)
      {
        ProcessingDimensions lastDimension = LastDimension;
        // The temporary image has the input's size but the output's pixel type and border, so
        // intermediate passes produce data shaped like the result.
        using (var tmp = new Image3d(inputData.width, inputData.height, inputData.depth, outputData.PixelType, outputData.border, null))
        {
          using (ImageDataLock dataLock = new ImageDataLock(tmp))
          {
            Image3dData tmpData = tmp.Data;
            // A pass runs only if its axis is both processed and tiled. The pass for lastDimension
            // targets outputData directly, so the final result never needs a copy out of tmp. For
            // example, with xyz on both: z goes input to tmp, y goes tmp to tmp, and x goes tmp to
            // output.
            if ((ProcessingDimension & ProcessingDimensions.Z) > 0 && (TilingDimension & ProcessingDimensions.Z) > 0)
            {
              if (lastDimension == ProcessingDimensions.Z) tmpData = outputData;
              RunKernelZ(inputData, tmpData, kernel, CoordLookupZ, Filter);
              // Rebinding inputData makes the next pass read this pass's result instead of the
              // original coefficients.
              inputData = tmpData;
            }
            if ((ProcessingDimension & ProcessingDimensions.Y) > 0 && (TilingDimension & ProcessingDimensions.Y) > 0)
            {
              if (lastDimension == ProcessingDimensions.Y) tmpData = outputData;
              RunKernelY(inputData, tmpData, kernel, CoordLookupY, Filter);
              inputData = tmpData;
            }
            if ((ProcessingDimension & ProcessingDimensions.X) > 0 && (TilingDimension & ProcessingDimensions.X) > 0)
            {
              if (lastDimension == ProcessingDimensions.X) tmpData = outputData;
              RunKernelX(inputData, tmpData, kernel, CoordLookupX, Filter);
            }
          }
        }
      }
      else
      {
        if ((ProcessingDimension & ProcessingDimensions.Z) > 0 && (TilingDimension & ProcessingDimensions.Z) > 0)
        {
          // With combined tiling, the z result is written back into the input buffer so that later
          // passes can continue from it. With z tiling alone, this is the only pass and it writes
          // the output.
          Image3dData tmpData = UsesCombinedDimensions ? inputData : outputData;
          RunKernelZ(inputData, tmpData, kernel, CoordLookupZ, Filter);
          inputData = tmpData;
        }
        if ((ProcessingDimension & ProcessingDimensions.Y) > 0 && (TilingDimension & ProcessingDimensions.Y) > 0)
        {
          // Writes back into the input only when x is tiled too (xy or xyz), because x then
          // follows and produces the output. For yz tiling, y is the final pass and writes the
          // output.
          Image3dData tmpData = ((TilingDimension == ProcessingDimensions.XY) || (TilingDimension == ProcessingDimensions.XYZ)) ? inputData : outputData;
          RunKernelY(inputData, tmpData, kernel, CoordLookupY, Filter);
          inputData = tmpData;
        }
        if ((ProcessingDimension & ProcessingDimensions.X) > 0 && (TilingDimension & ProcessingDimensions.X) > 0)
        {
          // The x pass is always last in this branch and always writes the output.
          RunKernelX(inputData, outputData, kernel, CoordLookupX, Filter);
        }
        if (TilingDimension == ProcessingDimensions.outOfFrame)
        {
          // Out-of-frame tiles run no kernel at all; the input is only copied into the output with
          // zero padding.
          WaveletHelper.ZeroPaddedCopy(inputData, outputData);
        }
      }
    }

    /// <summary>
    /// Gets the filter to use.
    /// </summary>
    /// <value>
    /// The filter to use can be a mallat filter or a dual tree q-shift wavelet filter.
    /// </value>
    public object GetFilter()
    {
      // The helper is asked for a fresh filter for Wavelet and Level, and only Mallat filters are
      // modified afterwards. Other filter types are returned unchanged.
      var filter = WaveletHelper.GetWaveletFilter(Wavelet, Level, true);
      MallatFilter mallat = filter as MallatFilter;
      if (mallat != null)
      {
        if (Stationary)
        {
          // Stationary reconstruction upsamples the kernel once per level instead of decimating
          // the data, so Level 3 means three upsampling steps.
          for (int i = 0; i < Level; i++) mallat.UpsampleFilter(true);
        }
        else if (Wavelet < Wavelet.DualTreeComplex10)
        {
          // The non-stationary Mallat family, whose wavelet values lie below
          // DualTreeComplex10, gets its kernel reordered by odd and even positions, in place.
          MallatFilter.OddEvenSort(mallat.Kernel, mallat.Kernel.Length);
        }
      }
      return filter;
    }

    /// <summary>
    /// Gets the maximum decimation level.
    /// </summary>
    /// <param name="bounds">The input size.</param>
    /// <returns>The maximum decimation level.</returns>
    public int GetMaxDecimationLevel(SubsetBounds bounds)
    {
      // Starts at Int32.MaxValue so that GetBounds3d, with its bool set to false, can only lower
      // the level through the ref argument.
      int maxAllLevels = Int32.MaxValue;
      WaveletHelper.GetBounds3d(bounds, Wavelet, ref maxAllLevels, ProcessingDimension, Stationary, false, ThirdDimension);
      return maxAllLevels;
    }

    /// <summary>
    /// Gets the output pixel type.
    /// </summary>
    /// <param name="inputPixelType">Type of the input pixel.</param>
    /// <returns>The output pixel type.</returns>
    public PixelType GetOutputPixelType(PixelType inputPixelType)
    {
      return WaveletHelper.GetOutputPixelType(inputPixelType, Wavelet, true);
    }

    /// <summary>
    /// Gets the padding border.
    /// </summary>
    /// <param name="inputBounds">The input bounds.</param>
    /// <returns>The padding border.</returns>
    public Image3dBorder GetPaddingBorder(SubsetBounds inputBounds)
    {
      Image3dBorder paddingBorder = Image3dBorder.Empty;
      // Padding is needed only at level 0; deeper levels get an empty border.
      if (Level > 0) return paddingBorder;

      var bounds = GetBounds(inputBounds);
      int width = inputBounds.SizeX;
      int height = inputBounds.SizeY;
      int depth = inputBounds.GetSize(ThirdDimension);

      // In stationary mode the input height is divided by AllLevels before the comparison, using
      // integer division.
      if (Stationary) height /= AllLevels;
      AdjustSizes(ref width, ref height, ref depth);

      // Each axis is padded by how much the adjusted input size exceeds the result bounds, with
      // negative differences clamped to 0. For example, an adjusted width of 10 against SizeX 8
      // adds 2 mirrored pixels on the upper x side.
      int widthDiff = Math.Max(0, width - bounds.SizeX);
      int heightDiff = Math.Max(0, height - bounds.SizeY);
      int depthDiff = Math.Max(0, depth - bounds.GetSize(ThirdDimension));

      if (widthDiff > 0 || heightDiff > 0 || depthDiff > 0)
      {
        paddingBorder = new Image3dBorder(0, 0, 0, widthDiff, heightDiff, depthDiff, BorderMode.Reflect);
      }

      return paddingBorder;
    }

    /// <summary>
    /// Gets the tiling reference.
    /// </summary>
    /// <param name="inputBoundingBox">The input bounding box.</param>
    /// <param name="outputBoundingBox">The output bounding box.</param>
    /// <returns>The tiling reference.</returns>
    public Int32Box GetTilingReference(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
    {
      // Out-of-frame tiles keep the output box and leave the coordinate lookups untouched.
      if (TilingDimension == ProcessingDimensions.outOfFrame) return outputBoundingBox;

      int width = inputBoundingBox.Width;
      int height = inputBoundingBox.Height;
      int depth = inputBoundingBox.Depth;

      if (!Stationary)
      {
        // Decimated levels shrink each processed axis by a factor of 2 to the power Level, but
        // never below 1. For example, width 100 at Level 2 becomes 25, and width 2 at Level 3
        // becomes 1 instead of 0.
        width = (ProcessingDimension & ProcessingDimensions.X) > 0 ? Math.Max(1, width >> Level) : width;
        height = (ProcessingDimension & ProcessingDimensions.Y) > 0 ? Math.Max(1, height >> Level) : height;
        depth = (ProcessingDimension & ProcessingDimensions.Z) > 0 ? Math.Max(1, depth >> Level) : depth;
      }
      else
      {
        height /= AllLevels;
      }

      // The reference is built on an origin-based box before AdjustSizes changes the local sizes,
      // so the two use different sizes on purpose.
      var reference = AdjustTileReference(new Int32Box(0, 0, 0, width, height, depth));
      AdjustSizes(ref width, ref height, ref depth);
      // All three lookups share the largest adjusted extent, so their index ranges line up across
      // axes.
      int maxSize = Math.Max(Math.Max(width, height), depth);
      // ExecuteOnData passes these lookups to the kernels, so they have to be set, here or through
      // the properties, before execution.
      CoordLookupX = GetCoordinateLookup(width, maxSize);
      CoordLookupY = GetCoordinateLookup(height, maxSize);
      CoordLookupZ = GetCoordinateLookup(depth, maxSize);
      return reference;
    }

    /// <summary>
    /// Gets a value indicating whether the input pixel type is supported.
    /// </summary>
    /// <param name="pixelType">The pixel type.</param>
    /// <returns>
    /// <c>true</c> if the pixel type is supported otherwise, <c>false</c>.
    /// </returns>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
    }

    /// <summary>
    /// Gets the border needed for the processing made by the filter.
    /// </summary>
    /// <returns>
    /// The needed border.
    /// </returns>
    public override Image3dBorder GetBorder3d()
    {
      // This is empty after Execute has applied the padding.
      return PaddingBorder;
    }

    /// <summary>
    /// Gets the bounds of the result of the filter depending on the reference bounds.
    /// </summary>
    /// <param name="referenceBounds">The reference bounds.</param>
    /// <returns>The resulting bounds.</returns>
    public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
    {
      // AllLevels is copied into a local so that the ref call cannot change the property.
      int allLevels = AllLevels;
      return WaveletHelper.GetBounds3d(referenceBounds, Wavelet, ref allLevels, ProcessingDimension, Stationary, true, ThirdDimension);
    }

    private unsafe KernelFloatSeparable GetKernelFunction()
    {
      KernelFloatSeparable kernel;
      // Wavelets below DualTreeComplex10 use the plain Mallat kernels. For the others, a null
      // Filter selects split-sample reconstruction, an AntoniniFilter at level 0 selects the
      // dual-tree Mallat kernel, and everything else selects q-shift.
      if (Wavelet < Wavelet.DualTreeComplex10)
      {
        kernel = Stationary ? new KernelFloatSeparable(WaveletHelper.MallatReconstructionStationary) : new KernelFloatSeparable(WaveletHelper.MallatReconstruction);
      }
      else
      {
        kernel = Filter == null
          ? new KernelFloatSeparable(WaveletHelper.DualTreeSplitSampleReconstruction)
          : (Filter is AntoniniFilter && Level == 0 ? new KernelFloatSeparable(WaveletHelper.MallatReconstructionDualTree) : new KernelFloatSeparable(WaveletHelper.DualTreeQShiftReconstruction));
      }
      return kernel;
    }

    private Int32Box AdjustTileReference(Int32Box box)
    {
      Int32Box reference = box;
      // Only stationary tiling changes the box. Tiling along x halves the processed y and z
      // extents, and tiling along y halves a processed z extent. For example, tiling x with xyz
      // processing turns 64x64x64 into 64x32x32.
      if (Stationary)
      {
        switch (TilingDimension)
        {
          case ProcessingDimensions.X:
            switch (ProcessingDimension)
            {
              case ProcessingDimensions.XY:
                reference.Height /= 2;
                break;
              case ProcessingDimensions.XZ:
                reference.Depth /= 2;
                break;
              case ProcessingDimensions.XYZ:
                reference.Height /= 2;
                reference.Depth /= 2;
                break;
            }
            break;
          case ProcessingDimensions.Y:
            {
              switch (ProcessingDimension)
              {
                case ProcessingDimensions.YZ:
                case ProcessingDimensions.XYZ:
                  reference.Depth /= 2;
                  break;
              }
            }
            break;
        }
      }
      return reference;
    }

    private void AdjustSizes(ref int width, ref int height, ref int depth)
    {
      // isCt is true for DualTreeComplex10 and above. Its adjustments add to the stationary
      // halving, because both conditions can apply at once.
      bool isCt = Wavelet >= Wavelet.DualTreeComplex10;
      if (Stationary)
      {
        if ((ProcessingDimension & ProcessingDimensions.X) > 0) width = width / 2;
        if ((ProcessingDimension & ProcessingDimensions.Y) > 0) height = height / 2;
        if ((ProcessingDimension & ProcessingDimensions.Z) > 0) depth = depth / 2;
      }
      else if (!isCt)
      {
        // The non-stationary Mallat family halves all three axes, whether or not they are
        // processed.
        width = width / 2;
        height = height / 2;
        depth = depth / 2;
      }
      if (isCt && Level == 0)
      {
        // At level 0, isCt halves height and depth but keeps width; at deeper levels it doubles
        // width instead. For example, 64x64x64 at Level 0, non-stationary, becomes 64x32x32.
        height = height / 2;
        depth = depth / 2;
      }
      if (isCt && Level > 0)
      {
        width = width * 2;
      }
    }

    private CoordinateLookup GetCoordinateLookup(int size, int maxSize)
    {
      bool isCt = Wavelet >= Wavelet.DualTreeComplex10;
      // A fresh filter is fetched here rather than using Filter, because the kernel length here
      // must match the upsampling that GetFilter applies.
      var waveletFilter = WaveletHelper.GetWaveletFilter(Wavelet, Level, true);
      int kernelHalfCenter = 0;
      BorderMode border = BorderMode.Repeat;
      WaveletHelper.IndexMode indexMode = WaveletHelper.IndexMode.FullArray;
      if (waveletFilter is MallatFilter)
      {
        MallatFilter mallat = waveletFilter as MallatFilter;
        if (Stationary)
        {
          for (int i = 0; i < Level; i++) mallat.UpsampleFilter(true);
        }
        if (isCt)
        {
          indexMode = (Level > 0) ? WaveletHelper.IndexMode.Interlaced : WaveletHelper.IndexMode.FullArray;
          border = BorderMode.Reflect;
          // For isCt, the size and the maximum are halved and the half-center is a quarter of the
          // kernel length. For example, an 8-tap kernel at size 64 gives a center of 2 and size
          // 32; without isCt the center would be 4.
          size >>= 1;
          maxSize >>= 1;
          kernelHalfCenter = mallat.Kernel.Length >> 2;
        }
        else
        {
          kernelHalfCenter = mallat.Kernel.Length >> 1;
        }
      }
      if (waveletFilter is AntoniniFilter)
      {
        AntoniniFilter antonini = waveletFilter as AntoniniFilter;
        // Antonini filters take the larger of their two kernel sizes as the half-center, and use
        // mirror-lower borders.
        kernelHalfCenter = Math.Max(antonini.KSizeH, antonini.KSizeL);
        border = BorderMode.Reflect;
      }
      // Filters that are neither Mallat nor Antonini keep the defaults: half-center 0, replicate
      // border and full-array indexing.
      return WaveletHelper.GenerateIndizes(kernelHalfCenter, size, maxSize, border, indexMode);
    }

    #endregion methods
  }
}

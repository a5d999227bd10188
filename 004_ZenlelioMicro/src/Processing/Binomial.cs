/*
 * Smooths an image per channel by running a binomial primitive KernelSize / 2 times in a row, so a
 * larger kernel comes from repeated small passes that alternate between a scratch image and the
 * output. ExecuteCore creates a FunctionComposer that exists only for one run.
 * ExecuteImageAccessorArray splits the image into strips (or not, when a region of interest is
 * set), fixes a progress weight, and feeds each subset through Executer to the composer.
 * ExecuteImageAccessor2d and ExecuteImageAccessor3d then drive the pass loop: they widen the
 * region of interest for intermediate passes, restore it for the last one, and copy the result out
 * when the final pass lands in the scratch image.
 */
using System.Linq;
using CyriTix;
using CyriTix.View;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Binomial filter implementation. kernel = empiric approximation to a Gaussian.
  /// Pascal's triangle, e.g. [1 2 1], [1 6 15 20 15 6 1].
  /// </summary>
  [Function( "Binomial",
      "Approximates a Gaussian by applying a binomial filter iteratively."
  )]
  [PreviewProvider( typeof( ImagePyramidPreviewProvider ) )]
  public class Binomial : MultiDimensionalIPFunction1In1Out
  {
    /// <summary>
    /// Created at the start of ExecuteCore and cleared in its finally block, so it is non-null only
    /// while a run is in progress; GetProgressInfo, Executer and the final copy steps rely on that.
    /// </summary>
    private ImageProcessingFunction.FunctionComposer composer;
    /// <summary>
    /// Share of overall progress given to each subset run and to each final copy, recomputed by
    /// ExecuteImageAccessorArray before any subset executes.
    /// </summary>
    private double globalWeights;

    /// <summary>
    /// Initializes a new instance of the <see cref="Binomial"/> class.
    /// </summary>
    public Binomial()
    {
      // Tiling and blocking are switched off; the image is instead split into strips by
      // ExecuteImageAccessorArray, using the split mode set at the end of this constructor.
      this.TileMode = Image2dTileMode.None;
      this.BlockMode = Image3dTileMode.None;

      // KernelSize metadata: range 3 to 49 in steps of 2, so only odd sizes are offered, with a
      // default of 3.
      this.Metadata.Add( new ImageProcessingFunctionPropertyMetadata( "KernelSize", new RangeMetadata( 3, 49, 2 ), 3, ShowAllMode.ShowNever ) );

      this.ImageAccessorSplitMode = ImageSubsetSplitMode.Strips;
    }

    /// <summary>
    /// Gets the size of the kernel in pixels. Must be an odd number between 3 and 49
    /// </summary>
    [FunctionProperty( FunctionPropertyCategories.Parameter )]
    [ScalesWith( ImageDimension.X | ImageDimension.Y | ImageDimension.Z )]
    public int KernelSize
    {
      get
      {
        return (int)this.GetCurrentChannelParameterValue( "KernelSize" );
      }
      set
      {
        // The value goes through IpMath.Clip with the bounds 50 and 3 and is stored for the
        // current channel only, so other channels keep their own size.
        this.SetCurrentChannelParameterValue( "KernelSize", IpMath.Clip( value, 50, 3 ) );
      }
    }

    /// <summary>	
    /// Indication whether the function has channel specific properties and therefore needs to be evaluated per channel
    /// </summary>
    /// <returns>True if function has channel specific properties, false otherwise</returns>
    public override bool HasMultiChannelPropertiesOverride()
    {
      return true;
    }

    /// <summary>
    /// Gets progress info of function. Overriden to incorporate funtion sequence phase given by composer.
    /// </summary>
    public override ProgressInfo GetProgressInfo()
    {
      // The field is read once into a local, so the null check and the call use the same instance
      // even if ExecuteCore clears the field in between.
      var tmpComposer = this.composer;
      var progressInfo = base.GetProgressInfo();
      if ( tmpComposer != null )
      {
        return tmpComposer.GetProgressInfo( progressInfo );
      }
      return progressInfo;
    }

    protected override void ExecuteCore()
    {
      // The composer must exist before base.ExecuteCore runs, because Executer and the copy steps
      // in the pass loop call into it.
      this.composer = new ImageProcessingFunction.FunctionComposer( this );
      this.ProgressMessage = Localizer.Instance.GetStringFormat( "ImageProcessing_"  + this.GetType().Name + "_ProgressMessageFormat", "Running binomial filter on {0}...", this.Input );

      try
      {
        base.ExecuteCore();
      }
      finally
      {
        // Cleared in finally so a failed run leaves no stale message or composer, and
        // GetProgressInfo falls back to the base progress.
        this.ProgressMessage = null;
        this.composer = null;
      }
    }

    /// <summary>
    /// The requested split mode is ignored; splitting is chosen per call in
    /// ExecuteImageAccessorArray, where it is known whether a region of interest is set.
    /// </summary>
    protected override ImageAccessorCollection[] GetInputSubsetImageAccessors( ImageSubsetSplitMode splitMode )
    {
      return base.GetInputSubsetImageAccessors( ImageSubsetSplitMode.None );
    }

    /// <summary>
    /// Same as for the inputs, so input and output subsets stay aligned.
    /// </summary>
    protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors( ImageSubsetSplitMode splitMode )
    {
      return base.GetOutputSubsetImageAccessors( ImageSubsetSplitMode.None );
    }

    protected override void ExecuteImageAccessorArray( ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray )
    {
      // Strips are used only when no region of interest is set; with one, the image is processed
      // as a single subset and the loop count is not multiplied by a strip count.
      ImageSubsetSplitMode splitMode = RoiBounds == null ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.None;
      // Example: TotalLoopCount 2 with 5 strips (SizeM 5) gives 10 subset runs that share the
      // progress.
      double totalLoopCount = TotalLoopCount * (splitMode == ImageSubsetSplitMode.Strips ? inputImageAccessorArray [0].Bounds.SizeM : 1);
      int halfRadius = KernelSize / 2;
      // Binomial Kernel can be composed by n [ 1 1 ] : to get a 49x49 kernel we need 24 [1 1] filter
      // but in each dimension, thus we need 48 / 2 * totalDimensions times => from globalWeights perspective we need 1 + (48 / 2 - too much weighting) % 2
      double totalWeights = 1 + ( halfRadius > 1 ? halfRadius % 2 : 0 );
      // totalWeights is 2 when halfRadius is odd and above 1, because those sizes add a final copy
      // step that also reports progress; otherwise it is 1. Example: KernelSize 7 gives halfRadius
      // 3 and totalWeights 2, so with 10 runs globalWeights = 1 / (2 * 10) = 0.05. KernelSize 9
      // gives halfRadius 4, totalWeights 1 and globalWeights 0.1.
      this.globalWeights = ( 1d / ( totalWeights * totalLoopCount ) );

      ImageAccessorCollection inputIac = inputImageAccessorArray [0].GetImageAccessorCollection( splitMode, ProcessingDimension );
      ImageAccessorCollection outputIac = outputImageAccessorArray [0].GetImageAccessorCollection( splitMode, ProcessingDimension );

      // Each subset pair goes to Executer, which runs it under the composer with the weight just
      // computed.
      ImageExtensions.ExecuteImageAccessorCollection( inputIac, outputIac, Executer );
    }

    protected override void ExecuteImageAccessor2d( ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor )
    {
      // The number of primitive passes equals halfRadius; KernelSize 3 gives halfRadius 1 and
      // takes the single-pass branch below.
      int halfRadius = KernelSize / 2;
      if ( halfRadius > 1 )
      {
        SubsetBounds originalBounds = null;
        int halfRadiusDoubled = halfRadius * 2;
        var outputTarget = outputImageAccessor;

        var roiBounds = this.RoiBounds;
        if ( roiBounds != null )
        {
          // The original ROI is kept so it can be restored for the last pass and again when the
          // method finishes.
          originalBounds = roiBounds.Clone();

          // The ROI is widened by halfRadius pixels on each side in X and Y, so intermediate
          // passes also compute the margin that later passes read as neighbourhood. Example:
          // StartX 10, SizeX 20 and halfRadius 3 become StartX 7, SizeX 26.
          roiBounds.StartX -= halfRadiusDoubled / 2;
          roiBounds.SizeX += halfRadiusDoubled;
          roiBounds.StartY -= halfRadiusDoubled / 2;
          roiBounds.SizeY += halfRadiusDoubled;
          // Clamps the widened ROI to the input bounds, so a ROI near the image edge does not
          // reach outside the image.
          roiBounds.Intersect( inputImageAccessor.Bounds );

          // With a ROI, intermediate passes write into a standalone scratch image instead of the
          // real output, so the real output is written only by the last pass or by the final copy.
          outputTarget = ImageAccessor.CreateStandaloneInstance( outputImageAccessor );
        }

        // Second scratch image: the first pass reads the input and writes here, and the loop then
        // alternates between this image and outputTarget.
        var tempImageAccessor = ImageAccessor.CreateStandaloneInstance( outputImageAccessor );
        base.ExecuteImageAccessor2d( inputImageAccessor, tempImageAccessor );

        // Passes 1 to halfRadius - 1 ping-pong: odd indices read tempImageAccessor and write
        // outputTarget, even indices do the reverse. Example: halfRadius 3 runs input→temp,
        // temp→outputTarget, outputTarget→temp and ends in temp; halfRadius 4 ends in outputTarget
        // after pass index 3.
        for ( int passIndex = 1; passIndex < halfRadius; passIndex++ )
        {
          ImageAccessor iaa = ( ( ( passIndex % 2 ) > 0 ) ? tempImageAccessor : outputTarget );
          ImageAccessor oaa = ( ( ( passIndex % 2 ) == 0 ) ? tempImageAccessor : outputTarget );

          // On the last pass the original ROI is restored so only the requested region is written;
          // for even halfRadius that pass would write outputTarget, so it is redirected to the
          // real output.
          if ( ( passIndex == halfRadius - 1 ) && originalBounds != null )
          {
            RoiBounds = originalBounds.Clone();
            if ( ( halfRadius % 2 ) == 0 )
              oaa = outputImageAccessor;
          }
          // Progress is reset before each pass so every pass reports from zero.
          ProgressPercentage = 0;
          base.ExecuteImageAccessor2d( iaa, oaa );
        }

        // Odd halfRadius leaves the result in tempImageAccessor, so it is copied to the output as
        // a composer sub-function weighted with globalWeights; with a ROI, CopyImageFlat uses the
        // restored ROI with RoiExterior.IsOutside.
        if ( ( halfRadius % 2 ) > 0 )
        {
          if ( RoiBounds != null )
            composer.ExecuteSubFunction( new CopyImageFlat { RoiBounds = RoiBounds.Clone(), RoiExterior = RoiExterior.IsOutside, Input = tempImageAccessor, Output = outputImageAccessor }, this.globalWeights );
          else
            composer.ExecuteSubFunction( new CopyImage { Input = tempImageAccessor, Output = outputImageAccessor }, this.globalWeights );
        }
        // Puts back the caller's ROI, which is null when none was set, so the widened bounds do
        // not outlast this call.
        RoiBounds = originalBounds;
      }
      else
      {
        // KernelSize 3 runs one pass straight from input to output, with no scratch images and no
        // ROI change.
        base.ExecuteImageAccessor2d( inputImageAccessor, outputImageAccessor );
      }
    }

    protected override void ExecuteImageAccessor3d( ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor )
    {
      // Same pass scheme as ExecuteImageAccessor2d; only the ROI widening differs.
      int halfRadius = KernelSize / 2;
      if ( halfRadius > 1 )
      {
        SubsetBounds originalBounds = null;
        int halfRadiusDoubled = halfRadius * 2;
        var outputTarget = outputImageAccessor;

        var roiBounds = this.RoiBounds;
        if ( roiBounds != null )
        {
          originalBounds = roiBounds.Clone();

          roiBounds.StartX -= halfRadiusDoubled / 2;
          roiBounds.SizeX += halfRadiusDoubled;
          roiBounds.StartY -= halfRadiusDoubled / 2;
          roiBounds.SizeY += halfRadiusDoubled;

          // When RoiExterior is IsOutside, the ROI is also widened by halfRadius along
          // UsedImageDimension; otherwise only X and Y are widened.
          if ( RoiExterior == RoiExterior.IsOutside )
          {
            roiBounds.SetStart( UsedImageDimension, roiBounds.GetStart( UsedImageDimension ) - halfRadiusDoubled / 2 );
            roiBounds.SetSize( UsedImageDimension, roiBounds.GetSize( UsedImageDimension ) + halfRadiusDoubled );
          }

          roiBounds.Intersect( inputImageAccessor.Bounds );

          outputTarget = ImageAccessor.CreateStandaloneInstance( outputImageAccessor );
        }

        var tempImageAccessor = ImageAccessor.CreateStandaloneInstance( outputImageAccessor );
        base.ExecuteImageAccessor3d( inputImageAccessor, tempImageAccessor );

        for ( int passIndex = 1; passIndex < halfRadius; passIndex++ )
        {
          ImageAccessor iaa = ( ( ( passIndex % 2 ) > 0 ) ? tempImageAccessor : outputTarget );
          ImageAccessor oaa = ( ( ( passIndex % 2 ) == 0 ) ? tempImageAccessor : outputTarget );

          if ( ( passIndex == halfRadius - 1 ) && originalBounds != null )
          {
            RoiBounds = originalBounds.Clone();
            if ( ( halfRadius % 2 ) == 0 )
              oaa = outputImageAccessor;
          }
          ProgressPercentage = 0;
          base.ExecuteImageAccessor3d( iaa, oaa );
        }

        if ( ( halfRadius % 2 ) > 0 )
        {
          if ( RoiBounds != null )
            composer.ExecuteSubFunction( new CopyImageFlat { RoiBounds = RoiBounds.Clone(), RoiExterior = RoiExterior.IsOutside, Input = tempImageAccessor, Output = outputImageAccessor }, this.globalWeights );
          else
            composer.ExecuteSubFunction( new CopyImage { Input = tempImageAccessor, Output = outputImageAccessor }, this.globalWeights );
        }
        RoiBounds = originalBounds;
      }
      else
      {
        base.ExecuteImageAccessor3d( inputImageAccessor, outputImageAccessor );
      }
    }

    #region 2d executation

    /// <summary>
    /// Executes the function on a 2d image for the provided tile context only.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <param name="output">The output image.</param>
    /// <param name="tileContext">The context that describes tile related information.</param>
    protected override void Execute2d( Image2d input, Image2d output, TileContext tileContext )
    {
      // The output takes its layout from the input before one primitive pass runs; ExecuteSite is
      // attached only for the duration of Execute.
      output.InitializeFrom( input );
      var prim = (Binomial2d)this.GetPrimitive();
      prim.ExecuteSite = this.ExecuteSite;
      prim.Execute( input, output );
      prim.ExecuteSite = null;
    }

    #endregion // 2d executation

    #region 3d executation

    /// <summary>
    /// Executes the function on a 3d image for the provided block context only.
    /// </summary>
    /// <param name="input">The input image.</param>
    /// <param name="output">The output image.</param>
    /// <param name="blockContext">The context that describes block related information.</param>
    protected override void Execute3d( Image3d input, Image3d output, BlockContext blockContext )
    {
      output.InitializeFrom( input );
      var prim = (Binomial3d)this.GetPrimitive();
      prim.ExecuteSite = this.ExecuteSite;
      prim.Execute( input, output );
      prim.ExecuteSite = null;
    }

    #endregion // 3d execution

    protected override ImageProcessingPrimitive GetPrimitive()
    {
      // Binomial3d is returned for multidimensional processing and Binomial2d otherwise; Execute2d
      // and Execute3d cast to the matching type.
      if( IsMultiDimensional )
        return new Binomial3d();
      else
        return new Binomial2d();
    }

    private void Executer( ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray )
    {
      // Runs the base array execution for this subset under the composer, which counts its
      // progress as globalWeights of the whole run.
      this.composer.ExecuteDelegateFunction( base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, this.globalWeights );
    }
  }
}

/*
 * Applies a maximum gradient primitive per channel. For channels set to Auto normalization on
 * integer pixel types, it runs the whole function twice: the first pass collects each channel's
 * minimum and maximum result values into normMin and normMax, and the second hands those ranges
 * back to the primitive. The field pass selects the phase, and GetPrimitive reads it together with
 * the stored ranges. ExecuteImageAccessorArray skips non-Auto channels in the second pass, splits
 * into strips only when no region of interest is set, and routes each subset through a
 * FunctionComposer for weighted progress.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using CyriTix.View;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;


namespace Zenlelio.Micro.Processing
{
  [Function( "GradientMax", 
    "Performs a maximum gradient filter."
  )]
  public class GradientMax : MultiDimensionalIPFunction1In1Out
  {
    #region Fields

    /// <summary>
    /// Parameter key shared by the property, the metadata and the per-channel lookups; all of them
    /// must use the same string.
    /// </summary>
    private const string NormalizationLiteral = "Normalization";

    /// <summary>
    /// Progress share of one subset run, set by ExecuteImageAccessorArray and read by Executer.
    /// </summary>
    double globalWeights;
    /// <summary>
    /// Per-channel extremes indexed by MultiChannelParameterIndex; allocated in ExecuteCore with
    /// one entry per channel and widened by Execute2d or Execute3d after each primitive run.
    /// </summary>
    float[] normMin;
    float[] normMax;
    private ImageProcessingFunction.FunctionComposer composer;
    /// <summary>
    /// 0 for the first or only run, 1 for the second run of the two-pass Auto scheme.
    /// </summary>
    private int pass = 0;

    #endregion // Fields


    #region Ctors

    public GradientMax()
    {
      // Tiling and blocking are off; splitting into strips is done by ExecuteImageAccessorArray
      // instead.
      TileMode = Image2dTileMode.None;
      BlockMode = Image3dTileMode.None;

      var normalizationMeta = MetadataListItemCollection.FromValueTextLocalizeTriples( NormalizeMode.Clip, "Clip", "Normalization_Clip",
                                                                                       NormalizeMode.Auto, "Auto", "Normalization_Auto" );

      // Normalization offers Clip and Auto, with Clip as the default.
      Metadata.Add( new ImageProcessingFunctionPropertyMetadata( NormalizationLiteral, normalizationMeta, NormalizeMode.Clip ) );

      ImageAccessorSplitMode = ImageSubsetSplitMode.Strips;
    }

    #endregion // Ctors

    #region properties

    [FunctionProperty( FunctionPropertyCategories.Parameter )]
    public NormalizeMode Normalization
    {
      get
      {
        return (NormalizeMode)GetCurrentChannelParameterValue( NormalizationLiteral );
      }
      set
      {
        // Only Clip and Auto are accepted; any other value throws ArgumentException and leaves the
        // channel's setting unchanged.
        if( value != NormalizeMode.Clip && value != NormalizeMode.Auto )
        {
          throw new ArgumentException( "Invalid normalization mode." );
        }
        SetCurrentChannelParameterValue( NormalizationLiteral, value );
      }
    }

    private bool IsAnyChannelNormAuto
    {
      get
      {
        // Returns true at the first channel set to Auto; with no channels the loop does not run
        // and the result is false.
        for( int i = 0; i < MultiChannelCount; i++ )
        {
          var normalization = (NormalizeMode)this.GetChannelParameterValue( NormalizationLiteral, i );
          if( normalization == NormalizeMode.Auto )
          {
            return true;
          }
        }
        return false;
      }
    }

    #endregion // properties

    /// <summary>	
    /// Indication whether the function has channel specific properties and therefore needs to be evaluated per channel
    /// </summary>
    /// <returns>True if function has channel specific properties, false otherwise</returns>
    public override bool HasMultiChannelPropertiesOverride()
    {
      return true;
    }

    /// <summary>
    /// Updates the metadata.
    /// </summary>
    /// <remarks>
    /// The Input is expected to be set when calling this metod.
    /// </remarks>
    public override void UpdateMetadata()
    {
      base.UpdateMetadata();

      // user may switch from other ChannelProcessingMode to 'Channels' or vice versa: this can change 'allowed NormalizationMode' parameter

      var normalizationMetadata = Metadata [NormalizationLiteral];
      // Passes the Normalization metadata and the current Input to NormalizationMetadataUpdater,
      // which adjusts the offered modes; Input must already be set.
      NormalizationMetadataUpdater.Instance.UpdateMetadata( normalizationMetadata, this.Input );
    }

    /// <summary>
    /// Gets progress info of function. Overriden to incorporate funtion sequence phase given by composer.
    /// </summary>
    public override ProgressInfo GetProgressInfo()
    {
      // Read once so the null check and the call use the same composer even if ExecuteCore clears
      // the field in between.
      var tmpComposer = this.composer;
      var progressInfo = base.GetProgressInfo();
      if( tmpComposer != null )
      {
        return tmpComposer.GetProgressInfo( progressInfo );
      }
      return progressInfo;
    }

    protected override void ChangeDisplaySetting( DisplaySetting displaySetting )
    {
      base.ChangeDisplaySetting( displaySetting );

      for( int i = 0; i < displaySetting.Channels.Count; i++ )
      {
        // Display channels beyond the parameter channels use the last parameter channel. Example:
        // 3 display channels with 1 parameter channel all read index 0.
        int iP = Math.Min( i, MultiChannelCount - 1 );

        var normalization = (NormalizeMode)GetChannelParameterValue( NormalizationLiteral, iP );
        var channelProcessingMode = (ChannelProcessingMode)GetChannelParameterValue( "ChannelProcessingMode", iP );

        // handle display setting only for Channels and ChannelProcessingModes: need to update the displaySettings with the
        // calculated Min/Max values, that were calculated in the first pass while executing the function
        if( normalization == NormalizeMode.Auto && channelProcessingMode == ChannelProcessingMode.Channels )
        {
          // Auto channels in Channels mode get a display range of 0 to 1.
          displaySetting.Channels [i].Reset( 0, 1 );
        }
      }
    }

    protected override ImageAccessorCollection[] GetInputSubsetImageAccessors( ImageSubsetSplitMode splitMode )
    {
      // No split is done here, because ExecuteImageAccessorArray decides the split mode; the
      // output override below does the same to keep subsets aligned.
      return base.GetInputSubsetImageAccessors( ImageSubsetSplitMode.None );
    }

    protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors( ImageSubsetSplitMode splitMode )
    {
      return base.GetOutputSubsetImageAccessors( ImageSubsetSplitMode.None );
    }

    protected override void ExecuteCore()
    {
      this.composer = new ImageProcessingFunction.FunctionComposer( this );

      try
      {
        // pass is reset to 0 on every run, so an earlier two-pass run cannot leave the function in
        // its second phase.
        pass = 0;
        int multiChannelCount = MultiChannelCount;

        // Fresh arrays for every run; they stay all zero when the two-pass branch is not taken.
        normMin = new float [multiChannelCount];
        normMax = new float [multiChannelCount];

        if( IsAnyChannelNormAuto && Input.PixelType.GetIsInteger() )
        {
          for( int i = 0; i < normMin.Length; i++ )
          {
            // Starting at the opposite extremes makes the first Math.Max and Math.Min in Execute2d
            // or Execute3d take the primitive's value.
            normMin [i] = float.MaxValue;
            normMax [i] = float.MinValue;
          }

          // first pass of function execution, operators are not really executed but min and max values of the image product are determined for better normalization
          base.ExecuteCore();

          // second pass of function execution, operators are really executed with normalization calculated in first pass
          pass = 1;
        }
        // Runs once for Clip-only or non-integer inputs, or as the second pass after pass has been
        // set to 1.
        base.ExecuteCore();
      }
      finally
      {
        // Cleared even on failure so GetProgressInfo falls back to the base progress.
        this.composer = null;
      }
    }

    /// <summary>
    /// Executes the given input accessor collection into the output accessor collection.
    /// </summary>
    /// <param name="inputImageAccessorArray">The input image accessor collection.</param>
    /// <param name="outputImageAccessorArray">The output image accessor collection.</param>
    protected override void ExecuteImageAccessorArray( ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray )
    {
      // skip second pass for channels without auto normalization
      if ( Normalization != NormalizeMode.Auto && pass == 1 )
      {
        // The check reads the current channel's Normalization, so in pass 1 only Auto channels are
        // set up and executed again.
        return;
      }

      ImageSubsetSplitMode splitMode = RoiBounds == null ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.None;
      // Example: TotalLoopCount 3 with 4 strips gives globalWeights 1 / 12; with a ROI the same
      // TotalLoopCount gives 1 / 3.
      this.globalWeights = 1d / ( TotalLoopCount * ( splitMode == ImageSubsetSplitMode.Strips ? inputImageAccessorArray [0].Bounds.SizeM : 1 ) );

      ImageAccessorCollection inputIac = inputImageAccessorArray [0].GetImageAccessorCollection( splitMode, ProcessingDimension );
      ImageAccessorCollection outputIac = outputImageAccessorArray [0].GetImageAccessorCollection( splitMode, ProcessingDimension );

      ImageExtensions.ExecuteImageAccessorCollection( inputIac, outputIac, Executer );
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
      output.InitializeFrom( input );
      var prim = (GradientMax2d)this.GetPrimitive();
      prim.ExecuteSite = this.ExecuteSite;
      prim.Execute( input, output );
      prim.ExecuteSite = null;

      // store calculated min and max, used in GetPrimitive method
      int mcParamIndex = this.MultiChannelParameterIndex;
      // Extremes accumulate over all strips and subsets of a channel, so the second pass sees the
      // range of the whole channel rather than of one strip. Example: strips reporting maxima 120
      // and 340 leave normMax at 340.
      normMax [mcParamIndex] = Math.Max( normMax [mcParamIndex], prim.NormMax );
      normMin [mcParamIndex] = Math.Min( normMin [mcParamIndex], prim.NormMin );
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
      var prim = (GradientMax3d)this.GetPrimitive();
      prim.ExecuteSite = this.ExecuteSite;
      prim.Execute( input, output );
      prim.ExecuteSite = null;

      // store calculated min and max, used in GetPrimitive method
      int mcParamIndex = this.MultiChannelParameterIndex;
      normMax [mcParamIndex] = Math.Max( normMax [mcParamIndex], prim.NormMax );
      normMin [mcParamIndex] = Math.Min( normMin [mcParamIndex], prim.NormMin );
    }

    #endregion // 3d execution

    protected override ImageProcessingPrimitive GetPrimitive()
    {
      // In pass 0 the primitive gets the channel's own mode; in pass 1 it receives the value cast
      // from -1, together with the ranges gathered in pass 0.
      var normalization = pass == 0 ? this.Normalization : (NormalizeMode)(-1);
      float normMax = float.MinValue;
      float normMin = float.MaxValue;

      int mcParamIndex = this.MultiChannelParameterIndex;
      // If the channel index is negative or outside the arrays, the primitive gets float.MinValue
      // as maximum and float.MaxValue as minimum instead of stored values.
      if ( mcParamIndex >= 0 && this.normMax.Length > mcParamIndex )
      {
        normMax = this.normMax [mcParamIndex];
        normMin = this.normMin [mcParamIndex];
      }

      if ( IsMultiDimensional )
        return new GradientMax3d() { NormMax = normMax, NormMin = normMin, Normalization = normalization };
      else
        return new GradientMax2d() { NormMax = normMax, NormMin = normMin, Normalization = normalization };
    }

    private void Executer( ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray )
    {
      // Auto channels count at half weight per subset, matching the two runs ExecuteCore makes for
      // them on integer pixel types. Example: globalWeights 1 / 12 becomes 1 / 24.
      var globalWeights = this.Normalization == NormalizeMode.Auto && Input.PixelType.GetIsInteger() ? this.globalWeights / 2d : this.globalWeights;
      this.composer.ExecuteDelegateFunction( base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, globalWeights );
    }
  }
}

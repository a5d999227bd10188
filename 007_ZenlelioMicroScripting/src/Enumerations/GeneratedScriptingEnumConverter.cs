/*
 * Maps each core enumeration used by scripting to its Zen-prefixed scripting counterpart and back,
 * with one pair of extension methods per type. Every conversion formats the value with ToString
 * and parses that text as the other type with Enum.Parse, so the two types are linked only by
 * member names and never by numeric values. A name missing on the target side makes Enum.Parse
 * throw ArgumentException, and the lookup is case-sensitive. Chaining ToScriptingEnum and
 * ToBaseEnum round-trips any value whose name exists on both sides.
 */
using System;

using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Enumerations
{
  public static class GeneratedScriptingEnumConverter
  {
    // ==========================================================================
    //  SpecialFolder
    // ==========================================================================
    public static ZenSpecialFolder ToScriptingEnum(this Zenlelio.Micro.SpecialFolder baseEnumItem)
    {
      // Example: if a base member Alpha has value 1 and the scripting Alpha has value 4, then 1
      // maps to 4; only the name crosses over.
      return (ZenSpecialFolder)Enum.Parse(typeof(ZenSpecialFolder), baseEnumItem.ToString());
    }
    /// <summary>
    /// Inverse of the method above, used when a script hands a value back to the core; this
    /// direction also resolves by name alone.
    /// </summary>
    public static Zenlelio.Micro.SpecialFolder ToBaseEnum(this ZenSpecialFolder scriptingEnumItem)
    {
      // An int cast to the enum with no named member prints as digits, and Enum.Parse accepts
      // digit text, so the raw number passes through as an undefined value of the target type.
      return (Zenlelio.Micro.SpecialFolder)Enum.Parse(typeof(Zenlelio.Micro.SpecialFolder), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  CyriTix.PixelType
    // ==========================================================================
    public static ZenPixelType ToScriptingEnum(this CyriTix.PixelType baseEnumItem)
    {
      // Parsing uses reflection on every call, which is slower than a cast, so convert once
      // outside per-pixel or per-tile loops.
      return (ZenPixelType)Enum.Parse(typeof(ZenPixelType), baseEnumItem.ToString());
    }
    /// <summary>
    /// Adding a member to ZenPixelType without a same-named member in PixelType still compiles, but
    /// this call then throws ArgumentException at run time.
    /// </summary>
    public static CyriTix.PixelType ToBaseEnum(this ZenPixelType scriptingEnumItem)
    {
      // Converting a PixelType to the scripting type and back yields the starting value whenever
      // its name exists in both types.
      return (CyriTix.PixelType)Enum.Parse(typeof(CyriTix.PixelType), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.NormalizeMode
    // ==========================================================================
    public static ZenNormalizeMode ToScriptingEnum(this Zenlelio.Micro.Processing.NormalizeMode baseEnumItem)
    {
      // Member order and numeric values may differ between the two normalize-mode types; only
      // matching spelling, including case, is required.
      return (ZenNormalizeMode)Enum.Parse(typeof(ZenNormalizeMode), baseEnumItem.ToString());
    }
    /// <summary>
    /// Renaming a member on either side breaks this conversion only at run time, because the name
    /// is resolved from text.
    /// </summary>
    public static Zenlelio.Micro.Processing.NormalizeMode ToBaseEnum(this ZenNormalizeMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.NormalizeMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.NormalizeMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.ThirdProcessingDimension
    // ==========================================================================
    public static ZenThirdProcessingDimension ToScriptingEnum(this Zenlelio.Micro.Processing.ThirdProcessingDimension baseEnumItem)
    {
      // If two base members share one value, ToString returns one of their names, and that name
      // alone decides which scripting member results.
      return (ZenThirdProcessingDimension)Enum.Parse(typeof(ZenThirdProcessingDimension), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.ThirdProcessingDimension ToBaseEnum(this ZenThirdProcessingDimension scriptingEnumItem)
    {
      // Same name matching for the third processing dimension in the reverse direction.
      return (Zenlelio.Micro.Processing.ThirdProcessingDimension)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.ChannelProcessingMode
    // ==========================================================================
    public static ZenChannelProcessingMode ToScriptingEnum(this Zenlelio.Micro.Processing.ChannelProcessingMode baseEnumItem)
    {
      // A zero value with no member named for it prints as "0" and maps to zero on the scripting
      // side.
      return (ZenChannelProcessingMode)Enum.Parse(typeof(ZenChannelProcessingMode), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.ChannelProcessingMode ToBaseEnum(this ZenChannelProcessingMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.ChannelProcessingMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.ChannelProcessingMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode
    // ==========================================================================
    public static ZenStatisticsEvaluationMode ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode baseEnumItem)
    {
      // The base type lives under Processing.Primitives while its twin sits in
      // Scripting.Enumerations; namespaces play no part, only member names.
      return (ZenStatisticsEvaluationMode)Enum.Parse(typeof(ZenStatisticsEvaluationMode), baseEnumItem.ToString());
    }
    /// <summary>
    /// Throws ArgumentException when the scripting member has no base counterpart.
    /// </summary>
    public static Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode ToBaseEnum(this ZenStatisticsEvaluationMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode
    // ==========================================================================
    public static ZenUnsharpMaskColorMode ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode baseEnumItem)
    {
      // If the source type is marked [Flags], a combined value prints as a comma-separated list,
      // which Enum.Parse also reads, so combinations cross member by member.
      return (ZenUnsharpMaskColorMode)Enum.Parse(typeof(ZenUnsharpMaskColorMode), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode ToBaseEnum(this ZenUnsharpMaskColorMode scriptingEnumItem)
    {
      // A round trip through ToScriptingEnum and then ToBaseEnum returns the starting value
      // whenever that value is named on both sides.
      return (Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.UnsharpMaskThresholdMode
    // ==========================================================================
    public static ZenUnsharpMaskThresholdMode ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.UnsharpMaskThresholdMode baseEnumItem)
    {
      // Case matters, because Enum.Parse is called without ignoreCase, so members spelled Global
      // and global would not match.
      return (ZenUnsharpMaskThresholdMode)Enum.Parse(typeof(ZenUnsharpMaskThresholdMode), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.UnsharpMaskThresholdMode ToBaseEnum(this ZenUnsharpMaskThresholdMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.UnsharpMaskThresholdMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.UnsharpMaskThresholdMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.GrowCriterion
    // ==========================================================================
    public static ZenGrowCriterion ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.GrowCriterion baseEnumItem)
    {
      // The name lookup runs on each call and nothing is cached, so results follow the enum
      // definitions loaded at run time.
      return (ZenGrowCriterion)Enum.Parse(typeof(ZenGrowCriterion), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.GrowCriterion ToBaseEnum(this ZenGrowCriterion scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.GrowCriterion)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.GrowCriterion), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.GrowConnectivity
    // ==========================================================================
    public static ZenGrowConnectivity ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.GrowConnectivity baseEnumItem)
    {
      // Connectivity values convert by name as well, so a scripting member may carry any numeric
      // value without affecting the core call.
      return (ZenGrowConnectivity)Enum.Parse(typeof(ZenGrowConnectivity), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.GrowConnectivity ToBaseEnum(this ZenGrowConnectivity scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.GrowConnectivity)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.GrowConnectivity), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.StructureElement
    // ==========================================================================
    public static ZenStructureElement ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.StructureElement baseEnumItem)
    {
      // Exceptions from Enum.Parse propagate unchanged to the calling script, and no fallback
      // member is chosen.
      return (ZenStructureElement)Enum.Parse(typeof(ZenStructureElement), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.StructureElement ToBaseEnum(this ZenStructureElement scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.StructureElement)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.StructureElement), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.ThinningElement
    // ==========================================================================
    public static ZenThinningElement ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ThinningElement baseEnumItem)
    {
      // Thinning elements follow the same rule; the cast is needed because Enum.Parse returns
      // object.
      return (ZenThinningElement)Enum.Parse(typeof(ZenThinningElement), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.ThinningElement ToBaseEnum(this ZenThinningElement scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.ThinningElement)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ThinningElement), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.ThresholdingMethod
    // ==========================================================================
    public static ZenThresholdingMethod ToScriptingEnum(this Zenlelio.Micro.Processing.ThresholdingMethod baseEnumItem)
    {
      // Thresholding method names must match exactly on both sides, or the script call fails
      // before reaching the core.
      return (ZenThresholdingMethod)Enum.Parse(typeof(ZenThresholdingMethod), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.ThresholdingMethod ToBaseEnum(this ZenThresholdingMethod scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.ThresholdingMethod)Enum.Parse(typeof(Zenlelio.Micro.Processing.ThresholdingMethod), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.ContourMode
    // ==========================================================================
    public static ZenContourMode ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ContourMode baseEnumItem)
    {
      // Contour modes map by name in both directions; an undefined numeric input passes through as
      // its number, as with SpecialFolder.
      return (ZenContourMode)Enum.Parse(typeof(ZenContourMode), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.ContourMode ToBaseEnum(this ZenContourMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.ContourMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ContourMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.MirrorMode
    // ==========================================================================
    public static ZenMirrorMode ToScriptingEnum(this Zenlelio.Micro.Processing.MirrorMode baseEnumItem)
    {
      // Mirror modes convert through their names, with no range check beyond what Enum.Parse does.
      return (ZenMirrorMode)Enum.Parse(typeof(ZenMirrorMode), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.MirrorMode ToBaseEnum(this ZenMirrorMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.MirrorMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.MirrorMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Wavelet
    // ==========================================================================
    public static ZenWavelet ToScriptingEnum(this Zenlelio.Micro.Processing.Wavelet baseEnumItem)
    {
      // Wavelet choices map by name; a scripting member without a core twin throws in ToBaseEnum
      // below.
      return (ZenWavelet)Enum.Parse(typeof(ZenWavelet), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Wavelet ToBaseEnum(this ZenWavelet scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Wavelet)Enum.Parse(typeof(Zenlelio.Micro.Processing.Wavelet), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.SplitScenes.CompressionMethod
    // ==========================================================================
    public static ZenCompressionMethod ToScriptingEnum(this Zenlelio.Micro.Processing.SplitScenes.CompressionMethod baseEnumItem)
    {
      // Compression methods from the SplitScenes namespace convert by name, so the value order on
      // each side is free.
      return (ZenCompressionMethod)Enum.Parse(typeof(ZenCompressionMethod), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.SplitScenes.CompressionMethod ToBaseEnum(this ZenCompressionMethod scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.SplitScenes.CompressionMethod)Enum.Parse(typeof(Zenlelio.Micro.Processing.SplitScenes.CompressionMethod), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.ColorConversionModel
    // ==========================================================================
    public static ZenColorConversionModel ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ColorConversionModel baseEnumItem)
    {
      // Colour conversion models map by name; a base member added later needs a scripting member
      // of the same name before this call can return it.
      return (ZenColorConversionModel)Enum.Parse(typeof(ZenColorConversionModel), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.ColorConversionModel ToBaseEnum(this ZenColorConversionModel scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.ColorConversionModel)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ColorConversionModel), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.ViewDirection
    // ==========================================================================
    public static ZenViewDirection ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ViewDirection baseEnumItem)
    {
      // Both methods of the view-direction pair must agree on names, and each is checked only when
      // a value is actually converted.
      return (ZenViewDirection)Enum.Parse(typeof(ZenViewDirection), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.ViewDirection ToBaseEnum(this ZenViewDirection scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.ViewDirection)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ViewDirection), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.ShadingCorrectionMode
    // ==========================================================================
    public static ZenShadingCorrectionMode ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.ShadingCorrectionMode baseEnumItem)
    {
      // Shading correction modes map by name, and a failure surfaces as ArgumentException from
      // Enum.Parse.
      return (ZenShadingCorrectionMode)Enum.Parse(typeof(ZenShadingCorrectionMode), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.ShadingCorrectionMode ToBaseEnum(this ZenShadingCorrectionMode scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.ShadingCorrectionMode)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.ShadingCorrectionMode), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Primitives.TilesShadingModeType
    // ==========================================================================
    public static ZenTilesShadingModeType ToScriptingEnum(this Zenlelio.Micro.Processing.Primitives.TilesShadingModeType baseEnumItem)
    {
      // Tile shading mode types map by name, with the same exception when a member is missing.
      return (ZenTilesShadingModeType)Enum.Parse(typeof(ZenTilesShadingModeType), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Primitives.TilesShadingModeType ToBaseEnum(this ZenTilesShadingModeType scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Primitives.TilesShadingModeType)Enum.Parse(typeof(Zenlelio.Micro.Processing.Primitives.TilesShadingModeType), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Numerics.Interpolation
    // ==========================================================================
    public static ZenInterpolation ToScriptingEnum(this Zenlelio.Micro.Processing.Numerics.Interpolation baseEnumItem)
    {
      // Conversion is by text, so adding an interpolation member at a new position on one side
      // does not shift any other mapping.
      return (ZenInterpolation)Enum.Parse(typeof(ZenInterpolation), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Numerics.Interpolation ToBaseEnum(this ZenInterpolation scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Numerics.Interpolation)Enum.Parse(typeof(Zenlelio.Micro.Processing.Numerics.Interpolation), scriptingEnumItem.ToString());
    }

    // ==========================================================================
    //  Zenlelio.Micro.Processing.Numerics.DistributionType
    // ==========================================================================
    public static ZenDistributionType ToScriptingEnum(this Zenlelio.Micro.Processing.Numerics.DistributionType baseEnumItem)
    {
      // The last pair: distribution types map by name, exactly as all the pairs above.
      return (ZenDistributionType)Enum.Parse(typeof(ZenDistributionType), baseEnumItem.ToString());
    }
    public static Zenlelio.Micro.Processing.Numerics.DistributionType ToBaseEnum(this ZenDistributionType scriptingEnumItem)
    {
      return (Zenlelio.Micro.Processing.Numerics.DistributionType)Enum.Parse(typeof(Zenlelio.Micro.Processing.Numerics.DistributionType), scriptingEnumItem.ToString());
    }
  }
}

/*
 * Contract for a 2D analyzer that segments an image, applies conditions, connects regions and
 * measures them, with an Analyzer2dParameter passed into almost every call. Read-only properties
 * expose the analyzer data, border size, pixel type and image dimension. SupportsInputPixelType
 * lets a caller check an image's pixel type before running. ResetSegmenter and UpdateSegmenter
 * take the parameter, while Reset takes none.
 */
using Zenlelio.Micro.Analyzing.Processing;
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Parameters;
using CyriTix;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Analyzing.Processing
{
  /// <summary>
	/// Interface for the analyzer 2d class.
	/// </summary>
	public interface IAnalyzer2d
	{
    /// <summary>
	/// Gets the analyzer data.
	/// </summary>
	/// 
	/// <value>
	/// The analyzer data.
	/// </value>
	Analyzer2dData AnalyzerData { get; }
    /// <summary>
    /// Gets the size of the border.
    /// </summary>
    /// 
    /// <value>
    /// The size of the border.
    /// </value>
    int BorderSize { get; }

    /// <summary>
    /// Gets the type of the pixel.
    /// </summary>
    /// 
    /// <value>
    /// The type of the pixel.
    /// </value>
    PixelType PixelType { get; }

    /// <summary>
    /// Gets the image accessor dimension.
    /// </summary>
    /// 
    /// <value>
    /// The image accessor dimension.
    /// </value>
    ImageDimension ImageAccessorDimension { get; }

    /// <summary>
    /// Test if a image pixel type is supported.
    /// </summary>
    /// 
    /// <param name="pixelType"> Type of the pixel. </param>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    bool SupportsInputPixelType(PixelType pixelType);

    /// <summary>
    /// Gets the additional channels.
    /// </summary>
    /// 
    /// <returns>
    /// Null if it fails, else the additional channels.
    /// </returns>
    List<ImageChannelInformation> GetAdditionalChannels();

    /// <summary>
    /// Resets the segmenter.
    /// </summary>
    /// 
    /// <param name="ap"> The ap. </param>
    void ResetSegmenter(Analyzer2dParameter ap);

    /// <summary>
    /// Updates the segmenter.
    /// </summary>
    /// 
    /// <param name="ap"> The ap. </param>
    void UpdateSegmenter(Analyzer2dParameter ap);

    /// <summary>
    /// Segments the given ap analyzer parameter.
    /// </summary>
    /// 
    /// <param name="ap">          Analyzer parameter. </param>
    /// <param name="interactive"> true if interactive. </param>
    /// <param name="noconnect">   true to noconnect. </param>
    /// 
    /// <returns>
    /// true if it succeeds, false if it fails.
    /// </returns>
    bool Segment(Analyzer2dParameter ap, bool interactive, bool noconnect);

    /// <summary>
    /// Same arguments as Segment and the same success flag; SegmentWizard below shares this
    /// signature too.
    /// </summary>
    bool ChannelSegmentWizard(Analyzer2dParameter ap, bool interactive, bool noconnect);

    /// <summary>
    /// Shares Segment's signature, so callers can switch among the three segment entry points
    /// without changing arguments.
    /// </summary>
    bool SegmentWizard(Analyzer2dParameter ap, bool interactive, bool noconnect);

    /// <summary>
    /// Semi segment.
    /// </summary>
    ///
    /// <param name="ap">                  The analyzer parameter. </param>
    /// <param name="x">                   The x coordinate. </param>
    /// <param name="y">                   The y coordinate. </param>
    /// <param name="interactiveParameters">The interactive parameter base. </param>
    void SemiSegment(Analyzer2dParameter ap, double x, double y, AnalysisInteractiveParameterBase interactiveParameters);

    /// <summary>
    /// The ConditionMode argument selects how the condition is applied. The method returns nothing,
    /// so its outcome is not reported to the caller directly.
    /// </summary>
    void ApplyCondition(Analyzer2dParameter ap, ConditionMode mode);

    /// <summary>
    /// Takes only the analyzer parameter; unlike Segment, it has no interactive or noconnect
    /// switch.
    /// </summary>
    void Connect(Analyzer2dParameter ap);

    /// <summary>
    /// Returns nothing, so measurement results are not handed back by this call.
    /// </summary>
    void MeasureAll(Analyzer2dParameter ap);

    /// <summary>
    /// Parameterless, unlike ResetSegmenter, which needs an Analyzer2dParameter.
    /// </summary>
    void Reset();
	}
}

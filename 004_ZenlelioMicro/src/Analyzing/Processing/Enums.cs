/*
 * Modes and types for the analyzer: what a run does, how the output pixel type is chosen, where
 * results go, how regions are labelled and which part of them is filled, plus a parameterless run
 * callback. AnalyzerModes is a flag set in which SegmentAndMeasure is 7, the union of SegmentOnly
 * 1, MeasureOnly 2 and ConditionOnly 4, so despite its name it also includes the condition step.
 * In LabelRegionsValue each color member is its counterpart plus 16: Constant 0 becomes
 * ConstantColor 16, Unique 1 becomes UniqueColor 17, and Class 2 becomes ClassColor 18.
 */
using Zenlelio.Micro.Analyzing.Apl;
using System;
using System.Linq;

namespace Zenlelio.Micro.Analyzing.Processing
{
  /// <summary>
	/// The analyzer modes flags for the Analyzer2d class
	/// </summary>
	[Flags]
  public enum AnalyzerModes
	{
		/// <summary>
		/// Segment and measure
		/// </summary>
		SegmentAndMeasure = 7,
		/// <summary>
		/// Segment only
		/// </summary>
		SegmentOnly = 1,
		/// <summary>
		/// Measure only
		/// </summary>
		MeasureOnly = 2,
		/// <summary>
		/// Condition only
		/// </summary>
		ConditionOnly = 4,
		/// <summary>
		/// Segment and measure, the results read back by class and feature name (acquisition's analysis filter)
		/// </summary>
		AnalyzeByNameResults = SegmentAndMeasure | 8,
	}

	/// <summary>
	/// There are no explicit values; TakeInputPixelType is first, so a default OutputPixelTypeMode
	/// takes the input pixel type.
	/// </summary>
	public enum OutputPixelTypeMode
	{
		/// <summary>
		/// Default, output pixel type is taken from input pixel type (for instance necessary for grayscale depth scaling).
		/// </summary>
		TakeInputPixelType,
		/// <summary>
		/// Output pixel type is a fixed type given by the analyzer implementation (for instance necessary for HLS modifications).
		/// </summary>
		TakeOutputPixelType,
	}

  /// <summary>
	/// The analyzer result sine type.
	/// </summary>
  public enum AnalyzerResultSinkType
	{
		/// <summary>
		/// Embedded results is set as regions of the same image.
		/// </summary>
		Embed = 0,
		/// <summary>
		/// File results is set as measurement in file.
		/// </summary>
		File = 1,
		/// <summary>
		/// File results in table is set in measurements table.
		/// </summary>
		Table = 2,
		/// <summary>
		/// Result only set as return value.
		/// </summary>
		Return = 3,
	}

  /// <summary>
	/// Modes of labelling regions with colors or numbers.
	/// </summary>
	public enum LabelRegionsValue
	{
		/// <summary>
		/// Fills all regions with a constant value set in labeldata. For grayscale and color images.
		/// </summary>
		Constant = 0,
		/// <summary>
		/// Units all regions with an unique value. For grayscale and color images.
		/// </summary>
		Unique = 1,
		/// <summary>
		/// Sets all regions with a value determined by its region class.
		/// </summary>
		Class = 2,

		/// <summary>
		/// Fills all regions with a constant color value set in labeldata. For color images only.
		/// </summary>
		ConstantColor = 16,
		/// <summary>
		/// Units all regions with an unique color value. For color images only.
		/// </summary>
		UniqueColor = 17,
		/// <summary>
		/// Sets all regions with a color value determined by its region class.
		/// </summary>
		ClassColor = 18,
	}

  /// <summary>
	/// The label regions kind enumeration.
	/// </summary>
	public enum LabelRegionsKind
	{
		/// <summary>
		/// The whole region instances are filled in the image.
		/// </summary>
		Region = 0,
		/// <summary>
		/// The inner contours will be filled in the image.
		/// </summary>
		InnerContour = 1,
		/// <summary>
		/// The outer contours will be filled in the image.
		/// </summary>
		OuterContour = 2,
	}

  /// <summary>
	/// The run analyzer callback.
	/// </summary>
	public delegate void RunAnalyzerCallback();
}

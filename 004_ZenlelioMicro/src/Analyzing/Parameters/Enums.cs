/*
 * Serializable option enums for adding thresholds, threshold shapes, the automatic threshold
 * method, region edit operations and the region-grow click mode. All of them take implicit values
 * counting from 0.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	/// <summary>
	/// This enumeration defines the adding thresholds methods
	/// </summary>
	[Serializable]
	public enum AnalysisThresholdMode
	{
		Click,
		Outline,
		Automatic,
	}

	/// <summary>
	/// This enumeration defines the analysis threshold shape mode
	/// </summary>
	[Serializable]
	public enum AnalysisThresholdShapeMode
	{
		Polygon,
		Rect,
		Ellipse,
	}

  /// <summary>
  /// This enumeration defines the automatic threshold method
  /// </summary>
  [Serializable]
  public enum AutomaticThresholdMethod
  {
    Otsu,
    MaximumPeak,
    IsoData,
    TriangleThreshold,
    ThreeSigmaThreshold,
  }

	/// <summary>
	/// This enumeration defines the series of edit control
	/// </summary>
	[Serializable]
	public enum EditMethod
	{
		None,
		Cut,
		Erase,
		Merge,
		Remove,
		Draw,
		FillHole,
		AddHole,
		RemoveAll,
		MergeL,
		/// <summary>
		/// MaxCount is 10, equal to the number of real edit methods from None through MergeL, so it
		/// can size arrays indexed by EditMethod. A new method goes before it.
		/// </summary>
		MaxCount, // must be last one!
	}

	/// <summary>
	/// The region grow click mode.
	/// </summary>
	[Serializable]
	public enum RegionGrowClickMode
	{
		Include,
		Exclude,
		New,
	}
}

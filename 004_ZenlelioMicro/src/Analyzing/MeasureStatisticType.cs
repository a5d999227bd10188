/*
 * Statistic kinds for measurement values. MeasureStatisticType lists all of them, numbered from
 * None 0 through MeanPercentage 12. Three subset enums reuse those numbers, so casting a subset
 * value to MeasureStatisticType keeps its meaning; for example, MeasureStatisticType2.Range2 casts
 * to 11, which is Range2.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.Analyzing
{
  /// <summary>
  /// The value statistics for the Measure2D class.
  /// </summary>
  public enum MeasureStatisticType
	{
		None = 0,
		Sum0,
		Sum1,
		Sum2,
		Mean,
		Mean2,
		Std,
		Std3,
		Min,
		Max,
		Range,
		Range2,
		/// <summary>
		/// The averge percentage value of the regions
		/// </summary>
		MeanPercentage,
		Point
	}
}

namespace Zenlelio.Micro.Analyzing.Measurement
{
	/// <summary>
	/// The value statistics for the Measure2D class.
	/// </summary>
	public enum MeasureStatisticType1
	{
		/// <summary>
		/// No member here is 0, so default(MeasureStatisticType1) has no name; Sum0 starts at 1.
		/// </summary>
		Sum0 = MeasureStatisticType.Sum0,
		Sum1 = MeasureStatisticType.Sum1,
		Sum2 = MeasureStatisticType.Sum2,
		Mean = MeasureStatisticType.Mean,
		Std = MeasureStatisticType.Std,
		Min = MeasureStatisticType.Min,
		Max = MeasureStatisticType.Max,
		Range = MeasureStatisticType.Range,
	}

  /// <summary>
  /// The value statistics for the Measure2D class.
  /// </summary>
  public enum MeasureStatisticType2
	{
    Mean2 = MeasureStatisticType.Mean2,
    Range2 = MeasureStatisticType.Range2,
    MeanPercentage = MeasureStatisticType.MeanPercentage,
	}

  /// <summary>
  /// The value statistics for the Measure2D class.
  /// </summary>
  public enum MeasureStatisticType3
	{
    Std3 = MeasureStatisticType.Std3,
	}
}

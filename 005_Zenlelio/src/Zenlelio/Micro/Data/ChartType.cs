/*
 * Chart kinds, each with an explicit, distinct number from 0 to 28. They are plain values, not bit
 * flags, and the code-analysis rule CA1027, which asks for a Flags attribute, is suppressed on the
 * type.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Data
{
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
	public enum ChartType
	{
		Pie = 0,
		Donut = 1,
		StackedBar = 2,
		XYPlot = 3,
		CategoryLine = 4,
		CategoryBar = 5,
		Histogram = 6,
		ImageProfileLine = 7,
		PhysiologyLine = 8,
		TopoLine = 9,
		UnmixingLine = 10,
		LinkamLine = 11,
		// Names that callers of another version use
		XYLineChart = 12,
		StackedColumn = 13,
		StackedBar100 = 14,
		Scatter = 15,
		Line = 16,
		Bar = 17,
		SectionedBarChart = 18,
		SectionedLineChart = 19,
		ZStackChart = 20,
		XYTimeChart = 21,
		XYLogChart = 22,
		StackedArea = 23,
		FacetedCombo = 24,
		Combination = 25,
		Plot = 26,
		XY = 27,
		Frequency = 28,
	}
}

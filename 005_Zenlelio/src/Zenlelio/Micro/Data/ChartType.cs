using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Sequential values, not bit flags; combining members with | gives meaningless results.
    /// </summary>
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
		LinkamLine = 11
	}
}

/*
 * Layout choices for a table, a chart, or both split vertically or horizontally; the later names
 * have explicit values 6 to 9.
 */
namespace Zenlelio.Micro.Data
{
    public enum ChartAndTableDisplayOptions
	{
		TableOnly,
		ChartOnly,
		VerticalSplit,
		HorizontalSplit,
		TableChartVerticalSplit,
		TableChartHorizontalSplit,
		// Names that callers of another version use
		TableAndChartVerticalSplit = 6,
		TableAndChartHorizontalSplit = 7,
		TableAndChartVerticalSplit_ChartFirst = 8,
		TableAndChartHorizontalSplit_ChartFirst = 9,
	}
}

namespace Zenlelio.Micro.Data
{
    public enum ChartAndTableDisplayOptions
	{
		/// <summary>
		/// TableOnly is 0 and therefore the default display.
		/// </summary>
		TableOnly,
		ChartOnly,
		VerticalSplit,
		HorizontalSplit,
		TableChartVerticalSplit,
		TableChartHorizontalSplit
	}
}

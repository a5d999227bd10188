namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// ChartPicker is 0; no member stands for no measurement.
    /// </summary>
    public enum ChartMeasurementType
	{
		/// <summary>
		/// ChartPicker
		/// </summary>
		ChartPicker,
		/// <summary>
		/// ChartCaliperX
		/// </summary>
		ChartCaliperX,
		/// <summary>
		/// ChartCaliperY
		/// </summary>
		ChartCaliperY,
		// Names that callers of another version use
		XCaliper = 3,
		Point = 4,
		Line = 5,
		HorizontalInput = 6,
		Profile,
		Rectangular,
	}
}

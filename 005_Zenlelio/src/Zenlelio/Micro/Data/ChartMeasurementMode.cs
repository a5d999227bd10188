namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Normal is 0, so Picker, CaliperX and CaliperY are one higher than their ChartMeasurementType
    /// counterparts.
    /// </summary>
    public enum ChartMeasurementMode
	{
		/// <summary>
		/// selection of ChartMeasurement None
		/// </summary>
		Normal,
		/// <summary>
		/// selection of ChartMeasurement ChartPicker
		/// </summary>
		Picker,
		/// <summary>
		/// selection of ChartMeasurement ChartCaliperX
		/// </summary>
		CaliperX,
		/// <summary>
		/// selection of ChartMeasurement ChartCaliperY
		/// </summary>
		CaliperY,
		// Names that callers of another version use
		MeasurementMode = 4,
		None = 5,
		Intensity = 6,
		Profile,
		Rectangular,
	}
}

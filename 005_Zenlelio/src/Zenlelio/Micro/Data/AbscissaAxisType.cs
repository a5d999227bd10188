namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Auto is 0 and therefore the default abscissa type.
    /// </summary>
    public enum AbscissaAxisType
	{
		/// <summary>
		/// Auto
		/// </summary>
		Auto,
		/// <summary>
		/// Text
		/// </summary>
		Text,
		/// <summary>
		/// Date
		/// </summary>
		Date,
		// Missing in this version (the TIRF calibration chart asks for it); consumers act through their default branches
		Equidistant = 3,
		// Missing in this version (the ApoTome calibration chart asks for it); consumers act through their default branches
		ContinuousNumeric = 4,
	}
}

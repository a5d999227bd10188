namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Auto is 0 and therefore the default scaling.
    /// </summary>
    public enum AxisScalingType
	{
		/// <summary>
		/// Auto
		/// </summary>
		Auto,
		/// <summary>
		/// Normalized
		/// </summary>
		Normalized,
		/// <summary>
		/// Fixed
		/// </summary>
		Fixed,
		// Names that callers of another version use
		Normal = 3,
		Custom = 4,
		AutoScale = 5,
		// Missing in this version (the TIRF calibration chart asks for it); consumers act through their default branches
		StepAligned = 6,
		// Missing in this version (the ApoTome calibration chart asks for it); consumers act through their default branches
		Factor10 = 7,
	}
}

namespace Zenlelio.Micro.Reflection
{
	/// <summary>
	/// Groups a function by the kind of data it processes.
	/// </summary>
	public enum FunctionCategory
	{
		ImageProcessing,
		TableProcessing,
		ImageAnalysis,
		Other,

		/// <summary>
		/// The further groups that functions name; None marks a function of no group.
		/// </summary>
		None,
		Base,
		General,
		Table,
		TableData,
		TableProcess,
		DataProcessing,
		Calibration,
		Utilities
	}
}

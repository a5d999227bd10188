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
		Other
	}
}

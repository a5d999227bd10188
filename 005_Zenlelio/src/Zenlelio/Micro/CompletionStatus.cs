namespace Zenlelio.Micro
{
	/// <summary>
	/// Enumeration defining the completion status of outputs being passed to WriteOutputsAsyncEnd.
	/// </summary>
	public enum CompletionStatus
	{
		/// <summary>
		/// unknown completion status
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// giving a result, the function has a valid data processing state and 'write' may be executed
		/// </summary>
		Normal = 1,

		/// <summary>
		/// breaking with a result, the function has a valid data processing state but NO 'write' will be executed
		/// </summary>
		Cancelled = 2,

		/// <summary>
		/// failing, the function has no valid data processing state and NO 'write' will be executed
		/// </summary>
		ErrorOccurred = 3,

		/// <summary>
		/// The name the job control and its callers use for <see cref="ErrorOccurred"/>.
		/// </summary>

		/// <summary>
		/// The name FunctionBase uses for <see cref="ErrorOccurred"/>.
		/// </summary>
		// Names that callers of another version use: they act as the default
		Skipped,
		// Names that callers of another version use
		Success = 5,

	}
}

namespace Zenlelio.Micro.Processing.BatchProcessing
{
	/// <summary>
	/// class for a potential issue
	/// </summary>
	public class Issue
	{

		#region Constructors
		/// <summary>
		/// constructor with the cause and the description
		/// </summary>
		/// <param name="cause">the cause</param>
		/// <param name="description">the description</param>
		public Issue(string cause, string description)
		{
			Cause = cause;
			Description = description;
		}

		/// <summary>
		/// Constructor with just the cause
		/// </summary>
		/// <param name="cause">the cause</param>
		public Issue(string cause)
		{
			Cause = cause;
		}
		#endregion

		#region Properties
		/// <summary>
		/// the cause
		/// </summary>
		public string Cause { get; protected set; }
		
		/// <summary>
		/// the description
		/// </summary>
		public string Description { get; protected set; }
		#endregion

		#region Methods
		/// <summary>
		/// return the issue as a string
		/// </summary>
		/// <returns>the issue as a string</returns>
		public override string ToString()
		{
			// With no cause, the description is returned, or empty when both are null. A
			// description equal to the cause is not repeated.
			if (Cause == null)
				return Description ?? "";
			if (Description != null && Description != Cause)
				return Cause + ": " + Description;
			return Cause;
		}
		#endregion

	} // Issue
} // Zenlelio.Micro.Processing.BatchProcessing

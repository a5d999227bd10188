using System.Collections.Generic;

namespace Zenlelio.Micro.Processing.BatchProcessing
{
	/// <summary>
	/// Holds lists of possible batch consistency problems and their cause.
	/// </summary>
	public class ConsistencyInfoGeneral : IConsistencyInfo
	{
		#region Constructors
		/// <summary>
		/// standart constructor
		/// </summary>
		public ConsistencyInfoGeneral() : this(new Issue[0]) { }

		/// <summary>
		/// constructor for a list of issues
		/// </summary>
		/// <param name="issues">the issues</param>
		public ConsistencyInfoGeneral(IEnumerable<Issue> issues)
		{
			// Copies the given sequence, so later changes to the source do not affect this
			// instance. A null sequence throws.
			Issues = new List<Issue>(issues);
		}
		#endregion

		#region IConsistencyInfo Members

		/// <summary>
		/// Returns whether the batch is consistent, i.e. has no issues.
		/// </summary>
		public bool IsConsistent => Issues.Count <= 0;

		/// <summary>
		/// get the list of Issues
		/// </summary>
		public IList<Issue> Issues { get; protected set; }

		/// <summary>
		/// return all the issues in a string
		/// </summary>
		/// <returns>the string with all the issues</returns>
		public override string ToString()
		{
			// One issue per line, formatted by Issue.ToString.
			return string.Join("\n", Issues);
		}
		#endregion
	}
}

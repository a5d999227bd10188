using System.Collections.Generic;
using Zenlelio.Micro.Processing.BatchProcessing;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Provides information about the state of the strict consistency check.
    /// </summary>
    public interface IConsistencyInfo
    {
        /// <summary>
        /// Indicates if there are no consistency issues
        /// </summary>
        bool IsConsistent { get; }

        /// <summary>
        /// The <see cref="Issue">issue list</see> describes detailed issue information in case of inconsistence.
        /// </summary>
        IList<Issue> Issues { get; }
    }
}

#region Using

using Zenlelio.Micro.Processing.BatchProcessing;

#endregion Using

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines that a function supports strict consistency checks and batch processing.
    /// </summary>
    public interface IBatchableFunction : IXPersistable
    {
        /// <context>
        /// <para>Context: Batch Processing.</para>
        /// <para>BatchableFunction State: Execute, Modify.</para>
        /// </context>
        /// <summary>
        /// Gets or sets the <see cref="IBatchInfoBlock"/> information block.
        /// </summary>
        IBatchInfoBlock BatchContext { get; set; }

        /// <context>
        /// <para>Context: Batch Processing.</para>
        /// <para>BatchableFunction State: Settings, Modify.</para>
        /// </context>
        /// <summary>
        /// Gets or sets the <see cref="IConsistencyInfo"/> of the background consistency check.
        /// </summary>
        IConsistencyInfo ConsistencyInfo { get; set; }

        /// <context>
        /// <para>Context: Batch Strict Consistency Check.</para>
        /// <para>BatchableFunction State: Non-Modifying.</para>
        /// </context>
        /// <summary>
        /// This method provides the basic consistency check. Based on the result of this method in comparison with the next method
        /// (<see cref="MergeAndApplyParameters"/>) the consistency state of the processing step is defined.
        /// </summary>
        /// <returns>The method returns an instance of <see cref="IConsistencyInfo"/> describing the state of the check.</returns>
        IConsistencyInfo CheckConsistency();

        /// <context>
        /// <para>Context: Batch Strict Consistency Check.</para>
        /// <para>BatchableFunction State: Modifying.</para>
        /// </context>
        /// <summary>
        /// This method merges the parameters of this function and the supplied external set (e.g. from the navigator configuration)
        /// into this function. Issues can occur if there are changes in the internal parameter set compared with the ones which were
        /// supplied in this method. In addition this method evaluates the compatibility of parameters supplied in the corresponding
        /// files, updates missing parameters and corrects parameters if allowed. This methods leaves the <see cref="Document"/> in a
        /// state which is required for actual execution of this function.
        ///
        /// If this method returns <c>true</c> the state of the consistency (<see cref="ConsistencyInfo"/>) of this function is set to
        /// <see cref="ConsistencyState.Info"/>. If an automatic parameter correction occurred the state is set to
        /// <see cref="ConsistencyState.Warning"/>. In all other cases the check fails with a result of <c>false</c> and the state is
        /// set to <see cref="ConsistencyState.Error"/>.
        /// </summary>
        /// <param name="parameters">The external parameter set to merge into this function.</param>
        /// <returns>true, if the merge on apply was successful, otherwise false.</returns>
        bool MergeAndApplyParameters(IXStorage parameters);
    }
}

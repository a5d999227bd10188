/*
 * Adds overload detection and a shared scheduler with limited concurrency to the dispatching base
 * filter. The scheduler is created once per filter, sized from the CPU count, and its maximum
 * concurrency level is also the overload threshold. IsOverLoaded asks the derived class for the
 * number of pending tasks, may scale that number by a factor, and compares it with the threshold.
 * When the threshold is exceeded it calls OnOverLoadDetected.
 * DetermineNumberOfPendingTasksFromSubfiltersUtil helps derived classes build that number by
 * summing a value over all children of one type.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Base class for <see cref="Zenlelio.Micro.Acquisition.Processing.ITransformProcessingFilter"/> that dispatches incoming <see cref="Zenlelio.Micro.Acquisition.Processing.IProcessingItem"/> items to internal branches.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Please refer to <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase"/> for a more complete description</para> 
    /// <para>
    /// This class extends the nature of <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase" /> by providing support to distribute a limited number of tasks
    /// among all child filters that are responsible for the tasks.
    /// A provided scheduler that is used for all tasks to control the amount of parallel tasks is used to detect overload of the filter.
    /// </para>
    /// </remarks>
    public abstract class CompositeDispatchFilterBaseLimitConcurrency : CompositeDispatchFilterBase
    {
        /// <summary>
        /// One scheduler for the whole filter, created in the constructor and exposed through
        /// TaskScheduler so derived classes can run every child's work on it.
        /// </summary>
        private readonly LimitedConcurrencyLevelTaskScheduler taskScheduler;
        /// <summary>
        /// Copied once from the scheduler's MaximumConcurrencyLevel at construction; it is the
        /// bound IsOverLoaded compares against.
        /// </summary>
        private readonly int maxNumberOfPendingTaskBeforeReportingOverload;

        /// <summary>
        /// Implement this function to determine the number of currently pending tasks e.g. by accumulating pending tasks from subfilters
        /// </summary>
        /// <returns></returns>
        protected abstract int DetermineNumberOfPendingTasks();

        /// <summary>
        /// Constructs a new instance of the CompositeDispatchFilterBase class
        /// </summary>
        /// <param name="filterName"></param>
        protected CompositeDispatchFilterBaseLimitConcurrency(string filterName)
            : this(0.0, filterName)
        {
        }

        /// <summary>
        /// Constructs a new instance of the CompositeDispatchFilterBase class
        /// </summary>
        /// <param name="factorCpuCountToMaxParallelism">Factor to apply to the number of cpu cores to limit the parallelism of the <see cref="TaskScheduler"/>. A value &lt;= 0 results in a default factor of 1.8.</param>
        /// <param name="filterName"></param>
        protected CompositeDispatchFilterBaseLimitConcurrency(double factorCpuCountToMaxParallelism, string filterName)
            : base(filterName)
        {
            // Zero or negative factors, including the 0.0 passed by the one-argument constructor,
            // are replaced by 1.8.
            if (factorCpuCountToMaxParallelism <= 0)
            {
                factorCpuCountToMaxParallelism = 1.8;
            }
            taskScheduler = LimitedConcurrencyLevelTaskScheduler.CreateWithParallelismAsCpuCount(factorCpuCountToMaxParallelism);
            // The overload threshold equals the parallelism, so more pending tasks than the
            // scheduler can run at once counts as overload.
            maxNumberOfPendingTaskBeforeReportingOverload = taskScheduler.MaximumConcurrencyLevel;
        }

        /// <summary>
        /// Controls the state when the <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.IsOverLoaded"/> should report a filter overload (see <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.DetermineNumberOfPendingTasks"/> to determine the number of current pending tasks in total). 
        /// Set this value to NaN to report an solloaded filter otherwise implement this method to apply a factor to the overload detection to influence the time of <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.IsOverLoaded"/> reporting true.
        /// </summary>
        /// <returns>Indicates the desired factor to apply or NaN.</returns>
        protected virtual double GetPendingTasksFactorForOverloadReporting()
        {
            // NaN tells IsOverLoaded to use the raw pending count without scaling.
            return double.NaN;
        }

        /// <summary>
        /// Checks if the filter considers itself <i>overloaded</i>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This controls the overload detection behavior:
        /// The factors <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.GetPendingTasksFactorForOverloadReporting"/> and <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.DetermineNumberOfPendingTasks"/> are used to compute the number of tasks that are considered pending.
        /// </para>
        /// <para>
        /// The default overload detection works like this: The number of tasks that are currently pending or active is queried by implementing <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.DetermineNumberOfPendingTasks"/>.
        /// Some filter implementations may return lower values if they know they hold a lot of tasks in internal queues, so that the filter is not reported as overload.
        /// The property <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.GetPendingTasksFactorForOverloadReporting"/> allows to give a hint for reporting less or more load.
        /// Implementations normally do not override <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.IsOverLoaded"/> but if a filter is known to buffer many tasks in internal queues, then a factor less than 1.0 (
        /// for example 0.25) is returned by <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.GetPendingTasksFactorForOverloadReporting"/> so that the user sees the filter overload relatively late.
        /// <see cref="Zenlelio.Micro.Acquisition.Experiment.ExperimentManagerPipeline"/> uses <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.IsOverLoaded"/> to deceleratie delivery of tiles if this flag is set to true, but stops reporting it when load decreases below the specified upper limit.
        /// </para>
        /// </remarks>
        /// <value><c>true</c> if filter got acquisition tasks that exceed the concurrency level by 'factor'*'numberOfAcquisitionTasks', otherwise <c>false</c>.</value>
        public override bool IsOverLoaded
        {
            get
            {
                // Both values are fetched again on every read, so the property reflects the
                // current load and is not cached.
                var numberOfPendingTasks = DetermineNumberOfPendingTasks();
                var factor = GetPendingTasksFactorForOverloadReporting();
                // NaN and infinite factors fall back to the raw count. Convert.ToInt32 rounds to
                // the nearest integer with ties to even; for example factor 0.25 with 40 pending
                // gives 10, and with 10 pending gives 2.5, which rounds to 2.
                var numberWeight = !Double.IsNaN(factor) && !Double.IsInfinity(factor)
                    ? Convert.ToInt32(factor*numberOfPendingTasks)
                    : numberOfPendingTasks;
                // The comparison is strict: with a threshold of 8, a weighted count of 8 is not
                // overload and 9 is.
                if (numberWeight > maxNumberOfPendingTaskBeforeReportingOverload)
                {
                    // The hook receives the unscaled pending count together with the threshold and
                    // runs on every read that finds overload.
                    OnOverLoadDetected(numberOfPendingTasks, maxNumberOfPendingTaskBeforeReportingOverload);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the <see cref="Zenlelio.Micro.Acquisition.Processing.LimitedConcurrencyLevelTaskScheduler"/> used for this filter.
        /// </summary>
        /// <value><see cref="Zenlelio.Micro.Acquisition.Processing.LimitedConcurrencyLevelTaskScheduler"/>.</value>
        protected LimitedConcurrencyLevelTaskScheduler TaskScheduler
        {
            get
            {
                return taskScheduler;
            }
        }

        /// <summary>
        /// Override this if this filter type is able to throttle light based on the <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBaseLimitConcurrency.maxNumberOfPendingTaskBeforeReportingOverload"/>.
        /// </summary>
        /// <param name="numberOfPendingTasks"></param>
        /// <param name="maxNumberOfPendingTasks"></param>
        protected virtual void OnOverLoadDetected(int numberOfPendingTasks, int maxNumberOfPendingTasks)
        {
        }

        /// <summary>
        /// Accumulates the number of acquisition tasks, that are currently pending or active, by querying the filters <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase.Buckets"/>'s for the concrete type TFilterType.
        /// </summary>
        /// <remarks>
        /// This method collects all buckets from <see cref="Zenlelio.Micro.Acquisition.Processing.CompositeDispatchFilterBase.Buckets"/> that are tasks derived from TFilterType and totals the
        /// <see cref="TaskScheduler"/>.<see cref="LimitedConcurrencyLevelTaskScheduler.NumberOfTasksExecutingOnThreads"/> (returns number of executed tasks on <see cref="TaskScheduler"/>)
        /// and <see cref="TaskScheduler"/>.<see cref="LimitedConcurrencyLevelTaskScheduler.NumberOfTasksQueuedAtThreads"/> (returns currently queued tasks on <see cref="TaskScheduler"/>)
        /// values.
        /// </remarks>
        /// <returns>Number of pending tasks on all acquisiton filters.</returns>
        protected int DetermineNumberOfPendingTasksFromSubfiltersUtil<TFilterType>(Func<TFilterType, int> funcRetrievePendingTasksFromFilter) where TFilterType : class
        {
            int sumOfPendingTasks = 0;
            // ForAllFilters runs the lambda synchronously, so the captured sum is complete when it
            // is returned; no children gives 0.
            ForAllFilters((filter) =>
            {
                // Children that are not of TFilterType are skipped and add nothing to the sum.
                var filterCasted = filter as TFilterType;
                if (filterCasted != null)
                {
                    sumOfPendingTasks += funcRetrievePendingTasksFromFilter(filterCasted);
                }
            });
            return sumOfPendingTasks;
        }
    }
}

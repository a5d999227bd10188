/*
 * Chooses the task scheduler for a task queue helper from a requested concurrency limit and passes
 * it to the base constructor. A caller may also pass a ready scheduler, and the parameterless
 * constructor asks for -1, which means a CPU-based scheduler.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// An helper class to utilize a <see cref="T:Zenlelio.Micro.Acquisition.Processing.TaskQueueHelper`1"/>  with a maximum concurrency level.
    /// </summary>
    /// <typeparam name="tTaskData">The type of data the task processes</typeparam>
    public class TaskQueueHelperLimitConcurrencyLevel<tTaskData> : TaskQueueHelper<tTaskData>
    {     
        /// <see cref="TaskQueueHelper{tTaskData}.TaskQueueHelper()" />
        public TaskQueueHelperLimitConcurrencyLevel(LimitedConcurrencyLevelTaskScheduler scheduler)
            : base(scheduler)
        {
        }

        /// <see cref="TaskQueueHelper{tTaskData}.TaskQueueHelper()" />
        public TaskQueueHelperLimitConcurrencyLevel() : this(-1)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="T:Zenlelio.Micro.Acquisition.Processing.TaskQueueHelperLimitConcurrencyLevel`1"/>
        /// </summary>
        /// <param name="maxNumberOfConcurrentTasks">Maximum number of concurrent tasks.</param>
        /// <remarks>
        /// The constructor uses a <see cref="T:Zenlelio.Micro.Acquisition.Processing.LimitedConcurrencyLevelTaskScheduler"/> to
        /// be passed to the base class <see cref="T:Zenlelio.Micro.Acquisition.Processing.TaskQueueHelper`1"/> constructor.
        /// </remarks>
        /// <see cref="LimitedConcurrencyLevelTaskScheduler"/>
        /// <see cref="TaskQueueHelper{tTaskData}"/>
        public TaskQueueHelperLimitConcurrencyLevel(int maxNumberOfConcurrentTasks)
            : base(GetTaskScheduler(maxNumberOfConcurrentTasks))
        {
        }

        private static System.Threading.Tasks.TaskScheduler GetTaskScheduler(int maxNumberOfConcurrentTaks)
        {
            // Zero passes null to the base, so the choice of scheduler is left to TaskQueueHelper.
            if (maxNumberOfConcurrentTaks == 0)
            {
                return null;
            }

            // A positive value is the exact limit; for example 4 allows at most four tasks to run
            // at once.
            if (maxNumberOfConcurrentTaks > 0)
            {
                return new LimitedConcurrencyLevelTaskScheduler(maxNumberOfConcurrentTaks);
            }
            // Any negative value, including -1 from the parameterless constructor, gives a
            // scheduler sized from the CPU count with factor 1.5.
            return LimitedConcurrencyLevelTaskScheduler.CreateWithParallelismAsCpuCount(1.5);
        }
    }
}

/*
 * What the filters ask of task queues before they have one (the single file sink sizes its overload
 * threshold from it).
 */
using System.Threading.Tasks;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public static class TaskQueueHelper
    {
        /// <summary>
        /// How many tasks the current task scheduler runs at the same time.
        /// </summary>
        public static int GetMaxNumberOfConcurrentTasksAllowedByTaskScheduler()
        {
            return TaskScheduler.Current.MaximumConcurrencyLevel;
        }
    }
}

using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Jobs
{
    /// <summary>
    /// <para>List of all possible return status of sequence job</para>
    /// </summary>
    public enum ExtendedJobStatus
    {
        /// <summary>
        /// Initial value. It is undefined what this job is doing.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Meaning that the job is currently waiting for something.
        /// </summary>
        Idle = 1,

        /// <summary>
        /// Meaning that the job is currently doing some stuff.
        /// </summary>
        Running = 2,

        /// <summary>
        /// Meaning that we want to pause job execution as soon as possible.
        /// </summary>
        PausePending = 3,

        /// <summary>
        /// Signal state to stop Record/Snap here and resume execution
        /// on command via Resume()
        /// </summary>
        Paused = 4,

        /// <summary>
        /// Meaning that job was resumed and continues execution
        /// </summary>
        ResumePending = 5,

        /// <summary>
        /// Meaning that we want to cancel job execution as soon as possible
        /// </summary>
        CancellationPending = 6,

        /// <summary>
        /// Meaning the job has finished.
        /// </summary>
        Completed = 7,

        /// <summary>
        /// cancelled, but not yet finished
        /// </summary>
        Cancelled = 8
    }
}

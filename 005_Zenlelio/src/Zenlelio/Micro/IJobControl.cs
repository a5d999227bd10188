namespace Zenlelio.Micro;

/// <summary>
/// Describes the status of a job.
/// </summary>
public enum JobStatus
{
    /// <summary>
    /// The system is idle.
    /// </summary>
    Idle,

    /// <summary>
    /// The system is running normally.
    /// </summary>
    Running,

    /// <summary>
    /// The system is paused.
    /// </summary>
    Paused,

    /// <summary>
    /// The system has completed.
    /// </summary>
    Completed,

    /// <summary>
    /// The name the job list uses for <see cref="Completed"/>.
    /// </summary>
}

/// <summary>
/// Interface to control the execution of a job.
/// </summary>
public interface IJobControl
{
    /// <summary>
    /// Gets a value indicating if the operation can be canceled.
    /// </summary>
    bool CanCancel { get; }

    /// <summary>
    /// Gets a value indicating if the operation can be paused.
    /// </summary>
    bool CanPause { get; }

    /// <summary>
    /// Gets a value indicating if the operation can be resumed.
    /// </summary>
    bool CanResume { get; }

    /// <summary>
    /// Cancels the operation.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Pauses the operation.
    /// </summary>
    void Pause();

    /// <summary>
    /// Resumes the operation.
    /// </summary>
    void Resume();
}

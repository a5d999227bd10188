using System.Threading;
using System;
using Zenlelio.Micro.Cameras;

namespace Zenlelio.Micro.TaskManagement;

/// <summary>
///     The task control class provide methods to control the lifecycle of a
///     task.
/// </summary>
public interface ITaskControl
{
    /// <summary>
    ///     The cancellation token that can be used in async/await methods.
    /// </summary>
    CancellationToken CancellationToken { get; }

    /// <summary>
    ///     The pause token that can be used by methods that want to pause.
    /// </summary>
    PauseToken PauseToken { get; }

    /// <summary>
    ///     Returns true if this task can be canceled.
    /// </summary>
    bool CanCancel { get; }

    /// <summary>
    ///     Returns true if this task can be paused.
    /// </summary>
    bool CanPause { get; }

    /// <summary>
    ///     Returns true if this task can be continued.
    /// </summary>
    bool CanContinue { get; }

    /// <summary>
    ///     Requests the cancelation of this task.
    /// </summary>
    void Cancel();

    /// <summary>
    ///     Requests the pausing of this task.
    /// </summary>
    void Pause();

    /// <summary>
    ///     Requests to continue a paused task.
    /// </summary>
    void Continue();

    /// <summary>
    ///     Gets an information about the progress.
    /// </summary>
    /// <returns></returns>
    ProgressInfo GetProgressInfo();

    /// <summary>
    ///     Returns a (ReadOnly) collection of child tasks each with a progress factor, indicting the fraction of the parent
    ///     task.
    /// </summary>
    /// <returns></returns>
    Tuple<double, Task>[] GetChildTasks();
}

using System.Threading;

namespace Zenlelio.Micro;

/// <summary>
/// This interface provides access to the handles of a running job.
/// </summary>
public interface IGetJobHandles
{
    /// <summary>
    /// The is started event handle.
    /// </summary>
    EventWaitHandle GetIsStartedHandle();

    /// <summary>
    /// The is completed event handle.
    /// </summary>
    EventWaitHandle GetIsCompleteHandle();

    /// <summary>
    /// The is unpaused event handle.
    /// </summary>
    EventWaitHandle GetIsUnpausedHandle();

    /// <summary>
    /// The cancel event handle.
    /// </summary>
    EventWaitHandle GetCancelHandle();
}

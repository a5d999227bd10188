using System;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Represents a finite state machine that supports (multi-) threaded execution.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state machine.</typeparam>
  public interface IFsmAsynch<T> : IFsm<T>, IDisposable where T : class
  {
    /// <summary>
    /// Shutdowns the state machine and all child processes.
    /// </summary>
    void Shutdown();

    /// <summary>
    /// Shutdowns the state machine and all child processes.
    /// </summary>
    /// <param name="timeout">The time in seconds to wait for the shutdown. If this time is exceeded the shutdown process is discontinued and the method returns.</param>
    void Shutdown(int timeout);
  } // IFsmAsynch
} // Zenlelio.Micro.Acquisition

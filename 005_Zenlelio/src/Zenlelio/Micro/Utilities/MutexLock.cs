using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using System;
using System.Threading;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides a disposable lock, for a given mutex.
/// </summary>
public sealed class MutexLock : IDisposable
{
    /// <summary>
    /// Logs a failed wait, and the counter adds up how long all MutexLock waits took, in Stopwatch
    /// ticks.
    /// </summary>
    private static readonly ILogger Log = new Logger(typeof(MutexLock));
    private static readonly LiveInfoItem MutexWaitTicksCounter = LiveInfoItems.Open(LiveInfoCategories.General, LiveInfoCategories.GeneralCounters.GlobalMutexWaitTicks);

    private Mutex? mutex;
    private bool canDisposeMutex;

    /// <summary>
    /// Initializes a new instance of the <see cref="MutexLock"/> class. When lockTaken property is true, the calling thread owns the lock on the specified mutex.
    /// </summary>
    /// <param name="mutexName">The name of the mutex.</param>
    /// <param name="millisecondsTimeout">The interval to wait (in ms), or Infinite (-1) to wait indefinitely.</param>
    public MutexLock(string mutexName, int millisecondsTimeout) : this(new Mutex(false, mutexName), millisecondsTimeout, true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MutexLock"/> class. When lockTaken property is true, the calling thread owns the lock on the specified mutex.
    /// </summary>
    /// <param name="mutex">The mutex.</param>
    /// <param name="millisecondsTimeout">The interval to wait (in ms), or Infinite (-1) to wait indefinitely.</param>
    /// <param name="canDisposeMutex">Specify if the passed in mutex can be disposed.</param>
    public MutexLock(Mutex mutex, int millisecondsTimeout, bool canDisposeMutex)
    {
        this.canDisposeMutex = canDisposeMutex;
        this.mutex = mutex;
        // A null mutex counts as held, so callers without a mutex go through the same path as
        // callers with one.
        if (this.mutex == null)
        {
            LockTaken = true;
        }
        else
        {
            try
            {
                var sw = Stopwatch.StartNew();
                var result = this.mutex.WaitOne(millisecondsTimeout);
                sw.Stop();
                if (result)
                {
                    LockTaken = true;
                }
                else
                {
                    // we just add this log message, but don't throw an exception
                    var trace = new StackTrace().ToString();
                    Log.Error("MutexLock was not taken! " + trace);
                }

                if (MutexWaitTicksCounter is not null)
                {
                    // The wait time is counted whether or not the wait succeeded.
                    MutexWaitTicksCounter.IncrementBy(sw.ElapsedTicks);
                }
            }
            catch (AbandonedMutexException x)
            {
                // The wait still acquired ownership, so the lock must be released on Dispose.
                LockTaken = true;
                Log.Error("MutexLock(): abandoned mutex acquired: " + x);
            }
            catch (Exception x)
            {
                Log.DebugFormat("MutexLock(): Exception: {0}", x);
            }
        }
    }
    public bool LockTaken { get; private set; }

    /// <summary>
    /// Releases the mutex and discards the reference.
    /// </summary>
    public void Dispose()
    {
        if (mutex is not null)
        {
            // ReleaseMutex is only valid on the thread that owns the mutex, so release happens
            // only after a successful wait. Dispose must run on the thread that built the lock.
            if (LockTaken)
            {
                mutex.ReleaseMutex();
            }

            if (canDisposeMutex)
            {
                mutex.Dispose();
            }
        }
    }
}

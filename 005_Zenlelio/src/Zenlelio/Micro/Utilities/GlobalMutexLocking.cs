using System;
using System.Diagnostics;
using System.Threading;
using Zenlelio.Micro.Diagnostics;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// The elements of this class locks the system 
/// Using on this class isn't supportet because of the need to check all Exeptions that should be thrown
/// Please use the extend yourself
/// </summary>
public class GlobalMutexLocking : IExclusiveLocking, IDisposable
{
    private static readonly ILogger Log = new Logger( typeof( GlobalMutexLocking ) );

    private static readonly LiveInfoItem MutexWaitTicksCounter = LiveInfoItems.Open( LiveInfoCategories.General, LiveInfoCategories.GeneralCounters.GlobalMutexWaitTicks );

    private Mutex mutex;

    public GlobalMutexLocking(String name)
    {
        // The Global\ prefix puts the mutex in the machine-wide kernel namespace, so it is shared
        // across sessions, not only across processes of one session.
        var newname = String.Format( "Global\\Selmenex Zenlelio {0}", name );
        this.mutex = new Mutex( initiallyOwned: false, name: newname );
    }

    /// <summary>
    /// Counts successful waits on this instance. Mutex ownership belongs to a thread, so Unlock has
    /// to run on the thread that locked.
    /// </summary>
    public int LocksTaken { get; private set; }

    /// <summary>
    /// Uses a Mutex to nail down the Process form the current AppDomain
    /// </summary>
    /// <param name="timeout">the maximum time to wait for the Mutex</param>
    /// <returns>Returns a bool indicating whether the lock is successful (true) or unsuccessful (false)</returns>
    public Boolean TryLock( Int32 timeout )
    {
        Boolean returnvalue = false;
        try
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Exceptions from the wait are logged at debug level, and TryLock then reports false unless the mutex was abandoned and so acquired.
            returnvalue = this.mutex.WaitOne( timeout );
            sw.Stop();

            if (returnvalue)
            {
                this.LocksTaken += 1;
            }
            else
            {
                // output current stack
                String stackTrace = new StackTrace().ToString();
                Log.Error( "MutexLock was not taken! " + stackTrace );
            }

            if (MutexWaitTicksCounter != null)
            {
                // Wait time is recorded whether the lock was taken or not. These are Stopwatch
                // ticks, not TimeSpan ticks.
                MutexWaitTicksCounter.IncrementBy( sw.ElapsedTicks );
            }
        }
        catch (AbandonedMutexException e)
        {
            Log.DebugFormat( "MutexLock(): Exception: {0}", e );
            returnvalue = true;
            this.LocksTaken += 1;
        }
        catch (Exception e)
        {
            Log.DebugFormat( "MutexLock(): Exception: {0}", e );
        }
        return returnvalue;
    }

    /// <summary>
    /// Releases the lock
    /// </summary>
    public void Unlock()
    {
        // An Unlock without a matching successful TryLock throws.
        if (this.LocksTaken == 0)
        {
            Log.Fatal( "Tried to release a MutexLock which is currently not locked." );
            throw new InvalidOperationException( "Tried to release a MutexLock which is currently not locked." );
        }

        this.mutex.ReleaseMutex();
        this.LocksTaken -= 1;
    }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    protected void Dispose( Boolean disposing )
    {
        if (disposing)
        {
            this.mutex.Dispose();
        }
    }
}

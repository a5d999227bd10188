using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Zenlelio.Micro.Diagnostics;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Implements a locking mechanism based on a file-stream, with the guarantee that the system will never clean up the file-stream until calling Unlock()
/// </summary>
public sealed class NetworkFileLocking : IExclusiveLocking, IDisposable
{
    public static readonly String NetworkLockFileExtension = ".lock";   
    
    private static readonly ILogger Log = new Logger( typeof( NetworkFileLocking ) );

    private static readonly LiveInfoItem MutexWaitTicksCounter = LiveInfoItems.Open( LiveInfoCategories.General, LiveInfoCategories.GeneralCounters.NetworkFileLockWaitTicks );

    private FileStream lockFile;

    private String lockFileName;

    /// <summary>
    /// Re-entry is tracked per thread. The owning thread re-enters by counting, while other threads
    /// of this process go through the file lock like another process.
    /// </summary>
    private ThreadLocal<bool> currentlyLocked = new ThreadLocal<bool>();

    /// <summary>
    /// Int64 so Interlocked can read and swap it. Any nonzero value means disposed or finalized.
    /// </summary>
    private Int64 disposed;

    /// <summary>
    /// Generates a new file-stream with the provided name, and the extension of NetworkLockFileExtension.
    /// </summary>
    /// <param name="fileName">name of the requested lock file</param>
    public NetworkFileLocking( String fileName )
    {
        lockFileName = fileName + NetworkLockFileExtension;
        // FileShare.ReadWrite lets every process open the same file. Exclusivity comes only from
        // the byte-range lock, not from opening it.
        lockFile = new FileStream( lockFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite );
    }

    ~NetworkFileLocking()
    {
        // The finalizer only sets the flag. Other managed objects may already be finalized and
        // must not be touched here.
        Interlocked.Increment( ref disposed );
    }

    public Int32 LocksTaken { get; private set; }

    /// <summary>
    ///     Should already hold the lock to dispose it (even though it is not enforced.)
    /// 
    ///     If lock is currently held by other process-thread combination,
    ///     wait for the lock to be relinquished.
    /// </summary>
    /// <param name="timeout">maximum time in milliseconds in which to wait for the lock to be taken</param>
    /// <returns></returns>
    public Boolean TryLock( Int32 timeout )
    {
        try
        {
            // After Dispose, TryLock reports false instead of throwing.
            if (Interlocked.Read( ref disposed ) > 0L)
            {
                return false;
            }

            Stopwatch sw = Stopwatch.StartNew();

            if (currentlyLocked.Value)
            {
                // If lock is currently held by this thread, increment locking reference counter.
                LocksTaken++;
                sw.Stop();
                MutexWaitTicksCounter.IncrementBy( sw.ElapsedTicks );
                return true;
            }

            // The timeout is checked only after an attempt and a 1 ms sleep, so a zero or negative
            // timeout, including -1, gives exactly one attempt.
            var startTime = DateTime.UtcNow;

            // Lock file not held by us

            // Try to lock file
            do
            {
                // Lock is currenty not held by us, but maybe by somebody else, e.g. another process
                if (AcquireLockCore())
                {
                    currentlyLocked.Value = true;
                    LocksTaken++;
                    sw.Stop();
                    MutexWaitTicksCounter.IncrementBy( sw.ElapsedTicks );
                    return true;
                }
                Thread.Sleep( 1 );  // Give a cooldown to avoid constant file system busy waiting and so it can call even lowest priority threads (1ms).
                var currentTime = DateTime.UtcNow;
                if ((currentTime - startTime).TotalMilliseconds >= timeout)
                {
                    break;
                }
            }
            while (true);
            sw.Stop();
            MutexWaitTicksCounter.IncrementBy( sw.ElapsedTicks );
        }
        catch 
        {
            // Swallow exceptions (e.g. ObjectDisposedException)
        }
        // If we reached that part of the code used was not able to lock this file.
        return false;
    }

    public void Unlock()
    {
        // Unlock after Dispose does nothing.
        if (Interlocked.Read( ref disposed ) > 0L)
        {
            return;
        }

        var sw = Stopwatch.StartNew();
        // Must run on the locking thread, because currentlyLocked is per thread.
        if (LocksTaken == 0 || !currentlyLocked.Value)
        {
            sw.Stop();
            MutexWaitTicksCounter.IncrementBy( sw.ElapsedTicks );
            Log.Fatal( "Tried to release a NetworkFileLock which is currently not locked or owned." );
            throw new InvalidOperationException( "Tried to release a NetworkFileLock which is currently not locked or owned." );
        }

        LocksTaken--;

        if (LocksTaken == 0)
        {
            currentlyLocked.Value = false;
            // The file region is released only when the count returns to zero, and over the same
            // four bytes that AcquireLockCore locked.
            lockFile.Unlock( 0, sizeof( int ) );
        }
        sw.Stop();
        MutexWaitTicksCounter.IncrementBy( sw.ElapsedTicks );
    }

    /// <summary>
    /// Releases the lockObject, and tries to delete the file-stream
    /// </summary>
    public void Dispose()
    {
        // Exchange lets the cleanup run once, even with repeated or concurrent Dispose calls.
        if (Interlocked.Exchange( ref disposed, 1L ) == 0L)
        {
            lockFile.Dispose();
            currentlyLocked.Dispose();
            // Deletion fails while another process still has the file open. That failure is
            // ignored, so the file stays for them.
            TryDelete();
        }
    }

    /// <summary>
    /// This method tries to lock the file without waiting on cross-device locking operations.
    /// Locking a file only ensures no other process/thread tries to lock it, 
    /// but not that it is not accessible from the outside..
    /// </summary>
    private Boolean AcquireLockCore()
    {
        try
        {
            // A byte-range lock on the first sizeof(int) = 4 bytes, which need not exist in the
            // file. Another holder surfaces as an IOException; other exceptions reach TryLock's
            // catch.
            lockFile.Lock( 0, sizeof( int ) );
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Tries to delete the file, but will ignore exceptions that are caused thereby.
    /// </summary>
    private void TryDelete()
    {
        try
        {
            File.Delete( lockFileName );
        }
        catch (Exception)
        { }
    }
}

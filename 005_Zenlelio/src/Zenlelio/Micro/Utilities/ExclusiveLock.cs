/*
 * Takes an IExclusiveLocking lock on construction, waiting up to the timeout in milliseconds
 * (30000 by default). Dispose releases it only if it was taken, for use in a using block.
 */
using System;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Class allowing easy using-block locking on a lock object
/// </summary>
public class ExclusiveLock : IDisposable
{
    private IExclusiveLocking lockObject;

    public ExclusiveLock( IExclusiveLocking lockObject, Int32 timeout = 30000 )
    {
        if (lockObject == null)
        {
            // A null lock object counts as taken, so callers go ahead and Dispose releases
            // nothing.
            this.LockTaken = true;
            return;
        }
        this.lockObject = lockObject;
        LockTaken = lockObject.TryLock( timeout );
    }

    public Boolean LockTaken { get; private set; }

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    protected void Dispose( Boolean disposing )
    {
        if (disposing && LockTaken)
        {
            lockObject?.Unlock();
        }
    }
}

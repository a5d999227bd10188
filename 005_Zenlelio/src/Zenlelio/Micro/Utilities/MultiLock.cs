/*
 * Acquires a set of locks when constructed and releases them on Dispose, so a using block holds
 * all of them at once. Each constructor turns its inputs into two parallel arrays, lockers and
 * access modes, then calls EnterLocks. EnterLocks takes the locks in array order and waits without
 * limit only on the first. If a later lock is busy, every held lock is released in reverse and the
 * whole sequence is retried after a short sleep. The PerformAction overloads run an action inside
 * such a block.
 */
using System;
using System.Linq;
using System.Threading;

namespace Zenlelio.Micro.Utilities;

public class MultiLock : IDisposable
{
    // list of locks.
    private readonly ILockable[] lockablesArray;
    /// <summary>
    /// Index i holds the mode for lockablesArray[i], and the same mode is used both to lock and to
    /// unlock it.
    /// </summary>
    private readonly Access[] accessArray;

    /// <summary>
    /// Monitor objects are placed before the given lockables, so they are taken first.
    /// </summary>
    public MultiLock(ILockable[] lockables, object[] syncObjects, Access access) : this(
        syncObjects.Select<object, ILockable>(o => new MonitorLocker(o)).Concat(lockables).ToArray(), access)
    {
    }

    public MultiLock(object[] syncObjects) : this(syncObjects.Select<object, ILockable>(o => new MonitorLocker(o)).ToArray(), Access.Write)
    {
    }

    public MultiLock(ILockable[] lockables, Access access)
    {
        this.lockablesArray = lockables;
        this.accessArray = new Access[lockables.Length];

        for (var i = 0; i < lockables.Length; i++)
        {
            this.accessArray[i] = access;
        }

        EnterLocks();
    }

    public MultiLock(ILockable[] lockables, Access[] accessArray)
    {
        // Equal lengths keep the arrays parallel, because every loop indexes both arrays with the
        // same i.
        if (lockables.Length != accessArray.Length)
        {
            throw new ArgumentException("Both arrays must be of the same size.");
        }

        this.lockablesArray = lockables;
        this.accessArray = accessArray;
        EnterLocks();
    }

    public static void PerformAction(Action action, params object[] syncObjects)
    {
        using (new MultiLock(syncObjects))
        {
            action();
        }
    }

    public static void PerformAction(Action action, ILockable[] lockables, Access access)
    {
        using (new MultiLock(lockables, access))
        {
            action();
        }
    }

    public static void PerformAction(Action action, ILockable[] lockables, Access[] accessArray)
    {
        using (new MultiLock(lockables, accessArray))
        {
            action();
        }
    }

    public static void PerformAction(Action action, ILockable[] lockables, object[] syncObjects, Access access)
    {
        using (new MultiLock(lockables, syncObjects, access))
        {
            action();
        }
    }

    /// <summary>
    /// Runs only on a fully built instance, which holds every lock because EnterLocks either
    /// succeeds or throws.
    /// </summary>
    public void Dispose()
    {
        for (var i = 0; i < lockablesArray.Length; i++)
        {
            lockablesArray[i].Unlock(accessArray[i]);
        }
    }

    private void EnterLocks()
    {
        // take the locks in the order provided
        var i = 0;
        try
        {
            while (true)
            {
                for (; i < lockablesArray.Length; i++)
                {
                    var locker = lockablesArray[i];
                    // A thread never waits on a later lock while it holds earlier ones, so threads
                    // using different orders cannot block each other forever.
                    var noWait = i == 0 ? -1 : 0; // first lock is blocking and rest can time out
                    var lockAcquired = locker.TryLock(accessArray[i], noWait);
                    if (!lockAcquired)
                    {
                        // one lock is already taken
                        ReleaseLocks(ref i);
                        // ReleaseLocks has set i to 0, so the retry starts at the first lock. For
                        // example, with three locks and index 2 busy, locks 1 and 0 are released.
                        break;
                    }
                }

                // An empty array skips the for loop and leaves at once.
                if (i == lockablesArray.Length)
                {
                    break;
                }

                Thread.Sleep(1); // let other threads take their locks in order and retry
            }
        }
        catch (Exception)
        {
            // Only locks 0 to i-1 are released here, because the lock that threw was never counted
            // as held.
            ReleaseLocks(ref i);
            throw;
        }
    }

    /// <summary>
    /// The count is decremented to the last held index before the loop, then reset to 0 for the
    /// caller.
    /// </summary>
    private void ReleaseLocks(ref int numAcquiredLocks)
    {
        // release locks in reverse order
        numAcquiredLocks--;
        while (numAcquiredLocks >= 0)
        {
            lockablesArray[numAcquiredLocks].Unlock(accessArray[numAcquiredLocks]);
            numAcquiredLocks--;
        }

        numAcquiredLocks = 0;
    }

    private class MonitorLocker : ILockable
    {
        private readonly object sync;

        public MonitorLocker(object sync)
        {
            this.sync = sync;
        }

        /// <summary>
        /// The access mode is ignored, so reads and writes take the same exclusive monitor.
        /// </summary>
        public bool TryLock(Access access, int millisecondsTimeout)
        {
            return Monitor.TryEnter(sync, millisecondsTimeout);
        }

        public void Unlock(Access access)
        {
            Monitor.Exit(sync);
        }
    }
}

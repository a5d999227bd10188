using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Utilities;

using System.Diagnostics;
using System.Windows.Threading;

/// <summary>
/// One reader/writer lock per instance. When a Dispatcher is set and the caller is on another
/// thread, the action runs on the dispatcher thread and the lock is entered again there.
/// </summary>
public class Sequencer : ILockable
{
    // Because we don't want other threads to jump in after one lock has been released and we enter the other lock
    // We need to enter the other lock first before the other threads can grab the first lock which was left unlocked!
    private static readonly object MultiActionLock = new();

    /// <summary>
    /// SupportsRecursion lets an action already holding the lock call PerformAction on the same
    /// Sequencer from the same thread.
    /// </summary>
    private readonly ReaderWriterLockSlim serializeLock = new(LockRecursionPolicy.SupportsRecursion);

    /// <summary>
    /// Used only by DiagnoseAccess when no Dispatcher is set.
    /// </summary>
    private readonly int creatingThreadId = Environment.CurrentManagedThreadId;
    private bool readOnly;
    
    // ReSharper disable InconsistentNaming
#pragma warning disable CA1805
    private static readonly Lazy<ILogger> Log = new(() => new Diagnostics.Logger(typeof(Sequencer)));
#pragma warning restore CA1805

    /// <summary>
    /// This is a dispatcher resource. This is a semaphore which behaves like a mutex.
    /// Just like a mutex it can be released in a different thread as it was acquired in before.
    /// </summary>
    static readonly SemaphoreSlim DispatcherResource = new(1);
    // ReSharper restore InconsistentNaming

    public static void PerformAction(IList<Sequencer> sequencers, Action readOnlyAction, bool read)
    {
        Dispatcher? dispatcher = null;
        // There are different strategies that could be employed here:
        // a) Obtain all locks that are needed in a certain order. This would require the locks to have an exemplary ordering.
        // b) The mechanism that was choosen here: the order might really not matter as long as
        //    there are no threads locking it exactly in the wrong order.
        //    This is in essence the same as a) but instead of imposing a fixed order
        //    it will (with some serialisation) work to any chosen order.
        lock (MultiActionLock)
        {
            // Every lock is entered while MultiActionLock is held, so two multi-sequencer calls
            // cannot interleave their acquisition and deadlock, whatever order each list has.
            for (var index = 0; index < sequencers.Count; index++)
            {
                var sequencer = sequencers[index];
                EnterLock(sequencer.serializeLock, read);
                // The first non-null dispatcher is chosen; sequencers whose Dispatcher is null are
                // accepted alongside it.
                if (dispatcher == null)
                {
                    dispatcher = sequencer.Dispatcher;
                }
                else if (dispatcher != sequencer.Dispatcher && sequencer.Dispatcher != null)
                {
                    // If the dispatcher does not match and is not 'null' it indicates that a failure has occurred!
                    // Release all locks that we have acquired before
                    for (; index >= 0; index--)
                    {
                        // This includes the current index, whose lock was already entered above.
                        sequencer = sequencers[index];
                        ExitLock(sequencer.serializeLock, read);
                    }

                    // fail this action - unfortunately we have to throw an exception for now
                    throw new Exception("There are different dispatchers, cannot execute the action!");
                }
            }
        }

        if (dispatcher == null || dispatcher.CheckAccess())
        {
            try
            {
                readOnlyAction.Invoke();
            }
            finally
            {
                foreach (var sequencer in sequencers)
                {
                    ExitLock(sequencer.serializeLock, read);
                }
            }
        }
        else
        {
            // ReaderWriterLockSlim locks belong to the thread that entered them, so they are
            // exited here and entered again on the dispatcher thread.
            foreach (var sequencer in sequencers)
            {
                ExitLock(sequencer.serializeLock, read);
            }

            // Taken on this thread and released on the dispatcher thread inside the delegate,
            // which is why a semaphore is used rather than a Monitor. Only one dispatch at a time
            // can be between unlocking here and relocking there.
            DispatcherResource.Wait();
            // If the dispatcher is not 'null' - it indicates we are not running in a unit test context.
            dispatcher.Invoke(
                () =>
                {
                    try
                    {
                        lock (MultiActionLock)
                        {
                            foreach (var sequencer in sequencers)
                            {
                                EnterLock(sequencer.serializeLock, read);
                            }
                        }

                        // Released once the locks are held again and before the action runs, so
                        // the next dispatch can queue while this action executes.
                        DispatcherResource.Release();

                        readOnlyAction();
                    }
                    finally
                    {
                        foreach (var sequencer in sequencers)
                        {
                            ExitLock(sequencer.serializeLock, read);
                        }
                    }
                });
        }
    }

    public Dispatcher? Dispatcher { get; set; }

    /// <summary>
    /// Access.Read maps to a read lock and every other value maps to a write lock; Unlock must be
    /// called with the same Access.
    /// </summary>
    public bool TryLock(Access access, int millisecondsTimeout)
    {
        return TryEnterLock(serializeLock, access == Access.Read, millisecondsTimeout);
    }

    public void Unlock(Access access)
    {
        ExitLock(serializeLock, access == Access.Read);
    }

    [Conditional("DEBUG")]
    public void AssertMayRead()
    {
    }

    [Conditional("DEBUG")]
    public void AssertMayWrite()
    {
    }

    /// <summary>
    /// Runs on the calling thread under the write lock. Off the dispatcher thread it holds
    /// DispatcherResource for the whole action, so no PerformAction dispatch can start meanwhile.
    /// </summary>
    public void PerformActionWithoutDispatch(Action action)
    {
        var needsRelease = false;
        var dispatcher = Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            DispatcherResource.Wait();
            needsRelease = true;
        }

        try
        {
            PerformActionWithoutDispatch(action, false);
        }
        finally
        {
            if (needsRelease)
            {
                DispatcherResource.Release();
            }
        }
    }

    public void PerformAction(Action action, bool read)
    {
        EnterLock(serializeLock, read);

        var dispatcher = Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            try
            {
                action.Invoke();
            }
            finally
            {
                ExitLock(serializeLock, read);
            }
        }
        else
        {
            // The lock has thread affinity, so it is released here and entered again inside the
            // delegate, as in the multi-sequencer overload.
            ExitLock(serializeLock, read);

            DispatcherResource.Wait();
            // If the dispatcher is not 'null' - it indicates we are not running in a unit test context.
            dispatcher.Invoke(
                () =>
                {
                    try
                    {
                        EnterLock(serializeLock, read);

                        DispatcherResource.Release();

                        action.Invoke();
                    }
                    finally
                    {
                        ExitLock(serializeLock, read);
                    }
                });
        }
    }

    [Conditional("DEBUG")]
    public void DiagnoseWriteAccess(object protectedObject)
    {
        DiagnoseAccess(protectedObject, false);
    }

    [Conditional("DEBUG")]
    public void DiagnoseReadAccess(object protectedObject)
    {
        DiagnoseAccess(protectedObject, true);
    }

    /// <summary>
    /// Only compiled into DEBUG builds; after this call, unlocked reads from other threads are no
    /// longer logged.
    /// </summary>
    [Conditional("DEBUG")]
    public void DiagnoseSetReadOnly()
    {
        readOnly = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void EnterLock(ReaderWriterLockSlim readerWriterLock, bool read)
    {
        if (read)
        {
            readerWriterLock.EnterReadLock();
        }
        else
        {
            readerWriterLock.EnterWriteLock();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool TryEnterLock(ReaderWriterLockSlim readerWriterLock, bool read, int millisecondsTimeout)
    {
        if (read)
        {
            return readerWriterLock.TryEnterReadLock(millisecondsTimeout);
        }
        return readerWriterLock.TryEnterWriteLock(millisecondsTimeout);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ExitLock(ReaderWriterLockSlim readerWriterLock, bool read)
    {
        if (read)
        {
            readerWriterLock.ExitReadLock();
        }
        else
        {
            readerWriterLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Only logs and never throws. A read lock satisfies only reads, while the write lock or
    /// running on the dispatcher thread satisfies both reads and writes.
    /// </summary>
    [Conditional("DEBUG")]
    private void DiagnoseAccess(object protectedObject, bool read)
    {
        if (read && serializeLock.IsReadLockHeld)
        {
            return;
        }

        if (serializeLock.IsWriteLockHeld)
        {
            return;
        }

        Dispatcher? dispatcher = Dispatcher;
        if (dispatcher != null)
        {
            if (dispatcher.CheckAccess())
            {
                return;
            }

            Log.Value.Trace("No lock and not in dispatcher thread: " + protectedObject);
        }
        else if (creatingThreadId != Environment.CurrentManagedThreadId)
        {
            // If no gui is involved we can't be sure if the protection is missing or faulty, cause this could be another
            // kind of context which is inherently thread safe.
            // The only test that can be safely applied is to see if the complete context has no thread context and
            // therefore is already dead.
            if (read)
            {
                if (!readOnly)
                {
                    Log.Value.Trace("No read lock and not used in local thread context: " + protectedObject);
                }
                
                return;
            }
            
            Log.Value.Trace("No write lock and not used in local thread context:" + protectedObject);
        }
    }

    private void PerformActionWithoutDispatch(Action action, bool read)
    {
        try
        {
            EnterLock(serializeLock, read);
            action.Invoke();
        }
        finally
        {
            ExitLock(serializeLock, read);
        }
    }
}

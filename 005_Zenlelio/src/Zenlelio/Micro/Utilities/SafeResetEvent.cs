/*
 * Puts an AutoResetEvent, ManualResetEvent or ManualResetEventSlim behind one private interface,
 * so callers use the same Set, Reset and Wait calls whichever event sits underneath. Set, Reset,
 * Dispose and the wrapper lookup in each Wait all take eventLock, but the blocking wait itself
 * runs outside the lock. While a Wait runs it is counted in waitCounter, and Dispose refuses to
 * tear the event down while that count is non-zero. After Dispose, Set and Reset do nothing and
 * Wait throws ObjectDisposedException.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Utilities;

public sealed class SafeResetEvent : ISafeResetEvent
{
    private readonly object eventLock = new();
    /// <summary>
    /// Number of threads currently inside a Wait overload. It is updated with Interlocked because
    /// the waits don't hold eventLock, and Dispose reads it.
    /// </summary>
    private int waitCounter;
    /// <summary>
    /// Becomes null once disposed; the null-conditional calls and GetResetEvent treat null as the
    /// disposed state.
    /// </summary>
    private IResetEventWrapper? resetEventWrapper;

    private SafeResetEvent(IResetEventWrapper resetEventWrapper)
    {
        this.resetEventWrapper = resetEventWrapper;
    }

    /// <summary>
    /// An auto-reset event lets one waiter through per Set and then resets itself. Its wrapper does
    /// not support the Wait overloads that take a CancellationToken.
    /// </summary>
    public static ISafeResetEvent AutoReset(bool initialState = false)
    {
        return new SafeResetEvent(
            new EventWaitHandleWrapper(new AutoResetEvent(initialState)));
    }

    public static ISafeResetEvent ManualReset(bool initialState = false)
    {
        return new SafeResetEvent(
            new EventWaitHandleWrapper(new ManualResetEvent(initialState)));
    }

    /// <summary>
    /// The slim variant supports every Wait overload, including the ones with cancellation.
    /// </summary>
    public static ISafeResetEvent ManualResetSlim(bool initialState = false)
    {
        return new SafeResetEvent(
            new ManualResetEventSlimWrapper(new ManualResetEventSlim(initialState)));
    }

    public static ISafeResetEvent ManualResetSlim(bool initialState, int spinCount)
    {
        return new SafeResetEvent(
            new ManualResetEventSlimWrapper(new ManualResetEventSlim(initialState, spinCount)));
    }

    public void Set()
    {
        lock (eventLock)
        {
            resetEventWrapper?.Set();
        }
    }

    public void Reset()
    {
        lock (eventLock)
        {
            resetEventWrapper?.Reset();
        }
    }

    public void Wait()
    {
        try
        {
            // The count rises before the lookup. The finally block lowers it even when the lookup
            // throws ObjectDisposedException, so a failed wait never leaves the counter raised.
            Interlocked.Increment(ref waitCounter);
            GetResetEvent().Wait();
        }
        finally
        {
            Interlocked.Decrement(ref waitCounter);
        }
    }

    public bool Wait(TimeSpan timeout, CancellationToken cancellationToken)
    {
        try
        {
            Interlocked.Increment(ref waitCounter);
            // Returns false when the timeout passes without a signal. On an event created by
            // AutoReset or ManualReset, this overload throws NotSupportedException.
            return GetResetEvent().Wait(timeout, cancellationToken);
        }
        finally
        {
            Interlocked.Decrement(ref waitCounter);
        }
    }

    public bool Wait(TimeSpan timeout)
    {
        try
        {
            Interlocked.Increment(ref waitCounter);
            return GetResetEvent().Wait(timeout);
        }
        finally
        {
            Interlocked.Decrement(ref waitCounter);
        }
    }

    public void Wait(CancellationToken cancellationToken)
    {
        try
        {
            Interlocked.Increment(ref waitCounter);
            GetResetEvent().Wait(cancellationToken);
        }
        finally
        {
            Interlocked.Decrement(ref waitCounter);
        }
    }
    
    public void Dispose()
    {
        lock (eventLock)
        {
            // Throwing here leaves the event and its wrapper intact, so Dispose can be called
            // again once the waiters have left.
            if (waitCounter != 0)
            {
                throw new InvalidOperationException(
                    nameof(SafeResetEvent) + " can't be disposed, " +
                    "because one or more threads are waiting for the event signal.");
            }

            resetEventWrapper?.Dispose();
            resetEventWrapper = null;
        }
    }

    private IResetEventWrapper GetResetEvent()
    {
        lock (eventLock)
        {
            // Reading under eventLock keeps this lookup ordered with Dispose clearing the field.
            return resetEventWrapper ?? throw new ObjectDisposedException(nameof(SafeResetEvent));
        }
    }

    private interface IResetEventWrapper
    {
        void Set();
        void Reset();
        void Wait();
        bool Wait(TimeSpan timeout, CancellationToken cancellationToken);
        bool Wait(TimeSpan timeout);
        void Wait(CancellationToken cancellationToken);
        void Dispose();
    }
    
    private class ManualResetEventSlimWrapper : IResetEventWrapper
    {
        private readonly ManualResetEventSlim manualResetEventSlim;

        public ManualResetEventSlimWrapper(ManualResetEventSlim manualResetEventSlim)
        {
            this.manualResetEventSlim = manualResetEventSlim;
        }
        
        public void Set() => manualResetEventSlim.Set();
        public void Reset() => manualResetEventSlim.Reset();
        public void Wait() => manualResetEventSlim.Wait();
        public bool Wait(TimeSpan timeout, CancellationToken cancellationToken) => manualResetEventSlim.Wait(timeout, cancellationToken);
        public bool Wait(TimeSpan timeout) => manualResetEventSlim.Wait(timeout);
        public void Wait(CancellationToken cancellationToken) => manualResetEventSlim.Wait(cancellationToken);
        public void Dispose() => manualResetEventSlim.Dispose();
    }

    private class EventWaitHandleWrapper : IResetEventWrapper
    {
        private readonly EventWaitHandle resetEvent;

        public EventWaitHandleWrapper(EventWaitHandle resetEvent)
        {
            this.resetEvent = resetEvent;
        }
        
        public void Set() => resetEvent.Set();
        public void Reset() => resetEvent.Reset();
        public void Wait() => resetEvent.WaitOne();
        /// <summary>
        /// WaitOne takes no token, so both token overloads throw for a plain wait handle.
        /// </summary>
        public bool Wait(TimeSpan timeout, CancellationToken cancellationToken) => NotSupported();
        public bool Wait(TimeSpan timeout) => resetEvent.WaitOne(timeout);
        public void Wait(CancellationToken cancellationToken) => NotSupported();
        public void Dispose() => resetEvent.Dispose();

        /// <summary>
        /// Typed as bool only so it fits the expression-bodied members; it never returns.
        /// </summary>
        private static bool NotSupported()
        {
            throw new NotSupportedException();
        }
    }
}

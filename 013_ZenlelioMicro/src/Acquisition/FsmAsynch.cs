/*
 * Runs the FsmSynch machine on a background worker thread. Trigger only queues the event with its
 * data and releases a semaphore. The worker waits on the semaphore, dequeues one event per release
 * and hands it to the synchronous Trigger, so transitions and handlers run in arrival order on
 * that thread. The worker ends itself on FinalState, and Shutdown ends it from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition
{
    public class FsmAsynch<T> : FsmSynch<T>, IFsmAsynch<T>, IDisposable where T : class
    {
        #region Log4net

        private static readonly ILog2 log = 
            Log4NetWrapper.GetLogger(typeof(FsmAsynch<T>));

        #endregion

        #region Inner classes
        /// <summary>
        /// Pairs a queued event with the data it was triggered with.
        /// </summary>
        private class TriggerData
        {
            public readonly FsmEvent Evt;
            public readonly T Data;

            public TriggerData(FsmEvent e, T d)
            {
                Evt = e;
                Data = d;
            }
        }
        #endregion

        #region Constructors/Destructor

        public FsmAsynch(T data)
            : base(data)
        {
            asynchEventQueue = new Queue<TriggerData>();
        }

        ~FsmAsynch()
        {
            Dispose(false);
        }
        #endregion

        #region Methods

        public override void Start(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("FsmAsynch: {0} started", Name);
            }
            lock (asynchEventQueue)
            {
                asynchEventQueue.Clear();
            }

            // A thread and semaphore are created only when none exists, which is also the case
            // after Shutdown or after the worker reached FinalState.
            if (asynchThread == null)
            {
                asynchSema = new Semaphore(0, Int32.MaxValue);
                asynchThread = new Thread(ProcessEvents);
                asynchThread.IsBackground = true;
            }

            asynchRunning = true;
            // The worker must exist before base.Start runs, because base.Start calls the
            // overridden Trigger, which drops events while there is no worker thread.
            if ((asynchThread.ThreadState & ThreadState.Unstarted) != 0)
            {
                asynchThread.Start();
            }

            base.Start(data);
        }

        public override bool? Trigger(FsmEvent evnt, T data)
        {
            if (log.IsDebugEnabled && evnt != null)
            {
                log.DebugFormat("FsmAsynch: {0} get trigger: {1} : {2}", Name, evnt.GetHashCode(), evnt.Name);
            }
            // Without a worker the event is ignored; the result is always null because the outcome
            // is known only once the worker has handled the event.
            lock (asynchEventQueue)
            {
                if (asynchThread != null)
                {
                    CheckParameter(evnt);
                    asynchEventQueue.Enqueue(new TriggerData(evnt, data));
                    asynchSema.Release();
                }
            }
            return null;
        }


        public void Shutdown()
        {
            // default timeout to wait for thread completion [ms]
            Shutdown(5000);
        }

        public void Shutdown(int timeout)
        {
            Thread thread;
            lock (asynchEventQueue)
            {
                thread = asynchThread;
                if (thread == null)
                {
                    return;
                }
                asynchRunning = false;
                // Wakes the worker from WaitOne so it sees the cleared flag and leaves its loop.
                asynchSema.Release();
            }
            // A worker that does not finish within the timeout, 5000 ms by default, is
            // aborted.
            if (!thread.Join(timeout))
            {
                thread.Abort();
            }
            lock (asynchEventQueue)
            {
                asynchSema.Close();
                asynchThread = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called from both Dispose and the finalizer, whatever the value of disposing.
            Shutdown();
        }

        private void ProcessEvents()
        {
            while (asynchRunning)
            {

                asynchSema.WaitOne();
                // Checked again after waking, because the release from Shutdown comes with no
                // queued event.
                if (asynchRunning)
                {
                    TriggerData td;
                    lock (asynchEventQueue)
                    {
                        // A Start on the running machine cleared the queue but not the count.
                        if (asynchEventQueue.Count == 0)
                        {
                            continue;
                        }
                        td = asynchEventQueue.Dequeue();
                    }
                    base.Trigger(td.Evt, td.Data);
                    // Reaching FinalState makes the worker stop itself and clear the thread field,
                    // so later triggers are ignored until Start creates a new worker.
                    lock (asynchEventQueue)
                    {
                        if (CurrentState == FinalState)
                        {
                            asynchRunning = false;
                            asynchSema.Close();
                            asynchThread = null;
                        }
                    }
                }
            }
        }
        #endregion

        #region Fields

        private Thread asynchThread;
        private Semaphore asynchSema;
        private Queue<TriggerData> asynchEventQueue;
        /// <summary>
        /// Volatile because Start and Shutdown write it on the caller's thread while the worker
        /// reads it.
        /// </summary>
        private volatile bool asynchRunning;
        #endregion
    }
}

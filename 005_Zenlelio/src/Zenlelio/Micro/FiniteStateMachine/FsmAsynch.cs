using System;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.FiniteStateMachine
{
  /// <summary>Concrete implementation of an asynchronous FSM.</summary>
  /// <typeparam name="T">FSM data type.
  /// This data type has to be provided by the using environment!
  /// </typeparam>
  public class FsmAsynch<T> : FsmSynch<T>, IFsmAsynch<T>, IDisposable where T : class
  {
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(FsmAsynch<T>));

    #region Private types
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

    #region Private data
    private Thread asynchThread;
    private Semaphore asynchSema;
    private Queue<TriggerData> asynchEventQueue;
    private volatile bool asynchRunning;
    #endregion

    /// <summary>Constructor.</summary>
    /// <param name="data">FSM instance data
    /// (for FSMs of type<see cref="FsmData"/>)</param>
    public FsmAsynch(T data)
      : base(data)
    {
      asynchEventQueue = new Queue<TriggerData>();
    }

    ~FsmAsynch()
    {
      this.Dispose(false);
    }

    public override void Start(T data)
    {
      if (Log.IsDebugEnabled)
      {
        Log.DebugFormat("FsmAsynch: {0} started", Name);
      }

      // Events left over from an earlier run are dropped.
      lock (asynchEventQueue) asynchEventQueue.Clear();
      if (asynchThread == null)
      {
        // The semaphore counts queued events. The worker waits on it and wakes once for each
        // Release.
        asynchSema = new Semaphore(0, int.MaxValue);
        asynchThread = new Thread(ProcessEvents);
        // A background thread does not keep the process alive.
        asynchThread.IsBackground = true;
      }
      asynchRunning = true;
      // The thread is only rebuilt once asynchThread is null, after Shutdown or FinalState. A
      // second Start while it runs keeps the running thread.
      if ((asynchThread.ThreadState & ThreadState.Unstarted) != 0)
      {
        asynchThread.Start();
      }

      // base.Start calls the overridden Trigger, so StartEvent is queued and the first transition
      // runs on the worker thread.
      base.Start(data);
    }

    /// <summary>Trigger some state transition.
    /// This method returns immediately!</summary>
    /// <param name="evnt">FSM event.</param>
    /// <param name="data">FSM data.</param>
    /// <returns>Always null!</returns>
    public override bool? Trigger(FsmEvent evnt, T data)
    {
      if (Log.IsDebugEnabled && evnt != null)
      {
        Log.DebugFormat("FsmAsynch: {0} get trigger: {1} : {2}", Name, evnt.GetHashCode(), evnt.Name);
      }

      // Before Start or after shutdown, events are dropped without notice.
      lock (asynchEventQueue)
      if (asynchThread != null)
      {
        // Checked on the caller's thread, so a bad event throws to the caller and not on the
        // worker.
        CheckParameter(evnt);
        asynchEventQueue.Enqueue(new TriggerData(evnt, data));
        asynchSema.Release();
      }

      // An asynch event cannot be consumed!
      // So it always returns 'null' (= not consumed).
      return null;
    }

    /// <summary>Shutdown the asych FSM handling thread.
    /// This will wait until the thread has been fully shutted down
    /// with the default timeout of 5 seconds.</summary>
    public void Shutdown()
    {
      Shutdown(5000);
    }

    /// <summary>Shutdown the asynch FSM handling thread.
    /// This will wait until the thread has been fully shutted down,
    /// but only till the given timeout time has been expired!</summary>
    /// <param name="timeout">Timeout for shutdown. Will wait maximal this time!</param>
    public void Shutdown(int timeout)
    {
      Thread thread;
      lock (asynchEventQueue)
      {
        thread = asynchThread;
        if (thread != null)
        {
          // Cleared before the release, so the woken worker leaves its loop without taking from
          // the queue.
          asynchRunning = false;
          asynchSema.Release();
        }
      }
      if (thread != null)
      {
        if (!thread.Join(timeout))
        {
          // A thread still busy after the timeout is aborted.
          thread.Abort();
        }
        lock (asynchEventQueue)
        {
          asynchSema.Close();
          asynchThread = null;
        }
      }
    }

    /// <summary>Destructor.
    /// This shutdown the asynch FSM object and the associated thread!
    /// Note that this might consume some time.</summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose and the finalizer both shut the thread down, whatever disposing is.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      Shutdown();
    }

    private void ProcessEvents()
    {
      while (asynchRunning)
      {
        asynchSema.WaitOne();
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
          // The transition runs on the worker thread, so StateChanged handlers and state actions
          // run there too.
          base.Trigger(td.Evt, td.Data);

          // If the FSM has come to the final state then
          // the thread function should be closed.
          // The method Start is used to start it again.
          lock (asynchEventQueue)
          if (CurrentState == FinalState)
          {
            // Reaching FinalState ends the worker. Start can then build a new thread, because
            // asynchThread is null.
            asynchRunning = false;
            asynchSema.Close();
            asynchThread = null;
          }
        }
      }
    }
  }
}

/*
 * Mirrors the signalled state of a wait handle onto a digital output port. Start looks up the port
 * and launches a single background thread that polls the handle about every millisecond and writes
 * true or false to the port only when the state changes. Stop signals that thread and escalates
 * from a normal exit to an interrupt to an abort, waiting up to 500 ms at each step.
 */
using System;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  public class EventWaitHandleToDigitalIoConverter
  {
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(EventWaitHandleToDigitalIoConverter));
    private ManualResetEvent stopThread = new ManualResetEvent(false);
    private EventWaitHandle watchedEventHandle = null;
    private Thread watchingThread = null;
    private IDigitalOutPort usedIOPort = null;

    public EventWaitHandleToDigitalIoConverter()
    {
    }

    public bool Start(EventWaitHandle handle, string ioportKey)
    {
      this.usedIOPort = IOPortManager.Instance.GetDigitalOutPort(ioportKey);

      if (this.usedIOPort == null)
      {
        log.Error("Start(): failed to get IOPort '" + ioportKey + "'!");        
        return false;
      }

      this.watchedEventHandle = handle;
      // A null handle makes Start fail after the port lookup, and no thread is started.
      if (this.watchedEventHandle == null)
        return false;

      // If a thread is already running, it keeps going and uses the new handle, because DoWork
      // reads the field on every pass.
      if (this.watchingThread == null || !this.watchingThread.IsAlive)
      {
        this.stopThread.Reset();
        this.watchingThread = new Thread(new ThreadStart(this.DoWork));
        this.watchingThread.IsBackground = true;
        this.watchingThread.Name = "EventWaitHanlde watcher thread";
        this.watchingThread.Start();
      }

      return true;
    }

    public bool Stop()
    {
      if (this.watchingThread != null
          && this.watchingThread.IsAlive)
      {
        this.stopThread.Set();

        if (!this.watchingThread.Join(500))
        {
          // Interrupt wakes the thread from its WaitOne with a ThreadInterruptedException, which
          // DoWork catches and logs.
          this.watchingThread.Interrupt();

          if (!this.watchingThread.Join(500))
          {
            this.watchingThread.Abort();
            this.watchingThread.Join(500);
            this.watchingThread = null;
          }
        }
      }

      this.watchedEventHandle = null;

      return true;
    }

    public void DoWork()
    {
      try
      {
        // -1 matches neither state, so the first pass always writes the port.
        int lastState = -1;

        while (!this.stopThread.WaitOne(0))
        {
          // WaitOne(1) waits at most 1 ms; on an auto-reset event, a successful wait also resets
          // the event, which consumes the signal.
          int currentState = this.watchedEventHandle.WaitOne(1)? 1 : 0;

          if(lastState!= currentState)
          {
            if (this.usedIOPort != null)
            {
              this.usedIOPort.Value = (currentState == 1);
            }
            lastState = currentState;
          }        
        }
      }
      catch (ThreadInterruptedException)
      {
        log.WarnFormat("thread {0} interrupted with ThreadInterruptedException", Thread.CurrentThread.Name);
      }
      catch (ThreadAbortException)
      {
        log.WarnFormat("thread {0} interrupted with ThreadAbortException", Thread.CurrentThread.Name);
      }
      catch (Exception e)
      {
        log.WarnFormat("thread {0} interrupted with Exception: {1}", Thread.CurrentThread.Name, e.ToString());
      }
    }
  }
}

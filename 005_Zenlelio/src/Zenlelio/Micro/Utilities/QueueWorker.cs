using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Utilities
{
  /// <summary>
  /// Runs QueueWorkerTask items one at a time, in FIFO order, on its own thread. Call Initialize
  /// before adding tasks and Uninitialize to stop the thread.
  /// </summary>
  public class QueueWorker
  {
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(QueueWorker));

    #region Volatile class members

    private volatile bool stopThread;

    #endregion

    #region Thread synchronized class members (used to synchronize the thread that has been spawned)

    /// <summary>
    /// queueChanged wakes the worker. threadStopped is signalled while no worker loop runs.
    /// threadRunning is reset while paused.
    /// </summary>
    private readonly ManualResetEvent queueChanged = new ManualResetEvent(false);
    private readonly ManualResetEvent threadStopped = new ManualResetEvent(true);
    private readonly ManualResetEvent threadRunning = new ManualResetEvent(true);

    /// <summary>
    /// Used only when ProcessingDelay &gt; 0, to delay waking the worker after a change.
    /// </summary>
    private readonly System.Timers.Timer queueChangedTimer = new System.Timers.Timer();

    #endregion

    #region Custom 'PerformQueue' exit strategy

    /// <summary>
    /// isEmpty and queueEmptied change together under Lock, so WaitUntilQueueIsEmpty can return
    /// without blocking when nothing is pending.
    /// </summary>
    private readonly ManualResetEvent queueEmptied = new ManualResetEvent(true);
    private bool isEmpty = true;

    #endregion

    #region Constructor and Destructor

    /// <summary>
    /// Default constructor for the QueueWorker class
    /// </summary>
    public QueueWorker()
    {
      // 10 is only the initial capacity.
      Queue = new Queue<QueueWorkerTask>(10);
      Lock = new object();
      IsBackground = true;
      QueueName = string.Empty;
      Priority = ThreadPriority.Normal;
      ProcessingDelay = 0;
    }

    #endregion

    #region Class properties

    /// <summary>
    /// Name of the queue, used as threadname as well
    /// </summary>
    public string QueueName { get; set; }

    /// <summary>
    /// Is queue a background thread? default true
    /// </summary>
    public bool IsBackground { get; set; }

    /// <summary>
    /// the priority of the worker thread; default ThreadPriority.Normal
    /// </summary>
    public ThreadPriority Priority { get; set; }

    /// <summary>
    /// the delay (in milliseconds) to wait after queue is changed before
    /// we start working on the queue, default is 0.
    /// </summary>
    public int ProcessingDelay { get; set; }


    /// <summary>
    /// The 'IsPaused' property returns true when the thread has been paused.
    /// <para>
    /// Note that the thread is not 'literally' stopped, but paused internally,
    /// which means that queued tasks are not performed until it is resumed.
    /// </para>
    /// <para>
    /// <para>The threadRunning event is used to (internally) pause the thread</para>
    /// <para>Call Initialize() to resume Queue thread (following an Internal Pause)</para>
    /// </para>
    /// </summary>
    public bool IsPaused
    {
      get
      {
        // defaults to false (threadRunning is signaled = running)
        return !threadRunning.WaitOne(0);
      }
      set
      {
        if (value)
        {
          // Set threadRunning to false
          threadRunning.Reset();
        }
        else
        {
          // Set threadRunning to true
          threadRunning.Set();
        }
      }
    }

    /// <summary>
    /// The queue, contains 'QueueWorkerTask'.
    /// The queue is FIFO oriented (first in first out),
    /// by means of a Queue collection
    /// </summary>
    private Queue<QueueWorkerTask> Queue{ get; set; }

    /// <summary>
    /// The lock (object), is used to operate the queue in a thread-safe mode
    /// </summary>
    private object Lock { get; set; }

    #endregion

    #region Public class methods

    /// <summary>
    /// Initializes the queueworker, MUST be called before adding new 
    /// QueueWorkerTask objects to the queue.
    /// <para>
    /// Will build up the background queueing thread which performs tasks as they are being added to the queue.
    /// </para>
    /// </summary>
    public void Initialize()
    {
      Log.DebugFormat("Initialize( QueueName:{0} )", QueueName);

      // A worker loop that is still running is resumed rather than started a second time.
      if (!stopThread && !threadStopped.WaitOne(0))
      {
        threadRunning.Set();
        return;
      }

      // Setup the thread that will perform the tasks
      Thread thread = new Thread(PerformQueue);
      thread.IsBackground = IsBackground;
      thread.Priority = Priority;
      if (!string.IsNullOrEmpty(QueueName))
      {
        thread.Name = QueueName;
      }

      // Signal thread activity
      stopThread = false;
      // Reset before Start so that Uninitialize waits even if the thread has not yet entered
      // PerformQueue.
      threadStopped.Reset();
      // Initialize also resumes a paused queue.
      threadRunning.Set();

      // Set Timer
      if (ProcessingDelay > 0)
      {
        queueChangedTimer.Interval = ProcessingDelay;
        queueChangedTimer.Elapsed += OnQueueChangedTimerTick;
        // The timer fires once per Start and then waits for the next change.
        queueChangedTimer.AutoReset = false;
        queueChangedTimer.Enabled = true;
      }

      // Start the thread
      thread.Start();
    }

    /// <summary>
    /// Properly shuts down the still running queue thread
    /// </summary>
    public void Uninitialize(int timeOut = 5000)
    {
      Log.DebugFormat("Uninitialize( QueueName:{0} )", QueueName);

      // Signal to stop the thread
      stopThread = true;

      // Release the wait until queue is changed
      queueChanged.Set();

      // Release thread from pause
      threadRunning.Set();

      // -----------------------------
      // Wait until worker has stopped
      // -----------------------------

      threadStopped.WaitOne(timeOut);

      // Also reached when the timeout expires first, while the thread may still be performing a
      // task.
      Log.DebugFormat("Uninitialize() DONE ({0})", QueueName);
    }


    public void Add(QueueWorkerTask task)
    {
      // ClearQueue sets this back-reference to null again.
      task.Queue = this;
      lock (Lock)
      {
        // Reset under Lock together with the enqueue, so a waiter cannot see "empty" while this
        // task is pending.
        isEmpty = false;
        queueEmptied.Reset();
        Queue.Enqueue(task);
      }

      // With a delay, tasks added before the tick are picked up together on one wake-up.
      if (ProcessingDelay > 0)
      {
        queueChangedTimer.Start();
      }
      else
      {
        queueChanged.Set();
      }
    }

    public void WaitUntilQueueIsEmpty()
    {
      // -1 waits with no timeout.
      WaitUntilQueueIsEmpty(-1);
    }

    public void WaitUntilQueueIsEmpty(int timeout)
    {
      lock (Lock)
      {
        if (isEmpty)
          return;
      }
      // Returns when the timeout elapses even if tasks remain; the caller is not told which case
      // occurred.
      queueEmptied.WaitOne(timeout);
    }

    /// <summary>
    /// Halt all queued tasks
    /// </summary>
    public void ClearQueue()
    {
      lock (Lock)
      {
        foreach (QueueWorkerTask qwt in Queue)
        {
          // Tasks already dequeued and running are not affected. queueEmptied is set without
          // waiting for them.
          qwt.Queue = null;
        }

        Queue.Clear();
        isEmpty = true;
        queueEmptied.Set();
      }
    }

    public IEnumerable<QueueWorkerTask> RemoveTasksConditional(Func<QueueWorkerTask, bool> predicate)
    {
      IEnumerable<QueueWorkerTask> todo;
      IEnumerable<QueueWorkerTask> rest;

      lock (Lock)
      {
        todo = Queue.Where(workerTask => predicate(workerTask)).ToList();
        rest = Queue.Where(workerTask => !predicate(workerTask));

        // Rebuilding from rest keeps the remaining tasks in their original order.
        Queue = new Queue<QueueWorkerTask>(rest);

        if (Queue.Count == 0)
        {
          isEmpty = true;
          queueEmptied.Set();
        }
        else if (ProcessingDelay > 0)
        {
          queueChangedTimer.Start();
        }
        else
        {
          queueChanged.Set();
        }
      }

      return todo;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Main method for performing the queue.
    /// Run inside a separate thread.
    /// <para>
    /// For each 'QueueWorkerTask' object added to the queue
    /// this method will call its 'Perform()' method to complete the task.
    /// </para>
    /// </summary>
    private void PerformQueue()
    {
      threadStopped.Reset();

      while (!stopThread)
      {
        // Woken by Add, RemoveTasksConditional, the timer tick or Uninitialize. The reset that
        // follows makes the next wait block until a new change.
        queueChanged.WaitOne();
        queueChanged.Reset();

        // A pause blocks here, and again before each task below.
        threadRunning.WaitOne();

        while (!stopThread)
        {
          bool isLastOne;
          QueueWorkerTask workerTask;

          lock (Lock)
          {
            // Warns at every multiple of 25 pending tasks, e.g. 25, 50, 75.
            if (Queue.Count > 0 && (Queue.Count % 25) == 0)
            {
              // Log a warning, in case process is falling behind.
              Log.WarnFormat("[{0}] Queue size:{1}", QueueName, Queue.Count);
            }

            // Evaluated before the dequeue: true when this is the only pending task.
            isLastOne = Queue.Count == 1;

            if (Queue.Count == 0)
              break; // nothing to do; while-loop to await the next change of the queue (is responsive to stopThread)

            workerTask = Queue.Dequeue();
          }

          // Perform the work task

          threadRunning.WaitOne();

          // Runs outside Lock, so Add and ClearQueue are not blocked while a task runs.
          workerTask.Perform();
          workerTask = null;

          if (isLastOne)
            break; // nothing to do; break to prevent exception going back round queue
        }

        lock (Lock)
        {
          // Checked again under Lock because tasks may have been added while the last one ran.
          if (Queue.Count == 0)
          {
            isEmpty = true;
            queueEmptied.Set();
          }
        }
      }

      // Releases Uninitialize; reached only after stopThread is set.
      threadStopped.Set();
    }

    private void OnQueueChangedTimerTick(object sender, ElapsedEventArgs e)
    {
      // Raised on a thread-pool thread; it only sets the event.
      queueChanged.Set();
    }
    #endregion
  }
}

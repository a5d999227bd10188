/*
 * Describes one unit of queued camera work: its status, operation code, queue priority,
 * scheduling, sharing, lifetime, timing, and the data it consumes and produces. Each instance
 * takes a unique id from a counter shared by all instances at construction. Setting Status,
 * InputData, ProgressData, OutputData or ErrorData raises TaskEvent synchronously with a text tag,
 * and the Raise methods do the same for Completed, Canceled and Started. The enum-typed setters
 * check ranges and throw ArgumentException, and Operation is rejected unless a derived class
 * overrides IsValidOperation to accept the value.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Cameras
{
  /// <summary>
  /// Tasks are initially queued on the camera using QueueTask, and are finished when the operation takes place. The task can
  /// be dequeued by calling DequeueTask and specifying the id of the task.
  /// </summary>
  public class Task
  {
    /// <summary>
    /// Indicator if a task runs for a unlimited time
    /// </summary>
    static public readonly TimeSpan NeverTimeout = TimeSpan.MaxValue;

    /// <summary>
    /// Task constructor to create a new unique task.
    /// </summary>
    public Task()
    { id = Interlocked.Increment(ref nextId); }

    /// The task status.
    public enum TaskStatus
    {
      /// Created but not active meaning not submmited for operation.
      Inactive,
      /// Created and waiting to be run.
      Active,
      /// Task is active and running.
      Running,
      /// Task generated an error.
      Error
    }

    /// Priority of the request. Higher priorty requests will be selected first before lower priority requests.
    public enum TaskPriority
    {
      /// <summary>
      /// Values rise with priority, so comparing the numbers orders the levels, and IsValidPriority
      /// accepts only 0 through 4.
      /// </summary>
      Lowest = 0,
      Low    = 1,
      Normal = 2,
      High   = 3,
      Highest= 4
    }

    /// Scheduling of the request. Normal tasks are run before lower priority tasks are run. A high priority task will be run before
    /// a lower priority task current in the run state (the lower priority task will be requeued), but will not cause an Acq or Live
    /// task to be preempted.
    public enum TaskScheduling
    {
      /// The request is run normally and when it is complete the next request is selected from the front
      /// of the queue.
      Normal,
      /// The request will preempt lower priority tasks and will be run immediatly if there is no other
      /// higher or equal priority tasks running. When the task is complete the next request is selected
      /// from the front of the queue.
      Preempt
    }

    /// Sharing mode is used to indicate if the task will allow other tasks to be submitted for operation
    /// while it is active. The mode is used in conjunction with the operation searched for. Some operations
    /// will allow shared mode tasks while others will not. For example a shared mode parameter task will allow
    /// any number of other parameter tasks to be submitted that will be run and completed while the original
    /// shared task is active. If any of the shared task options require an exclusive task to respond or complete
    /// then the shared task will be inhibited or delayed from completion.
    public enum TaskSharing
    {
      /// Indicates the issuing task is capable of sharing with other tasks submitted for operation.
      Shared,
      /// Indicates the issuing task is not capable of sharing with other tasks submitted.
      Exclusive
    }

    /// Defines the lifetime of the task after completion. Normally a task is completed and the status is set to
    /// TaskCompleted (or Completed), an event is sent if the task has registered for one, and then deletes the task.
    /// If the lifetime policy is LeaveInQueue then the task does not get deleted, but left in the queue with the 
    /// status set to TaskCompleted (or Completed) so when the consumer asks for the task the consumer can continue the
    /// task to completion.
    public enum TaskLifetime
    {
      /// The task is deleted by the system after the task is completed and the event is sent if registered.
      RemoveAfterCompletion,
      /// Task is left in the queue when completed. The task can be retrieved and removed by calling DequeueTask after
      /// using GetTask to retrieve it.
      LeaveInQueue
    }

    /// <summary>
    /// The event handler delegate for task operations to inform the recipient of the status of the task.
    /// </summary>
    public event EventHandler<TaskEventArgs>         TaskEvent;

    #region Task operation state and data properties

    /// <summary> Indicates the current status of the task </summary>
    public TaskStatus Status
    {
      // The value is checked before it is stored, and every successful set raises a "Status"
      // event, even when the value is unchanged.
      set
      {
        if (!IsValidStatus(value))
          throw new System.ArgumentException("task status");
        status = value;
        OnTaskEvent(new TaskEventArgs(this, "Status"));
      }
      get { return status; }
    }
    /// <summary> The operation performed by the task (specific to camera manager or camera) </summary>
    public int Operation
    {
      // The base IsValidOperation always returns false, so on a plain Task this setter always
      // throws; only a subclass that overrides it can set an operation, and no event is raised.
      set
      {
        if (!IsValidOperation(value))
          throw new System.ArgumentException("task operation");
        operation = value;
      }
      get { return operation; }
    }
    /// <summary> Tasks are submitted and prioritized (low, normal, high) in the queue. </summary>
    public TaskPriority QueuePriority
    {
      // Out-of-range casts such as (TaskPriority)7 fail IsValidPriority and throw.
      set
      {
        if (!IsValidPriority(value))
          throw new System.ArgumentException("task priority");
        queuePriority = value;
      }
      get { return queuePriority; }
    }
    /// <summary> Thread priority assigned to the consumer task thread when it is retrieved from the queue to be processed.
    /// </summary>
    public ThreadPriority ThreadPriority
    {
      // Unlike the other settings, ThreadPriority is not range-checked.
      set
      { threadPriority = value; }
      get { return threadPriority; }
    }
    /// <summary> Task scheduling can be Normal or Preempt. </summary>
    public TaskScheduling Scheduling
    {
      set
      {
        if (!IsValidScheduling(value))
          throw new System.ArgumentException("task scheduling");
        scheduling = value;
      }
      get { return scheduling; }
    }
    /// <summary> Task sharing can be Shared or Exclusive.  Shared tasks can have additional 
    /// iternal sharable tasks submitted to and run before the shared task is completed.
    /// </summary>
    public TaskSharing Sharing
    {
      set
      {
        if (!IsValidSharing(value))
          throw new System.ArgumentException("task sharing");
        sharing = value;
      }
      get { return sharing; }
    }
    /// <summary> Task lifetime can be RemoveAfterCompletion or LeaveInQueue.</summary>
    public TaskLifetime LifeTime
    {
      set
      {
        if (!IsValidLifetime(value))
          throw new System.ArgumentException("task lifetime");
        lifeTime = value;
      }
      get { return lifeTime; }
    }
    /// <summary> The start time for the task.</summary>
    public System.DateTime StartTime
    {
      set { startTime = value; }
      get { return startTime; }
    }
    /// <summary> The delay time to start the task.</summary>
    public System.TimeSpan DelayTime
    {
      set { delayTime = value; }
      get { return delayTime; }
    }
    /// <summary> The timer for the task.</summary>
    public System.Threading.Timer DelayTimer
    {
      // Assigning a new timer disposes the previous one first, and assigning null disposes it and
      // clears the field, so the task owns whatever timer it holds.
      set
      { 
        if (delayTimer != null)
        {
          delayTimer.Dispose();
        }
        delayTimer = value; 
      }
      get { return delayTimer; }
    }
    /// <summary> The running time for the task.</summary>
    public System.TimeSpan RunTime
    {
      // StartTime is compared with DateTime.UtcNow, so it is expected in UTC; by default it is the
      // construction time, so a task built 3 s ago reports about 3 s.
      get { return System.DateTime.UtcNow - startTime; }
    }
    /// <summary> The timeout for the task.</summary>
    public System.TimeSpan Timeout
    {
      set { timeout = value; }
      get { return timeout; }
    }
    /// <summary> Check if the task has reached or exceeded the timeout value.</summary>
    public bool IsTimeout
    {
      get
      {
          // NeverTimeout disables the check; otherwise the result is true only once RunTime
          // strictly exceeds the timeout, so a 5 s timeout is not yet reached at exactly 5 s.
          if (timeout == NeverTimeout)
              return false;
          else
              return this.RunTime > timeout;
      }
    }
    /// <summary> The manual reset event used to signal the creator of the task when the task is completed.</summary>
    public ManualResetEvent SynchronizeEvent
    {
      set { synchronizeEvent = value; }
      get { return synchronizeEvent; }
    }
    /// <summary> The manual reset event used to signal the queue that task is ready for processing.</summary>
    public ManualResetEvent ReadyEvent
    {
      // The event is created unsignaled along with the task and has no setter, so it is never
      // replaced.
      get { return readyEvent; }
    }
    /// <summary> Input data required for the task.</summary>
    public object InputData
    {
        // Each data setter stores the value before raising its event on the setter's thread, so
        // handlers read the new value.
        set
        {
            inputData = value;
            OnTaskEvent(new TaskEventArgs(this, "Input"));
        }
        get { return inputData; }
    }
    /// <summary> Progress data produced by the task.</summary>
    public object ProgressData
    {
        set
        {
            progressData = value;
            OnTaskEvent(new TaskEventArgs(this, "Progress"));
        }
        get { return progressData; }
    }
    /// <summary> Output data produced by the task.</summary>
    public object OutputData
    {
        set
        {
            outputData = value;
            OnTaskEvent(new TaskEventArgs(this, "Output"));
        }
        get { return outputData; }
    }
    /// <summary> Error data produced by the task.</summary>
    public object ErrorData
    {
        set
        {
            errorData = value;
            OnTaskEvent(new TaskEventArgs(this, "Error"));
        }
        get { return errorData; }
    }
    /// <summary> The unique identifier of the task.</summary>
    public int Id
    {
      get { return id; }
    }
    #endregion
    /// <summary>
    /// These checks compare against the first and last enum members, so they reject values cast
    /// from out-of-range integers, and adding a member after the last one requires changing the
    /// bounds.
    /// </summary>
    public static bool            IsValidStatus(TaskStatus status)         { return !(status<TaskStatus.Inactive || status>TaskStatus.Error);          }
    public static bool            IsValidPriority(TaskPriority priority)   { return !(priority<TaskPriority.Lowest || priority>TaskPriority.Highest); }
    public static bool            IsValidLifetime(TaskLifetime lifetime)   { return !(lifetime<TaskLifetime.RemoveAfterCompletion || lifetime>TaskLifetime.LeaveInQueue); }
    public static bool            IsValidScheduling(TaskScheduling scheduling) { return !(scheduling<TaskScheduling.Normal || scheduling>TaskScheduling.Preempt); }
    public static bool            IsValidSharing(TaskSharing sharing)      { return !(sharing<TaskSharing.Shared || sharing>TaskSharing.Exclusive);    }
    /// <summary>
    /// These raise TaskEvent with the constant tags below, unlike the property setters, which use
    /// "Status", "Input", "Progress", "Output" and "Error".
    /// </summary>
    public void RaiseCompletedEvent()      { OnTaskEvent(new TaskEventArgs(this, Completed)); }
    public void RaiseCanceledEvent()       { OnTaskEvent(new TaskEventArgs(this, Canceled));  }
    public void RaiseStartedEvent()        { OnTaskEvent(new TaskEventArgs(this, Started));   }

    /// <summary>
    /// Subclasses override this to accept their operation codes; the base implementation accepts
    /// none.
    /// </summary>
    public virtual bool           IsValidOperation(int operation) { return false; }

    protected virtual void OnTaskEvent(TaskEventArgs args)
    {
        // Copying the delegate first stops a concurrent unsubscribe from nulling it between the
        // check and the call.
        var evt = TaskEvent;
        if (evt != null)
        {
            evt(this, args);
        }
    }

    public const string Completed = "Completed";
    public const string Canceled  = "Canceled";
    public const string Started   = "Started";

    private TaskStatus            status        = TaskStatus.Inactive;
  
    private int         operation  = 0;
    /// <summary>
    /// The field holds -1 only until the constructor runs; Interlocked.Increment returns the new
    /// value, so the first task gets id 1.
    /// </summary>
    private int         id         = -1;

    private TaskPriority      queuePriority   = TaskPriority.Normal;
    private ThreadPriority    threadPriority  = ThreadPriority.Normal;
    private TaskScheduling    scheduling      = TaskScheduling.Normal;
    /// <summary>
    /// By default a task has Normal priority and scheduling, is exclusive, is removed after
    /// completion, has no delay and never times out.
    /// </summary>
    private TaskSharing       sharing         = TaskSharing.Exclusive;
    private TaskLifetime      lifeTime        = TaskLifetime.RemoveAfterCompletion;
    private System.DateTime   startTime       = System.DateTime.UtcNow;
    private System.TimeSpan   delayTime       = System.TimeSpan.FromMilliseconds(0.0);
    private System.Threading.Timer delayTimer = null;
    private System.TimeSpan   timeout         = Task.NeverTimeout;
    private object            inputData       = null;
    private object            progressData    = null;
    private object            outputData      = null;
    private object            errorData       = null;

    private ManualResetEvent  synchronizeEvent= null;
    private ManualResetEvent  readyEvent      = new ManualResetEvent(false);

    /// <summary>
    /// One counter is shared by every Task and subclass instance, and the atomic increment keeps
    /// ids distinct when tasks are built on several threads at once.
    /// </summary>
    private static int nextId = 0;
  }

  /// <summary>
  /// The task event argument wraps the text event data.
  /// </summary>
  public class TaskEventArgs : EventArgs
  {
    /// <summary>
    /// text carries the tag that names the change, such as "Status", "Progress" or Task.Completed.
    /// </summary>
    public TaskEventArgs(object sender, string text)
    {
      this.sender = sender;
      this.text = text;
    }

    /// <summary>
    /// Returns the event text. 
    /// </summary>
    public string Text
    {
      get { return text; }
    }

    private object   sender;

    private string   text;
  }
}

using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

using ILogger = Microsoft.Extensions.Logging.ILogger;
using ThreadingTask = System.Threading.Tasks.Task;

namespace Zenlelio.Micro.TaskManagement;

/// <summary>
/// Defines a fire & forget background job which can handle window and control resize events.
/// </summary>
public abstract class PushNotificationTaskBase : INotifyPropertyChanged
{
    private static readonly ILogger Logger = new Logger( typeof( PushNotificationTaskBase ) );

    /// <summary>
    /// Event launched when update has finished.
    /// Delegates are called on update task thread.
    /// </summary>
    public event EventHandler<PushNotificationTaskIdleEventArgs> Idle;

    /// <summary>
    /// Event launched when update has finished.
    /// Delegates are called within given <see cref="Dispatcher"/> and block until return.
    /// </summary>
    public event EventHandler<PushNotificationTaskIdleEventArgs> IdleSync;

    /// <summary>
    /// Event launched when an exception pops up during update task execution.
    /// If that event is not handled within <see cref="Dispatcher"/>, its thread will shutdown.
    /// </summary>
    public event EventHandler<PushNotificationUnhandledExceptionEventArgs> Error;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Backing dispatcher of that task object.
    /// </summary>
    /// <remarks>
    /// <see cref="Dispatcher"/> object is determined during the <see cref="PushNotificationTask"/> object construction.
    /// Therefore such objects should only be instantiated within UI thread which owns the dispatcher.
    /// </remarks>
    private readonly Dispatcher creatingDispatcher;

    /// <summary>
    /// Guards isPending, isRunning, isActive and the TakeData call.
    /// </summary>
    private readonly Object sync = new Object();
    private Boolean isPending;
    private Boolean isRunning;
    private Boolean isActive = true;

    protected abstract void TakeData( Object data );

    protected abstract Object Process( CancellationToken cancellationToken, out Boolean wasDataProcessed );

    /// <remarks>Exceptions and data will be retrieved lazily and only when <see cref="PushNotificationTaskIdleEventArgs"/> is used.</remarks>
    protected virtual PushNotificationTaskIdleEventArgs CreateIdleEventArgs( Object lastData )
    {
        return new PushNotificationTaskIdleEventArgs( lastData );
    }

    /// <summary>
    /// Creates an asynchronous update task.
    /// The caller's UI <see cref="Dispatcher"/> is bound to this task object. The task thread needs to be within a running UI message loop.
    /// </summary>
    protected PushNotificationTaskBase()
    {
        // CurrentDispatcher belongs to the constructing thread. IdleSync and exception rethrows go
        // there, and IdleSync waits until that thread processes its queue.
        this.creatingDispatcher = Dispatcher.CurrentDispatcher;
    }

    /// <summary>
    /// Derivation may set a cancellation token.
    /// </summary>
    public CancellationToken CancellationToken { get; set; }

    /// <summary>
    /// Read without the lock, so the value can already be stale.
    /// </summary>
    public Boolean IsRunningOrPending => isPending || IsRunning;

    /// <summary>
    /// Indicates whether the batch task is currently executing.
    /// </summary>
    public Boolean IsRunning
    {
        get => isRunning;
        private set
        {
            if (isRunning != value)
            {
                isRunning = value;
                // Raised while sync is held, on the pushing or the worker thread, not on the
                // dispatcher.
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "IsRunning" ) );
            }
        }
    }

    /// <summary>
    /// Defines a minimum pause between task runs.
    /// </summary>
    public TimeSpan UpdateInterval { get; set; }

    /// <summary>
    /// Waits until the current push notification task has run through and has an idle state without any injected requests.
    /// All information which could not be processed should be lost.
    /// </summary>
    public void Join()
    {
        // After Join the task is inactive and ignores pushes until Reset.
        Join( Timeout.InfiniteTimeSpan );
    }

    public Boolean Join( TimeSpan timeout )
    {
        var waiter = EventWaiterFactory.Create<PushNotificationTaskIdleEventArgs>(
            args =>
            {
                lock (sync)
                {
                    // Marking the task inactive stops later pushes and ends the worker loop after
                    // its current pass, so the awaited Idle comes at most one pass later.
                    isActive = false;
                    args.IsWaitingRequired = IsRunning;
                }
            },
            handler => Idle += handler,
            handler => Idle -= handler );
        var result = waiter.SetUpAndWait( timeout );
        return result.Success;
    }

    /// <summary>
    /// Resets an inactive task to an running task.
    /// </summary>
    /// <remarks>
    /// This should only be necessary for testing and so on.
    /// </remarks>
    public void Reset()
    {
        // Does not start a pass; the next push does. This is written without the lock.
        isActive = true;
    }

    /// <summary>
    /// Sets up a worker thread if none is running at the moment.
    /// If an update is currently pending (running even after setting up the <paramref name="data"/> backend),
    /// no extra worker thread will be scheduled.
    /// </summary>
    protected void PushInternal( Object data = null )
    {
        lock (sync)
        {
            if (!isActive)
            {
                // While inactive, pushed data is dropped, not stored.
                return;
            }

            // Taken even while a pass runs, so the latest data replaces any earlier data for the
            // next pass.
            TakeData( data );

            if (IsRunning)
            {
                // A running worker picks this up in its loop, so at most one worker runs at a
                // time.
                isPending = true;
                return;
            }

            IsRunning = true;
            isPending = false;
            ThreadingTask.Run( () => UpdaterTask() );
        }
    }

    private void UpdaterTask()
    {
        PushNotificationTaskIdleEventArgs taskEventData = null;

        // remember latest data for event creation
        Object data = null;

        try
        {
            Boolean isPendingUpdate;
            do
            {
                var interval = UpdateInterval;
                // A negative interval delays before each pass instead of after it: -200 ms sleeps
                // 200 ms before Process.
                if (interval.Ticks < 0)
                {
                    Thread.Sleep( -(Int32)interval.TotalMilliseconds );
                }

                try
                {
                    Boolean wasDataProcessed;
                    var latestData = Process( CancellationToken, out wasDataProcessed );

                    // A pass that processed nothing keeps the previous data for the Idle event.
                    if (wasDataProcessed)
                    {
                        data = latestData;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Don't log cancellations as exceptions.
                    // Catching this exception is equivalent to checking the CancellationToken state before invoking the application code.
                }
                catch (Exception ex)
                {
                    // Copied so an unsubscribe between the check and the call cannot clear it.
                    var handler = Error;

                    var isHandled = false;
                    if (handler != null)
                    {
                        var e = new PushNotificationUnhandledExceptionEventArgs( ex );
                        handler( this, e );
                        // Error handlers run on the worker thread. Setting IsHandled suppresses
                        // the log and the rethrow.
                        isHandled = e.IsHandled;
                    }

                    // exception not handled
                    // report exception but don't kill the task
                    if (!isHandled)
                    {
                        Logger.ErrorFormat( "Unhandled Error in delegate: {0}", ex );

                        // rethrow in window context
                        System.Action crashAction = () =>
                            {
                                // ExceptionDispatchInfo keeps the original stack trace when the
                                // exception is rethrown on the dispatcher thread.
                                ExceptionDispatchInfo.Capture( ex ).Throw();
                            };
                        // BeginInvoke does not wait, so the worker keeps looping.
                        creatingDispatcher.BeginInvoke( crashAction );
                    }
                }

                // only snooze if still active
                if (isActive && interval.Ticks > 0)
                {
                    // Skipped once inactive, so Join does not also wait for the interval.
                    Thread.Sleep( interval );
                }

                // it might be that after some concurrent event activities, some elements do not know of the last update
                lock (sync)
                {
                    // Decided under the same lock as PushInternal. A push either sees IsRunning
                    // true and sets isPending, which is picked up here, or sees false and starts a
                    // new worker, so no push is lost.
                    isPendingUpdate = isPending && isActive;
                    IsRunning = isPendingUpdate;
                    isPending = false;
                }
            } while (isPendingUpdate);
        }
        finally
        {
            // Idle fires after IsRunning has turned false, so a new worker may already be running
            // when handlers see it.
            var idleHandler = Idle;
            var idleSyncHandler = IdleSync;

            if (idleHandler != null || idleSyncHandler != null)
            {
                // Event args are created only when someone listens, and the same instance goes to
                // both events.
                taskEventData = CreateIdleEventArgs( data );
            }

            if (idleHandler != null)
            {
                idleHandler( this, taskEventData );
            }

            if (idleSyncHandler != null)
            {
                // Blocks the worker until the handler has returned on the dispatcher thread.
                creatingDispatcher.Invoke( () => idleSyncHandler( this, taskEventData ) );
            }
        }
    }
}

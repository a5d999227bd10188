using System;
using System.Threading;

namespace Zenlelio.Micro.TaskManagement;

/// <summary>
/// Update task which sends events when its update is executed.
/// </summary>
/// <remarks>
/// This kind of task fits well to handle notification tasks which update user interface elements, resulting in more
/// responsive user interfaces since all events are batched.
/// </remarks>
public class PushNotificationTask : PushNotificationTaskBase
{
    private readonly System.Action<CancellationToken> action;

    /// <summary>
    /// Only a flag: pushes arriving during a pass collapse into one further pass. TakeData writes
    /// it under the base class lock.
    /// </summary>
    private Boolean canProcess;

    public PushNotificationTask( System.Action<CancellationToken> action )
    {
        this.action = action;
    }

    public PushNotificationTask( System.Action action )
        : this( t => action() )
    { }

    public void Push()
    {
        PushInternal();
    }

    protected override void TakeData( Object data )
    {
        // The data is ignored; a push only marks that a pass is due.
        canProcess = true;
    }

    protected override Object Process( CancellationToken cancellationToken, out Boolean wasDataProcessed )
    {
        wasDataProcessed = canProcess;
        if (wasDataProcessed)
        {
            // Cleared before the action runs, so a push during the action queues another pass.
            canProcess = false;
            action( cancellationToken );
        }
        return null;
    }
}

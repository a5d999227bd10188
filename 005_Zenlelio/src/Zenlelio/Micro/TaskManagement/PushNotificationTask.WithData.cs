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
public class PushNotificationTask<TData> : PushNotificationTaskBase
{
    private readonly System.Action<TData, CancellationToken> action;

    private TData latestData;

    /// <summary>
    /// Kept apart from latestData so a default value such as null or 0 still counts as pushed data.
    /// </summary>
    private Boolean hasData;
    private readonly Object latestDataSync = new Object();

    public PushNotificationTask( System.Action<TData, CancellationToken> action )
    {
        this.action = action;
    }

    public PushNotificationTask( System.Action<TData> action )
        : this( ( TData t, CancellationToken ct ) => action( t ) )
    { }

    public void Push( TData data )
    {
        PushInternal( data );
    }

    protected override void TakeData( Object data )
    {
        lock (this.latestDataSync)
        {
            // Only the latest value is kept; an unprocessed earlier value is overwritten.
            latestData = (TData)data;
            hasData = true;
        }
    }

    protected override Object Process( CancellationToken cancellationToken, out Boolean wasDataProcessed )
    {
        TData data;
        // A separate lock is needed because TakeData runs under the base sync, while Process runs
        // on the worker without it.
        lock (latestDataSync)
        {
            wasDataProcessed = hasData;
            if (!wasDataProcessed)
            {
                return null;
            }
            data = latestData;
            hasData = false;
        }

        // Runs outside the lock so pushes during the action are not blocked; they set hasData
        // again for another pass.
        action( data, cancellationToken );

        // The returned value becomes LatestData of the Idle event.
        return data;
    }
}

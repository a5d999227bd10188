/*
 * Exposes the pause state of a PauseTokenSource as a small value. A default token, such as None,
 * has no source and reports that it can't be paused and that no pause is requested.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.TaskManagement;

public struct PauseToken
{
    private PauseTokenSource source;

    internal PauseToken( PauseTokenSource source )
    {
        this.source = source;
    }

    public static PauseToken None => new();

    public Boolean CanBePaused => source != null && source.CanBePaused;
    public Boolean IsPauseRequested => source != null && source.IsPauseRequested;

    public WaitHandle WaitHandle
    {
        get
        {
            if (source == null)
            {
                // The shared non-pausable source is never paused, so waiting on this handle
                // returns at once.
                InitializeDefaultSource();
            }

            return source.WaitHandle;
        }
    }

    private void InitializeDefaultSource()
    {
        source = PauseTokenSource.InternalGetStaticSource( false );
    }
}

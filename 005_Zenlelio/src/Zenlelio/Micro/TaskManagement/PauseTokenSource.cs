/*
 * Holds a pause state that PauseToken values read. It also holds a manual-reset event, made only
 * on the first WaitHandle read, which is signaled while no pause is requested. Pause and Continue
 * change the state and the event together under syncRoot. Two shared static instances serve tokens
 * that have no source.
 */
using System;
using System.Threading;
using Boolean = System.Boolean;

namespace Zenlelio.Micro.TaskManagement;

public class PauseTokenSource
{
    private static readonly PauseTokenSource StaticSourceNotPausable;

    private static readonly PauseTokenSource StaticSourceSet;

    /// <summary>
    /// 0 means not pausable, 1 pausable and running, 2 paused, and 3 paused from construction. Only
    /// 1 reports CanBePaused, and 2 or 3 report IsPauseRequested.
    /// </summary>
    private int state;

    private ManualResetEvent kernelEvent;

    private readonly object syncRoot = new object();

    static PauseTokenSource()
    {
        StaticSourceSet = new PauseTokenSource( true );
        StaticSourceNotPausable = new PauseTokenSource( false );
    }

    public PauseTokenSource()
    {
        state = 1;
    }

    public PauseTokenSource( Boolean set )
    {
        state = set ? 3 : 0;
    }

    public Boolean CanBePaused => state == 1;

    public PauseToken Token => new PauseToken( this );

    public Boolean IsPauseRequested => state >= 2;

    internal WaitHandle WaitHandle
    {
        get
        {
            if (kernelEvent == null)
            {
                lock (syncRoot)
                {
                    // Created under the lock that Pause and Continue take to change the state, so
                    // its signal matches the state; a caller that waited for the lock finds it made.
                    if (kernelEvent == null)
                    {
                        kernelEvent = new ManualResetEvent( !IsPauseRequested );
                    }
                }
            }

            return kernelEvent;
        }
    }

    public void Pause()
    {
        if (!IsPauseRequested)
        {
            lock (syncRoot)
            {
                // Only the move from 1 to 2 pauses, so a source built in state 0 or 3 keeps its
                // state. The event is reset only if WaitHandle has already created it.
                if (Interlocked.CompareExchange( ref state, 2, 1 ) == 1 && kernelEvent != null)
                {
                    kernelEvent.Reset();
                }
            }
        }
    }

    public void Continue()
    {
        lock (syncRoot)
        {
            // Every state, including 0 or 3, becomes 1 here, so after Continue the source reports
            // CanBePaused.
            state = 1;
            if (kernelEvent != null && !kernelEvent.WaitOne( 0 ))
            {
                kernelEvent.Set();
            }
        }
    }

    internal static PauseTokenSource InternalGetStaticSource( Boolean set )
    {
        if (!set)
        {
            return StaticSourceNotPausable;
        }

        return StaticSourceSet;
    }
}

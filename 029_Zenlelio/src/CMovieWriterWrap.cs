using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Interfaces;

//================================================================
// Managed Wrapper class for MovieWriter native classes
//================================================================
unsafe partial class CMovieWriterWrap : IMovieWriter
{
    /// <summary>
    /// Sequential layout keeps field order fixed for native code: a 64-bit stream time followed by
    /// a 32-bit count of empty frames.
    /// </summary>
    [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
    protected struct StreamTimeAddInfo
    {
        public UInt64 streamTimeNext;
        public UInt32 emptyFramesToAdd;
    }

    // Addframe delegate
    protected delegate void AddFrameDelegate( /* FillFrameCBInfo */ NS_MovieWrite.FillFrameCBInfo* p_ffcbinfo,			 /* FillFrameCBResult */ NS_MovieWrite.FillFrameCBResult* p_fillframeresult, void* userparam );
    /// <summary>
    /// Held in a static field so the delegate stays reachable for as long as native code may call
    /// through its function pointer.
    /// </summary>
    protected static AddFrameDelegate addFrameDelegate = new AddFrameDelegate( AddFrameCB );
    protected static IntPtr fpAddFrameDelegate;

    // Pointer to implementation
    protected /* IAVIWriter* */ NS_MovieWrite.IAVIWriter* pIAviWriter;

    //========================
    // IDisposable Implementation
    //========================
    private void InternalDisposing()
    {
        InternalDispose( /*disposing*/true );
    }

    private void InternalFinalizing()
    {
        InternalDispose( /*disposing*/false );
    }

    //========================
    // Other functions
    //========================

    // Returns the addframe function pointer, does some extra work to avoid making a function pointer to a delegate twice
    protected static IntPtr GetAddFrameCBFunctionPointer()
    {
        // The pointer is created once and cached. The check and assignment are not locked.
        if ( ( fpAddFrameDelegate == IntPtr.Zero ) )
        {
            fpAddFrameDelegate = Marshal.GetFunctionPointerForDelegate( addFrameDelegate );
        }
        return fpAddFrameDelegate;
    }

    //========================
    // Implementation of IDisposable
    //========================
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool A_0 )
    {
        // True means explicit disposal and false means finalization. Both end in InternalDispose
        // with that flag.
        if ( A_0 )
        {
            InternalDisposing();
        }
        else
        {
            InternalFinalizing();
        }
    }

    public void Dispose()
    {
        // Suppressing finalization after disposing stops the finalizer from running the cleanup a
        // second time.
        Dispose( /*trueInternal*/true );
        GC.SuppressFinalize( this );
    }
}

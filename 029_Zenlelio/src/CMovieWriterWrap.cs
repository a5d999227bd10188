using System;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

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

    /// <summary>
    /// Takes over a native writer that NS_MovieWrite.IAVIWriter.Create made; Dispose releases it.
    /// </summary>
    internal CMovieWriterWrap( NS_MovieWrite.IAVIWriter* writer )
    {
        this.pIAviWriter = writer;
    }

    ~CMovieWriterWrap()
    {
        Dispose( /*disposing*/false );
    }

    private void InternalDispose( bool disposing )
    {
        if ( this.pIAviWriter != null )
        {
            NS_MovieWrite.IAVIWriter.Release( this.pIAviWriter );
            this.pIAviWriter = null;
        }
    }

    public virtual MovieWriterInfo GetInfo()
    {
        return new MovieWriterInfo { SuggestedExtension = NS_MovieWrite.IAVIWriter.GetSuggestedExtension( this.pIAviWriter ) };
    }

    /// <summary>
    /// Creates the movie file. Throws IOException when the file exists and may not be overwritten, or
    /// can't be written, and ArgumentException for a size or frame duration that the writer doesn't take.
    /// </summary>
    public virtual void Initialize( MovieWriterInitOptions initOpts )
    {
        NS_MovieWrite.VideoBasicInfo videoInfo;
        videoInfo.Width = initOpts.Width;
        videoInfo.Height = initOpts.Height;
        videoInfo.FrameDuration = initOpts.FrameDuration;
        switch ( NS_MovieWrite.IAVIWriter.Initialize( this.pIAviWriter, &videoInfo, initOpts.FileName, initOpts.OverwriteExistingFile ) )
        {
            case NS_MovieWrite.IAVIWriter.FileExists:
                throw new IOException( "The file " + initOpts.FileName + " exists." );
            case NS_MovieWrite.IAVIWriter.CannotCreate:
                throw new IOException( "The file " + initOpts.FileName + " can't be written." );
            case NS_MovieWrite.IAVIWriter.InvalidFormat:
                throw new ArgumentException( "The movie writer doesn't take this frame size or frame duration." );
        }
    }

    /// <summary>
    /// A frame whose timestamp lies before the end of the frames written so far is skipped; a gap
    /// before it is filled with empty frames, so that the frame is shown at its time.
    /// </summary>
    public virtual AddFrameRV AddFrame( AddFrameInfo info )
    {
        StreamTimeAddInfo timeInfo;
        NS_MovieWrite.IAVIWriter.GetStreamTimeAddInfo( this.pIAviWriter, info.Timestamp, &timeInfo.streamTimeNext, &timeInfo.emptyFramesToAdd );
        if ( info.Timestamp != 0 && info.Timestamp < timeInfo.streamTimeNext )
        {
            return AddFrameRV.AddFrameOK;
        }

        // The callback finds the frame through this handle.
        GCHandle frame = GCHandle.Alloc( info );
        try
        {
            int rv = NS_MovieWrite.IAVIWriter.AddFrame( this.pIAviWriter, timeInfo.emptyFramesToAdd, GetAddFrameCBFunctionPointer(), (void*)GCHandle.ToIntPtr( frame ) );
            if ( rv == NS_MovieWrite.IAVIWriter.OutOfMemory )
            {
                return AddFrameRV.AddFrameOutOfMemory;
            }
            if ( rv == NS_MovieWrite.IAVIWriter.NotInitialized )
            {
                throw new InvalidOperationException( "Initialize the movie writer before adding frames." );
            }
            return AddFrameRV.AddFrameOK;
        }
        finally
        {
            frame.Free();
        }
    }

    public virtual void Close()
    {
        NS_MovieWrite.IAVIWriter.Close( this.pIAviWriter );
    }

    /// <summary>
    /// Called by the native writer for each frame: scales the frame's bitmap to the movie size (rows
    /// bottom-up) and copies its pixels into the native buffer.
    /// </summary>
    protected static void AddFrameCB( NS_MovieWrite.FillFrameCBInfo* p_ffcbinfo, NS_MovieWrite.FillFrameCBResult* p_fillframeresult, void* userparam )
    {
        AddFrameInfo info = (AddFrameInfo)GCHandle.FromIntPtr( (IntPtr)userparam ).Target;
        CScaleBMSourceForMovieFrame.ScaleSourceInfo scaleInfo;
        scaleInfo.resizeMode = info.ResizeMode;
        scaleInfo.destWidth = p_ffcbinfo->VideoInfo.Width;
        scaleInfo.destHeight = p_ffcbinfo->VideoInfo.Height;
        scaleInfo.pixelAspectDest = p_ffcbinfo->PixelAspect;
        scaleInfo.source = info.BitmapSource;
        BitmapSource frame = CScaleBMSourceForMovieFrame.GetBitmapSourceForMovieFrame( ref scaleInfo );
        if ( frame == null )
        {
            p_fillframeresult->Filled = 0;
            return;
        }
        PixelFormat format = p_ffcbinfo->BitmapType == NS_MovieWrite.BitmapType.BGR24 ? PixelFormats.Bgr24 : PixelFormats.Bgra32;
        if ( frame.Format != format )
        {
            frame = new FormatConvertedBitmap( frame, format, null, 0 );
        }
        int pitch = (int)p_ffcbinfo->Pitch;
        frame.CopyPixels( new Int32Rect( 0, 0, scaleInfo.destWidth, scaleInfo.destHeight ), (IntPtr)p_ffcbinfo->Buffer, pitch * scaleInfo.destHeight, pitch );
        p_fillframeresult->Filled = 1;
    }
}

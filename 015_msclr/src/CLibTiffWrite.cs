/*
 * Wraps an open LibTIFF handle for writing and passes calls through to the native library. The
 * handle is closed once, by Close, Dispose or the finalizer, whichever comes first.
 */
using System;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Native;

internal class CLibTiffWrite : ILibTiffWrite
{
    /// <summary>
    /// Becomes null once the file is closed. Later Close or Dispose calls then do nothing, but the
    /// pass-through methods still hand this null handle to the native calls.
    /// </summary>
    private unsafe tiff* pTiff;

    public unsafe CLibTiffWrite(tiff* pTiff)
    {
        this.pTiff = pTiff;
    }

    private unsafe CLibTiffWrite()
    {
        this.pTiff = null;
    }

    ~CLibTiffWrite()
    {
        Dispose(false);
    }

    /// <summary>
    /// Closes the handle on both the dispose path and the finalize path, because it refers only to
    /// native state.
    /// </summary>
    protected unsafe void InternalDispose(bool disposing)
    {
        if (pTiff != null)
        {
            Close();
            pTiff = null;
        }
    }

    public virtual unsafe int WriteDirectory()
    {
        return NativeMethods.TIFFWriteDirectory(pTiff);
    }

    /// <summary>
    /// The field is cleared right after TIFFClose, so a second Close, or a dispose after Close,
    /// never closes the same handle twice.
    /// </summary>
    public virtual unsafe void Close()
    {
        tiff* tifPtr = this.pTiff;

        if (tifPtr != null)
        {
            NativeMethods.TIFFClose(tifPtr);
            this.pTiff = null;
        }
    }

    /// <summary>
    /// The request is cast to uint, so a negative value wraps to a large unsigned one before it
    /// reaches the native call.
    /// </summary>
    public virtual unsafe int DefaultStripSize(int request)
    {
        return (int)NativeMethods.TIFFDefaultStripSize(pTiff, (uint)request);
    }

    public virtual unsafe int Flush()
    {
        return NativeMethods.TIFFFlush(pTiff);
    }

    /// <summary>
    /// row becomes uint and sample becomes ushort, and the native strip index is narrowed back to
    /// int.
    /// </summary>
    public virtual unsafe int ComputeStrip(int row, short sample)
    {
        return (int)NativeMethods.TIFFComputeStrip(pTiff, (uint)row, (ushort)sample);
    }

    public virtual unsafe int ComputeTile(int x, int y, int z, short s)
    {
        return (int)NativeMethods.TIFFComputeTile(pTiff, (uint)x, (uint)y, (uint)z, (ushort)s);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            InternalDispose(true);
        }
        else
        {
            InternalDispose(false);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns 1 when libtiff accepted the value, 0 otherwise.
    /// </summary>
    public virtual unsafe int SetField(int tag, params object[] value)
    {
        return NativeMethods.TIFFSetField(pTiff, tag, value);
    }

    /// <summary>
    /// The write calls return the number of bytes written, or -1 on an error.
    /// </summary>
    public virtual unsafe int WriteEncodedStrip(int stripno, byte[] buffer, int bufferSize)
    {
        return NativeMethods.TIFFWriteEncodedStrip(pTiff, stripno, buffer, bufferSize);
    }

    public virtual unsafe int WriteRawStrip(int stripno, byte[] buffer, int bufferSize)
    {
        return NativeMethods.TIFFWriteRawStrip(pTiff, stripno, buffer, bufferSize);
    }

    public virtual unsafe int WriteEncodedTile(int tileNo, byte[] buffer, int bufferSize)
    {
        return NativeMethods.TIFFWriteEncodedTile(pTiff, tileNo, buffer, bufferSize);
    }

    public virtual unsafe int WriteRawTile(int tileNo, byte[] buffer, int bufferSize)
    {
        return NativeMethods.TIFFWriteRawTile(pTiff, tileNo, buffer, bufferSize);
    }
}

using System;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Utilities;
public static class SupportsUnsafeAccessExtensions
{
    public static void Fill(this ISupportsUnsafeAccess supportsUnsafeAccess, byte value)
    {
        // Covers the whole buffer from offset 0 in chunks of at most 10000 bytes.
        supportsUnsafeAccess.DoMemoryOperation(
            (_, buffer, bufferSize) => { NativeMethods.memset(buffer, value, bufferSize); },
            0,
            0,
            (long)supportsUnsafeAccess.ByteLength,
            10000,
            MemoryAccessFlags.Write);
    }


    /// <summary>
    ///     This performs an operation for the unsafe data.
    ///     It will handle the loop and error checking, so that the passed operation method is always called between an
    ///     AcquirePointer()/ReleasePointer() pair and with data that is not bigger than the count.
    ///     When requesting chunkSizes that are too big to be handled by unmanaged routines as a whole
    ///     this may be helpful to chop the request into many smaller chunks.
    /// </summary>
    /// <param name="supportsUnsafeAccess">The supports unsafe access.</param>
    /// <param name="op">The operation.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="offset">Byte offset into supportsUnsafeAccess.</param>
    /// <param name="count">The count.</param>
    /// <param name="chunkSize">Minimum number of bytes required to perform a call</param>
    /// <param name="accessFlags">The access flags.</param>
    /// <returns>true if the operation was called at least once.</returns>
    public static unsafe bool DoMemoryOperation(this ISupportsUnsafeAccess supportsUnsafeAccess, MemoryOperation op, object? parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
    {
        var opCalled = false;
        byte* buffer = null;
        
        try
        {
            supportsUnsafeAccess.AcquirePointer(ref buffer);

            // count and offset move by the full chunkSize even when a chunk was clipped. For
            // example, count 25000 with chunkSize 10000 gives calls of 10000, 10000 and 5000
            // bytes.
            for (; count > 0; count -= chunkSize)
            {
                var effectiveChunkSize = Math.Min(chunkSize, (int)count);

                // if only a few bytes are left don't call the operation
                effectiveChunkSize = Math.Min(effectiveChunkSize, (int)((long)supportsUnsafeAccess.ByteLength - offset));

                if (effectiveChunkSize > 0)
                {
                    op(parameter, (IntPtr)(buffer + offset), effectiveChunkSize);
                    opCalled = true;
                }
                
                offset += chunkSize;
            }

        }
        finally
        {
            // ReleasePointer runs only if AcquirePointer produced a pointer, so each acquire is
            // paired with exactly one release.
            if (buffer != null)
            {
                supportsUnsafeAccess.ReleasePointer();
            }
        }

        return opCalled;
    }

    public static unsafe void DoPointerOperation(this ISupportsUnsafeAccess supportsUnsafeAccess,
        Action<IntPtr, long> operation)
    {
        byte* buffer = null;

        try
        {
            supportsUnsafeAccess.AcquirePointer(ref buffer);

            // If no pointer was acquired, the operation is not called. Otherwise it receives the
            // full ByteLength.
            if (buffer is not null)
            {
                operation((IntPtr)buffer, (long)supportsUnsafeAccess.ByteLength);
            }
        }
        finally
        {
            if (buffer != null)
            {
                supportsUnsafeAccess.ReleasePointer();
            }
        }
    }
}

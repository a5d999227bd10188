/*
 * Reports which heap manager the process's default heap uses and how many heaps the process has,
 * as one HeapInfoRecord. GetHeapInfo takes a lock with a 100 ms timeout, then calls GetHeapType
 * and GetNumberOfHeaps in turn. Each call has its own try, so one failure still lets the other
 * value through. GetHeapType fetches the default process heap handle once, keeps it in an instance
 * field, and matches four bytes read from that heap's memory against two signatures. Failures are
 * logged and leave the Unknown and 0 defaults in place.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Extensions.Logging;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro;

/// <summary>
/// Provides information about the Windows's heap manager.
/// </summary>
[RegisterService(typeof(IHeapInfoProvider))]
public class HeapInfoProvider
    : IHeapInfoProvider
{
    private static readonly ILogger Logger = new Logger(typeof(HeapInfoProvider));

    /// <summary>
    /// Bounds how long a caller waits for another thread's GetHeapInfo call; on timeout the
    /// defaults are returned.
    /// </summary>
    private static readonly TimeSpan lockTimeoutInMS = TimeSpan.FromMilliseconds(100);
    private readonly object lockObject = new();
    /// <summary>
    /// Zero means the handle has not been fetched yet; it is written only inside the lock held by
    /// GetHeapInfo.
    /// </summary>
    private nint defaultHeapHandle = IntPtr.Zero;

    /// <summary>
    /// Gets an instance of <see cref="HeapInfoRecord"/>.
    /// </summary>
    /// <returns>An instance of <see cref="HeapInfoRecord"/>. If the heap acquisition lock cannot be acquired in a timely manner, instance of <see cref="HeapInfoRecord"/> will have <see cref="HeapType.Unknown"/> in its <see cref="HeapInfoRecord.Type"/> property and <c>0</c> in its<see cref="HeapInfoRecord.ActiveHeapCount"/> properties.</returns>
    public HeapInfoRecord GetHeapInfo()
    {
        // These defaults are returned as they are when the lock times out or a step throws.
        HeapType heapType = HeapType.Unknown;
        uint numberOfHeaps = 0;
        if (Monitor.TryEnter(lockObject, lockTimeoutInMS))
        {
            try
            {
                try
                {
                    heapType = GetHeapType();
                }
                catch (Win32Exception ex)
                {
                    // Only Win32Exception is caught here; any other exception still leaves through
                    // the finally, which releases the lock.
                    Logger.Error($"Failed to determine heap type. \n {ex}");
                }
                try
                {
                    // Runs even when the heap-type step failed, because the two values are
                    // gathered independently.
                    numberOfHeaps = GetNumberOfHeaps();
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to get number of active heaps. \n {ex}");
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        return new HeapInfoRecord(heapType, numberOfHeaps);
    }

    private static readonly byte[] SegmentHeapSignature = { 0xEE, 0xDD, 0xEE, 0xDD };
    private static readonly byte[] NTHeapOnlySignature = { 0xEE, 0xFF, 0xEE, 0xFF };

    [SuppressMessage("Critical Code Smell", "S6640:\"unsafe\" code blocks should be absent", Justification = "Required to read memory")]
    private unsafe HeapType GetHeapType()
    {
        if (defaultHeapHandle == IntPtr.Zero)
        {
            defaultHeapHandle = NativeMethods.GetProcessHeap();
            // Throws with the last Win32 error code if the handle is zero or the error code is
            // non-zero.
            if (defaultHeapHandle == IntPtr.Zero || Marshal.GetLastWin32Error() != 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        // Views 20 bytes starting at the heap handle's address; the range 16..20 takes bytes 16
        // through 19 as the four-byte signature.
        ReadOnlySpan<byte> heapBuffer = new(((IntPtr)defaultHeapHandle).ToPointer(), 20);
        ReadOnlySpan<byte> heapSignature = heapBuffer[16..20];

        HeapType heapType = HeapType.Unknown;
        // A signature matching neither array leaves the result as Unknown.
        if (heapSignature.SequenceEqual(NTHeapOnlySignature))
        {
            heapType = HeapType.NTHeapOnly;
        }
        else if (heapSignature.SequenceEqual(SegmentHeapSignature))
        {
            heapType = HeapType.SegmentHeap;
        }

        return heapType;
    }

    private static uint GetNumberOfHeaps()
    {
        // With a zero-length buffer and a null pointer, the call only reports the heap count.
        uint numberOfHeaps = NativeMethods.GetProcessHeaps(0, IntPtr.Zero);
        if (numberOfHeaps == 0 || Marshal.GetLastWin32Error() != 0)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        return numberOfHeaps;
    }
}

/*
 * Allocates one block of committed, page-locked virtual memory for acquisition and releases it
 * again through kernel32. Alloc first records the process working-set limits and raises them when
 * the minimum is smaller than the request, because VirtualLock can only lock pages that fit in the
 * working set. Free unlocks and releases the block, then restores the recorded limits. Each
 * instance holds at most one block, so Alloc must be followed by Free before it can succeed again.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Cameras
{
  /// <summary>
  /// Class for allocating memory that is unmovable and locks it in the working set. This class
  /// uses native calls to locate and lock the memory.
  /// </summary>
  public class CameraMemory
  {
    static private ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraMemory));

    /// <summary>
    /// These Win32 allocation-type, free-type and page-protection flags are passed to VirtualAlloc
    /// and VirtualFree.
    /// </summary>
    private const uint MEM_COMMIT   = 0x00001000;
    private const uint MEM_RESERVE  = 0x00002000;
    private const uint MEM_RELEASE  = 0x00008000;
    private const uint PAGE_READWRITE     = 0x04;

    [DllImport("kernel32.dll")]
    static extern IntPtr LocalAlloc(uint flags, IntPtr bytes);

    [DllImport("kernel32.dll")]
    static extern IntPtr LocalFree(IntPtr memptr);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern IntPtr VirtualAlloc(IntPtr address, IntPtr bytes, uint allocationType, uint protect);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool VirtualFree(IntPtr address, IntPtr bytes, uint freeType);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool VirtualLock(IntPtr address, IntPtr bytes);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool VirtualUnlock(IntPtr address, IntPtr bytes);

    [DllImport("kernel32.dll")]
    static extern IntPtr GetCurrentProcess();

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool GetProcessWorkingSetSize(IntPtr process, out IntPtr minimumWSS, out IntPtr maximumWSS);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumWSS, IntPtr maximumWSS);

    static uint GetLastError()
    {
      return (uint) Marshal.GetLastWin32Error();
    }

    /// <summary>
    /// Alloc sets the block's address and requested size, and Free uses them to unlock and release
    /// the same range.
    /// </summary>
    IntPtr  memory       = IntPtr.Zero;
    IntPtr  memorySize   = IntPtr.Zero;
    bool    memoryAllocated = false;

    /// <summary>
    /// These are the working-set limits as they stood before Alloc changed them, restored by Free
    /// and by every failure path after they were read.
    /// </summary>
    IntPtr  minimumWSS = IntPtr.Zero;
    IntPtr  maximumWSS = IntPtr.Zero;

    /// <summary>
    /// Allocate a block of OS locked memory of the specific size
    /// </summary>
    public IntPtr Alloc(IntPtr byteSize, bool collect = true)
    {
      if (memoryAllocated)
      {
        log.ErrorFormat("Alloc - acquisition memory has already been allocated");
        return IntPtr.Zero;
      }

      if (collect)
        GC.Collect();

      // get the working set size of this process and possibly increase it to allow
      // us to allocate the memory
      if (!GetProcessWorkingSetSize(GetCurrentProcess(), out minimumWSS, out maximumWSS))
      {
        log.ErrorFormat("Alloc - GetProcessWorkingSetSize failed, GetLastError is {0}", GetLastError());
        return IntPtr.Zero;
      }
      
      // is the memory we want to lock in the process working set
      if ((ulong) minimumWSS.ToInt64() < (ulong) byteSize.ToInt64())
      {
          // setup a minimum working set size of 125% of the memory plus room for 25 % more (i.e. 150%)
          IntPtr minimumSize = (IntPtr) (long) (((ulong) (byteSize.ToInt64() * 5L)) / 4UL);
          // With the line above, a 400 MB request gives a new minimum of 500 MB (×5/4) and a
          // maximum of 600 MB (×3/2); these values replace the previous limits rather than adding
          // to them.
          IntPtr maximumSize = (IntPtr) (long) (((ulong) (byteSize.ToInt64() * 3L)) / 2UL);

          if (!SetProcessWorkingSetSize(GetCurrentProcess(), minimumSize, maximumSize))
          {
              log.ErrorFormat("Alloc - SetProcessWorkingSetSize failed, GetLastError is {0}", GetLastError());
              return IntPtr.Zero;
          }
      }

      memorySize  = byteSize;
      // Reserving and committing in one call gives readable and writable pages at an address
      // chosen by the OS.
      memory      = VirtualAlloc(IntPtr.Zero, byteSize, MEM_RESERVE | MEM_COMMIT, PAGE_READWRITE);

      if (memory == IntPtr.Zero)
      {
        log.ErrorFormat("Alloc - VirtualAlloc failed, GetLastError is {0}", GetLastError());
        // The recorded limits are restored here; if the minimum was never raised, this re-applies
        // the same values.
        SetProcessWorkingSetSize(GetCurrentProcess(), minimumWSS, maximumWSS);
        return IntPtr.Zero;
      }
      
      if (!VirtualLock(memory, memorySize))
      {
        log.ErrorFormat("Alloc - VirtualLock failed, GetLastError is {0}", GetLastError());
        SetProcessWorkingSetSize(GetCurrentProcess(), minimumWSS, maximumWSS);
        // MEM_RELEASE takes a size of zero and the base address VirtualAlloc returned, and it
        // frees the whole region.
        VirtualFree(memory, IntPtr.Zero, MEM_RELEASE);
        return IntPtr.Zero;
      }

      // This is set only after the lock succeeds, so a failed Alloc leaves the instance ready to
      // try again.
      memoryAllocated = true;

      return memory;
    }

    /// <summary>
    /// Free the OS locked memory.
    /// </summary>
    public void Free(bool collect = true)
    {
      if (!memoryAllocated)
      {
        log.ErrorFormat("Free - acquisition memory has not been allocated");
        return;
      }

      // Each cleanup step only logs on failure and continues, so later steps still run and
      // memoryAllocated is always cleared at the end.
      if (!VirtualUnlock(memory, memorySize))
      {
        log.ErrorFormat("Free - VirtualUnlock failed, GetLastError is {0}", GetLastError());
      }

      if (!VirtualFree(memory, IntPtr.Zero, MEM_RELEASE))
      {
        log.ErrorFormat("Free - VirtualFree failed, GetLastError is {0}", GetLastError());
      }

      if (!SetProcessWorkingSetSize(GetCurrentProcess(), minimumWSS, maximumWSS))
      {
        log.ErrorFormat("Free - SetProcessWorkingSetSize failed, GetLastError is {0}", GetLastError());
      }

      if (collect)
        GC.Collect();

      memoryAllocated = false;
    }
  }
}

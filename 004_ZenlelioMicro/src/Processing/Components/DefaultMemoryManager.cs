/*
 * Process-wide singleton memory manager. It forwards its low and critical thresholds to the static
 * MemoryManager and reports available memory as the smaller of free virtual and free physical
 * memory, read fresh on each call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenlelio.Micro.Processing.Components {
  public sealed class DefaultMemoryManager : IMemoryManager {
    private static readonly Lazy<DefaultMemoryManager> instance = new Lazy<DefaultMemoryManager>(() => new DefaultMemoryManager());

    private DefaultMemoryManager() {
    }

    public static DefaultMemoryManager Instance { get { return instance.Value; } }

    public long CriticalLowMemorySituationThreshold {
      get { return Zenlelio.Micro.MemoryManager.CriticalLowMemorySituationThreshold; }
    }

    public long LowMemorySituationThreshold {
      get { return Zenlelio.Micro.MemoryManager.LowMemorySituationThreshold; }
    }

    public long GetAvailablePhysicalOrVirtualMemory() {
      var mi = new Zenlelio.Micro.MemoryInfo();
      // Taking the minimum means the result honours whichever of the two limits is tighter.
      return Math.Min(mi.AvailableVirtualMemory, mi.AvailablePhysicalMemory);
    }
  }
}

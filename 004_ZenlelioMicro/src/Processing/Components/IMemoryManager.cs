/*
 * Reports available physical or virtual memory next to a low and a critical-low threshold.
 */
namespace Zenlelio.Micro.Processing.Components
{
  public interface IMemoryManager
  {
    long CriticalLowMemorySituationThreshold { get; }

    long LowMemorySituationThreshold { get; }

    long GetAvailablePhysicalOrVirtualMemory();
  }
}

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro;

/// <summary>
/// Kind of heap used by the process.
/// </summary>
[LocalizedEnum(GroupKey = "HeapType")]
public enum HeapType
{
    /// <summary>
    /// The numeric values are explicit, so they can be stored and compared as numbers.
    /// </summary>
    NTHeapOnly = 0,
    SegmentHeap = 1,
    Unknown = 2,
}

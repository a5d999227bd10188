namespace Zenlelio.Micro;

/// <summary>
/// Holds information about the Windows <see cref="HeapType"/> heap manager.
/// </summary>
/// <param name="Type">Heap manager type.</param>
/// <param name="ActiveHeapCount">Total number of active heaps.</param>
public readonly record struct HeapInfoRecord(HeapType Type, uint ActiveHeapCount);
